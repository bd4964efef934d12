/*
 * Traces a call as a blame point whose component name is formatted from the invocation's
 * parameters and interned. ITracer_startTrace rejects an empty or malformed name by setting the
 * invalid flag and skipping the blame point. Otherwise it stores the name at the tracer index and
 * starts the base blame-point trace. ITracer_finishTrace returns early when the flag is set, so
 * the base finish runs only for traces whose base start ran. No parameter callback is registered
 * here.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer.hc2
{
    /// <summary>This class SPPageForceBlameTracer is used to constuct Page Transction Elements
    /// This is special type of transaction element which used Constant Metric when Component Name is passed.
    /// This is used while creating Blameless Transction
    /// </summary>
    /// <seealso cref="com.wily.introscope.agent.trace.hc2.ABlameInvoker"/>
    /// <seealso cref="com.wily.introscope.agent.trace.hc2.BlamePointTracer"/>
    class SPPageForceBlameTracer : BlamePointTracer
    {
        public SPPageForceBlameTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Set before validation so that ITracer_finishTrace always finds a boolean under this
            // key.
            data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);
            string componentName = getComponentName(data);

            // Null, empty, or containing any of the four marker strings means the name is rejected
            // and no blame point is started.
            if (string.IsNullOrEmpty(componentName) ||
                        componentName.Contains(Kconstants_Feilds.kDoublePipe) ||
                        componentName.Contains(Kconstants_Feilds.kFOpenBrace) ||
                        componentName.Contains(Kconstants_Feilds.kColon) ||
                        componentName.Contains(Kconstants_Feilds.kPipeColon))
            {
                data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
                return;
            }
            // The name must be stored at tracerIndex before the base start runs.
            data.setComponentNameAt(componentName, tracerIndex);
            doStartBlamePointTrace(tracerIndex, data);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            bool invalidFlag = (bool)data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag);
            if (invalidFlag)
            {
                if (SPLogger.Logger.isDebugEnabled())
                {
                    SPLogger.Logger.debug
                        (SPLogger.Module, "SPPageForceBlameTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }
            data.getComponentNameAt(tracerIndex);

            // Reached only when ITracer_startTrace accepted the name and called
            // doStartBlamePointTrace, which keeps the base start and finish paired.
            base.ITracer_finishTrace(tracerIndex, data);
        }

        /// <summary>
        /// Interning makes equal formatted names share one string instance across invocations.
        /// </summary>
        public override string getComponentName(InvocationData data)
        {
            // Send the data for descriptor also
            return string.Intern(formatParameterizedName(data));
        }

        /// <summary>
        /// Returns 0x20, the same value SPPageTransactionTracer returns.
        /// </summary>
        protected override long getFilterEnablerBit() { return 0x20L; }
    }
}
