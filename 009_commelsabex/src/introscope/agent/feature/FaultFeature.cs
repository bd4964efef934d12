using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util;
using com.melsabex.util.heartbeat;
using System;

namespace com.melsabex.introscope.agent.feature
{
    /// <summary>
    /// This class handles things that are specific to reporting faults. <br/>
    /// Faults include errors, ignored body exceptions, and client/server faults. <br/>
    /// It won't include stalls, aborts, or timeouts. <br/>
    /// </summary>
    public class FaultFeature
    {
        private static String kFaultsAttr = "SOAP Faults Per Interval";
        private static String faultsAttrSuffix = ":" + kFaultsAttr;

        /// <summary>
        /// Go through the same process to create the fault snapshot that we use
        /// for errors. The underlying mechanism is the same - exploring the
        /// calling ancestry of the faulted component
        /// </summary>
        /// <param name="data">Invocation data of the faulted component</param>
        /// <param name="faultMessage">Fault message to be put into the snapshot</param>
        /// <returns>TransactionComponentData representing the fault snapshot</returns>
        public static TransactionComponentData fetchFaultSnapshot(
          InvocationData data, String faultMessage)
        {
            // The snapshot is built from the calling thread's virtual stack, so this must run on
            // the thread that ran the faulted component. A call from a timer or worker thread
            // would explore the wrong ancestry.
            ThreadGlue currThread = ThreadGlue.currentThread();
            // Will either return null or a trace
            TransactionComponentData tData =
              VirtualStackFeatureHelper.getTransactionSnapshotFromStack(
                data, currThread, null, faultMessage);

            return tData;
        }

        public static void constructAndSendFaultSnapshotToServer(
          InvocationData data, String faultMsg, IAgent agent)
        {
            // A null snapshot is not an error here. The fault is simply not queued, and a debug
            // line is written only when debug logging is on.
            TransactionComponentData tData = fetchFaultSnapshot(data, faultMsg);
            if (tData != null)
            {
                // The snapshot is queued for the agent to send, not sent synchronously, so this
                // call returns before the server sees it.
                agent.IAgent_queueEvent(tData);
            }
            else if (agent.IAgent_getModuleFeedback().isDebugEnabled())
            {
                agent.IAgent_getModuleFeedback().debug(
                  "FaultFeature: constructAndSendFaultSnapshotToServer failed since the fault snapshot was null");
            }
        }

        /// <summary>
        /// Retrieve otherwise hidden fault info to send along with transaction
        /// traces.
        /// </summary>
        /// <param name="data">Invocation data of the faulted component</param>
        /// <param name="faultMsg">Fault message</param>
        public static void decorateTransactionsWithFault(InvocationData data,
          String faultMsg)
        {
            MelsabexTransactionStructure structure = MelsabexTransactionStructure.getInstance();
            // The message and callback are attached only when instance tracing applies to this
            // data. Otherwise the fault text never reaches a trace.
            if (structure.shouldTraceTransactionInstances(data))
            {
                // This key must match the one the callback reads back when trace parameters are
                // built. Renaming one without the other drops the message from traces.
                data.put("Extra Error Message", faultMsg);
                data.setParameterCallback(new AnonymousClassIInvocationDataParameterCallback());
            }
        }

        /**
     * Rather than check if a transaction is a fault at termination of the
     * transaction, we do most of the calculations as they are being stacked.<br/>
     * There are two ways to retrieve metrics: 
     * <li>InvocationData have a collection of IRepository object that are
     * assigned to the corresponding ITransactionElement.start and end
     * cursor</li>
     * <li>They can also be updated upstream if the transaction element
     * subscribes to downstream updates</li>
     * 
     * @param data Component that encountered the fault, NOT the owning root 
     * transaction.
     */
        public static void incrementFaultMetric(InvocationData data)
        {
            // The component's own repositories are counted first, whether or not it subscribes
            // downstream. Ancestors are counted only if they subscribe to downstream faults.
            incrementSelfRepository(data);
            incrementUpstreamRepositories(data);
        }

        /**
         * Faulted blame tracers are special cases of BlamePointTracers because they will only
         * have a consuming data structure (the counter of faulted components). 
         * @param faultElement
         * @param stackData
         */
        public static void incrementFaultMetric(FaultedBlameTransactionElement faultElement,
          IStackElement stackData)
        {

            IFaultSubscriber faultSubscriber = faultElement.getFaultSubscriber();

            if (faultSubscriber != null)
            {
                IRepository repository = faultSubscriber.getLocalFaultRepository();

                if (repository != null)
                {
                    // The hash of the stack element tags the update with this instance. A second
                    // update carrying the same hash can be tied to the same snapshot.
                    int hashForSnapshot = stackData.GetHashCode();
                    // The zero value goes with the increaser, which adds one per call. The finish
                    // time places the count in the interval the component ended in.
                    repository.update(BlamePointTracer.getIncreaser(), 0,
                      stackData.getWallClockFinishTime(), hashForSnapshot);
                }
            }
        }

