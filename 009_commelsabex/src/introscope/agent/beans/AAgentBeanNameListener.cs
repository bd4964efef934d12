using System;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.beans
{
	/// <summary>
	/// Keeps a remote bean's service registered under the agent's current name: each new name
	/// drops the registration under the old one and registers "host|process|new name".
	/// </summary>
	public abstract class AAgentBeanNameListener : INameChangeListener
	{
		private AAgentRemoteBean fBean;
		private Type fServiceClass;
		private string fQualifiedAgentName;

		protected AAgentBeanNameListener(AAgentRemoteBean bean, Type serviceClass)
		{
			fBean = bean;
			fServiceClass = serviceClass;
		}

		public abstract void INameChangeListener_nameChanged(string newName);

		/// <summary>A failed registration is logged; the next name change tries again from scratch.</summary>
		protected internal virtual void executeOnNameChanged(string newName)
		{
			IAgent agent = fBean.getAgent();
			lock (this)
			{
				try
				{
					if (fQualifiedAgentName != null)
					{
						fBean.unregisterService(fServiceClass, fQualifiedAgentName);
					}
					string[] hostProcessAgent = agent.IAgent_getHostProcessAgentTriplet();
					fQualifiedAgentName = hostProcessAgent[0] + "|" + hostProcessAgent[1] + "|" + newName;
					if (agent.IAgent_getModuleFeedback().isVerboseEnabled())
					{
						agent.IAgent_getModuleFeedback().verbose("Registering " + fServiceClass.FullName + " for new agent name : " + fQualifiedAgentName);
					}
					fBean.registerService(fServiceClass, fQualifiedAgentName);
				}
				catch (Exception e)
				{
					agent.IAgent_getModuleFeedback().error("Failed to re-register " + fServiceClass.FullName + " on Agent name change event.");
					agent.IAgent_getModuleFeedback().debug(e);
					fQualifiedAgentName = null;
				}
			}
		}
	}
}
