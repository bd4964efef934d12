/*
 * Remote service object through which the server starts and stops business-recording sessions.
 * Each call is passed to the agent's recording administrator, which is reached by casting the
 * agent to EnterpriseAgent. The bean names IAgentBizRecordingService as its service type and
 * supplies a name-change listener that passes each new name to executeOnNameChanged.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.spec.agent.beans.bizrecording;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util;
using com.melsabex.introscope.spec.agent;

namespace com.melsabex.introscope.agent.bizrecording
{
	
	public class BizRecordingServiceBean : AAgentRemoteBean, IAgentBizRecordingService, IMessageService
	{
		/// <summary>
		/// The timeout is text; the administrator parses it, falls back to one minute when it isn't
		/// an integer, and ignores a session id it already holds.
		/// </summary>
		virtual public void  startRecording(string sessionId, string ipFilter, string languageFilter, string timeout, EMBizRecordingCallbackWrapper callback)
		{
			((EnterpriseAgent) getAgent()).getBizRecordingAdministrator().addBizRecordingSession(sessionId, ipFilter, languageFilter, timeout, callback);
		}
		
		virtual public void  stopRecording(string sessionId)
		{
			((EnterpriseAgent) getAgent()).getBizRecordingAdministrator().removeBizRecordingSession(sessionId);
		}
		
		protected internal override System.Type getServiceClass()
		{
			return typeof(IAgentBizRecordingService);
		}
		
		protected internal override INameChangeListener createChangeListener()
		{
			// The same bean is passed twice: once as the enclosing instance and once as the bean
			// argument for the base listener.
			return new AnonymousClassAAgentBeanNameListener(this, this, getServiceClass());
		}
		private class AnonymousClassAAgentBeanNameListener : AAgentBeanNameListener
		{
			private BizRecordingServiceBean enclosingInstance;
			private void  InitBlock(BizRecordingServiceBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public BizRecordingServiceBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal AnonymousClassAAgentBeanNameListener(BizRecordingServiceBean enclosingInstance, AAgentRemoteBean Param1, System.Type Param2) : base(Param1, Param2)
			{
				InitBlock(enclosingInstance);
			}
			public override void  INameChangeListener_nameChanged(string newName)
			{
				executeOnNameChanged(newName);
			}
		}
	}
}
