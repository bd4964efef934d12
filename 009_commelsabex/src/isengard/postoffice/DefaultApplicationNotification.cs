using System;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;

namespace com.melsabex.isengard.postoffice
{
		
		
	/// <summary> Default notification for application to reboot itself</summary>
	/// <since>
	/// 3.4.1
	/// </since>
	public class DefaultApplicationNotification:IApplicationNotification
	{
		/// <summary> A loggable representation of this Notification. </summary>
		private IModuleFeedbackChannel fFeedback;
		
		/// <summary> Creates and initializes instance of DefaultApplicationNotification</summary>
		/// <param name="feedback">loggable representation of this Notification.
		/// 
		/// </param>
		public DefaultApplicationNotification(IModuleFeedbackChannel feedback)
		{
			fFeedback = feedback;
		}
		
		/// <summary>(Non-Javadoc)
		/// </summary>
		/// <seealso cref="">IApplicationNotification.reportUnrecoverableException(Throwable) </seealso>
		public virtual void  reportUnrecoverableException(System.Exception t)
		{
			// An unrecoverable exception is only logged here at error level; nothing is done to
			// stop or restart the application.
			getFeedbackChannel().error("Application unrecoverable exception reported: ", t);
		}
		
		/// <summary>(Non-Javadoc)
		/// </summary>
		/// <seealso cref="">IApplicationNotification.shutdownServer() </seealso>
		public virtual void  shutdownServer()
		{
			// Shutdown is only logged as an error here; the server is not stopped by this class.
			getFeedbackChannel().error("Application should restart...");
		}
		
		/// <summary> Returns the internal, loggable representation of this Notification.
		/// 
		/// </summary>
		/// <returns> A loggable representation of this Notification.
		/// </returns>
		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}
	}
}
