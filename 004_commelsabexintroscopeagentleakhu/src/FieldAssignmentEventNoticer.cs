using com.melsabex.introscope.agent.event_Renamed;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// This class should perform as quickly as possible, since it is called synchronously within a field assignment.
    /// </summary>
    public sealed class FieldAssignmentEventNoticer : ALeakHunterEventNoticer {
        /// <summary>
        /// Creates the new instance.
        /// </summary>
        public FieldAssignmentEventNoticer(IAgent agent) : base(agent) {
        }

        /// <summary>
        /// This implements <see cref="IEventNoticer.IEventNoticer_noticeEvent"/> so that it is useful for tracking assignments
        /// of collection types to instance or static fields.
        /// <para/>
        /// Returns silently if LeakHunter is currently disabled.
        /// </summary>
        public override void IEventNoticer_noticeEvent(string probeClassName, 
         string probeMethodName, 
         string probeMethodDescriptor, 
         string eventType, 
         object eventSpecificReference, 
         string eventSpecificData, 
         string eventSpecificData2
        ) {
            Assertion.wilyAssert(KEventTypes_Fields.kInstanceFieldAssignmentEventType != null);
            Assertion.wilyAssert(KEventTypes_Fields.kStaticFieldAssignmentEventType != null);
            Assertion.wilyAssert(KEventTypes_Fields.kInstanceFieldAssignmentEventType.Length > 0);
            Assertion.wilyAssert(KEventTypes_Fields.kStaticFieldAssignmentEventType.Length > 0);
            // The event type is compared by reference, so only the exact shared constant strings
            // are accepted.
            if (ReferenceEquals(eventType, KEventTypes_Fields.kInstanceFieldAssignmentEventType) || ReferenceEquals(eventType, KEventTypes_Fields.kStaticFieldAssignmentEventType)) {
                // All three values are needed: the assigned object, the field name and the
                // declaring class.
                if ((eventSpecificReference != null) && (eventSpecificData != null) && (eventSpecificData2 != null)) {
                    ITrackedLeakReference item = findLeakReference(eventSpecificReference);
                    if (item != null) {
                        // The class name comes from the second data value and the field name from
                        // the first, matching the create(class, field) order.
                        item.ITrackedLeakReference_noticeFieldAssignment(eventSpecificData2, eventSpecificData);
                    }
                }
            }
        }
    }
}
