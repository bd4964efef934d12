/*
 * Keeps the agent's business-recording sessions in a map keyed by session id. The administrator is
 * created once per process, and only if the enabled property is true on the first call. The
 * constructor schedules a heartbeat behavior whose nested runnable waits for the server connection
 * manager, registers itself as a connection observer and then closes the behavior. On each
 * connection up the runnable adds the recording service bean to the connected server; on
 * connection down it drops every session. Sessions are added and removed by the service bean and
 * pruned for expiry when read by the servlet tracer; every access to the map locks the map itself.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.server.beans.bizrecording;
using com.melsabex.util.clock;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using System;

namespace com.melsabex.introscope.agent.bizrecording
{
	
	public class BizRecordingAdministrator
	{
		/// <summary>
		/// Used when the timeout text can't be parsed as an integer.
		/// </summary>
		private const long kDefaultTimeoutInMillis = 60000; // 1 minute

		private IAgent fAgent;
		/// <summary>
		/// Maps session id to session and is guarded by locking this map, including from the nested
		/// runnable.
		/// </summary>
		private HashMapGlue fSessions;
		
		static private volatile bool initialized = false;
		static private BizRecordingAdministrator instance;
		
		/// <summary>
		/// The flag is set before the property is read, so only the first call decides. If
		/// recording was disabled then, this and every later call returns null even if the property
		/// changes afterwards.
		/// </summary>
		public static BizRecordingAdministrator getBizRecordingAdministrator(IAgent agent)
		{
			lock (typeof(BizRecordingAdministrator))
			{
				if (!initialized)
				{
					initialized = true;
					BooleanConfigurationProperty configProp = new AnonymousClassBooleanConfigurationProperty("introscope.agent.bizRecording.enabled", BooleanGlue.kTrue, "Agent_BizRecording_Enabled", false, false, agent.IAgent_getModuleFeedback(), new Module("BizRecordingAdministrator"), agent.IAgent_getStringLocalizer());
					agent.IAgent_getConfigurationManager().add(configProp);
					bool enabled = ((BooleanGlue)configProp.getValue()).booleanValue();
					if (enabled) 
					{
						instance = new BizRecordingAdministrator(agent);
					}
				}
				return instance;
			}
		}
		private class AnonymousClassBooleanConfigurationProperty : BooleanConfigurationProperty
		{
			internal AnonymousClassBooleanConfigurationProperty(string Param1, BooleanGlue Param2, string Param3, bool Param4, bool Param5, IModuleFeedbackChannel Param6, Module Param7, IStringLocalizer Param8) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8)
			{
			}
		}
		
		private BizRecordingAdministrator(IAgent agent)
		{
			fAgent = agent;
			fSessions = new HashMapGlue();
			BizRecordingRegistrationRunnable tmpRunnable = new BizRecordingRegistrationRunnable(this);
			// Runs every 1000 ms, starting about 2000 ms from now; the returned handle is given to
			// the runnable so it can close its own behavior.
			IRegisteredBehavior tmpBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(tmpRunnable, "Register BizRecording Bean", true, 1000, SystemGlue.currentTimeMillis() + 2000);
			tmpRunnable.setBehavior(tmpBehavior);
		}
		
		public virtual IAgent getAgent()
		{
			return fAgent;
		}
		
		/// <summary>
		/// Drops sessions past creation time plus timeout, then returns a copy so callers can
		/// iterate without the lock. For example, a session created at 1000 with timeout 60000 is
		/// removed on the first call after time 61000.
		/// </summary>
		public virtual MapGlue getBizRecordingSessions()
		{
			MapGlue returnValue;
			long currentTime = SystemGlue.currentTimeMillis();
			lock (fSessions)
			{
				IteratorGlue entries = fSessions.entrySet().iterator();
				while (entries.hasNext())
				{
					MapEntryGlue tmpEntry = (MapEntryGlue) entries.next();
					BizRecordingSession tmpSession = (BizRecordingSession) tmpEntry.getValue();
					if (currentTime > tmpSession.getCreationTime() + tmpSession.getTimeout())
					{
						entries.remove();
					}
				}
				returnValue = (MapGlue) fSessions.Clone();
			}
			return returnValue;
		}
		
		/// <summary>
		/// The timeout is milliseconds as text: "5000" gives 5000 and "abc" gives the 60000
		/// default. If the id is already present, the existing session is kept and the new one is
		/// discarded.
		/// </summary>
		public virtual void addBizRecordingSession(string sessionId, string ipFilter, string languageFilter, string timeout, EMBizRecordingCallbackWrapper callback)
		{
			long tmpTimeout = kDefaultTimeoutInMillis;
			try 
			{
				tmpTimeout = IntegerGlue.parseInt(timeout);
			} 
			catch (System.FormatException)
			{
				// nothing to do, using default timeout
			}
			BizRecordingSession session = new BizRecordingSession(fAgent, sessionId, ipFilter, languageFilter, tmpTimeout, callback);
			lock (fSessions)
			{
				if (!fSessions.containsKey(sessionId)) 
				{
					fSessions.put(sessionId, session);
				}
			}
			fAgent.IAgent_getModuleFeedback().debug("BizRecording session " + sessionId + "(" + ipFilter + ", " + languageFilter + ") added");
		}
		
		public virtual void removeBizRecordingSession(string sessionId)
		{
			lock (fSessions)
			{
				fSessions.remove(sessionId);
			}
			fAgent.IAgent_getModuleFeedback().debug("BizRecording session " + sessionId + " removed");
		}

		/// <summary>
		/// Heartbeat task and connection observer in one object; fInitialized makes observer
		/// registration happen once.
		/// </summary>
		internal class BizRecordingRegistrationRunnable :  ITimestampedRunnable, IServerConnectionNotification
		{
			private void  InitBlock(BizRecordingAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizRecordingAdministrator enclosingInstance;
			public BizRecordingAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private IRegisteredBehavior fBehavior;
			private bool fInitialized;
			
			public BizRecordingRegistrationRunnable(BizRecordingAdministrator enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			
			public virtual void  ITimestampedRunnable_execute(long nowInMillis)
			{
				// Retries on each heartbeat until the agent has a connection manager; returning
				// early leaves the behavior open so it runs again.
				if (!fInitialized)
				{
					IsengardServerConnectionManager tmpConnection = Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection();
					if (tmpConnection == null)
						return ;
					tmpConnection.addConnectionObserver(this);
					fInitialized = true;
				}
				// Locked together with setBehavior because the handle is set only after
				// addBehavior returns. If the handle is still null here, the behavior stays open
				// and the next run tries again to close it.
				lock (this)
				{
					if (fBehavior != null)
					{
						fBehavior.close();
					}
				}
			}
			
			public virtual void  connectionUp()
			{
				try
				{
					IsengardServerConnectionManager tmpConnection = Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection();
					if (tmpConnection == null)
						return ;
					ConnectedServer tmpServer = tmpConnection.getConnectedServer();
					if (tmpServer == null)
						return ;
					// An activation failure is swallowed, so the bean stays absent until the next
					// connection up.
					tmpServer.addBean(typeof(BizRecordingServiceBean), Enclosing_Instance.fAgent);
				} 
				catch (com.melsabex.isengard.container.BeanActivationException)
				{
				}
			}
			
			public virtual void  connectionDown()
			{
				// Every session is discarded on disconnect and has to be added again after
				// reconnecting.
				lock (Enclosing_Instance.fSessions)
				{
					Enclosing_Instance.fSessions.clear();
				}
			}
			
			public virtual void  setBehavior(IRegisteredBehavior behavior)
			{
				lock (this)
				{
					fBehavior = behavior;
				}
			}
		}
	}
}
