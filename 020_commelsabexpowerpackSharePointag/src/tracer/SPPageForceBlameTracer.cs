/*
 * Traces a SharePoint page as a blame point only when its component name passes a validity check,
 * and otherwise marks the invocation so that finishing it is skipped. The boolean stored in the
 * invocation data under kTracerInvalidFlag is what ITracer_startTrace passes to
 * ITracer_finishTrace, and the two blame-stack hooks are overridden to do nothing.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer {
    internal class SPPageForceBlameTracer : BlamePointTracer {

        public SPPageForceBlameTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent , parameters , probe , sampleTracedObject) {
        }


        /// <summary>
        /// Logs the agent version and build once, when the type is first used; any exception from
        /// logging is swallowed so type initialization cannot fail because of it.
        /// </summary>
        static SPPageForceBlameTracer() {
           try {
              SPLogger.Logger.info (SPLogger.Module , SPAgentVersion.Version + SPAgentVersion.Build);
           } catch (Exception) {
           }
        }	
        public override void ITracer_startTrace(Int32 tracerIndex, InvocationData data) {
            // The flag is reset to false before any early return, so every call that went through
            // this method leaves a flag for ITracer_finishTrace to read.
            data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE); 
            String strCompName = getComponentName(data);
            // Names that are empty or hold any of four marker substrings from Kconstants_Feilds
            // are rejected: no component name is set and no blame point trace is started.
            if (String.IsNullOrEmpty(strCompName) || strCompName.Contains(Kconstants_Feilds.kDoublePipe) || strCompName.Contains(Kconstants_Feilds.kFOpenBrace) || strCompName.Contains(Kconstants_Feilds.kColon) || strCompName.Contains(Kconstants_Feilds.kPipeColon)){            
                data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
                return;               
            }
            data.setComponentNameAt(strCompName, tracerIndex);
            doStartBlamePointTrace(tracerIndex, data, strCompName);
        }

        public override void ITracer_finishTrace(Int32 tracerIndex, InvocationData data)
        {
            bool invalidForceTracer = (((bool)(data.get(Kconstants_Feilds.kTracerInvalidFlag))));
            if(invalidForceTracer) {
                if (SPLogger.Logger.isDebugEnabled()) {
                    SPLogger.Logger.debug(SPLogger.Module, "SPPageForceBlameTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }
            // Only invocations whose start passed the name check reach the base finish logic.
            base.ITracer_finishTrace(tracerIndex, data);
        }
        /// <summary>
        /// Empty override, so a call to this hook on this tracer adds nothing to the blame stack;
        /// removeComponentFromBlameStack below is empty in the same way.
        /// </summary>
        protected override void addComponentToBlameStack(String component, InvocationData data) {
        }

        protected override void removeComponentFromBlameStack(String component, InvocationData data) {
        }
    }
}
