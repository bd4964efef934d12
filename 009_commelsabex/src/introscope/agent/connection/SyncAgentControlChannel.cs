/*
 * Message service that answers the server's synchronous control calls for the agent: a ping that
 * does nothing and a disconnect that is handed to the connection manager.
 */
using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
using InvalidIsengardInterface = com.melsabex.isengard.messageprimitives.InvalidIsengardInterface;
using MessageService = com.melsabex.isengard.messageprimitives.service.MessageService;
using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
using ISyncAgentControlChannel = com.melsabex.introscope.spec.server.beans.agent.ISyncAgentControlChannel;
using UnexpectedExceptionError = com.melsabex.util.exception.UnexpectedExceptionError;
namespace com.melsabex.introscope.agent.connection
{
	class SyncAgentControlChannel:MessageService, ISyncAgentControlChannel, IMessageService
	{
		private IsengardServerConnectionManager fConnectionManager;
		
		public SyncAgentControlChannel(IsengardServerConnectionManager connectionManager, com.melsabex.isengard.postoffice.PostOffice po):base(po)
		{
			// Registers this object as the handler for the ISyncAgentControlChannel interface; an
			// InvalidIsengardInterface is rethrown as UnexpectedExceptionError, so construction
			// fails.
			try
			{
				initialize(typeof(com.melsabex.introscope.spec.server.beans.agent.ISyncAgentControlChannel), this);
			}
			catch (com.melsabex.isengard.messageprimitives.InvalidIsengardInterface e)
			{
				throw new com.melsabex.util.exception.UnexpectedExceptionError(e);
			}
			fConnectionManager = connectionManager;
		}
		
		public virtual void  ping()
		{
			//don't print out a message because it floods the log
			//when it's happening okay
		}
		
		/// <summary>
		/// Forwards to the connection manager given at construction.
		/// </summary>
		public virtual void  disconnect()
		{
			fConnectionManager.disconnect();
		}
	}
}
