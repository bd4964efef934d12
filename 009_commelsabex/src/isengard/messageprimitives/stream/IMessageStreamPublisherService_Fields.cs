namespace com.melsabex.isengard.messageprimitives.stream
{
	
	using System;
	
	/// <summary> The MessageStreamPublisherService interface defines
	/// methods required for the selection and subscription process to
	/// a streaming message publisher.  This interface must be 
	/// "explicitly" implemented by all interface which wish to be 
	/// providers for MessageStream services, unless a 
	/// IMessageStreamPublisherFactory is used to instantiate them, 
	/// in which case it is created dynamically for the specific
	/// interface.
	/// </summary>	
    public struct IMessageStreamPublisherService_Fields
    {
        /// <value>Version for MessageStreamPublisher</value>
        public static readonly int kInterfaceVersion = 1;
    }
}
