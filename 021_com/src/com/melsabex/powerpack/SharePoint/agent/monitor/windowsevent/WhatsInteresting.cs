/*
 * Turns one Windows event into a transaction component and queues it to the agent. Post fills a
 * parameter map with the source, the computer with its event id, and the message. It maps the
 * event type to a Red, Yellow or Green resource and uses the generation time as a start time with
 * zero duration.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.powerpack.SharePoint.agent.monitor.farmservices;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.windowsevent
{
	public sealed class WhatsInteresting
	{
		private static DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);
		private static string RESOURCE_RED = "Red";
		private static string RESOURCE_YELLOW = "Yellow";
		private static string RESOURCE_GREEN = "Green";
		private static long EVENT_DURATION = 0;
		
		private static Module module = new Module("WhatsInteresting");
		public WhatsInteresting()
		{
		}
		
		public static void Post(string source, string eventId, DateTime timeGenerated, string eventType, string server, string message, string entryComputerFromWhereGenerated)
		{
			HashMapGlue transparams = new HashMapGlue();
			transparams.put("Trace Type", "WhatsInteresting");
			IntroscopeLog.Logger.debug(module, "Event ID: " + eventId);
			IntroscopeLog.Logger.debug(module, "TimeStamp: " + timeGenerated.ToString());
			IntroscopeLog.Logger.debug(module, "State: {" + eventType);
			IntroscopeLog.Logger.debug(module, "Application: " + source);
			IntroscopeLog.Logger.debug(module, "Isolated to: {" + entryComputerFromWhereGenerated);
			IntroscopeLog.Logger.debug(module, "What's Interesting: " + message);
			
			string componentName = entryComputerFromWhereGenerated + "(event id =" + eventId +")";
			transparams.put("Application", source);
			transparams.put("Isolated To", componentName);
			transparams.put("Message", message);
			
			TransactionComponentData tcData = new TransactionComponentData(GetResource(eventType), GetStartTime(timeGenerated), EVENT_DURATION, transparams);
			AddEvent(tcData);
		}
		
		/// <summary>
		/// Only the exact strings Error and Warning map to Red and Yellow; anything else, including
		/// Information, is Green.
		/// </summary>
		private static string GetResource(string eventType)
		{
			if(eventType.Equals("Error")) {
				return RESOURCE_RED;
			} else if(eventType.Equals("Warning"))
			{
				return RESOURCE_YELLOW;
			}
			else return RESOURCE_GREEN;
		}
		
		private static void AddEvent(TransactionComponentData tcData)
		{
			// When the agent is unavailable the event is dropped without logging.
			try
			{
				AgentShim.getAgent().IAgent_queueEvent(tcData);
			}catch (AgentNotAvailableException){ } 
		}
		
		/// <summary>
		/// Returns milliseconds since baseTime, the Unix epoch, so a time one second after it gives
		/// 1000. A DateTime of Unspecified kind, such as the one built by
		/// WindowsEventMessageProcessor, is treated as local time by ToUniversalTime.
		/// </summary>
		private static long GetStartTime(DateTime time)
		{
			DateTime convertedTime = time.ToUniversalTime();
			System.TimeSpan span = (convertedTime - baseTime);
			return (span.Ticks/TimeSpan.TicksPerMillisecond);
		}
	}
}
