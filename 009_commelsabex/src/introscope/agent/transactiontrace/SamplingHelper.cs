using System;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;
using com.melsabex.util;
using System.Reflection;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.transactiontrace
{
    /// <name>SamplingHelper</name>
    /// <purpose>Manages state and provides logic used by Sampling filters.</purpose>
    /// <description>Encapsulates functionality to update sampling properties, create <see cref="SamplingHelper.TimesliceCountdownBehavior">sampling behavior nodes</see>,
    /// and define <see cref="ConfigurationProperty">ConfigurationProperties</see>. </description>
    ///
    /// <usage>This helper can be used by any feature that wants to sample a certain number of transactions every interval.
    /// <p>The runnable and heartbeat logic is one big SamplingHelper.TimesliceCountdownBehavior.
    /// Functionality using SamplingHelper should call SamplingHelper.samplingCountdownNotExpired() to determine if it can sample.
    /// A typical implementation of ITransactionTraceFilter.shouldCollect would use it as follows: </p>
    /// <code> 
    /// public bool shouldCollect(MapGlue parameters) 
    /// {
    /// return fTransactionEnv.isURLTracingContext() && SamplingHelper.samplingCountdownNotExpired()
    /// }
    /// </code>
    /// <p>SamplingHelpers used within .NET will require special initialization.  Any Sampling mechanism will need to call
    /// SamplingHelper.initIfNeccesary() to get access to the agent registry and ensure initialization, since the sampling classes are created relatively early
    /// in the agent lifecycle. Following this initalization pattern will insure that SamplingHelper defines the correct properties, and allows hooking into
    /// the configuration stack. After SamplingHelper.initIfNeccessary() is called, SamplingHelper.samplingCountdownNotExpired() can be invoked.</p></usage>
    public class SamplingHelper
    {
        /// <summary>
        /// Set once a sampling property is found in the agent profile at init, and again whenever a
        /// positive count or interval arrives through the configuration properties.
        /// </summary>
        private static volatile bool fSamplingBehaviorSetInAgentProfileProperties = false;
        private static volatile bool fInitialize = false;
        /// <summary>
        /// Holds seconds; createSamplingBehaviorNode multiplies by 1000 to get the heartbeat delay,
        /// so 120 becomes 120000 ms.
        /// </summary>
        private static long fSamplingIntervalInSeconds;
        private static int fSamplesPerInterval;
        private static IntervalHeartbeat fHeartbeat;
        private static IModuleFeedbackChannel fFeedback;
        private static IRegisteredBehavior fSamplingBehaviorNode;
        private static volatile bool fSamplingPropertyEnabled = true;
        private static TimesliceCountdownBehavior fCountdownBehavior;
        private static IAgent fAgent;

        /// <summary>
        /// Should be called before any sampling features are used to insure that properties are
        /// configured correctly.
        /// </summary>
        public static void initIfNeccessary()
        {
            // This check and the set below are two separate steps, so two threads arriving
            // together can both run the body.
            if (fInitialize)
            {
                return;
            }
            // Set before the work so that calls made during it return at once; it is reset if the
            // agent is not available yet.
            fInitialize = true;
            try
            {
                fAgent = AgentShim.getAgent();
                IModuleFeedbackChannel feedback = fAgent.IAgent_getModuleFeedback();
                IStringLocalizer localizer = fAgent.IAgent_getStringLocalizer();
                IndexedProperties indexedProperties = fAgent.IAgent_getIndexedProperties();
                var configHeartbeat = fAgent.IAgent_getConfigHeartbeat();
                fHeartbeat = configHeartbeat;
                fFeedback = feedback;

                var configurationManager = fAgent.IAgent_getConfigurationManager();
                if (configurationManager != null)
                {
                    // The hot properties are registered before the defaults below are applied, so
                    // their set_Renamed calls can already build the countdown node.
                    defineConfigurationProperties(configurationManager, fAgent.IAgent_getModule(), feedback, localizer);
                }
                else 
                {
                    feedback.warn("Sampling properties could not be initialized because the configuration manager was not found");
                }

                if (indexedProperties.getProperty("introscope.agent.transactiontracer.sampling.perinterval.count") != null || indexedProperties.getProperty("introscope.agent.transactiontracer.sampling.interval.seconds") != null)
                {
                    /// <summary>
                    /// If any of the sampling behavior properties are supplied in the profile, then we will use the profile's properties and ignore any sampling
                    /// properties sent from the SuperDomain using DesiredPropertyValueRecord(If the SamplingProperties are set in the agentExtendable.properties,
                    /// then they get sent as part of the Agent Extendable and the sampling properties set in the agent profile are ignored).
                    /// The result is that one cannot use the following pattern within a single application if some agents have sampling enabled in their 
                    /// agentProfile.properties but others do not.  All application agents will disable or use whatever values come from the SuperDomain if this
                    /// pattern is used.
                    /// </summary>

                    /* mark for internal properties logging */
                    fSamplingBehaviorSetInAgentProfileProperties = true;
                    // Logs the values the properties were started with.
                    fFeedback.info(localizer.IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Sampling_Interval_Set_Message", System.Convert.ToString(fSamplingIntervalInSeconds)));
                    fFeedback.info(localizer.IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Samples_Per_Interval_Set_Message", System.Convert.ToString(fSamplesPerInterval)));
                }
                else
                {
                    fSamplingBehaviorSetInAgentProfileProperties = false;
                }

                // Zero or negative falls back to 1 sample, the same default given to the count
                // property.
                if (fSamplesPerInterval <= 0)
                {
                    fFeedback.warn("Bad value for introscope.agent.transactiontracer.sampling.perinterval.count, reverting to default");
                    fSamplesPerInterval = 1;
                }
                // Zero or negative falls back to 120 seconds, the same default given to the
                // interval property.
                if (fSamplingIntervalInSeconds <= 0L)
                {
                    fFeedback.warn("Bad value for introscope.agent.transactiontracer.sampling.interval.seconds, reverting to default");
                    fSamplingIntervalInSeconds = 120L;
                }
            }
            catch (AgentNotAvailableException)
            {
                /// <summary>
                /// If the agent isn't available, then simply don't do any initialization and count on the recurring 
                /// call to initialize from filters, etc.
                /// </summary>
                fInitialize = false;
            }
        }

        public static bool isSamplingSetInAgentProperties()
        {
            return fSamplingBehaviorSetInAgentProfileProperties;
        }

        private static void defineConfigurationProperties(ConfigurationManager configManager, Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
        {
            configManager.add(new AnonymousClassPositiveIntegerConfigurationProperty("introscope.agent.transactiontracer.sampling.perinterval.count", new IntegerGlue(1), "Hot_Property_Configuration_Property", feedback, module, localizer));
            configManager.add(new AnonymousClassPositiveLongConfigurationProperty("introscope.agent.transactiontracer.sampling.interval.seconds", new LongGlue(120L), "Hot_Property_Configuration_Property", feedback, module, localizer));
            configManager.add(new AnonymousClassBooleanConfigurationProperty("introscope.agent.transactiontracer.sampling.enabled", BooleanGlue.kTrue, feedback, module, localizer));
        }

        /// <summary>
        /// Defines the Sampling behavior Node and handles <code>IntervalHeartbeat.addBehavior()</code> nuances.
        /// Called to initialize sampling, or to re-intialize sampling if the TT_SAMPLES_PER_IHTERVAL et. al. hotConfig
        /// properties were changed. If sampling is disabled via agentProfile.properties, this will return early and no
        /// sampling will occur.
        /// </summary>
        private static void createSamplingBehaviorNode()
        {
            // While sampling is disabled no node is built, and the node and countdown from before
            // stay as they were.
            if (isSamplingEnabled())
            {
                fCountdownBehavior = new TimesliceCountdownBehavior(fSamplesPerInterval);
                // Every call adds a fresh behavior with a fresh counter, so a change of count or
                // interval also starts a new full countdown.
                fSamplingBehaviorNode = fHeartbeat.addBehavior(fCountdownBehavior, "TT Sampling Per Interval", true, fSamplingIntervalInSeconds * 1000L, true);
            }
        }

        public static bool isSamplingEnabled()
        {
            return fSamplingPropertyEnabled;
        }

        /// <param name="samplingInterval"> the sampling interval, in seconds </param>
        /// <seealso> SamplingHelper.createSamplingBehaviorNode() </seealso>
        public static void updateSamplingDuration(long samplingInterval)
        {
            initIfNeccessary();
            updateSamplingDurationInternal(samplingInterval);
        }

        private static void updateSamplingDurationInternal(long samplingInterval)
        {
            // The assertion reports a bad value, and the check below still ignores zero or
            // negative input if assertions do nothing.
            Assertion.melsabexAssert(samplingInterval > 0L);
            if (samplingInterval > 0L)
            {
                // The old node is removed before the new one is added, so the heartbeat never runs
                // two countdowns for this helper.
                if (fSamplingBehaviorNode != null)
                {
                    fHeartbeat.removeBehavior(fSamplingBehaviorNode);
                }
                fSamplingIntervalInSeconds = samplingInterval;
                createSamplingBehaviorNode();
            }
        }

        public static void stopSampling()
        {
            // The node is left referenced, so a later update removes it again before it adds a new
            // one.
            fHeartbeat.removeBehavior(fSamplingBehaviorNode);
        }

        /// <param name="samplesPerInterval"> the integer number of samples that the agent should take per "Sampling Reset Interval" </param>
        /// <seealso> SamplingHelper.createSamplingBehaviorNode() </seealso>
        public static void updateSamplesPerInterval(int samplesPerInterval)
        {
            initIfNeccessary();
            updateSamplesPerIntervalInternal(samplesPerInterval);
        }

        private static void updateSamplesPerIntervalInternal(int samplesPerInterval)
        {
            Assertion.melsabexAssert(samplesPerInterval > 0);
            if (samplesPerInterval > 0)
            {
                if (fSamplingBehaviorNode != null)
                {
                    fHeartbeat.removeBehavior(fSamplingBehaviorNode);
                }
                fSamplesPerInterval = samplesPerInterval;
                createSamplingBehaviorNode();
            }
        }

        /// <seealso> SamplingHelper.TimesliceCountdownBehavior </seealso>
        public static bool samplingCountdownNotExpired()
        {
            // Returns false while disabled or before any countdown exists; the countdown object
            // itself is kept after stopSampling.
            if (isSamplingEnabled() && fCountdownBehavior != null)
            {
                var result = fCountdownBehavior.hasNotExpired();
                return result;
            }
            return false;
        }

        private class AnonymousClassPositiveIntegerConfigurationProperty : PositiveIntegerConfigurationProperty
        {
            internal AnonymousClassPositiveIntegerConfigurationProperty(string propertyName, IntegerGlue defaultValue, string logString, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
                : base(propertyName, defaultValue, logString, feedback, module, localizer)
            {
            }

            public override void set_Renamed(object value_Renamed)
            {
                int value = ((IntegerGlue)value_Renamed).intValue();
                // Non-positive values are dropped without changing the current count.
                if (value > 0) {
                    fSamplingBehaviorSetInAgentProfileProperties = true;
                    updateSamplesPerIntervalInternal(((IntegerGlue)value_Renamed).intValue());
                }
            }
        }

        private class AnonymousClassPositiveLongConfigurationProperty : PositiveLongConfigurationProperty
        {
            internal AnonymousClassPositiveLongConfigurationProperty(string propertyName, LongGlue defaultValue, string logString, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
                : base(propertyName, defaultValue, logString, feedback, module, localizer)
            {
            }

            public override void set_Renamed(object value_Renamed)
            {
                long value = ((LongGlue)value_Renamed).longValue();
                // Non-positive values are dropped without changing the current interval.
                if (value > 0L) {
                    fSamplingBehaviorSetInAgentProfileProperties = true;
                    updateSamplingDurationInternal(value);
                }
            }
        }

        private class AnonymousClassBooleanConfigurationProperty : BooleanConfigurationProperty
        {
            internal AnonymousClassBooleanConfigurationProperty(string propertyName, BooleanGlue defaultValue, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
                : base(propertyName, defaultValue, feedback, module, localizer)
            {
            }

            public override void set_Renamed(object newValue)
            {
                bool wasEnabled = fSamplingPropertyEnabled;
                fSamplingPropertyEnabled = ((BooleanGlue)newValue).booleanValue();
                if (!fSamplingPropertyEnabled)
                {
                    // Turning sampling back on builds a new node with a full countdown.
                    stopSampling();
                }
                else if (!wasEnabled)
                {
                    updateSamplesPerIntervalInternal(fSamplesPerInterval);
                }
            }
        }

        /// <summary>
        /// A Runnable that encapuslates the "timesliced counter" logic:<br>
        /// A heartbeat behavior that maintains a countdown which is reset to the fInitialCountdownValue every interval,
        /// and is decremented via the call to hasNotExpired() every time a transaction is checked for sampling.<br>
        /// You should always initialize this Runnable with a known delay, which indicates how often the countdown resets, and
        /// the initial countdown's value.
        /// </summary>
        private sealed class TimesliceCountdownBehavior: ITimestampedRunnable
        {
            private volatile int fCountdown;
            private int fInitialCountdownValue;

            public TimesliceCountdownBehavior(int initialValue) 
            {
                fInitialCountdownValue = initialValue;
                fCountdown = initialValue;
            }

            public bool hasNotExpired() 
            {
                // The post-decrement keeps going below zero, so each extra check after expiry
                // makes the counter more negative until the next reset. Example: count 2 gives
                // true, true, then false. Concurrent callers can lose decrements, because volatile
                // does not make -- atomic.
                var result = fCountdown-- > 0;
                return result;
            }

            public void ITimestampedRunnable_execute(long nowInMillis) 
            {
                // Runs on each heartbeat tick and puts back the full count no matter how far
                // negative the counter went.
                fCountdown = fInitialCountdownValue;
            }
        }
    }
}