        /**
         * @param InvocationData current invocation data
        */
        private static void incrementSelfRepository(InvocationData data)
        {
            // Every start cursor gets its own increment, so a component that is the start of
            // several transaction elements counts once per element.
            for (int i = 0; i < data.getStartCursorsCount(); i++)
            {
                ITransactionElement te = data.getStartCursorAt(i);
                if (te != null)
                {
                    IFaultSubscriber repo = te.getFaultSubscriber();

                    if (repo != null)
                    {
                        IRepository soapRepo = repo.getLocalFaultRepository();

                        if (soapRepo != null)
                        {
                            // The hash is taken from the faulted data itself, not from the cursor.
                            // All repositories updated for one fault then share one snapshot key.
                            int hashForSnapshot = data.GetHashCode();
                            soapRepo.update(BlamePointTracer.getIncreaser(), 0,
                              data.getWallClockFinishTime(), hashForSnapshot);
                        }
                    }
                }
            }
        }


        /** Unlike stalls, we want to flag the root component that faulted even if 
         * it wasn't subscribing, since we need the root component to show up because
         * normally it works like transaction instances.
         * The vetoed repositories are intentionally left out because I couldn't think of 
         * an easy way to integrate them.
         * @param InvocationData current invocation data
        */
        private static void incrementUpstreamRepositories(InvocationData data)
        {
            // crawl up the stack
            IStackElement curr = data.getParent();
            // This counts only non-wrapped frames. Wrapped frames are skipped without counting, so
            // the guard bounds the number of subscribing frames rather than all links.
            int recursiveKillSwitch = 0;
            while (curr != null)
            {
                // don't try and get parent data from WrappedInvocationData directly
                // It breaks because the start/end/previous/next repositories are 
                // all null, so the stall thread won't know what to do with it.
                if (curr is WrappedInvocationData)
                {
                    // A wrapped frame contributes nothing and is not counted toward the depth
                    // limit.
                    curr = curr.getParent();
                }
                else
                {
                    // for each cursor, see if it has repository. Any component that
                    // has multiple repositories will be subscribing to downstream
                    // faults, so we don't need to do an explicit check.
                    for (int i = 0; i < curr.getStartCursorsCount(); i++)
                    {
                        ITransactionElement te = curr.getStartCursorAt(i);
                        if (te != null)
                        {
                            IFaultSubscriber repo = te.getFaultSubscriber();

                            // Ancestors are counted only when they opt in to downstream faults. A
                            // non-subscribing ancestor is passed over, but the walk continues
                            // above it.
                            if (repo != null && repo.subscribeToDownstreamFaults())
                            {
                                IRepository soapRepo = repo.getLocalFaultRepository();

                                if (soapRepo != null)
                                {
                                    // The hash and finish time come from the faulted component,
                                    // not from the ancestor, so every ancestor's count refers to
                                    // the same fault instance.
                                    int hashForSnapshot = data.GetHashCode();
                                    soapRepo.update(BlamePointTracer.getIncreaser(), 0,
                                      data.getWallClockFinishTime(), hashForSnapshot);
                                }
                            }
                        }
                    } // for each repositories

                    // Check for stack corruption. This might not be 100% correct because
                    // we might be dealing with very deep stack important situations and
                    // that might not get recognized. There might be a better way to figure
                    // out this problem, but this would at least notify us that something
                    // might be wrong.
                    if (recursiveKillSwitch++ > StackRecursionHelper.kMaxRecursive)
                    {
                        // This exception propagates to the caller of incrementFaultMetric. Counts
                        // already added to lower frames stay added.
                        throw new TransactionTransitionException("Exceeded depth of stack, most likely because the " +
                          "stack is corrupted.");
                    }
                    // else (maybe not necessary, but I'm paranoid)
                    curr = curr.getParent();

                } // if it's not a wrapped data (has subscribers)
            }
        }

