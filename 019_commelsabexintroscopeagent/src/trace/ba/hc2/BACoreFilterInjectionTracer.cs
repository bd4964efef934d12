using System;
using System.Reflection;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.asp;

namespace com.melsabex.introscope.agent.trace.ba.hc2
{
    /// <summary>
    /// Browser agent filter injection tracer; it is active only when auto injection is enabled, and
    /// its trace callbacks are empty.
    /// </summary>
    public class BACoreFilterInjectionTracer : ASingleInstanceTracerFactoryHC, ITracer
    {
        //Reentrancy as a BlamePoint
        private ReentrancyLevel fReentrancyLevel;

        private com.melsabex.introscope.agent.IAgent fAgent;
        private com.melsabex.util.feedback.IModuleFeedbackChannel feedback;

        static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("BrowserAgent");
        static String filterinjectedKey = "FILTER_INJECTION_KEY";

        public BACoreFilterInjectionTracer(com.melsabex.introscope.agent.IAgent agent,
                                                com.melsabex.util.properties.AttributeListing parameters,
                                                ProbeIdentification probe,
                                                Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // Computed from the parameters, but ITracerFactory_getReentrancyLevel still returns
            // kNone.
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);

            fAgent = agent;
            feedback = agent.IAgent_getModuleFeedback();
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        public void injectBrtmFilter(InvocationData data)
        {
        }

        public Object GetPropValue(Object src, string propName)
        {
            // Public instance properties only; src must not be null, and a missing property gives
            // null rather than an error.
            PropertyInfo property = src.GetType().GetProperty(propName);
            if (property != null)
            {
                return property.GetValue(src, null);
            }
            return null;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone; 

        }

        protected override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement elementData)
        {
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
        }

        public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
        }

        //Stop the request from being instrumented by other Tracers.
        //This avoids CrossThreadCorrelationTracer2(Used by TimedStackTracerWeb) and 
        //CorrelationTracer (Used by tracers connected to TSExecTransactionController)
        //from registering on start and end trace methods.
        public override Boolean ITracerFactory_isShutoff()
        {
            // it is turn into opposite, because it was auto enable by default and not configed by user before
            // it is really not enable by default, user has to sett this to injectFilters manually
            return !BTThreadLocalAdministrator.getInstance().isAutoInjectionEnabled();
        }
    }
}
