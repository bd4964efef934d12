/*
 * Sends agent data to a collector over the ARF protocol and applies the configuration the
 * collector sends back. A single instance, created lazily, reads the collector address and queue
 * size from agent properties, opens an ArfConnection and starts three background threads that
 * share it. One thread drains a bounded string queue into data batches, one reads command messages
 * and updates the function map and timeslice state, and one harvests metrics and reconnects
 * whenever either link is down. Callers enqueue serialized messages through SendDataMessage, and
 * reportTimeslice, the IAgentMetricReporter callback, turns timesliced values into metric messages
 * on the same queue. Without an EnterpriseAgent the client stays disabled: it builds no
 * connection, starts no threads and ignores sends.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using com.melsabex.util.feedback;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.tracer.arf;
using com.melsabex.introscope.agent.trace.facade;
using com.melsabex.util.clock;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.tracer.arf {
    public class ArfClient : IAgentMetricReporter
    {
        /// <summary>
        /// The first read of Instance runs the nested Singleton initializer, which builds the
        /// client once from MPATraceReporterFramework's agent.
        /// </summary>
        public static ArfClient Instance
        {
            get { return Singleton.instance; }
        }

        /// <summary>
        /// This is the queue capacity when collector.max.queued.messages is not set; once the queue
        /// is full, SendDataMessage(string) blocks and the ref overload reports failure.
        /// </summary>
        private const int kMaxMessageQueueSize = 50000;
        /// <summary>
        /// Upper bound on how many messages the writer thread passes to a single WriteDataBatch
        /// call.
        /// </summary>
        private const int kBatchDequeueSize = 128;
        private const long kMaxPingWait = 20000;   // 20secs

        /// <summary>
        /// Cleared when the agent is not an EnterpriseAgent; every send then returns without
        /// queuing anything.
        /// </summary>
        private bool fEnabled = true;
        private IAgent fAgent;
        private IModuleFeedbackChannel fFeedback;
        private IAgentHarvester fHarvester;
        /// <summary>
        /// Timeslice type passed to harvest; it advances from initial to first to regular and drops
        /// back to initial after a reconnect or a collector version change, so both the harvest
        /// thread and the command thread write it.
        /// </summary>
        private int fMetricTimeSlice = IAgentHarvester_Fields.kInitialTimeslice;
        private int fPid;
        /// <summary>
        /// Bounded by fMaxQueuedMessages over a FIFO ConcurrentQueue; any thread may add, and
        /// WriteEnqueuedDataMessages is the only consumer.
        /// </summary>
        private BlockingCollection<string> fMessageQueue; // This is the QUEUE not a DICTIONARY
        private int fQueueCheckCounter;
        private int fMaxQueuedMessages = kMaxMessageQueueSize;
        private ArfConnection fConnection;

        /// <summary>
        /// Maps a function name to the collector id plus one; map commands fill it on the reader
        /// thread while GetFunctionId reads it from other threads.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, long> fFunctionMap = new System.Collections.Concurrent.ConcurrentDictionary<string, long>();

        private class Singleton
        {
            /// <summary>
            /// An explicit static constructor keeps the instance from being built before Instance
            /// is first read.
            /// </summary>
            static Singleton() { }
            internal static readonly ArfClient instance = new ArfClient(MPATraceReporterFramework.Instance.Agent);
        }

        private ArfClient(IAgent agent)
        {

            fAgent = agent;
            fFeedback = new ModuleFeedbackChannelWrapper(fAgent.IAgent_getModuleFeedback(), new Module("ARF"));
            fMaxQueuedMessages = fAgent.IAgent_getIndexedProperties().getIntProperty("collector.max.queued.messages", kMaxMessageQueueSize);
            // The configured limit becomes the bounded capacity of the queue and half of it is
            // computed by the writer loop.
            fMessageQueue = new BlockingCollection<string>(new ConcurrentQueue<string>(), fMaxQueuedMessages);

            // The harvester drives HarvestMetrics, so any agent type other than EnterpriseAgent
            // leaves the client disabled.
            fHarvester = fAgent as EnterpriseAgent;
            if (fHarvester == null )
            {
                fEnabled = false;
            }
            
            string url = ((PropertiesGlue)fAgent.IAgent_getIndexedProperties()).getProperty("collector.url", "tcp://localhost:5005");
            if (!url.Contains("://"))
            {
                // needs prefix for parsing
                url = "tcp://" + url;
            }
            Uri parsedUrl = new Uri(url);
            string collectorHost = parsedUrl.Host;
            int collectorPort = parsedUrl.Port;

            // The address is parsed even when the client is disabled, but only an enabled client
            // builds the connection; otherwise fConnection stays null and the threads that use it
            // are never started.
            if (fEnabled) 
            {
                // Setup external connection
                fConnection = new ArfConnection(this, fFeedback, collectorHost, collectorPort);
                     
                // Start processing
                StartNetworkTasks();   
            }
            else
            {
                fFeedback.error("ARF is disabled yet the agent is attempting to connect to the collector.");
            }    
        }           
     
        public int Pid
        {
            get
            {
                // A value of 0 means the id has not been read yet; the process id is fetched on
                // first use and then cached.
                if (fPid == 0)
                {
                    fPid = System.Diagnostics.Process.GetCurrentProcess().Id; 
                }
                return fPid;
            }
        }

        /// <summary>
        /// Returns the value stored by a map command, which is the collector's fnid plus one, so
        /// fnid 4 comes back as 5. Returns 0 for a name that was never mapped or that a version
        /// command has cleared.
        /// </summary>
        public long GetFunctionId(string functionName)
        {
            long functionId;
            if (fFunctionMap.TryGetValue(functionName, out functionId))
            {
                return functionId;
            }
            return 0;
        }

        /// <summary>
        /// Non-blocking enqueue: success becomes false when the queue already holds
        /// fMaxQueuedMessages entries, and stays untouched while the client is disabled.
        /// </summary>
        public void SendDataMessage(string message, ref bool success)
        {
            if (!fEnabled)
            {
                return;
            }
            success = fMessageQueue.TryAdd(message);
        }

        /// <summary>
        /// Blocking enqueue: waits while the queue is full until the writer thread takes messages
        /// out; a disabled client drops the message.
        /// </summary>
        public void SendDataMessage(string message)
        {
            if (!fEnabled)
            {
                return;
            }
            fMessageQueue.Add(message);
        }

        /// <summary>
        /// Parse failures are logged and swallowed so that the command reader loop keeps running; a
        /// null result from FromJson is ignored.
        /// </summary>
        private void HandleCommandMessage(string messageJson)
        {
            try
            {
                ArfMessage message = ArfMessage.FromJson(messageJson);
                if (message != null)
                {
                    HandleCommandMessage(message);
                }
            }
            catch (Exception e)
            {
                fFeedback.error("Failed to read ARF command message. " + e.Message);
            }
        }

        /// <summary>
        /// Any op other than speak and config, and any config command other than version and map,
        /// is ignored.
        /// </summary>
        private void HandleCommandMessage(ArfMessage message)
        { 
            if (message.Op == ArfMessage.kOpSpeak)
            {
                // Received speak from collector
                // Respond with our ARF protocol version.
                ArfMessage arfMessage = new ArfMessage(ArfMessage.kOpArf);
                fConnection.WriteCommand(arfMessage.WriteMessage());
                return;
            }
            if (message.Op == ArfMessage.kOpConfig)
            {
                // Received configuration update from collector
                if (message.Cmd == ArfMessage.kCmdVersion)
                {
                    // Conofiguration version changed, reset timeslice on next harvest
                    fMetricTimeSlice = IAgentHarvester_Fields.kInitialTimeslice;
                    // After this, GetFunctionId returns 0 for every name until new map commands
                    // arrive.
                    fFunctionMap.Clear();
                    return;
                }
                if (message.Cmd == ArfMessage.kCmdMap)
                {
                    // Map function name to function Id
                    fFunctionMap[message.Fn] = message.FnId + 1;
                }
            }

        }

        /// <summary>
        /// Called once from the constructor. The three loops never exit, and they handle link
        /// errors by closing the connection and leaving the harvest loop to reconnect it.
        /// </summary>
        private void StartNetworkTasks()
        {
            // daemon threads: the reporter must not keep the application alive after its own threads end
            // Task to send trace messages to collector   
            ThreadGlue feedTask = new ThreadGlue(WriteEnqueuedDataMessages);        
            feedTask.setDaemon(true);
            feedTask.start();

            // Task to command messages from collector
            ThreadGlue commandTask = new ThreadGlue(ReadCommandMessages);
            commandTask.setDaemon(true);
            commandTask.start();

            // Task to harvest mtrics from enterprise connection
            ThreadGlue harvestTask = new ThreadGlue(HarvestMetrics);
            harvestTask.setDaemon(true);
            harvestTask.start();
        }

        // Write all enqueued messages on this task
        private void WriteEnqueuedDataMessages()
        {
            int numMessage = 0;
            int numBatchMessages = 0;
            int maxBatchMessages = 0;
            int lowWaterMark = fMaxQueuedMessages / 2;
            
            string[] messages = new string[kBatchDequeueSize];
            while (true)
            {
                // Clearing the array first makes slots that are not filled this round null, rather
                // than holding last round's messages, which would otherwise be sent again.
                Array.Clear(messages, 0, messages.Length);
                try
                {            
                    // Takes up to kBatchDequeueSize messages, waiting up to 100 ms for each, and
                    // stops at the first timeout. For example, with 3 messages queued, slots 0 to
                    // 2 are filled, the fourth take times out and slots 3 to 127 stay null.
                    for (int i = 0; i < messages.Length; i++)
                    {
                        if (!fMessageQueue.TryTake(out messages[i], 100))
                        {
                            break;
                        }
                    }
                    
                }
                catch (Exception e)
                {
                   fFeedback.warn("Failed to get the data from the Queue Try next iteration. " + e);
                }
                try {
                    // This runs even when nothing was taken, so an idle queue produces an all-null
                    // batch every 100 ms.
                    numMessage += fConnection.WriteDataBatch(messages);
                }
                catch (Exception e)
                {
                    fFeedback.warn("ARF Data Connection was reset. " + e.Message);
                    // Closing both links makes IsOpen false, which the harvest loop detects and
                    // answers with Reconnect; this thread keeps looping meanwhile.
                    fConnection.Close();
                }
            }
        }
        // This is a blocking call so it should be on a separate thread dedicated to just reading config message. 
        private void ReadCommandMessages()
        {
            while (true)
            {
                try
                {
                    // Blocks until the command transport returns a message or fails.
                    string message = fConnection.ReadCommand();
                    if ((message != null) && (message.Length > 0))
                    {
                        HandleCommandMessage(message);
                    }
                    // message may be null when the stream is closed
                }
                catch (Exception e)
                {
                    fFeedback.warn("ARF Command Connection was reset. " + e.Message);
                    fConnection.Close();
                }
            }
        }

        private void HarvestMetrics()
        {
            while (true)
            {
                // Each pass checks the link first. While the link is down, the timeslice restarts
                // at initial and Reconnect is retried, with no sleep in this loop between
                // attempts.
                if (!this.fConnection.IsOpen)
                {
                    // ResetTimeslice
                    fMetricTimeSlice = IAgentHarvester_Fields.kInitialTimeslice;
                    fConnection.Reconnect();
                    continue;
                }
                // Harvest runs only while both links are open, stamped with the master clock time
                // and the current timeslice type.
                this.fHarvester.harvest(MasterClock.currentTimeMillis(), this.fMetricTimeSlice, true);
                // Initial becomes first, first becomes regular, and regular stays regular until
                // the next reset.
                if (this.fMetricTimeSlice == IAgentHarvester_Fields.kInitialTimeslice)
                {
                    this.fMetricTimeSlice = IAgentHarvester_Fields.kFirstTimeslice;
                }
                else if (this.fMetricTimeSlice == IAgentHarvester_Fields.kFirstTimeslice)
                {
                    this.fMetricTimeSlice = IAgentHarvester_Fields.kRegularTimeslice;
                }
                // Waits for the harvest period the harvester reports before starting the next
                // pass.
                ThreadGlue.sleep((long)this.fHarvester.getHarvestPeriodInMillis());
            }
        }

        /// <summary>
        /// Only timeslicedBindings are sent; newMetrics, deadMetrics and timesliceType are not
        /// read.
        /// </summary>
        public void reportTimeslice(AgentMetric[] newMetrics, AgentMetricData[] timeslicedBindings, AgentMetric[] deadMetrics, int timesliceType)
        {
            foreach (AgentMetricData amd in timeslicedBindings)
            {
                melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue dataValue = amd.getDataValue();
                object value = null;
                int type = amd.getAttributeType();
                // Numeric values are read as doubles; integer and long types are cast to long,
                // which truncates toward zero, so 3.7 is sent as 3. Other numeric types keep the
                // double, and non-numeric values are sent as strings.
                if (TypeInquisitor.isNumeric(type))
                {
                    double dval = dataValue.getValueAsDouble(0);
                    if (TypeInquisitor.isInteger(type) || TypeInquisitor.isLong(type))
                    {
                        value = (long)dval;
                    }
                    else
                    {
                        value = dval;
                    }
                }
                else
                {
                    value = dataValue.getValueAsString();
                }

                // The message goes through the blocking send, so a full queue holds the reporting
                // thread until the writer frees space.
                ArfMessage message = ArfMessage.CreateMetric(amd.getBindingURL(), amd.getAttributeType(), value);
                // Send metric to collector
                this.SendDataMessage(message.WriteMessage());

            }
        }
    }
}
