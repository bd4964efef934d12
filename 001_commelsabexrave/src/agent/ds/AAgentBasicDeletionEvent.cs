using System;

using com.melsabex.rave.spec;
using com.melsabex.util;
using com.melsabex.wilyassert;

namespace com.melsabex.rave.agent.ds
{
	/// <summary> 
	/// Basic implementation of event deletion notification.
	/// </summary>
	public abstract class AAgentBasicDeletionEvent:IAgentContentChangeEvent
	{
		/// <summary>
		/// The key identifies the deleted item; a deletion event carries no value.
		/// </summary>
		private System.Object key;
		private IContentChangeEvent changeEvent;
		
		/// <summary>
		/// Constructor specifying key and ecentChange event.
		/// </summary>
		/// <param name="key">key
		/// </param>
		/// <param name="changeEvent">underlying  content change event
		/// </param>
		public AAgentBasicDeletionEvent(System.Object key, IContentChangeEvent changeEvent)
		{
			this.key = key;
			this.changeEvent = changeEvent;
		}
		
		/// <summary> 
		/// </summary>
		/// <returns> key (Object).
		/// </returns>
		public System.Object getKey()
		{
			return key;
		}
		
		/// <summary> 
		/// Throws an exception since deletion events don't hold any data.
		/// </summary>
		/// <returns> key
		/// </returns>
		public virtual System.Object getValue()
		{
			// Callers must check that the event is not a deletion before they call getValue;
			// AAgentBasicEvent overrides this method to return its value.
			throw new System.NotSupportedException("Invalid call!");
		}
		
		/// <summary> 
		/// </summary>
		/// <returns> the associated ConentChangeEvent.
		/// </returns>
		public IContentChangeEvent getContentChangeEvent()
		{
			return this.changeEvent;
		}
	}
}