        /// <summary>
        /// Create a FaultedBlameTransactionElement, which still subscribes to
        /// stalls, oldmode errors, etc. but does not subscribe to downstream faults.<br/>
        /// FaultFeature interleaving also makes sure that faults are disabled in the
        /// current transaction (except if the current tranx is a mirror element, a 
        /// proper nested transaction trace, etc.
        /// </summary>
        public static FaultedBlameTransactionElement createFaultedBlameTransactionElement(
          Object key, String componentName, int blameStatus, bool isStartTrace,
          ITransactionElement parent, 
          IBlameTransactionElement previous, IBlameTransactionElement start,
          MapGlue agentMetrics,
          IRepository fTimerDataStructure, IRepository fPerIntervalDataStructure,
          IRepository fConcurrentInvocationDataStructure,
          IRepository fErrorsDataStructure,
          IRepository fStallsDataStructure,
          ProbeInformation info,
          AgentMetric[] faultMetric)
        {

            // As of 9.7, SOAP faults don't subscribe to downstream errors
            // FaultFeature just adds its own repositories to the list of agentMetrics
            IRepository faultPerInterval =
              BlamePointTracer.getCountQueuedRepository(true);

            // Temporarily turn off the SOAP filters for WCF.
            // Currently this covers both ASMX and WCF
            bool shouldIgnoreSoapFaults = false;

            // Only the first loaded stack is checked, so WCF takes precedence when both service
            // libraries are present. The flag is set when the matching setting ignores SOAP faults.
            if (ProcessLoadingDllCheck.IsWcfServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWCFServcieSoapFault())
                    shouldIgnoreSoapFaults = true;
            }
            else if (ProcessLoadingDllCheck.IsWebServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWebServiceSoapFault())
                    shouldIgnoreSoapFaults = true;
            }
            else
            {
                // Neither the WCF nor the ASMX service library is loaded, so the general setting decides
                if (ErrorReportingService.shouldIgnoreSoapFault())
                    shouldIgnoreSoapFaults = true;
            }

            // The interval repository is registered in agentMetrics only when the flag is false.
            // In every case it is still handed to the element, so it can be updated without being
            // reported.
            if (!shouldIgnoreSoapFaults)
            {
                // This writes into the caller's map, so the caller sees the added entry after
                // return.
                agentMetrics.put(faultPerInterval, faultMetric);
            }

