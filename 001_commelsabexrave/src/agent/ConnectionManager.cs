using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.connection;
using com.melsabex.isengard.container;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.rave.server.api;
using com.melsabex.util.feedback;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.rave.agent
{
	/// <summary>
	/// Ties the ChangeDetector agent to the agent's Isengard server connection: on every
	/// connection it registers the RaveAgentBean (the IRaveAgentService of this agent) with the
	/// server, and it looks up the server's IWatchedAgent service for this agent through the
	/// server's IAgentServiceLocator. The watched agent is kept until the connection goes down
	/// or a new one comes up; one held from before is then stale.
	/// </summary>
	internal class ConnectionManager : IServerConnectionNotification, IConnectionUpListener
	{
		private RaveAgent fRaveAgent;
		private IAgent fAgent;
		private IModuleFeedbackChannel fFeedback;
		private IWatchedAgent fWatchedAgent;
		private long fLastLookupFailure;
		private bool fDestroyed;
		
		/// <summary>
		/// Registers with the agent's Isengard connection; when it is already up, the bean is
		/// registered at once.
		/// </summary>
		internal ConnectionManager(RaveAgent raveAgent, IAgent agent, IModuleFeedbackChannel feedback)
		{
			fRaveAgent = raveAgent;
			fAgent = agent;
			fFeedback = feedback;
			IsengardServerConnectionManager connection = agent.IAgent_getIsengardServerConnection();
			if (connection != null)
			{
				connection.addConnectionObserver(this);
			}
		}
		
		/// <summary>
		/// Waits until the agent's Isengard connection is up, checking waitCount times,
		/// waitTimeInSec seconds apart. Gives up with a warning: the connection manager then
		/// registers when the connection comes up later.
		/// </summary>
		internal static void  waitIsengardReady(IAgent agent, IModuleFeedbackChannel feedback, int waitTimeInSec, int waitCount)
		{
			for (int i = 0; i < waitCount; i++)
			{
				IsengardServerConnectionManager connection = agent.IAgent_getIsengardServerConnection();
				if (connection != null && connection.isConnected())
				{
					return ;
				}
				feedback.info("Waiting " + waitTimeInSec + " seconds for the server connection (" + (i + 1) + " of " + waitCount + ")");
				try
				{
					ThreadGlue.sleep(waitTimeInSec * 1000L);
				}
				catch (System.Threading.ThreadInterruptedException)
				{
					return ;
				}
			}
			feedback.warn("Server connection is not up; ChangeDetector starts without it and sends once it connects.");
		}
		
		/// <summary> Registers the RaveAgentBean with the connected server.</summary>
		public virtual void  connectionUp(ConnectedServer srvConn)
		{
			lock (this)
			{
				fWatchedAgent = null;
				if (fDestroyed || srvConn == null)
				{
					return ;
				}
				try
				{
					srvConn.addBean(typeof(RaveAgentBean), new AgentBeanParamContainer(fRaveAgent));
				}
				catch (System.Exception e)
				{
					fFeedback.error("Failed registering ChangeDetector agent service with the server", e);
				}
			}
		}
		
		/// <summary>IServerConnectionNotification: the connection came up.</summary>
		public virtual void  connectionUp()
		{
			connectionUp(fAgent.IAgent_getIsengardServerConnection().getConnectedServer());
		}
		
		/// <summary>IServerConnectionNotification: the connection went down; the watched agent
		/// held so far is stale.</summary>
		public virtual void  connectionDown()
		{
			lock (this)
			{
				fWatchedAgent = null;
			}
		}
		
		/// <summary>
		/// Returns the server's IWatchedAgent service for this agent, looked up once per
		/// connection, or null while there is no connection or the lookup failed less than
		/// waitTimeBetweenReconnectInSec ago.
		/// </summary>
		internal virtual IWatchedAgent getWatchedAgentBean()
		{
			lock (this)
			{
				if (fWatchedAgent != null || fDestroyed)
				{
					return fWatchedAgent;
				}
				IsengardServerConnectionManager connection = fAgent.IAgent_getIsengardServerConnection();
				PostOffice po = connection == null ? null : connection.getPostOffice();
				if (po == null)
				{
					return null;
				}
				if (SystemGlue.currentTimeMillis() - fLastLookupFailure < fRaveAgent.getRaveConfig().getWaitTimeBetweenConnectsInSec() * 1000L)
				{
					return null;
				}
				try
				{
					IAgentServiceLocator locator = (IAgentServiceLocator) MessageServiceFactory.getService(po, typeof(IAgentServiceLocator));
					System.String serviceName = locator.getAgentServiceName(fRaveAgent.getName());
					fWatchedAgent = (IWatchedAgent) MessageServiceFactory.getService(po, typeof(IWatchedAgent), serviceName);
				}
				catch (System.Exception e)
				{
					fLastLookupFailure = SystemGlue.currentTimeMillis();
					fFeedback.warn("Failed looking up the ChangeDetector service of the server: " + e.Message);
					fFeedback.debug(e);
				}
				return fWatchedAgent;
			}
		}
		
		/// <summary>True when the given watched agent is not the one of the current connection.</summary>
		internal virtual bool staleWatchedAgentBean(IWatchedAgent watchedAgent)
		{
			lock (this)
			{
				return watchedAgent != fWatchedAgent;
			}
		}
		
		/// <summary> Stops listening to the connection.</summary>
		internal virtual void  destroy()
		{
			lock (this)
			{
				fDestroyed = true;
				fWatchedAgent = null;
				IsengardServerConnectionManager connection = fAgent.IAgent_getIsengardServerConnection();
				if (connection != null)
				{
					connection.removeConnectionObserver(this);
				}
			}
		}
	}
}
