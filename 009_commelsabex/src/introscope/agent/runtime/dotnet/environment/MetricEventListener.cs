/*
 * Listens to the runtime's "System.Runtime" event counters and copies a fixed set of GC and memory
 * counters into long accumulators named "GC:" followed by the counter's display name. Enabling the
 * source with an interval makes the runtime deliver "EventCounters" events periodically. Each
 * payload entry is matched by its Name, its Mean or Increment string is parsed and rounded, and
 * the result is stored. Counters that are not listed are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.introscope.agent.runtime.dotnet.environment
{
    public class MetricEventListener : EventListener
    {
        public const string kIntervalSecKey = "introscope.agent.perfmon.metric.pollIntervalInSeconds";
        public const string kIntervalSecDefault = "15";
        private IAgent fAgent;
        private IModuleFeedbackChannel fLogger;
        /// <summary>
        /// Field initializers run before the base EventListener constructor. A source enabled from
        /// that constructor therefore receives this default interval.
        /// </summary>
        private string fIntervalSec = kIntervalSecDefault;
        /// <summary>
        /// Entries are matched against each payload's "Name" value, while the stored metric uses
        /// its display name.
        /// </summary>
        private List<string> fGCKeys;
        private Module fModule;
        private EventSource fRuntimeSource;
        private const string kMetricPrefix = "GC:";

        public MetricEventListener(IAgent agent, string intervalSec)
        {
            fAgent = agent;
            fLogger = fAgent.IAgent_getModuleFeedback();
            fIntervalSec = intervalSec;
            fGCKeys = new List<string>()
            {"poh-size", "loh-size", "gen-0-size", "gen-1-size", "gen-2-size",
            "time-in-gc", "gc-fragmentation", "alloc-rate", "gen-0-gc-count",
            "gen-1-gc-count", "gen-2-gc-count", "gc-heap-size",
            "working-set", "gc-committed"};
          fModule = new Module(typeof(MetricEventListener).Name);
            // A non-null source means the base constructor already enabled System.Runtime with the
            // default interval. Enabling it again here applies the configured interval.
            if (fRuntimeSource != null)
            {
                OnEventSourceCreated(fRuntimeSource);
            }
        }

        /// <summary>
        /// The runtime can call this from the base constructor, before the constructor body sets
        /// the configured interval; the constructor then calls it again for the source it kept.
        /// </summary>
        protected override void OnEventSourceCreated(EventSource source)
        {
            if (!source.Name.Equals("System.Runtime"))
            {
                return;
            }
            // The source is kept so that the constructor can re-enable it with the configured
            // interval.
            fRuntimeSource = source;

            var args = new Dictionary<string, string>()
            {
            { "EventCounterIntervalSec", fIntervalSec }
            };

            // EventCounterIntervalSec sets how often, in seconds, counter payloads are published.
            EnableEvents(source, EventLevel.LogAlways, EventKeywords.All, args);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            // Other events from the enabled source do not carry counter payloads and are skipped.
            if (!eventData.EventName.Equals("EventCounters"))
            {
                return;
            }

            DataAccumulatorFactory accumulatorFactory = fAgent.IAgent_getDataAccumulatorFactory();

            for (int i = 0; i < eventData.Payload.Count; i++)
            {
                if (eventData.Payload[i] is IDictionary<string, object> eventPayload)
                {
                    var name = GetCounterName(eventPayload);
                    // A missing Name yields an empty string, which is never in the list, so such
                    // entries are dropped.
                    if (fGCKeys.Contains(name))
                    {
                        var displayName = GetCounterDisplayName(eventPayload);
                        var val = GetCounterValue(eventPayload);

                        try
                        {
                            var adjustedValue = double.Parse(val);
                            // NaN becomes 0, and other values are rounded to the nearest long. For
                            // example, "3.7" becomes 4, and a midpoint such as 2.5 rounds to the
                            // even value 2.
                            var metricValue = double.IsNaN(adjustedValue) ? 0 : (long)Math.Round(adjustedValue);
                            // The accumulator is fetched by name on every event. Each distinct
                            // display name maps to its own metric.
                            ILongFluctuatingCounterDataAccumulator dataAccumulator = accumulatorFactory.safeGetLongFluctuatingCounterDataAccumulator(kMetricPrefix + displayName);
                            dataAccumulator.ILongCounterDataAccumulator_setValue((long)metricValue);
                        }
                        catch (FormatException)
                        {
                            fLogger.trace(fModule, "Failed to parse " + val + " for " + name);
                        }
                        catch (Exception ex)
                        {
                            fLogger.error(ex);
                        }
                    }
                }
            }
        }

        private static string GetCounterName(IDictionary<string, object> eventPayload)
        {
            var name = "";
            if (eventPayload.TryGetValue("Name", out var nameVal))
            {
                name = nameVal.ToString();
            }

            return name;
        }

        private static string GetCounterDisplayName(IDictionary<string, object> eventPayload)
        {
            var displayName = "";
            if (eventPayload.TryGetValue("DisplayName", out var nameVal))
            {
                displayName = nameVal.ToString();
            }

            return displayName;
        }

        private static string GetCounterValue(IDictionary<string, object> eventPayload)
        {
            var val = "";
            // Mean is preferred, and Increment is used only when Mean is absent. The out variable
            // carries whichever value was found.
            if (eventPayload.TryGetValue("Mean", out var meanVal) || eventPayload.TryGetValue("Increment", out meanVal))
            {
                val = meanVal.ToString();
            }
            return val;
        }
    }
}