            // The three trailing false values turn off downstream errors, stalls and faults.
            // Ancestors therefore never aggregate this element's events.
            FaultedBlameTransactionElement newElement = new FaultedBlameTransactionElement(
              key, componentName, blameStatus, isStartTrace, parent,
              previous, start, agentMetrics,
              fTimerDataStructure,
              fPerIntervalDataStructure,
              fConcurrentInvocationDataStructure,
              fErrorsDataStructure, fStallsDataStructure,
              faultPerInterval,
              info,
              false, false, false);
            return newElement;
        }

        /// <summary>
        /// Create a FaultedBlameTransactionElement, which still subscribes to
        /// stalls, oldmode errors, etc. but does not subscribe to downstream faults.<br/>
        /// FaultFeature interleaving also makes sure that faults are disabled in the
        /// current transaction (except if the current tranx is a mirror element, a 
        /// proper nested transaction trace, etc.
        /// </summary>
        public static FaultedBlameTransactionElement createFaultedBlameTransactionElement(
          Object key, String componentName, int blameStatus, bool isStartTrace,
          ITransactionElement parent, 
          IBlameTransactionElement previous, IBlameTransactionElement start,
          MapGlue agentMetrics,
          IRepository fTimerDataStructure, IRepository fPerIntervalDataStructure,
          IRepository fConcurrentInvocationDataStructure,
          IRepository fErrorsDataStructure,
          IRepository fStallsDataStructure,
          ProbeInformation info,
          AgentMetric[] faultMetric,
          bool subscribeToDownstreamErrors,
          bool subscribeToDownstreamStalls,
          bool subscribeToDownstreamFaults,
          long filterBit)
        {

            // As of 9.7, SOAP faults don't subscribe to downstream errors
            // FaultFeature just adds its own repositories to the list of agentMetrics
            IRepository faultPerInterval =
              BlamePointTracer.getCountQueuedRepository(true);

            // Temporarily turn off the SOAP filters for WCF.
            // Currently this covers both ASMX and WCF
            bool shouldIgnoreSoapFaults = false;

            // This is the same flag logic as the other overloads. Keep all three in step when
            // changing which fault types are ignored.
            if (ProcessLoadingDllCheck.IsWcfServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWCFServcieSoapFault())
                    shouldIgnoreSoapFaults = true;
            }
            else if (ProcessLoadingDllCheck.IsWebServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWebServiceSoapFault())
                    shouldIgnoreSoapFaults = true;
            }
            else
            {
                // Neither the WCF nor the ASMX service library is loaded, so the general setting decides
                if (ErrorReportingService.shouldIgnoreSoapFault())
                    shouldIgnoreSoapFaults = true;
            }

            if (!shouldIgnoreSoapFaults)
            {
                agentMetrics.put(faultPerInterval, faultMetric);
            }

            // The caller-supplied subscription flags and filter bit replace the fixed false values
            // of the shorter overload.
            FaultedBlameTransactionElement newElement = new FaultedBlameTransactionElement(
              key, componentName, blameStatus, isStartTrace, parent,
              previous, start, agentMetrics,
              fTimerDataStructure, fPerIntervalDataStructure,
              fConcurrentInvocationDataStructure,
              fErrorsDataStructure, fStallsDataStructure,
              faultPerInterval, info,
              subscribeToDownstreamErrors,
              subscribeToDownstreamStalls,
              subscribeToDownstreamFaults,
              filterBit);
            return newElement;
        }

        /// <summary>
        /// Create a FaultedBlameTransactionElement, which still subscribes to
        /// stalls, oldmode errors, etc. but does not subscribe to downstream faults.<br/>
        /// FaultFeature interleaving also makes sure that faults are disabled in the
        /// current transaction (except if the current tranx is a mirror element, a 
        /// proper nested transaction trace, etc.
        /// </summary>
        public static FaultedBlameTransactionElement createFaultedBlameTransactionElement(
          Object key, String componentName, int blameStatus, bool isStartTrace,
          ITransactionElement parent, 
          IBlameTransactionElement previous, IBlameTransactionElement start,
          MapGlue agentMetrics,
          IRepository fTimerDataStructure, IRepository fPerIntervalDataStructure,
          IRepository fConcurrentInvocationDataStructure,
          IRepository fErrorsDataStructure,
          IRepository fStallsDataStructure,
          ProbeInformation info,
          AgentMetric[] faultMetric,
          bool subscribeToDownstreamErrors,
          bool subscribeToDownstreamStalls,
          bool subscribeToDownstreamFaults)
        {

            // As of 9.7, SOAP faults don't subscribe to downstream errors
            // FaultFeature just adds its own repositories to the list of agentMetrics
            IRepository faultPerInterval =
              BlamePointTracer.getCountQueuedRepository(true);

            // Temporarily turn off the SOAP filters for WCF.
            // Currently this covers both ASMX and WCF
            bool shouldIgnoreSoapFaults = false;

            if (ProcessLoadingDllCheck.IsWcfServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWCFServcieSoapFault())
                    shouldIgnoreSoapFaults = true;
            }
            else if (ProcessLoadingDllCheck.IsWebServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWebServiceSoapFault())
                    shouldIgnoreSoapFaults = true;
            }
            else
            {
                // Neither the WCF nor the ASMX service library is loaded, so the general setting decides
                if (ErrorReportingService.shouldIgnoreSoapFault())
                    shouldIgnoreSoapFaults = true;
            }

            if (!shouldIgnoreSoapFaults)
            {
                agentMetrics.put(faultPerInterval, faultMetric);
            }

            // This is the same as the filter-bit overload, but leaves the filter to the
            // constructor's own default.
            FaultedBlameTransactionElement newElement = new FaultedBlameTransactionElement(
              key, componentName, blameStatus, isStartTrace, parent,
              previous, start, agentMetrics,
              fTimerDataStructure, fPerIntervalDataStructure,
              fConcurrentInvocationDataStructure,
              fErrorsDataStructure, fStallsDataStructure,
              faultPerInterval, info,
              subscribeToDownstreamErrors,
              subscribeToDownstreamStalls,
              subscribeToDownstreamFaults);
            return newElement;
        }

        /// <summary>
        /// Get fault metric name from component name
        /// </summary>
        /// <param name="component">Component name</param>
        /// <returns>Fault metric name</returns>
        public static String getFaultsMetricName(String component)
        {
            // For example, component "Frontends|App" yields "Frontends|App:SOAP Faults Per
            // Interval".
            return (component + faultsAttrSuffix);
        }

        /// <summary>
        /// Copies the extra error message of the invocation data into the
        /// trace parameters.
        /// </summary>
        private class AnonymousClassIInvocationDataParameterCallback : IInvocationDataParameterCallback
        {
            /// <summary>
            /// This runs when trace parameters are built, which can be after
            /// decorateTransactionsWithFault has returned. It reads whatever the data holds at that
            /// moment.
            /// </summary>
            public virtual void IInvocationDataParameterCallback_addParameters(InvocationData data,
              MapGlue parameters)
            {
                parameters.put("Extra Error Message", data.get_Renamed("Extra Error Message"));
            }
        }
    }
}
