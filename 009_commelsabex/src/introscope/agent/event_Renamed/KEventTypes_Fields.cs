/*
 * Fixed names for the kinds of runtime events the agent tracks: object creation, constructor
 * completion, instance and static field assignment, application start, and exceptions thrown and
 * caught.
 */
namespace com.melsabex.introscope.agent.event_Renamed
{
    /// <summary>
    /// Holds only static values and has no instance state.
    /// </summary>
    public struct KEventTypes_Fields
    {
        public static readonly string kObjectCreatedEventType = "Object_Created";
        public static readonly string kConstructorCompletedEventType = "Constructor_Completed";
        public static readonly string kInstanceFieldAssignmentEventType = "Instance_Field_Assignment";
        public static readonly string kStaticFieldAssignmentEventType = "Static_Field_Assignment";
        public static readonly string kApplicationStartedEventType = "Application_Started";
        public static readonly string kExceptionThrownEventType = "Exception_Thrown";
        public static readonly string kExceptionCaughtEventType = "Exception_Caught";
    }
}
