/*
 * Collects WMI event-log events from every listener into one queue and handles them on a single
 * background thread, one at a time. Add enqueues under a lock on eventsQueue and pulses the
 * consumer. StartProcess waits while the queue is empty, then copies and clears it under that lock
 * and processes the copy outside it, so producers are not blocked. For Error, Warning and
 * Information events, ProcessEventMessage sends a per-server interval counter metric and posts the
 * event through WhatsInteresting.
 */
using System;
using System.Threading;
using System.ServiceProcess;
using Microsoft.SharePoint;
using System.Collections;
using System.Management;
using System.Collections.Generic;
using System.Text;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.powerpack.SharePoint.agent.monitor.discovery;
using com.melsabex.powerpack.SharePoint.agent.monitor.farmservices;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.windowsevent
{
	
	
	/// <summary>
	/// Processes the server event messages. Even if multiple threads are 
	/// added into instance of this object, only one thread will process
	/// the requests serially.
	/// </summary>
	internal sealed class WindowsEventMessageProcessor
	{
		
		private static Module module = new Module("WindowsEventMessageProcessor");
		
		private static WindowsEventMessageProcessor instance = null;
		
		private static object lok = new Object();
		
		private static object processingLok = new Object();
		
		/// <summary>
		/// Maps the WMI Type string to the metric name suffix; filled once by PrepareMap.
		/// </summary>
		private static Dictionary<string, string> eventType_eventCountMetric_Map = null;
		
		/// <summary>
		/// Non-generic queue of EventHolder items; it is also the monitor object shared by Add and
		/// StartProcess.
		/// </summary>
		private Queue eventsQueue = null;
		
		private static Thread eventProcessorThread = null;

		private static FarmDetails fd = FarmDetails.GetInstance();
		
		private WindowsEventMessageProcessor()
		{
			eventsQueue = new Queue();
			PrepareMap();
		}
		
		/// <summary>
		/// The first call creates the instance and starts its consumer thread inside the lock, so
		/// only one consumer thread is ever started; later calls return the same instance.
		/// </summary>
		public static WindowsEventMessageProcessor GetInstance()
		{
			if(instance == null)
			{
				lock(lok)
				{
					if(instance == null)
					{
						instance = new WindowsEventMessageProcessor();

						eventProcessorThread = new Thread(new ParameterizedThreadStart(instance.Start));
						eventProcessorThread.Start();
					}
				}
			}
			return instance;
		}

		/// <summary>
		/// Aborts the consumer thread; the instance stays set, so GetInstance will not start
		/// another thread and later events stay queued.
		/// </summary>
		public static bool StopEventProcessing()
		{
			if(eventProcessorThread != null) {
				try{
					eventProcessorThread.Abort();
				}catch(Exception x)
				{
					return false;
				}
			}
			return true;
		}
		
		
		
		public void Add(string server, EventArrivedEventArgs e)
		{
			if(IntroscopeLog.Logger.isDebugEnabled()) IntroscopeLog.Logger.debug(module, "Adding event message to events queue for server: " + server);
			
			EventHolder holder = new EventHolder();
			holder.Server = server;
			holder.Event = e;
			
			lock(eventsQueue)
			{
				eventsQueue.Enqueue(holder);
				if(IntroscopeLog.Logger.isDebugEnabled())
					IntroscopeLog.Logger.debug(module, "Added to event queue -   server: " + holder.Server + ", event: " + holder.Event + ". Checking if consumer in wait? ");
				// Pulse is sent only when the consumer is in WaitSleepJoin. No wakeup is lost
				// otherwise, because the consumer re-checks Count under the same lock before
				// waiting.
				if(eventProcessorThread.ThreadState == ThreadState.WaitSleepJoin)
				{
					if(IntroscopeLog.Logger.isDebugEnabled()) IntroscopeLog.Logger.debug(module, "Event Processor Thread is in wait state. Interrupting it to start processing");
					try
					{
						Monitor.Pulse(eventsQueue);
						if(IntroscopeLog.Logger.isDebugEnabled()) IntroscopeLog.Logger.debug(module, "Event Processor Thread is interrupted successfully");
					} catch(System.Security.SecurityException x)
					{
						IntroscopeLog.Logger.error(module, "Event Processor Thread is interrupted failure - "+ x.Message, x);
					} catch(SynchronizationLockException x)
					{
						IntroscopeLog.Logger.error(module, "Event Processor Thread is interrupted failure - " + x.Message, x);
					}
				}
			}
		}
		
		public void Start(Object o)
		{
			StartProcess();
		}
		
		private void StartProcess()
		{
			Queue localQueue = null;
			try {
				for(;;)
				{
					lock(eventsQueue)
					{
						// Count is tested in a loop because Wait can return with the queue still
						// empty, for instance when an interrupt is caught and logged.
						while(eventsQueue.Count == 0)
						{
							if(IntroscopeLog.Logger.isDebugEnabled()) IntroscopeLog.Logger.debug(module, "Since no events in the queue to process, the Event Processor Thread going to infinite wait. It will be pulsed when events are added in the queue");
							try{
								Monitor.Wait(eventsQueue);
							}catch (ArgumentNullException x)
							{
								IntroscopeLog.Logger.error(module, x.Message, x);
							} catch(SynchronizationLockException x)
							{
								IntroscopeLog.Logger.error(module, x.Message, x);
							}catch (ThreadInterruptedException x)
							{
								IntroscopeLog.Logger.error(module, x.Message, x);
							}
						}
						
						if(IntroscopeLog.Logger.isDebugEnabled()) IntroscopeLog.Logger.debug(module, "Event Processor Thread came out infinite wait.");
						
						if(eventsQueue.Count > 0)
						{
							// The queue is copied and cleared while locked, so items are handled
							// after the lock is released and Add never waits on event processing.
							localQueue = (Queue) eventsQueue.Clone();
							eventsQueue.Clear();
						}
					}
					while(localQueue.Count != 0)
					{
						EventHolder holder = (EventHolder)localQueue.Dequeue();
						ProcessEventMessage(holder.Server, holder.Event);
						if(IntroscopeLog.Logger.isDebugEnabled())
						{
							IntroscopeLog.Logger.debug(module, "server: " + holder.Server + ", event: " + holder.Event);
						}
					}
				}
			} catch(Exception x)
			{
				// Any exception escaping the loop, including the abort from StopEventProcessing,
				// ends the thread after this log entry.
				IntroscopeLog.Logger.error(module, "Event Processor Thread exception. - " + x.Message, x);
			}
		}
		
		/// <summary>
		/// Reads SourceName, Type, Message, ComputerName, TimeGenerated and EventCode from the
		/// TargetInstance of the WMI event. Any failure, such as a null property value, is logged
		/// and returns false, and the consumer loop continues with the next item.
		/// </summary>
		private bool ProcessEventMessage(String server, EventArrivedEventArgs e)
		{
			try
			{
				//Windows Event Listner failing due to PropertyData object returned is null
				PropertyData targetInstance;
				if((targetInstance = e.NewEvent.Properties["TargetInstance"]) != null)
				{
					ManagementBaseObject evt = targetInstance.Value as ManagementBaseObject;
					if(evt.Properties["EventCode"].Value != null)
					{
						String source = evt.Properties["SourceName"].Value.ToString();
						String type = evt.Properties["Type"].Value.ToString();
						/*
						 * "Message" section has contents only while logged from a Win32 EventLogInstaller or EventLog.WriteEvent. I.e. from EventLog class.
						 * "InsertionStrings" is fallback field when "Message" section returns null.
						 */
						Object messageBefore = evt.Properties["Message"].Value;
						string message = string.Empty;
						if(messageBefore != null) message = messageBefore.ToString();
						else {
							// When Message is null, the non-null insertion strings are joined with
							// no separator; if there are none the message stays empty.
							String[] insertionStringsArr = (String[]) evt.Properties["InsertionStrings"].Value;
							if(insertionStringsArr!= null && insertionStringsArr.Length > 0)
							{
								foreach(string insertionString in insertionStringsArr)
								{
									if(insertionString != null) message += insertionString;
								}
							}
						}
						String entryLevelComputer = evt.Properties["ComputerName"].Value.ToString();
						// TimeGenerated is in CIM datetime form, and only its first 14 characters
						// are used: year (4), then month, day, hour, minute and second (2 each).
						// Fractions and the UTC offset are dropped, so the DateTime has
						// Unspecified kind.
						String timeGenerated = evt.Properties["TimeGenerated"].Value.ToString();
						//20070122111943.124434+480
						DateTime convertedTimeGenerated = new DateTime(Convert.ToInt32(timeGenerated.Substring(0,4)),
						                                               Convert.ToInt32(timeGenerated.Substring(4,2)),
						                                               Convert.ToInt32(timeGenerated.Substring(6,2)),
						                                               Convert.ToInt32(timeGenerated.Substring(8,2)),
						                                               Convert.ToInt32(timeGenerated.Substring(10,2)),
						                                               Convert.ToInt32(timeGenerated.Substring(12,2)));
						String eventId = evt.Properties["EventCode"].Value.ToString();
						
						/*
						 *Event Counter fix
						 */
						String eventCounterMetricName = null;
						// The metric name is the prefix, farm name, server and suffix; for an
						// Error on server S it ends in |S|Application Events:Error Count. Any
						// other Type sends no metric and posts nothing.
						if(type.Equals("Error"))
						{
							eventCounterMetricName = new StringBuilder("SharePoint Monitor|").Append(FarmService.farmName).Append("|").Append(server).Append(eventType_eventCountMetric_Map["Error"]).ToString();
						} else if(type.Equals("Warning"))
						{
							eventCounterMetricName = new StringBuilder("SharePoint Monitor|").Append(FarmService.farmName).Append("|").Append(server).Append(eventType_eventCountMetric_Map["Warning"]).ToString();
						} else if(type.Equals("Information"))
						{
							eventCounterMetricName = new StringBuilder("SharePoint Monitor|").Append(FarmService.farmName).Append("|").Append(server).Append(eventType_eventCountMetric_Map["Information"]).ToString();
						}
						
						if(eventCounterMetricName != null)
						{
							MetricUtil.sendIntervalCounterMetric(eventCounterMetricName, 1);
							
							WhatsInteresting.Post(source, eventId, convertedTimeGenerated, type, server, message, entryLevelComputer);
						}
					}
				}
				
				return true;
				
			}catch(Exception x)
			{
				IntroscopeLog.Logger.error(module, "Failed to Arrived() for [Application] event log " + x.Message, x);
				return false;
			}
		}
		
		/// <summary>
		/// Keys must match the Type strings compared in ProcessEventMessage exactly, or the
		/// dictionary lookup throws and the event is logged as failed.
		/// </summary>
		private static void PrepareMap()
		{
			if(eventType_eventCountMetric_Map == null)
			{
				eventType_eventCountMetric_Map = new Dictionary<string, string>();
				eventType_eventCountMetric_Map.Add("Error", "|Application Events:Error Count");
				eventType_eventCountMetric_Map.Add("Warning", "|Application Events:Warning Count");
				eventType_eventCountMetric_Map.Add("Information", "|Application Events:Information Count");
			}
		}
		
	}
}
