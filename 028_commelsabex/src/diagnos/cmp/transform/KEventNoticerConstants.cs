namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  An abstract class containing constants necessary for the GenericEventNoticer.
    ///  Any class that implements IIntroscopeEventNoticer should extend from this to provide
    ///  implementation specific parameters in the constants file for that implementation.
    /// </summary>
    public abstract class KEventNoticerConstants
    {
        public const string kNoticeEventMethodName = "ProbeBuilderEntryPoint_noticeEvent";
        /// <summary>
        /// This is a JVM-style descriptor: one Object followed by seven String parameters,
        /// returning void. Keep it in step with kNoticeEventMethodName.
        /// </summary>
        public const string kNoticeEventMethodDescriptor = "(Ljava/lang/Object;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";

        // event types
        public const string kObjectCreatedEventType = "Object_Created";
        /// <summary>
        /// These event names are plain strings, so any code comparing them must match them exactly.
        /// </summary>
        public const string kConstructorCompletedEventType = "Constructor_Completed";
        public const string kInstanceFieldAssignmentEventType = "Instance_Field_Assignment";
        public const string kStaticFieldAssignmentEventType = "Static_Field_Assignment";
        public const string kApplicationStartedEventType = "Application_Started";
        public const string kExceptionThrownEventType = "Exception_Thrown";
        public const string kExceptionCaughtEventType = "Exception_Caught";

        /// <summary>
        /// Being protected, this constructor can only run from a subclass.
        /// </summary>
        protected KEventNoticerConstants() { }
    }
}
