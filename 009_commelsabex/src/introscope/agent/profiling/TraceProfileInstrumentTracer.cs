namespace com.melsabex.introscope.agent.profiling
{
    using com.melsabex.dotnetglue.java.util;
    using com.melsabex.introscope.agent.blame;
    using com.melsabex.introscope.agent.trace;
    using com.melsabex.introscope.agent.trace.cas;
    using com.melsabex.introscope.agent.trace.hc2;
    using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
    using com.melsabex.introscope.agent.transactiontrace;
    using com.melsabex.util.adt;
    using com.melsabex.util.feedback;
    using com.melsabex.util.properties;

    /// <summary>
    /// Extend BlamePointTracer to create new tracer when applying metricClampRule
    /// </summary>
    public class TraceProfileInstrumentTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        private readonly Module module = TraceProfileUtils.TraceProfilerModule;
        private readonly IModuleFeedbackChannel logger;

        [System.ThreadStatic]
        private static System.Collections.Generic.Stack<bool> startedTraces;

        private static System.Collections.Generic.Stack<bool> StartedTraces
        {
            get { return startedTraces ?? (startedTraces = new System.Collections.Generic.Stack<bool>()); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="agent">IAgent</param>
        /// <param name="parameters">AttributeListing</param>
        /// <param name="probe">ProbeIdentification</param>
        /// <param name="sampleTracedObject">Object</param>
        public TraceProfileInstrumentTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
        }

        /// <summary>
        /// Add parameters into tracer's map called from StartTransaction
        /// </summary>
        /// <param name="data">Invocation data for call</param>
        /// <param name="parameters">parameters for tracer</param>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            // These values are attached to every transaction this tracer starts, marking it as
            // coming from deep instrumentation.
            parameters.put("Autotrace Trigger Criteria", "Deep Instrumentation");
            parameters.put("Is Unmonitored", "True");
        }

        /// <summary>
        /// Calls Tracer_startTrace to add parameters into map.
        /// Ignore the tranasaction if the method is in blacklist.
        /// </summary>
        /// <param name="tracerIndex">Index of the stitched invocation data, the tracer is going to update</param>
        /// <param name="data">new invocation data</param>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
            // Skipping here means neither base start nor finish runs; the outcome is recorded per
            // thread so finish stays paired with start.
            if (VirtualStack.getTransactionCache().getStartTransactionElement() != null
                && TraceProfileProcessService.fHasServiceStarted /*Not applying instrumentation before service started*/)
            {
                // Skipped probes are only honoured while enableTTProfile is on. Otherwise every
                // probe is traced.
                if (!TraceProfileProcessService.enableTTProfile || !TraceProfileProcessService.skipProbeIdentification.Contains(probe))
                {
                    data.setParameterCallback(this);
                    StartedTraces.Push(true);
                    base.ITracer_startTrace(tracerIndex, data);
                    return;
                }
            }
            StartedTraces.Push(false);
        }

        /// <summary>
        /// Calls Tracer_finishTrace to add parameters into map.
        /// Remove zero Si transaction element.
        /// Monitor total zero Si calls made - establishes the stop condition
        /// </summary>
        /// <param name="tracerIndex">Index of the stitched invocation data, the tracer is going to update</param>
        /// <param name="data">new invocation data</param>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
            bool started = StartedTraces.Count > 0 && StartedTraces.Pop();
            if (started)
            {
                {
                    // A call that took no wall-clock time is removed from the trace, and the
                    // component count is decremented to match.
                    if (data.getWallClockElapsedTime() == 0)
                    {
                        ListGlue instanceList = data.getTransactionInstanceList();
                        int pos = data.getStartInstancePositionAt(tracerIndex);
                        // Position 0 is never removed, and an out-of-range position is ignored.
                        if (pos > 0 && pos < instanceList.size())
                        {
                            instanceList.remove(pos);
                        }

                        // Decrement txn trace component count
                        TransactionCollectStatus status = data.getTransactionCollectionStatus();
                        status.decrementAndGetTxnTraceComponentCount();

                        if (TraceProfileProcessService.enableTTProfile)
                        {
                            // Count total calls for zero Si methods
                            var zeroSICountMap = VirtualStack.getTransactionCache().getZeroSIMethodCountMap();
                            object value = zeroSICountMap.get_Renamed(probe);
                            if (value != null)
                            {
                                int count = (int)value;
                                // The first zero-time call stores 1 and each later one adds 1. The
                                // 22nd zero-time call sees a count of 21 (> 20), so the method is
                                // marked to skip and its counter reset.
                                if (count > 20)
                                {
                                    TraceProfileProcessService.SkipInstrumentedMethod(probe);
                                    zeroSICountMap.remove(probe);
                                    if (logger.isDebugEnabled(this.module))
                                    {
                                        logger.debug(this.module, "Remove runtime tracing for " + probe.getProbeClassName() + ":" + probe.getProbeMethodName());
                                    }
                                }
                                else
                                {
                                    zeroSICountMap.put(probe, count + 1);
                                }
                            }
                            else
                            {
                                zeroSICountMap.put(probe, 1);
                            }
                        }
                    }
                    // Runs for zero-time calls too, so the base tracer's finish always pairs with
                    // its start.
                    base.ITracer_finishTrace(tracerIndex, data);
                }
            }
        }

        /// <summary>
        /// Overrides method in BlamePointTracer class to support component name caching in InvocationData.
        /// </summary>
        /// <param name="key">Unique key for each element.</param>
        /// <param name="tracerIndex">Index of the stitched invocation data, the tracer is going to update.</param>
        /// <param name="data">Stitched invocation data for the method</param>
        /// <param name="parent">Parent of this transaction element</param>
        /// <returns>ITransactionElement</returns>
        public override ITransactionElement getElementOnEndTrace(object key, int tracerIndex, IStackElement data, ITransactionElement parent)
        {
            // The component name is computed once per tracer index and cached in the invocation
            // data, so later calls reuse it.
            string componentName = (data as InvocationData).getComponentNameAt(tracerIndex);
            if (componentName == null)
            {
                componentName = this.getComponentName(data as InvocationData);
                (data as InvocationData).setComponentNameAt(componentName, tracerIndex);
            }
            return base.getElementOnEndTrace(key, tracerIndex, data, parent);
        }
    }
}
