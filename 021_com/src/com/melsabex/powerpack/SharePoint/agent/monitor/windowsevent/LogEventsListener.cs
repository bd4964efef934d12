/*
 * Watches one server's Application event log over WMI and hands each arriving event to the shared
 * WindowsEventMessageProcessor. A WQL query is built once by the static constructor from the event
 * types enabled in SPProperties and the sources in SPEventsList, and every instance reuses it.
 * DoRegisteration starts a ManagementEventWatcher on the server's root\cimv2 namespace and retries
 * until it succeeds. OnStop re-registers on a pool thread unless DoDeRegisteration set
 * deRegistrationFlag first.
 */
using System;
using System.Text;
using Microsoft.SharePoint;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using com.melsabex.introscope.agent;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.discovery;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.powerpack.SharePoint.agent.monitor.farmservices;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.windowsevent
{
	internal sealed class LogEventsListener
	{
		private static Module module = new Module("LogEventsListener");
		
		/// <summary>
		/// Runs after the static field initializers, so the SELECTQUERY = null initializer below
		/// does not erase the built query.
		/// </summary>
		static LogEventsListener()
		{
			PrepareSelectQuery();
		}
		
		private static string SELECTQUERY = null;
		
		private static object lok = new Object();
		
		/// <summary>
		/// Debug entry point: registers against the first argument or a default host, then sleeps
		/// 300000 ms to keep the process alive while events arrive on other threads.
		/// </summary>
		public static void Main1(string[] args)
		{
			System.Console.WriteLine("Debug: ");
			
			string server = (args != null && args.Length > 0) ? args[0] : "server01.example";
			
			LogEventsListener listener = new LogEventsListener(server);
			listener.DoRegisteration();
			
			System.Threading.Thread.Sleep(300000);
		}
		private string server = "";
		/// <summary>
		/// Set only by DoDeRegisteration and cleared on each successful registration; OnStop reads
		/// it to tell a requested stop from an unexpected one.
		/// </summary>
		private bool deRegistrationFlag = false;
		private ManagementEventWatcher m_EventLogChangesWatcher = null;
		private static FarmDetails fd = FarmDetails.GetInstance();
		
		/// <param name="server">Server Name</param>
		public LogEventsListener(string server)
		{
			this.server = server;
			eventProcessor = WindowsEventMessageProcessor.GetInstance();
		}
		
		private static WindowsEventMessageProcessor eventProcessor = null;
		
		public void DoRegisterationInThread(Object obj)
		{
			DoRegisteration();
		}
		
		/// <summary>
		/// Blocks until registration succeeds, so it only returns true; each failure sleeps
		/// EVENTS_REGISTER_POLL_INTERVAL_IN_EXCEPTION ms before retrying.
		/// </summary>
		public bool DoRegisteration()
		{
			string wmiConnect = "\\\\" + server + "\\root\\cimv2";
			bool done = false;
			int eventRegisterationCounter = 0;
			
			while(!done)
			{
				try {
					IntroscopeLog.Logger.debug(module, "Registering for Events to server " + server);
					ConnectionOptions Conn = new ConnectionOptions();
					ManagementScope wmiNamespace = new ManagementScope(wmiConnect, new ConnectionOptions());
					wmiNamespace.Connect();
					
					m_EventLogChangesWatcher = new ManagementEventWatcher(SELECTQUERY);
					
					m_EventLogChangesWatcher.Scope = wmiNamespace;
					
					m_EventLogChangesWatcher.EventArrived += new
						EventArrivedEventHandler(Arrived);
					
					m_EventLogChangesWatcher.Stopped += new StoppedEventHandler(OnStop);
					
					m_EventLogChangesWatcher.Start();
					
					IntroscopeLog.Logger.info(module, "Registered successfully for application events to server " + server);
					done = true;
					deRegistrationFlag = false;
				} catch(Exception x)
				{
					eventRegisterationCounter++;
					// Throttles error logging: attempts 1 to 9 are logged, then only attempts 31,
					// 61, 91 and so on, where counter % 30 == 1.
					if(eventRegisterationCounter < 10 || eventRegisterationCounter % 30 ==1)
						IntroscopeLog.Logger.error(module, eventRegisterationCounter + ". Application windows event listener got error for server " + server + ". Will try to register for Events to server " + server + " in " + SPMonitorConstants.EVENTS_REGISTER_POLL_INTERVAL_IN_EXCEPTION + " ms.");
					Thread.Sleep(SPMonitorConstants.EVENTS_REGISTER_POLL_INTERVAL_IN_EXCEPTION);
				}
			}
			return done;
		}
		
		public void Arrived(object sender, EventArrivedEventArgs e)
		{
			if(IntroscopeLog.Logger.isDebugEnabled()) IntroscopeLog.Logger.debug(module, "In events Arrived method() for server: " + server);
			eventProcessor.Add(server, e);
		}
		
		public void OnStop(object sender, StoppedEventArgs e)
		{
			if(IntroscopeLog.Logger.isDebugEnabled()) IntroscopeLog.Logger.debug(module, "Event listner for server " + server + " stopped");
			if(!deRegistrationFlag)
			{
				if(IntroscopeLog.Logger.isDebugEnabled())
					IntroscopeLog.Logger.debug(module, "Onstop (i.e. deregisteration) for " + server + " is not done by some other process. So try registering again after " + SPMonitorConstants.EVENTS_REGISTER_POLL_INTERVAL_IN_EXCEPTION + " ms.");
				Thread.Sleep(SPMonitorConstants.EVENTS_REGISTER_POLL_INTERVAL_IN_EXCEPTION);
				try {
					// Registration is queued on a pool thread because DoRegisteration may loop for
					// a long time; if queuing fails the error is swallowed and the server stays
					// unwatched.
					ThreadPool.QueueUserWorkItem(new WaitCallback(DoRegisterationInThread));
				}catch(Exception)
				{} //ignore silently: to take care of thread pool overflows!
			}
		}
		
		/// <summary>
		/// The flag is set before Stop so the OnStop call that Stop raises sees a deliberate stop
		/// and does not re-register. If no watcher was ever created, Stop throws, the error is
		/// logged and false is returned.
		/// </summary>
		public bool DoDeRegisteration()
		{
			try
			{
				deRegistrationFlag = true;
				m_EventLogChangesWatcher.Stop();
				return true;
			} catch(Exception x)
			{
				IntroscopeLog.Logger.error(module, "DeRegisteration of event listner was not smooth", x);
				return false;
			}
		}
		
		/// <summary>
		/// Escapes a value for a single-quoted WQL literal. Backslashes are doubled first;
		/// otherwise the backslash added before each quote would be doubled too. For example, a'b\c
		/// becomes a\'b\\c. Null is returned unchanged.
		/// </summary>
		private static string EscapeWqlString(string value)
		{
			if(value == null) return value;
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}
		
		/// <summary>
		/// Starts from a query for creation events of Win32_NTLogEvent instances in the Application
		/// log, then appends the source filter and the type filter, each after "and". A filter is
		/// left out when nothing feeds it, which admits all types or all sources.
		/// </summary>
		private static string PrepareSelectQuery()
		{
			StringBuilder sbQuery = new StringBuilder("SELECT * FROM __InstanceCreationEvent WHERE TargetInstance ISA  'Win32_NTLogEvent' and TargetInstance.LogFile = 'Application'");
			
			StringBuilder sbFilterBasedOnEventType = null;
			
			/*
			*Change SELECTQUERY based on Log Levels specified in SP Properties
			*/
			SPProperties spProp = SPProperties.GetInstance();
			if("true".Equals(spProp.MONITOR_EVENT_ERROR_VALUE) || "true".Equals(spProp.MONITOR_EVENT_WARNING_VALUE) || "true".Equals(spProp.MONITOR_EVENT_INFO_VALUE))
			{
				sbFilterBasedOnEventType = new StringBuilder(" (");
				// Each type clause gets a leading "or" only when an earlier type was enabled; with
				// warning and info on and error off, the filter is ( TargetInstance.EVENTTYPE = 2
				// or TargetInstance.EVENTTYPE = 3).
				if("true".Equals(spProp.MONITOR_EVENT_ERROR_VALUE))
				{
					sbFilterBasedOnEventType.Append(" TargetInstance.EVENTTYPE = 1");
				}
				if("true".Equals(spProp.MONITOR_EVENT_WARNING_VALUE))
				{
					if("true".Equals(spProp.MONITOR_EVENT_ERROR_VALUE))
					{
						sbFilterBasedOnEventType.Append(" or TargetInstance.EVENTTYPE = 2");
					} else
					{
						sbFilterBasedOnEventType.Append(" TargetInstance.EVENTTYPE = 2");
					}
				}
				if("true".Equals(spProp.MONITOR_EVENT_INFO_VALUE))
				{
					if("true".Equals(spProp.MONITOR_EVENT_ERROR_VALUE) || "true".Equals(spProp.MONITOR_EVENT_WARNING_VALUE))
					{
						sbFilterBasedOnEventType.Append(" or TargetInstance.EVENTTYPE = 3");
					} else
					{
						sbFilterBasedOnEventType.Append(" TargetInstance.EVENTTYPE = 3");
					}
				}
				sbFilterBasedOnEventType.Append(")");
			}
			
			/*
			*Change SELECTQUERY based on Event Sources specified in shepherd-events-list file
			*/
			StringBuilder sbFilterBasedonEventSources = null;
			SPEventsList eventsList = SPEventsList.GetInstance();
			System.Collections.Generic.List<string> eventSources = (eventsList != null) ? eventsList.GetEventSources() : null;
			if(eventSources != null && eventSources.Count > 0)
			{
				sbFilterBasedonEventSources = new StringBuilder("(");
				string item = null;
				// Every source but the last gets a trailing "or", so the last is appended
				// separately; sources A and B give ( TargetInstance.SourceName = 'A' or
				// TargetInstance.SourceName = 'B' ).
				for(int i = 0; i < eventSources.Count - 1; i++)
				{
					item = (string)eventSources[i];
					sbFilterBasedonEventSources.Append(" TargetInstance.SourceName = '").Append(EscapeWqlString(item)).Append("'").Append(" or");
				}
				item = (string)eventSources[eventSources.Count - 1];
				sbFilterBasedonEventSources.Append(" TargetInstance.SourceName = '").Append(EscapeWqlString(item)).Append("'");
				sbFilterBasedonEventSources.Append(" )");
			}
			if(sbFilterBasedonEventSources != null) sbQuery = sbQuery.Append(" and ").Append(sbFilterBasedonEventSources);
			if(sbFilterBasedOnEventType != null) sbQuery = sbQuery.Append(" and ").Append(sbFilterBasedOnEventType);
			
			
			SELECTQUERY = sbQuery.ToString();
			return SELECTQUERY;
		}
	}
}
