using System;

using com.melsabex.rave.spec;
using com.melsabex.util;
using com.melsabex.wilyassert;

namespace com.melsabex.rave.agent.ds
{
    /// <summary> 
    /// Basic implementation of event notification.
    /// </summary>
    public abstract class AAgentBasicEvent : AAgentBasicDeletionEvent
    {
        private System.Object value;
        
        /// <summary>
        /// Basic implementation of Changed event.
        /// </summary>
        /// <param name="key">key
        /// </param>
        /// <param name="value_Renamed">value
        /// </param>
        /// <param name="changeEvent">underlying ContentChangeEvent
        /// </param>
        public AAgentBasicEvent(System.Object key, System.Object value_Renamed, IContentChangeEvent changeEvent)
            : base(key, changeEvent)
        {
            // The value may be null; nothing here checks it.
            this.value = value_Renamed;
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> value
        /// </returns>
        public override System.Object getValue()
        {
            return this.value;
        }
        
        /// <summary>
        /// Equals and GetHashCode always throw, so these events cannot be used as dictionary keys
        /// or in hash-based sets, and cannot be compared.
        /// </summary>
        public override bool Equals(System.Object other)
        {
            throw new com.melsabex.wilyassert.UnimplementedException();
        }

        public override int GetHashCode()
        {
            throw new com.melsabex.wilyassert.UnimplementedException();
        }
    }
}
