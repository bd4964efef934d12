/*
 * A blame-point tracer for WCF SOAP faults. It builds faulted transaction elements that carry a
 * per-component error metric. For each traced fault it may send a fault snapshot, decorate
 * transactions and increment the fault metric. ErrorReportingService decides what is ignored.
 * shouldIgnoreWCFServcieSoapFault switches the tracer back to ordinary blame elements with no
 * metric increment, while shouldIgnore and shouldIgnoreWCFFault filter by fault signature.
 */
using System;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.spec.metric;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.powerpack.webservices.dotnet;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.fault.dotnet.hc2
{
    public class WCFSOAPFaultTracer : com.melsabex.introscope.agent.trace.hc2.BlamePointTracer
    {
        /// <summary>
        /// Suffix used both in the error metric name and in the blame key.
        /// </summary>
        public static String SOAP_FAULT_PER_INTERVAL = "SOAP Faults Per Interval";

        public WCFSOAPFaultTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        protected override MelsabexTransactionElement constructTransactionElement(Object key,
                                                                              String componentName,
                                                                              int blameStatus,
                                                                              bool isStartTrace,
                                                                              ITransactionElement parent,
                                                                              IBlameTransactionElement previous,
                                                                              IBlameTransactionElement start,
                                                                              ProbeInformation info)
        {
            // When service SOAP faults are ignored, a plain blame element is built with no error
            // metric.
            if (ErrorReportingService.shouldIgnoreWCFServcieSoapFault())
            {
                return base.constructTransactionElement(key, componentName, blameStatus, isStartTrace, parent, previous, start, info);
            }
            MapGlue invocationMap = new HashMapGlue();
            // For example, component "Svc" gives the metric name "Svc:SOAP Faults Per Interval".
            AgentMetric[] errorMetrics = createErrorsMetric(componentName + ":" + SOAP_FAULT_PER_INTERVAL);
            return FaultFeature.createFaultedBlameTransactionElement(key,
                                                                     componentName,
                                                                     blameStatus,
                                                                     isStartTrace,
                                                                     parent,
                                                                     previous,
                                                                     start,
                                                                     invocationMap,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     null,
                                                                     info,
                                                                     errorMetrics);
        }

        protected override IBlameComponent getBlameComponent(int tracerIndex, InvocationData data)
        {
            ABlameComponent blameComponent = ABlameComponent.getInstance(getBlameKey(data));
            return blameComponent;
        }

        protected override Object getBlameKey(InvocationData data)
        {
            // For example, component "Svc" gives the key "Svc|SOAP Faults Per Interval". The
            // separator here is "|", not the ":" used in the metric name.
            return getComponentName(data) + "|" + SOAP_FAULT_PER_INTERVAL;
        }

        protected override void updateCustomMetricsIfAny(MelsabexTransactionElement start, InvocationData data)
        {
            // The first invocation parameter must be an Exception or null; any other type makes
            // the cast throw.
            Exception fault = (Exception)data.getInvocationParameterAsObject(0);
            if (fault != null)
            {
                String name = getFormattedName();
                int placeholderIndex = name.IndexOf(KConstants.kOperationNamePlaceholder);
                // Only names containing the operation placeholder get fault reporting. The start
                // element's component name then replaces the formatted name in the signature.
                if (placeholderIndex != -1)
                {
                    name = ((BlameTransactionElement)start).getComponentName();
                    // For example: "SOAP Fault: Svc: System.ServiceModel.FaultException: Bad
                    // input".
                    String faultSignature = "SOAP Fault: " + name + ": " + fault.GetType().FullName + ": " + fault.Message;
                    if (!ErrorReportingService.shouldIgnore(faultSignature))
                    {
                        // Snapshot and decoration are skipped only when the service-fault switch
                        // is on and shouldIgnoreWCFFault also matches this signature.
                        if (!ErrorReportingService.shouldIgnoreWCFServcieSoapFault() || !ErrorReportingService.shouldIgnoreWCFFault(faultSignature))
                        {
                            FaultFeature.constructAndSendFaultSnapshotToServer(data, faultSignature, getAgent());
                            FaultFeature.decorateTransactionsWithFault(data, faultSignature);
                        }
                        // The metric is counted only when the service-fault switch is off, which
                        // is also the only case in which constructTransactionElement creates it.
                        if (!ErrorReportingService.shouldIgnoreWCFServcieSoapFault())
                        {
                            FaultFeature.incrementFaultMetric(data);
                        }
                    }
                }
            }
        }
    }
}
