/*
 * Registers message services, and gives those whose registration asks for the agent name a derived
 * name built from the host, process and actual agent name. Such a registration goes to the base
 * registry under the derived name. The caller gets back a wrapper reference that keeps the
 * original registration and sits in a list. When the agent name changes, each listed wrapper drops
 * its base registration and registers again under a freshly built name. Connection up and down
 * events are passed to the base registry, which gets the connected server's post office.
 */
using System;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.isengard.container;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.connection
{
	/// <summary> Specialization of MessageServiceRegistry that can prefix service names with the agent's full name.
	/// </summary>
	public class AgentMessageServiceRegistry:MessageServiceRegistry, IServerConnectionNotification, INameChangeListener
	{
		/// <summary>
		/// Supplies the client info and actual agent name used to build service names, and the
		/// connected server's post office on connectionUp.
		/// </summary>
		private IsengardServerConnectionManager fConnectionManager;
		/// <summary>
		/// Holds the wrappers for name-prefixed registrations so a name change can re-register
		/// them; entries leave only through removeAgentServiceReference.
		/// </summary>
		private ListGlue fAgentRegistrations = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
		
		public AgentMessageServiceRegistry(IModuleFeedbackChannel feedback, IsengardServerConnectionManager manager):base(feedback, null)
		{
			fConnectionManager = manager;
		}
		
		public override IMessageServiceReference addMessageServiceRegistration(MessageServiceRegistration registration)
		{
			lock (this)
			{
				// Only agent registrations with the prepend flag set are renamed; anything else,
				// including an agent registration with the flag clear, goes to the base registry
				// unchanged.
				if (registration is AgentMessageServiceRegistration)
				{
					AgentMessageServiceRegistration agentRegistration = (AgentMessageServiceRegistration) registration;
					if (agentRegistration.isPrependAgentNameToRelativeServiceName())
					{
						return addAgentMessageServiceRegistration(agentRegistration);
					}
				}
				return base.addMessageServiceRegistration(registration);
			}
		}
		
		private IMessageServiceReference addAgentMessageServiceRegistration(AgentMessageServiceRegistration registration)
		{
			lock (this)
			{
				// The base registry gets a copy under the derived name, while the wrapper keeps
				// the original so the name can be rebuilt later.
				MessageServiceRegistration namedRegistration = getNamedMessageServiceRegistration(registration);
				IMessageServiceReference registeredReference = base.addMessageServiceRegistration(namedRegistration);
				AgentMessageServiceReference newServiceReference = new AgentMessageServiceReference(this, registration, registeredReference);
				fAgentRegistrations.@add(newServiceReference);
				return newServiceReference;
			}
		}
		
		private MessageServiceRegistration getNamedMessageServiceRegistration(AgentMessageServiceRegistration registration)
		{
			System.String agentLevelName = getFullAgentName(fConnectionManager.getClientInfo());
			System.String agentServiceName = registration.getRelativeServiceName();
			// With host "h", process "p" and agent name "a", relative name "svc" gives
			// "h|p|a/svc", while a null or empty relative name gives just "h|p|a".
			if (agentServiceName == null || agentServiceName.Length == 0)
			{
				agentServiceName = agentLevelName;
			}
			else
			{
				agentServiceName = agentLevelName + "/" + agentServiceName;
			}
			com.melsabex.isengard.container.MessageServiceRegistration newRegistration = new com.melsabex.isengard.container.MessageServiceRegistration(registration.getHandler(), registration.getInterfaceClass(), agentServiceName, registration.getSecurityGroups(), registration.isGrouped());
			// The hub-prefix flag is copied separately because the constructor call above does not
			// carry it.
			newRegistration.setPrependHubNameToRelativeServiceName(registration.isPrependHubNameToRelativeServiceName());
			return newRegistration;
		}
		
		private System.String getFullAgentName(ClientInfo clientInfo)
		{
			return System.String.Format("{0}|{1}|{2}", new object[] {clientInfo.getHostName(), clientInfo.getProcessName(), fConnectionManager.getActualAgentName()});
		}
		
		public class AgentMessageServiceReference : IMessageServiceReference
		{
			private void  InitBlock(AgentMessageServiceRegistry enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AgentMessageServiceRegistry enclosingInstance;
			public AgentMessageServiceRegistry Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal IMessageServiceReference fActualServiceReference;
			internal AgentMessageServiceRegistration fOriginalServiceRegistration;
			
			public AgentMessageServiceReference(AgentMessageServiceRegistry enclosingInstance, AgentMessageServiceRegistration originalServiceRegistration, IMessageServiceReference actualServiceReference)
			{
				InitBlock(enclosingInstance);
				fOriginalServiceRegistration = originalServiceRegistration;
				fActualServiceReference = actualServiceReference;
			}
			
			public virtual void  unregister()
			{
				// Leaving the registry's list first keeps a later name change from registering
				// this reference again.
				Enclosing_Instance.removeAgentServiceReference(this);
				unregisterActualReference();
			}
			
			internal virtual void  unregisterActualReference()
			{
				// Null after a first unregister, so repeat calls do nothing.
				if (fActualServiceReference != null)
				{
					fActualServiceReference.unregister();
					fActualServiceReference = null;
				}
			}
		}

		#region IServerConnectionNotification Members
		public virtual void  connectionDown()
		{
			noticeDisconnected();
		}
		
		public virtual void  connectionUp()
		{
			noticeConnected(fConnectionManager.getConnectedServer().getPostOffice());
		}
		#endregion

		#region INameChangeListener Members
		public virtual void INameChangeListener_nameChanged(System.String newName)
		{
			lock (this)
			{
				IteratorGlue iter = fAgentRegistrations.iterator();
				while (iter.hasNext())
				{
					AgentMessageServiceReference registration = (AgentMessageServiceReference) iter.next();
					// The old name is dropped before the new one is registered; if that
					// registration throws, the error only reaches debug feedback and the reference
					// is left with a null actual reference.
					registration.unregisterActualReference();
					com.melsabex.isengard.container.MessageServiceRegistration namedRegistration = getNamedMessageServiceRegistration(registration.fOriginalServiceRegistration);
					try
					{
						registration.fActualServiceReference = base.addMessageServiceRegistration(namedRegistration);
					}
					catch (System.Exception e)
					{
						getModuleFeedback().debug(e);
					}
				}
			}
		}
		#endregion

		public virtual bool removeAgentServiceReference(AgentMessageServiceReference reference)
		{
			lock (this)
			{
				return fAgentRegistrations.@remove(reference);
			}
		}
	}
}
