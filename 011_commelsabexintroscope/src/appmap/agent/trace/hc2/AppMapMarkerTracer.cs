/*
 * Marks a probed method as an application-map node and reports it on each of the map stacks its
 * parameters select. The constructor turns the nodeLevel and ownerType parameters into a fixed
 * array of stack types and shuts the tracer off when none resolve. At run time the start and
 * finish hooks keep the cross-process calling component current on a shared virtual stack. On
 * finish, when the invocation has a new map cursor, a replayer runs replay_startTrace,
 * replay_finishTrace and replay_shutdown in that order for each stack type. Those calls add and
 * remove the map component and push and pop a per-thread metric-name map.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.appmap.agent.trace.hc2;
using com.melsabex.introscope.spec.agent.beans.appmap;
using Module = com.melsabex.util.feedback.Module;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.transactiontrace;
using System;
using AttributeListing = com.melsabex.util.properties.AttributeListing;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.server.transactiontrace;
using ABundledTracerFactory = com.melsabex.introscope.agent.trace.ABundledTracerFactory;

namespace com.melsabex.introscope.appmap.agent.trace.hc2
{
    public class AppMapMarkerTracer : ABundledTracerFactory, ITracer, IAppMapReplayerTracer, CrossCorrelationStringParameterProvider, ICacheableInvocationDataTracerFactory, IMetricNameFormatListener
    {
        /// <summary>
        /// Also passed to the Module below, so it labels every message this tracer writes to the
        /// feedback channel.
        /// </summary>
        private const string kName = "AppMapMarkerTracer";

        private static readonly Module kModule = new Module(kName);

        /// <summary>
        /// Name of the probe parameter whose value decides whether this node is a backend; only an
        /// exact, case-sensitive match with the next constant counts.
        /// </summary>
        private const string kBoundaryType = "boundaryType";

        private const string kBoundaryTypeBackend = "Backend";

        /// <summary>
        /// Empty array used as the starting stack set, so readers that run before initialization
        /// see zero types rather than null.
        /// </summary>
        private static readonly IStackType[] kUndefinedStackType = new IStackType[0];

        /// <summary>
        /// Written once by initializeStackType and only read after that; the array is replaced as a
        /// whole, never changed in place, so readers see either the empty array or the full result.
        /// </summary>
        private volatile IStackType[] stackType = kUndefinedStackType;

        private IModuleFeedbackChannel fFeedback;

        private IAppMapDecisionSupportBean fOracle;

        private String fNodeType;

        /// <summary>
        /// Starts true, so an instance made with the parameterless constructor stays shut off, and
        /// the full constructor clears it only after the feedback channel and oracle are obtained.
        /// </summary>
        private bool fShutoff = true;

        private bool fIsBackend;

        /// <summary>
        /// True when the isCrossProcess parameter is present at all; its value is never looked at.
        /// </summary>
        private volatile bool fShouldDoCrossInfo;

        /// <summary>
        /// True when the isForcedCrossProcess parameter is present; it is passed to every replay
        /// and also makes this node an endpoint in replay_startTrace.
        /// </summary>
        private volatile bool fIsForcedFirstCrossProcess;

        /// <summary>
        /// True when exactly one stack type resolved, which lets the hot paths use types[0] and
        /// skip the loop.
        /// </summary>
        private volatile bool fIsOneStack;

        // optimizations for hot path (metric matching)
        private volatile bool fIsNoStack;

        /// <summary>
        /// Leaves fShutoff true and fFeedback unset, so this instance never traces.
        /// </summary>
        public AppMapMarkerTracer()
        {
            // Written out even though false is already the default, so both constructors state the
            // same starting backend flag.
            fIsBackend = false;
        }

        /// <summary>
        /// The abstrsct class expects the following constructor
        /// </summary>
        public AppMapMarkerTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)

                : base(agent, parameters, probe, sampleTracedObject)

        {

            // If either lookup throws, the tracer is shut off rather than left half built; the
            // warning goes through getAgent in case the feedback field was never assigned.
            try
            {
                fFeedback = agent.IAgent_getModuleFeedback();
                fOracle = AppMapService.getOracleInstance();
                fShutoff = false;
            }
            catch (Exception e)
            {
                try
                {
                    getAgent().IAgent_getModuleFeedback().warn(kModule, "Tracer failed initialization");
                    getAgent().IAgent_getModuleFeedback().verbose(kModule, "Tracer failed initialization", e);
                }
                catch (Exception)
                {
                    //do nothing
                }
                fShutoff = true;
            }

            if (!fShutoff)
            {

                fNodeType = getParameter("nodeType");
                String boundaryType = getParameter(kBoundaryType);
                // Any other value, or a missing parameter, marks the node as not a backend.
                if (boundaryType != null && boundaryType.Equals(kBoundaryTypeBackend))
                {
                    fIsBackend = true;
                }
                else
                {
                    fIsBackend = false;
                }


                // Must run after fFeedback is set, because it logs a warning for each level and
                // owner pair that does not resolve.
                initializeStackType();

                // No resolved stack type means nothing to report, so the tracer is turned off for
                // good, even though setup succeeded.
                fShutoff |= fIsNoStack;

                fShouldDoCrossInfo = getParameter("isCrossProcess") != null;

                fIsForcedFirstCrossProcess = getParameter("isForcedCrossProcess") != null;

            }

            else
            {
                fIsBackend = false;
            }

        }

        private IStackType[] getStackType()
        {
            return stackType;
        }


        /// <summary>
        /// Runs on method entry. When cross-process info is on, it pushes this invocation onto the
        /// virtual app-map stack and names this tracer as the calling component on the shared
        /// cross-process data. finishTrace later undoes this by naming the parent provider and
        /// popping.
        /// </summary>
        public virtual void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // An aborted transaction gets no push, so finishTrace must not pop for it; the peek
            // check there relies on this.
            if (data.isTransactionAborted())
            {
                return;
            }


            if (fShouldDoCrossInfo)
            {
                VirtualStack.pushAppMap(this, data);
                IStackType[] types = getStackType();

                if (fIsOneStack)
                {
                    SharedCrossProcessData context = data.getSharedCrossProcessData();
                    // With one stack only types[0] is set; the other branch does the same call for
                    // every type in array order.
                    AppMapCrossProcessHelper.setCallingComponentName(context, types[0], this);
                    AppMapCrossProcessHelper.setCallingComponentType(context, this);
                }
                else
                {
                    SharedCrossProcessData context = data.getSharedCrossProcessData();
                    for (int i = 0; i < types.Length; i++)
                    {

                        AppMapCrossProcessHelper.setCallingComponentName(context, types[i], this);
                        // The component type is set once per stack in this loop, with the same
                        // provider each time.
                        AppMapCrossProcessHelper.setCallingComponentType(context, this);
                    }
                }
            }
        }


        /// <summary>
        /// Runs on method exit in two parts. First, if a new map cursor exists, it replays this
        /// node onto each stack type. Then, if this invocation is on top of the virtual stack, it
        /// restores the caller identity and pops.
        /// </summary>
        public virtual void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {

            if (!data.isTransactionAborted() && data.hasNewAppMapCursor())
            {
                IStackType[] types = getStackType();

                if (fIsOneStack)
                {
                    // A new replayer object is made on each call; it keeps the tracer index and
                    // invocation data so that executeAppMap can pass them to the three replay
                    // steps.
                    new AppMapMarkerTracer.AnonymousClassAppMapReplayer(tracerIndex, data, this).replayAppMapOnStack(types[0], data, tracerIndex, fIsForcedFirstCrossProcess);
                }
                else
                {

                    for (int i = 0; i < types.Length; i++)
                    {
                        IStackType rootStackType = types[i];

                        new AppMapMarkerTracer.AnonymousClassAppMapReplayer1(tracerIndex, data, this).replayAppMapOnStack(rootStackType, data, tracerIndex, fIsForcedFirstCrossProcess);
                    }
                }
            }


            // The identity check keeps the pop balanced: only the invocation that startTrace
            // pushed is popped, and a mismatched top is left alone.
            if (fShouldDoCrossInfo && VirtualStack.peekAppMap() == data)
            {
                // The parent provider stands in for this tracer, so later outgoing calls are
                // credited to the enclosing map node once this method ends.
                CrossCorrelationStringParameterProvider provider = data.getCrossProcessStringParentProvider();
                IStackType[] types = getStackType();
                if (fIsOneStack)
                {
                    SharedCrossProcessData context = data.getSharedCrossProcessData();
                    AppMapCrossProcessHelper.setCallingComponentName(context, types[0], provider);
                    AppMapCrossProcessHelper.setCallingComponentType(context, provider);
                }
                else
                {
                    SharedCrossProcessData context = data.getSharedCrossProcessData();
                    for (int i = 0; i < types.Length; i++)
                    {
                        AppMapCrossProcessHelper.setCallingComponentName(context, types[i], provider);
                        AppMapCrossProcessHelper.setCallingComponentType(context, provider);
                    }
                }

                // Popped only after the parent's name and type are written, so the context never
                // holds a popped tracer.
                VirtualStack.popAppMap(data);
            }
        }

        //////////////////////////////
        // Verification of Activation
        //////////////////////////////
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            // One tracer instance serves all invocations, as ITracerFactory_allocateTracer returns
            // this.
            return ReentrancyLevel.kInstance;
        }

        /// <summary>
        /// Checked again on every replay; the service flags can change after construction, while
        /// fShutoff is fixed once built.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return fShutoff || !AppMapService.hasStarted() || !AppMapService.isAppMapEnabled();

        }

        /// <summary>
        /// Builds the cross product of the filtered levels and the filtered owners. For example,
        /// nodeLevel "A,B" with both levels enabled and ownerType "X" asks the service for (A,X)
        /// and (B,X), so at most two stack types result. Pairs the service cannot resolve are
        /// logged and skipped.
        /// </summary>
        private void initializeStackType()
        {
            String levels = getParameter("nodeLevel");
            ListGlue filteredLevels = filterLevels(levels);
            String owners = getParameter("ownerType");
            ListGlue filteredOwners = filterOwners(owners);
            ListGlue types = new ArrayListGlue();
            for (int i = 0; i < filteredLevels.size(); i++)
            {
                for (int j = 0; j < filteredOwners.size(); j++)
                {
                    IStackType t = AppMapService.getStackType((String) filteredLevels.getValue(i),(String) filteredOwners.getValue(j));
                    if (t == null)
                    {
                        ProbeIdentification probeIdentification = getProbeIdentification();
                        fFeedback.warn(kModule, "Tracer " + probeIdentification.getRuntimePackageAndClassName() + "." + probeIdentification.getProbeMethodName() + probeIdentification.getProbeMethodDescriptor() + " does not have correct parameters [nodeLevel, ownerType] "
                                               + filteredLevels.getValue(i) +  ";" + filteredOwners.getValue(j));
                        // A pair that does not resolve adds nothing, so the result can hold fewer
                        // types than levels times owners, or none at all.
                        continue;
                    }
                    else
                    {
                        types.add(t);
                    }
                }
            }

            // The array cast follows the glue list's toArray signature, which returns Object[].
            IStackType[] result = new IStackType[types.size()];
            result = (IStackType[])(Object[])types.toArray(result);

            // Both flags are set before the new array is stored.
            fIsOneStack = result.Length == 1;

            fIsNoStack = result.Length == 0;
            stackType = result;
        }

        /// <summary>
        /// A value without a comma is kept as it is, without the isLevelEnabled check. A list with
        /// commas is split and only enabled entries are kept; entries are not trimmed, so "A, B"
        /// checks " B". A null value gives an empty list.
        /// </summary>
        private ListGlue filterLevels(String levels)
        {
            ListGlue result = new ArrayListGlue();

            if (levels != null)
            {

                if (levels.IndexOf(",")==-1)
                {
                    result.add(levels);
                    return result;
                }
                String[] temporary = levels.Split(',');

                for (int i = 0; i < temporary.Length; i++)
                {
                    if (AppMapService.isLevelEnabled(temporary[i]))
                    {
                        result.add(temporary[i]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same rules as filterLevels, with isOwnerTypeEnabled as the check: a single owner is kept
        /// unchecked and a comma list keeps only enabled owners.
        /// </summary>
        private ListGlue filterOwners(String owners)
        {
            ListGlue result = new ArrayListGlue();
            if (owners != null)
            {
                if (owners.IndexOf(",")==-1)
                {
                    result.add(owners);
                    return result;
                }

                String[] temporary = owners.Split(',');
                for (int i = 0; i < temporary.Length; i++)
                {
                    if (AppMapService.isOwnerTypeEnabled(temporary[i]))
                    {
                        result.add(temporary[i]);
                    }
                }
            }
            return result;
        }

        //==================================================================================================
        // Helper methods
        //==================================================================================================
        private String getMapComponent(InvocationData data)
        {
            // The component name comes from the factory's parameterized-name formatting applied to
            // this invocation.
            String appMapComponent = formatParameterizedName(data);

            return appMapComponent;
        }

        /// <summary>
        /// Supplies cross-correlation values for outgoing calls. It walks the app-map parents from
        /// the top of the virtual stack to the first invocation that carries this factory. If none
        /// is found it logs an error and returns null. Unknown keys also return null.
        /// </summary>
        public virtual string getParam(string key)
        {
            InvocationData data = VirtualStack.peekAppMap();

            while (data != null)
            {
                if (data.hasTracerFactory(this))
                {
                    break;
                }
                data = data.getAppMapParent();
            }
            if (data == null)
            {
                fFeedback.error(kModule, "Could not find invocation data for tracer ;"+getParameter("ownerType")+";"+getParameter("nodeLevel")+";"+fNodeType+";"+getParameter("name"));
                return null;
            }

            // The class-name and method-name keys both return the full formatted component name.
            if ("AppMapCallerClassName".Equals(key))
            {
                return getMapComponent(data);
            }
            else if ("AppMapCallerMethodName".Equals(key))
            {
                return getMapComponent(data);
            }
            else if ("AppMapCallerType".Equals(key))
            {
                return fNodeType;
            }
            else if ("AppMapCallerHost".Equals(key))
            {
                // Host, process and agent are entries 0, 1 and 2 of the agent's triplet.
                return getAgent().IAgent_getHostProcessAgentTriplet()[0];
            }
            else if ("AppMapCallerProcess".Equals(key))
            {
                return getAgent().IAgent_getHostProcessAgentTriplet()[1];
            }
            else if ("AppMapCallerAgent".Equals(key))
            {
                return getAgent().IAgent_getHostProcessAgentTriplet()[2];
            }

            return null;
        }
        //==================================================================================================
        // END - Helper methods
        //==================================================================================================

       
        private AUniqueCandidate getUniqueCandidateMetricSet(InvocationData data, String component)
        {

            // Keys the metric candidate by component name plus the probe's runtime class, method
            // name and method descriptor.
            AUniqueCandidate u = AUniqueCandidate.getInstance(component, data.getProbeInformation().getProbeIdentification().getRuntimePackageAndClassName(), data.getProbeInformation().getProbeIdentification().getProbeMethodName(), data.getProbeInformation().getProbeIdentification().getProbeMethodDescriptor());
            return u;
       
        }

        /// <summary>
        /// Returns null when the invocation has no shared cross-process data or that data has no
        /// sequence id; otherwise the id in outgoing format.
        /// </summary>
        private String fetchCurentOutgoingSeqId(InvocationData data)
        {
            SharedCrossProcessData crossTransactionContext = data.getSharedCrossProcessData();
            String outgoingSeqId = null;
            if (crossTransactionContext != null)
            {
                SequenceId transId = crossTransactionContext.getSeqID();
                if (transId != null)
                {
                    outgoingSeqId = transId.getSequenceIdOutgoingFormat();
                }
            }
            return outgoingSeqId;
        }


        /// <summary>
        /// Adds this node to the given map stack. Returns false, and changes nothing, when the
        /// tracer is shut off, or when a non-backend node is neither an endpoint nor renamed by an
        /// AppMap.NewName entry. Otherwise it records the component name at tracerIndex for
        /// replay_finishTrace, pushes a metric-name map on class-method-app stacks, and lets
        /// blame-point tracers export their name formats.
        /// </summary>
        public virtual bool replay_startTrace(int tracerIndex, InvocationData data, IAppMapStack stack)
        {

            bool shouldReplay = !ITracerFactory_isShutoff();
            if (!shouldReplay)
            {
                return false;
            }


            // Intermediate nodes enabled globally, or a forced cross-process probe, makes every
            // such node an endpoint.
            bool isEndPoint = AppMapService.isIntermediateNodesEnabled() || fIsForcedFirstCrossProcess;

            if (!fIsBackend && !isEndPoint && (data.get_Renamed("AppMap.NewName") == null))
            {
                return false;
            }



            IModuleFeedbackChannel feedback = fFeedback;
            bool enabled = feedback.isTraceEnabled(kModule);

            String component = getMapComponent(data);

            //Encode incoming/outgoing cross id tokens in the appmap.


            HashMapGlue appMapComponentValues = new HashMapGlue();

            String outgoingSeqId = fetchCurentOutgoingSeqId(data);
            String outgoingKey = "OutgoingSeqNo";

            // The OutgoingSeqNo entry is left out when there is no sequence id; nodeType is always
            // set, even when it is null.
            if (outgoingSeqId != null)
            {
                appMapComponentValues.put(outgoingKey, outgoingSeqId);
            }

            appMapComponentValues.put("nodeType", fNodeType);

            stack.directAddMapComponent(component, appMapComponentValues);

            // Tell the next matching tracer delegated to it which node to use
            data.setComponentNameAt(component, tracerIndex);

            // The push is matched by the pop in replay_finishTrace, which checks the same two
            // conditions.
            if (AppMapService.areMetricsEnabled() && ((AppMapStack)stack).getStackType() == AppMapService.kStackTypeClassMethodApp)
            {
                AUniqueCandidate candidate = getUniqueCandidateMetricSet(data, component);
                MetricNamesThreadLocalHelper.pushActiveMetricNameMap(candidate);
            }

            //Collect tracers, to allow for parameterized names
            ITracer[] blamePointTracers = data.getTracersByType(typeof(com.melsabex.introscope.agent.trace.BlamePointTracer));
            // The array index i is passed as the parameter position, so each tracer exports under
            // its own slot.
            for (int i = 0; i < blamePointTracers.Length; i++)
            {
                if (blamePointTracers[i] != null)
                {
                    ((ATracerFactory)blamePointTracers[i]).exportParameterNameAndRuntimeFormat(this, i, data);
                }
            }

            // Same export for the hc2 blame-point tracer type, which is a separate type with its
            // own array and its own indices starting at zero.
            ITracer[] hc2BlamePointTracers = data.getTracersByType(typeof(com.melsabex.introscope.agent.trace.hc2.BlamePointTracer));

            for (int i = 0; i < hc2BlamePointTracers.Length; i++)
            {
                if (hc2BlamePointTracers[i] != null)
                {
                    ((ATracerFactory)hc2BlamePointTracers[i]).exportParameterNameAndRuntimeFormat(this, i, data);
                }
            }

            return true;
        }


        /// <summary>
        /// Removes the component recorded by replay_startTrace for this tracer index; if no name
        /// was recorded, nothing is removed. The database callback can add connection data to the
        /// parameters, and the sent callback handles a failed send. The metric-map pop uses the
        /// same conditions as the push.
        /// </summary>
        public virtual bool replay_finishTrace(int tracerIndex, InvocationData data, IAppMapStack stack)
        {
            String name = data.getComponentNameAt(tracerIndex);

            if (name != null)
            {

                stack.directRemoveMapComponent(name, new DatabaseCallback(this, data), new AnonymousClassICallBackOnSent(data, this));
            }

            if (AppMapService.areMetricsEnabled() && ((AppMapStack)stack).getStackType() == AppMapService.kStackTypeClassMethodApp)
            {
                MetricNamesThreadLocalHelper.popMetricNamesMap();
            }

            return true;
        }



        /// <summary>
        /// Adds a DatabaseConnection parameter for Database nodes when catalyst integration is
        /// enabled; any failure is logged at trace level only and the parameters stay as they were.
        /// </summary>
        private class DatabaseCallback : IComponentParameterCallback
        {
            private const String kNoUrlFormatterResult = "None";

            private const String kUrlFormatPlaceholder = "{url}";

            internal DatabaseCallback(AppMapMarkerTracer enclosingInstance, InvocationData data)
            {
                InitBlock(enclosingInstance);
                fData = data;
            }

            public virtual void IComponentParameterCallback_addParameters(MapGlue parameters)
            {
                if (parameters != null && AppMapService.isCatalystIntegrationEnabled() && "Database".Equals(Enclosing_Instance.fNodeType))
                {
                    try
                    {
                        parameters.put("DatabaseConnection", getUrl(fData));
                    }
                    catch (System.Exception e)
                    {
                        if (Enclosing_Instance.fFeedback.isTraceEnabled(AppMapMarkerTracer.kModule))
                        {
                            Enclosing_Instance.fFeedback.trace(AppMapMarkerTracer.kModule, "Cannot get Database information:" + e.Message);
                        }
                    }
                }
            }
            private AppMapMarkerTracer enclosingInstance;
            public AppMapMarkerTracer Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private void InitBlock(AppMapMarkerTracer enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            private InvocationData fData;
            /// <summary>
            /// Formats the "{url}" placeholder through the tracer's custom name formatter. With no
            /// formatter it returns the literal "None".
            /// </summary>
            private Object getUrl(InvocationData data)
            {
                INameFormatter formatter = Enclosing_Instance.getCustomNameFormatter();
                if (formatter != null)
                {
                    String urlPlaceholder = kUrlFormatPlaceholder;
                    return formatter.INameFormatter_format(urlPlaceholder, data);
                }
                return kNoUrlFormatterResult;
            }
        }



        /// <summary>
        /// Passed to the stack when a component is removed; on a failed send it resets the app-map
        /// stamp on the transaction's start element, if there is one.
        /// </summary>
        private class AnonymousClassICallBackOnSent : ICallBackOnSent
        {

            public virtual void onSent(bool sucess)
            {
                if (!sucess)
                {
                    ITransactionElement transaction = data.getStartTransactionElement();
                    if (transaction != null)
                    {
                        transaction.resetAppMapStamp();
                    }
                }
            }

            private InvocationData data;
            private AppMapMarkerTracer enclosingInstance;
            public AppMapMarkerTracer Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public AnonymousClassICallBackOnSent(InvocationData data, AppMapMarkerTracer enclosingInstance)
            {
                InitBlock(data, enclosingInstance);
            }
            private void InitBlock(InvocationData data, AppMapMarkerTracer enclosingInstance)
            {
                this.data = data;
                this.enclosingInstance = enclosingInstance;
            }
        }

        /// <summary>
        /// Runs the three replay steps for one stack type: start, finish, then shutdown.
        /// replay_finishTrace needs the component name that replay_startTrace stored. The return
        /// value of start is ignored, so finish and shutdown run even when start declined.
        /// </summary>
        private class AnonymousClassAppMapReplayer : AppMapReplayer
        {


            private int tracerIndex;
            private InvocationData data;
            private AppMapMarkerTracer enclosingInstance;
            public AppMapMarkerTracer Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public AnonymousClassAppMapReplayer(int tracerIndex, InvocationData data, AppMapMarkerTracer enclosingInstance)
            {
                InitBlock(tracerIndex, data, enclosingInstance);
            }
            private void InitBlock(int tracerIndex, InvocationData data, AppMapMarkerTracer enclosingInstance)
            {
                this.tracerIndex = tracerIndex;
                this.data = data;
                this.enclosingInstance = enclosingInstance;
            }
            /// <summary>
            /// Shutdown runs last because it clears the per-thread metric names that start and
            /// finish use.
            /// </summary>
            public override void executeAppMap(IAppMapStack stack)
            {
                Enclosing_Instance.replay_startTrace(tracerIndex, data, stack);
                Enclosing_Instance.replay_finishTrace(tracerIndex, data, stack);
                Enclosing_Instance.replay_shutdown(tracerIndex, data, stack);
            }
        }

        /// <summary>
        /// Same as AnonymousClassAppMapReplayer; finishTrace uses this one in the multi-stack loop.
        /// </summary>
        private class AnonymousClassAppMapReplayer1 : AppMapReplayer
        {

            private int tracerIndex;
            private InvocationData data;
            private AppMapMarkerTracer enclosingInstance;
            public AppMapMarkerTracer Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public AnonymousClassAppMapReplayer1(int tracerIndex, InvocationData data, AppMapMarkerTracer enclosingInstance)
            {
                InitBlock(tracerIndex, data, enclosingInstance);
            }
            private void InitBlock(int tracerIndex, InvocationData data, AppMapMarkerTracer enclosingInstance)
            {
                this.tracerIndex = tracerIndex;
                this.data = data;
                this.enclosingInstance = enclosingInstance;
            }
            /// <summary>
            /// Same order as the single-stack replayer: start, finish, shutdown.
            /// </summary>
            public override void executeAppMap(IAppMapStack stack)
            {
                Enclosing_Instance.replay_startTrace(tracerIndex, data, stack);
                Enclosing_Instance.replay_finishTrace(tracerIndex, data, stack);
                Enclosing_Instance.replay_shutdown(tracerIndex, data, stack);
            }
        }


        //////////////////////////////
        // Process-Local Stack Support
        //////////////////////////////
        public virtual bool actsOnStack(IStackType type)
        {
            // Stack types are compared by reference, so a matching type must be the same instance
            // the service returned.
            IStackType[] types = getStackType();

            // This fast path assumes the one-stack flag matches the stored array. With no stacks
            // the loop below returns false.
            if (fIsOneStack) {

                return types[0] == type;
            }




            for (int i = 0; i < types.Length; i++)
            {

                if (type == types[i])
                {
                    return true;
                }
            }

            return false;
        }





        //////////////////////////////
        // Plugin
        //////////////////////////////
        public virtual System.String getName()
        {
            // Reports the full .NET type name of this tracer.
            return getPluginClass().FullName;
        }


        public virtual System.Type getPluginClass()
        {
            return typeof(AppMapMarkerTracer);
        }




        //Allocation markings
        public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
        {
            // The same instance is used for every invocation; per-call state lives in
            // InvocationData, so releaseTracer has nothing to free.
            return this;
        }
        //Finished with an allocation
        public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
        {
        }


        //======================================
        // AppMapReplayer 
        //======================================
        public virtual bool replay_shutdown(int tracerIndex, InvocationData data, IAppMapStack stack)
        {
            // Clears this thread's metric-name state after each replay.
            MetricNamesThreadLocalHelper.reset();
            return true;
        }


        //////////////////////////////
        // INameFormatter contained by composition
        //////////////////////////////

        public virtual bool isAppMapNameTracer()
        {
            // Tells callers this tracer is not an app-map name tracer.
            return false;
        }

        //////////////////////////////
        // ICacheableInvocationData
        //////////////////////////////
        public virtual bool canCacheInvocationData()
        {
            // Invocation data may be cached, but tracer instances and component names may not,
            // because component names depend on each invocation's formatting.
            return true;
        }

        public virtual bool canCacheTracerInstances()
        {
            return false;
        }

        public virtual bool canCacheComponentNames()
        {
            return false;
        }

        /// <summary>
        /// Passes each formatted name to the per-thread metric-name store, but only while the
        /// tracer is active and metrics are enabled.
        /// </summary>
        public virtual void notifyFormatting(String nameParameter, String result)
        {
            if (!ITracerFactory_isShutoff() && AppMapService.areMetricsEnabled())
            {
                MetricNamesThreadLocalHelper.addMetricName(nameParameter, result, getAgent().IAgent_getModuleFeedback());
            }
        }
    }
}
