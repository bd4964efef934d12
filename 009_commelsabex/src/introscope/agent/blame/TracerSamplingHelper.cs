/*
 * Decides from a process-wide call counter whether the next tracer is skipped, so that only a
 * fraction of calls is traced after a warm-up. All calls in the first initial period are kept.
 * During the next initial period the keep-one-in-N rate ramps up linearly to the max rate. After
 * that, one call in max rate is kept until the counter passes the reset period and the cycle
 * restarts. The three limits are static and come from configuration properties that the
 * constructor registers; each property change stores the new value and restarts the counter.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using System;


namespace com.melsabex.introscope.agent.blame
{
    public sealed class TracerSamplingHelper
    {
        /// <summary>
        /// Used only in the constructor, to reach configuration, feedback and localization.
        /// </summary>
        private IAgent fAgent;

        /// <summary>
        /// These fields are static and volatile, so every instance shares the limits and the
        /// counter, and a value written by a property handler is visible to later checks.
        /// </summary>
        private static volatile int sSamplingMaxRate = kSamplingMaxRateDefault;
        private static volatile int sSamplingInitialPeriod = kSamplingInitialPeriodDefault;
        private static volatile int sSamplingResetPeriod = kSamplingResetPeriodDefault;
        /// <summary>
        /// Counts checkSamplingCounter calls since the last reset. It is cleared by
        /// resetSamplingCounter and by every property change.
        /// </summary>
        private static volatile int sSamplingCounter = 0;

        private const string kSamplingMaxRateProperty = "introscope.agent.tracer.sampling.maxrate";
        private const string kSamplingInitialPeriodProperty = "introscope.agent.tracer.sampling.initial.period";
        private const string kSamplingResetPeriodProperty = "introscope.agent.tracer.sampling.reset.period";
        /// <summary>
        /// With these defaults, calls 1 to 100 are all kept, calls 101 to 200 ramp the rate up to
        /// 10, and the counter restarts after passing 10000.
        /// </summary>
        private const int kSamplingMaxRateDefault = 10;
        private const int kSamplingInitialPeriodDefault = 100;
        private const int kSamplingResetPeriodDefault = 10000;

        private com.melsabex.util.feedback.Module fModule; 
        private IModuleFeedbackChannel fFeedback;

        /// <summary>
        /// Registers the three properties with the agent's configuration manager; their set_Renamed
        /// overrides are what update the static limits.
        /// </summary>
        public TracerSamplingHelper(IAgent agent)
        {
            fAgent = agent;

            ConfigurationManager confManager = fAgent.IAgent_getConfigurationManager();
            fFeedback = fAgent.IAgent_getModuleFeedback();
            fModule = fAgent.IAgent_getModule();
            IStringLocalizer localizer = fAgent.IAgent_getStringLocalizer();

            confManager.add(new AnonymousClassPositiveIntegerConfigurationProperty(this, kSamplingMaxRateProperty,
                                                                                   new IntegerGlue(kSamplingMaxRateDefault), fFeedback,
                                                                                   fModule, localizer));

            confManager.add(new AnonymousClassPositiveIntegerConfigurationProperty1(this, kSamplingInitialPeriodProperty,
                                                                                    new IntegerGlue(kSamplingInitialPeriodDefault), fFeedback,
                                                                                    fModule, localizer));
            confManager.add(new AnonymousClassPositiveIntegerConfigurationProperty2(this, kSamplingResetPeriodProperty,
                                                                                    new IntegerGlue(kSamplingResetPeriodDefault), fFeedback,
                                                                                    fModule, localizer));
        }

        /// <summary>
        /// Stacks that do not implement ISamplingStack report false; NullBlameStack is one of them,
        /// while CompoundBlameStack answers from its own flag.
        /// </summary>
        public bool getSamplingSkipFlag(IBlameStack stack)
        {
            if (stack is ISamplingStack)
            {
                ISamplingStack blameStack = (ISamplingStack)stack;
                return blameStack.getSetSamplingSkipFlag();
            }
            return false;
        }

        /// <summary>
        /// Does nothing for stacks that are not ISamplingStack.
        /// </summary>
        public void setSamplingSkipFlag(IBlameStack stack, bool flag)
        {
            if (stack is ISamplingStack)
            {
                ISamplingStack blameStack = (ISamplingStack)stack;
                blameStack.setSetSamplingSkipFlag(flag);
            }
        }

        /// <summary>
        /// Returns true when the tracer should be skipped, and a max rate of 0 turns skipping off
        /// entirely. The counter is incremented first and the rate chosen afterwards. With the
        /// defaults, counter 150 gives a rate of 10*50/100 = 5, and that call is kept because 150 %
        /// 5 is 0.
        /// </summary>
        public bool checkSamplingCounter()
        {
            if (sSamplingMaxRate == 0)
                return false;

            int currentRate = 1;
            // The reset happens only once the counter exceeds the period, so with 10000 the
            // counter reaches 10001 before the next call restarts it at 1.
            if (sSamplingCounter > sSamplingResetPeriod)
            {
                sSamplingCounter = 0;
            }
            sSamplingCounter++;

            if (sSamplingCounter <= sSamplingInitialPeriod)
            {
                currentRate = 1;// 1 by 1 tracers at the beginning
            }
            else if (sSamplingCounter <= 2 * sSamplingInitialPeriod)
            {
                // Integer division: counter 101 gives 10*1/100 = 0, which is raised to 1 below,
                // and counter 200 gives exactly the max rate of 10.
                currentRate = sSamplingMaxRate * (sSamplingCounter - sSamplingInitialPeriod) / sSamplingInitialPeriod;//linear increase
                if (currentRate < 1)
                    currentRate = 1;

            }
            else
            {
                currentRate = sSamplingMaxRate;
            }

            // A call is kept only when the counter is a multiple of the rate. At rate 10, counters
            // 210 and 220 are kept and the nine between them are skipped.
            if ((sSamplingCounter % currentRate) != 0)
            {
                return true;//skip
            }

            // Logged only for kept calls, after the decision has been made.
            if (fFeedback.isDebugEnabled(fModule))
            {
                fFeedback.debug(fModule, "Tracer Sampling Counter is " + sSamplingCounter + ", current rate is " + currentRate);
            }
            return false;
        }

        /// <summary>
        /// Makes the next check start a fresh warm-up at counter 1.
        /// </summary>
        public void resetSamplingCounter()
        {
            sSamplingCounter = 0;
        }

        /// <summary>
        /// Passes through to InvocationData and returns whatever that call returns.
        /// </summary>
        public bool setSamplingTracer(InvocationData data, int tracerIndex)
        {
            return data.setSamplingTracer(tracerIndex);
        }

        /// <summary>
        /// Handler for the max rate property: it stores the new value and zeroes the counter, which
        /// restarts the warm-up.
        /// </summary>
        class AnonymousClassPositiveIntegerConfigurationProperty : PositiveIntegerConfigurationProperty
        {
            private void InitBlock(TracerSamplingHelper enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private TracerSamplingHelper enclosingInstance;
            public TracerSamplingHelper Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            internal AnonymousClassPositiveIntegerConfigurationProperty(TracerSamplingHelper enclosingInstance, string Param1, com.melsabex.dotnetglue.java.lang.IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5)
                : base(Param1, Param2, Param3, Param4, Param5)
            {
                InitBlock(enclosingInstance);
            }
            public override void set_Renamed(System.Object value_Renamed)
            {
                sSamplingMaxRate = ((IntegerGlue)value_Renamed).intValue();
                sSamplingCounter = 0;
            }
        }

        /// <summary>
        /// Handler for the initial period property: it stores the new length of the keep-all and
        /// ramp phases and restarts the counter.
        /// </summary>
        class AnonymousClassPositiveIntegerConfigurationProperty1 : PositiveIntegerConfigurationProperty
        {
            private void InitBlock(TracerSamplingHelper enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private TracerSamplingHelper enclosingInstance;
            public TracerSamplingHelper Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            internal AnonymousClassPositiveIntegerConfigurationProperty1(TracerSamplingHelper enclosingInstance, string Param1, com.melsabex.dotnetglue.java.lang.IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5)
                : base(Param1, Param2, Param3, Param4, Param5)
            {
                InitBlock(enclosingInstance);
            }

            public override void set_Renamed(System.Object value_Renamed)
            {
                sSamplingInitialPeriod = ((IntegerGlue)value_Renamed).intValue();
                sSamplingCounter = 0;
            }
        }

        /// <summary>
        /// Handler for the reset period property: it stores the new restart threshold and zeroes
        /// the counter.
        /// </summary>
        class AnonymousClassPositiveIntegerConfigurationProperty2 : PositiveIntegerConfigurationProperty
        {
            private void InitBlock(TracerSamplingHelper enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private TracerSamplingHelper enclosingInstance;
            public TracerSamplingHelper Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            internal AnonymousClassPositiveIntegerConfigurationProperty2(TracerSamplingHelper enclosingInstance, string Param1, com.melsabex.dotnetglue.java.lang.IntegerGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5)
                : base(Param1, Param2, Param3, Param4, Param5)
            {
                InitBlock(enclosingInstance);
            }
            public override void set_Renamed(System.Object value_Renamed)
            {
                sSamplingResetPeriod = ((IntegerGlue)value_Renamed).intValue();
                sSamplingCounter = 0;
            }
        }
    }
}
