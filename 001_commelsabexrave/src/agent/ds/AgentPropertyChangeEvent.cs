/*
 * Builds the agent-side change events for a named string property. Static factories pick a private
 * nested event type for an addition, modification or deletion. Each nested type passes the name,
 * the value and an inner content-change event to its base class. The inner event carries the
 * detection time and the data source instance.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.rave.spec;

namespace com.melsabex.rave.agent.ds
{
    /// <summary>
    /// This class represents abstract property event change.
    /// </summary>
    public abstract class AgentPropertyChangeEvent : IAgentContentChangeEvent
    {
        public abstract IContentChangeEvent getContentChangeEvent();

        public abstract object getKey();

        public abstract object getValue();

        /// <summary>
        /// return AgentPropertyAddEvent object.
        /// </summary>
    /// <param name="propName"></param>
    /// <param name="propValue"></param>
    /// <param name="dsInstance"></param>
    /// <param name="detectionTime"></param>
    /// <returns>AgentPropertyAddEvent</returns>
        public static IAgentContentChangeEvent getAgentPropertyAdditionEvent(string propName, string propValue, IDataSourceInstance dsInstance, long detectionTime)
        {
            // Chosen when the cache holds no value for the name; the event carries the newly
            // reported value.
            return new AgentPropertyAddEvent(propName, propValue, dsInstance, detectionTime);
        }

        /// <summary>
        /// return AgentPropertyModifyEvent object.
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="propValue"></param>
        /// <param name="dsInstance"></param>
        /// <param name="detectionTime"></param>
        /// <returns>AgentPropertyModifyEvent</returns>
        public static IAgentContentChangeEvent getAgentPropertyModificationEvent(string propName, string propValue, IDataSourceInstance dsInstance, long detectionTime)
        {
            // Takes the same arguments as the addition factory; chosen when the cached value
            // differs from the reported one.
            return new AgentPropertyModifyEvent(propName, propValue, dsInstance, detectionTime);
        }

        /// <summary>
        /// return AgentPropertyDeleteEvent object.
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="dsInstance"></param>
        /// <param name="detectionTime"></param>
        /// <returns>AgentPropertyDeleteEvent</returns>
        public static IAgentContentChangeEvent getAgentPropertyDeletionEvent(string propName, IDataSourceInstance dsInstance, long detectionTime)
        {
            // Takes no value, because a deleted property needs only its name, its instance and the
            // time it was found missing.
            return new AgentPropertyDeleteEvent(propName, dsInstance, detectionTime);
        }

        protected AgentPropertyChangeEvent()
        {
        }

        /// <summary>
        /// The nested event types derive from AAgentBasicEvent, not from this class, and callers
        /// reach them only through IAgentContentChangeEvent.
        /// </summary>
        private class AgentPropertyAddEvent : AAgentBasicEvent
        {
            /// <summary>
            /// The PropertyContent pairs the data source instance with the name and value, and the
            /// addition change event stamps it with the detection time.
            /// </summary>
            public AgentPropertyAddEvent(string propName, string propValue, IDataSourceInstance dsInstance, long detectionTime)
                : base(propName, propValue, AContentChangeEvent.getAdditionChangeEvent(detectionTime, new PropertyContent(dsInstance, propName, propValue)))
            {
            }
        }

        private class AgentPropertyModifyEvent : AAgentBasicEvent
        {
            /// <summary>
            /// Built the same way as the addition event, but it wraps a modification change event.
            /// </summary>
            public AgentPropertyModifyEvent(string propName, string propValue, IDataSourceInstance dsInstance, long detectionTime)
                : base(propName, propValue, AContentChangeEvent.getModificationChangeEvent(detectionTime, new PropertyContent(dsInstance, propName, propValue)))
            {
            }
        }

        private class AgentPropertyDeleteEvent : AAgentBasicDeletionEvent
        {
            /// <summary>
            /// Instead of a PropertyContent object, the deletion change event gets the instance,
            /// the name, a null value and the PropertyContent type.
            /// </summary>
            public AgentPropertyDeleteEvent(string propName, IDataSourceInstance dsInstance, long detectionTime)
                : base(propName, AContentChangeEvent.getDeletionChangeEvent(detectionTime, dsInstance, propName, null, typeof(PropertyContent)))
            {
            }
        }
    }
}
