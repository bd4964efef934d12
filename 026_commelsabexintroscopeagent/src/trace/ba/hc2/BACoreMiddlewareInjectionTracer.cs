/*
 * Registers the browser-agent script injector with the application's service collection when a
 * traced ConfigureServices method runs. The constructor calls
 * BAScriptInjectorMiddleware.Initialize until one call succeeds, tracked by the static initFlag,
 * and makes sure BAInfoTracer is set up. When auto-injection is enabled, ITracer_startTrace calls
 * injectBAMiddlewareFilter. That method picks the IServiceCollection argument and hands it to
 * BAScriptInjectorExtensions.UseBAScriptInjector. The remaining trace callbacks do nothing.
 */
using System;
using System.Reflection;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using com.melsabex.introscope.agent.trace.ba.utils;
using com.melsabex.introscope.agent.trace.asp.hc2;

namespace com.melsabex.introscope.agent.trace.ba.hc2
{
    public class BACoreMiddlewareInjectionTracer : ASingleInstanceTracerFactoryHC, ITracer
    {
        private static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("BrowserAgent");
        private ReentrancyLevel fReentrancyLevel;
        IAgent fAgent;
        IModuleFeedbackChannel feedback;
        private static readonly bool kLogHttpProperties = true;
        /// <summary>
        /// Static and shared by all instances. It becomes true only when Initialize returns true; a
        /// false result leaves it unset, so the next tracer that is constructed tries again.
        /// </summary>
        static bool initFlag = false;
        public BACoreMiddlewareInjectionTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
                                      Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);
            fAgent = agent;
            feedback = agent.IAgent_getModuleFeedback();
            if (!initFlag)
            {
                initFlag = BAScriptInjectorMiddleware.Initialize(agent, feedback);
            }
            // The snippet the middleware injects carries the agent's identity, which BAInfoTracer
            // keeps.
            if (!BAInfoTracer.g_initialized)
            {
                BAInfoTracer.Init(agent);
            }
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The auto-injection setting is checked on each call, because ITracerFactory_isShutoff
            // never shuts this factory off.
            if (BTThreadLocalAdministrator.getInstance().isAutoInjectionEnabled())
            {
                injectBAMiddlewareFilter(data);
            }
        }

        private void injectBAMiddlewareFilter(InvocationData data)
        {
            bool debugLogs = feedback.isDebugEnabled();
            if (debugLogs)
            {
                feedback.debug(sModule, "Filter Injection Started");
            }
            try
            {
                String methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
                // Probes on any other method pass through without doing anything.
                if (methodName.Equals("ConfigureServices"))
                {
                    IServiceCollection serviceCollection = null;
                    // With one parameter, the collection is read from index 0; with two, from
                    // index 1. Any other count, or an argument that is not an IServiceCollection,
                    // leaves it null and registration is skipped.
                    if (data.getInvocationParameterCount() == 1)
                    {
                        serviceCollection = data.getInvocationParameterAsObject(0) as IServiceCollection;
                    }
                    if (data.getInvocationParameterCount() == 2)
                    {
                        serviceCollection = data.getInvocationParameterAsObject(1) as IServiceCollection;
                    }
                    if (serviceCollection == null)
                    {
                        if (feedback.isDebugEnabled())
                        {
                            feedback.debug(sModule, "Failed to get ServiceCollection from " + data.getInvocationObject()?.ToString());
                        }
                        return;
                    }
                    // Logged at info level, unlike the other messages here, so the registration is
                    // recorded even when debug output is off.
                    feedback.info(sModule, "Found ServiceCollection, will add browser agent javascript injector");
                    BAScriptInjectorExtensions.UseBAScriptInjector(serviceCollection);
                }
            }
            catch (Exception e)
            {
                // Failures are only reported when debug output is enabled; otherwise they are
                // dropped.
                if (debugLogs)
                {
                    feedback.debug(sModule, "Failed to inject", e);
                }
            }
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

        /// <summary>
        /// Always returns false, so start calls keep arriving and injectBAMiddlewareFilter is gated
        /// only by the auto-injection check in ITracer_startTrace.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }
    }
}
