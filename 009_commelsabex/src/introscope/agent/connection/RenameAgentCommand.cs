/*
 * Queued command that, when handled, logs a localized notice of an agent name change and asks the
 * agent bridge to apply the requested name for this client.
 */
using System;
using IAgentBridgeService = com.melsabex.introscope.spec.server.beans.agent.IAgentBridgeService;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
namespace com.melsabex.introscope.agent.connection
{
	class RenameAgentCommand : IAgentCommand
	{
		private com.melsabex.introscope.spec.server.beans.agent.IAgentBridgeService fAgentBridge;
		private System.String fActualAgentName;
		private System.String fRequestedAgentName;
		private ClientInfo fClientInfo;
		private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		private com.melsabex.util.text.IStringLocalizer fLocalizer;
		
		public RenameAgentCommand(com.melsabex.introscope.spec.server.beans.agent.IAgentBridgeService agentBridge, System.String requestedAgentName, System.String actualAgentName, ClientInfo clientInfo, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer)
		{
			this.fAgentBridge = agentBridge;
			this.fRequestedAgentName = requestedAgentName;
			this.fActualAgentName = actualAgentName;
			this.fClientInfo = clientInfo;
			this.fFeedback = feedback;
			this.fLocalizer = localizer;
		}
		
		/// <summary>
		/// The message receives the current name first and the requested name second. The bridge
		/// call identifies the client by host name, process name and the cloned-agent flag, all
		/// taken from the ClientInfo captured at construction.
		/// </summary>
		public virtual void  handleAgentCommand()
		{
			fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_Request_Agent_Name_Change_Message", fActualAgentName, fRequestedAgentName));
			fAgentBridge.handleClientNameChanged(fClientInfo.getHostName(), fClientInfo.getProcessName(), fRequestedAgentName, fClientInfo.isClonedAgent());
		}
	}
}
