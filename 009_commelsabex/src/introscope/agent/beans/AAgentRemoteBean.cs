using System;
using com.melsabex.isengard.container.beans;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.beans
{
	/// <summary>
	/// An isengard bean the agent offers to the server as a remote service. The agent is the
	/// bean's instance data. On activation the bean listens to the agent's negotiated name, so its
	/// listener can register the service under "host|process|agent name" each time that name
	/// changes.
	/// </summary>
	public abstract class AAgentRemoteBean : AIsengardBean
	{
		/// <summary>Groups allowed to call the agent's remote services.</summary>
		internal static readonly string[] kSecurityGroups = new string[]{"Workstation", "Server"};

		private IAgent fAgent;
		private INameChangeListener fChangeListener;

		public override void activate()
		{
			setAgent((IAgent) getBeanDescriptor().getInstanceData());
			fChangeListener = createChangeListener();
			getAgent().IAgent_addNegotiatedNameChangeListener(fChangeListener);
		}

		public override void passivate()
		{
			if (fChangeListener != null)
			{
				getAgent().IAgent_removeNegotiatedNameChangeListener(fChangeListener);
				fChangeListener = null;
			}
			base.passivate();
		}

		public virtual IAgent getAgent()
		{
			return fAgent;
		}

		public virtual void setAgent(IAgent agent)
		{
			fAgent = agent;
		}

		/// <summary>The remote interface this bean serves.</summary>
		protected internal abstract Type getServiceClass();

		/// <summary>The listener that moves the service registration to the agent's new name.</summary>
		protected internal abstract INameChangeListener createChangeListener();

		internal void registerService(Type serviceClass, string qualifiedAgentName)
		{
			createMessageService(serviceClass, qualifiedAgentName, kSecurityGroups);
		}

		internal void unregisterService(Type serviceClass, string qualifiedAgentName)
		{
			destroyMessageService(serviceClass, qualifiedAgentName);
		}
	}
}
