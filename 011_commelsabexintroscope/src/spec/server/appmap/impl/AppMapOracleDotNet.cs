/*
 * Builds app-map vertices and edges for the agent and queues node, edge and parent-child reports
 * on the agent's server connection, with failures reported through the sent callback. One shared
 * instance serves every caller. Each vertex carries host, process, agent and owner data, and
 * missing host, process or agent values are filled from the agent. Node types and hierarchy levels
 * are checked against the built-in vertex enumerations. Four aged sets record what has already
 * been noticed; initializeAgingStructures must create them before startDataStructureAging calls
 * into them, and until then the getters return null. AppMapOracleFactory hands out the shared
 * instance and can attach an agent to it.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.appmap.agent;
using com.melsabex.introscope.appmap.agent.connection;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.introscope.spec.server.appmap.impl
{
    public class AppMapOracleDotNet : AppMapOracle, ITraceSupport
    {
        /// <summary>
        /// Holder type whose static field is set up once by the runtime's type initialization, so
        /// every getInstance call returns the same object.
        /// </summary>
        private sealed class AppMapOracleInstancer
        {
            public static readonly AppMapOracleDotNet kInstance = new AppMapOracleDotNet();
        }

        /// <summary>
        /// Null until initializeAgingStructures assigns them; volatile so a thread reading a field
        /// after another thread assigned it sees the new reference.
        /// </summary>
        private volatile MyConcurrentSet fCrossProcessEdgeMap;
        private volatile MyConcurrentSet fNoticedDependenciesMap;
        private volatile MyConcurrentSet fNoticedMetrics;
        private volatile MyConcurrentSet fParentChildMap;

        private AppMapOracleDotNet()
        {
        }


        /// <summary>
        /// Uses the aging map as a set: each member is a key, and every key maps to the one shared
        /// true value.
        /// </summary>
        private class MyConcurrentSet : ConcurrentAgingThreadLocalHashMap, IAgedSet
        {
            private const long serialVersionUID = 1L;
            private static readonly BooleanGlue kStaticValue = new BooleanGlue(true);

            public MyConcurrentSet(IntervalHeartbeat beat, IModuleFeedbackChannel feedback, bool useThreadLocal,
                long agingTime, long updateAgingFrequency)
                : base(beat, feedback, useThreadLocal, agingTime, updateAgingFrequency)
            {
            }

            public MyConcurrentSet(IModuleFeedbackChannel feedback, bool useThreadLocal)
                : base(feedback, useThreadLocal)
            {
            }

            public virtual bool addAged(Object value)
            {
                // Reports a new member only when putAged returns null; every stored value is the
                // non-null kStaticValue.
                return putAged(value, kStaticValue) == null;
            }

            public virtual bool containsAged(Object value)
            {
                // Membership is key presence alone, since the value is the same for every entry.
                return containsKey(value);
            }

            /// <summary>
            /// Explicit IAgedSet implementation that forwards to the inherited startAging.
            /// </summary>
            void IAgedSet.startAging(IntervalHeartbeat a, long b, long c)
            {
                startAging(a, b, c);
            }
        }

        internal static AppMapOracleDotNet getInstance()
        {
            return AppMapOracleInstancer.kInstance;
        }

        /// <summary>
        /// Adds no work of its own; the result is the base result in both branches.
        /// </summary>
        internal override bool setAgent(IAgent agent)
        {
            if (!base.setAgent(agent))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// A zero or negative age is logged as a warning and replaced by getEdgeAging(). The same
        /// age and check interval then go to all four sets, all driven by the agent's config
        /// heartbeat.
        /// </summary>
        public override void startDataStructureAging(long edgeAgingValue)
        {
            if (edgeAgingValue <= 0)
            {
                getAgent().IAgent_getModuleFeedback().warn(kModule,
                    "Aging input value is " + edgeAgingValue);
                edgeAgingValue = getEdgeAging();
            }

            // The check interval is derived from the final age, so it also reflects any
            // replacement made above.
            long checkAging = getCheckAging(edgeAgingValue);

            fCrossProcessEdgeMap.startAging(getAgent().IAgent_getConfigHeartbeat(), edgeAgingValue, checkAging);
            fNoticedDependenciesMap.startAging(getAgent().IAgent_getConfigHeartbeat(), edgeAgingValue, checkAging);
            fNoticedMetrics.startAging(getAgent().IAgent_getConfigHeartbeat(), edgeAgingValue, checkAging);
            fParentChildMap.startAging(getAgent().IAgent_getConfigHeartbeat(), edgeAgingValue, checkAging);
            getAgent().IAgent_getModuleFeedback().info(kModule,
                "App Map Aging set to " + edgeAgingValue + " ms");
        }

        public override IAppMapStackCollectDataStructure getNode(String host, String process, String agent,
            String name,
            String type, String level, bool isPhysical, MapGlue targetProperties, IAppMapOwner owner)
        {
            // While the oracle should not run, callers get the vertex null object rather than
            // null.
            if (shouldNotRun())
            {
                return AAppMapVertex.getNullInstance();
            }

            AAppMapVertex appmapNode = new AAppMapVertex();
            appmapNode.setType(type);
            appmapNode.getProperties().put(AbstractAppMapElement.CommonAppMapProperties.Label, name);
            // Creation and last-reported dates both start as new AAppMapDate values made here.
            appmapNode.getProperties()
                .put(AbstractAppMapElement.CommonAppMapProperties.CreationDate, new AAppMapDate());
            appmapNode.getProperties()
                .put(AbstractAppMapElement.CommonAppMapProperties.LastReportedDate, new AAppMapDate());
            if (isPhysical)
            {
                appmapNode.getProperties().put(AAppMapVertex.VertexAppMapProperties.AbstractionLevel,
                    AAppMapVertex.OutOfTheBoxAppMapVertexAbstractionLevel.Physical);
            }
            else
            {
                appmapNode.getProperties().put(AAppMapVertex.VertexAppMapProperties.AbstractionLevel,
                    AAppMapVertex.OutOfTheBoxAppMapVertexAbstractionLevel.Logical);
            }

            // The level string is turned into an enum constant by its name.
            appmapNode.getProperties().put(AAppMapVertex.VertexAppMapProperties.HierarchyLevel,
                AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel.valueOf(
                    typeof(AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel), level));
            // Only missing values are filled from the agent's triplet, and values passed in are
            // kept. Example: host "web1" with null process and agent keeps "web1" and takes
            // names[1] and names[2].
            if (host == null || agent == null || process == null)
            {
                try
                {
                    String[] names = getAgent().IAgent_getHostProcessAgentTriplet();
                    // A triplet of any length other than three is handled like an unavailable
                    // agent.
                    if (names.Length != 3)
                    {
                        throw new AgentNotAvailableException();
                    }

                    if (host == null)
                    {
                        host = names[0];
                    }

                    if (process == null)
                    {
                        process = names[1];
                    }

                    if (agent == null)
                    {
                        agent = names[2];
                    }
                }
                catch (AgentNotAvailableException)
                {
                    // Fields already filled before the failure keep their values; only the ones
                    // still null become "Unavailable".
                    if (host == null)
                    {
                        host = "Unavailable";
                    }

                    if (process == null)
                    {
                        process = "Unavailable";
                    }

                    if (agent == null)
                    {
                        agent = "Unavailable";
                    }
                }
            }

            appmapNode.getProperties().put(AAppMapVertex.OutOfTheBoxAppMapVertexProperty.HostName, host);
            appmapNode.getProperties().put(AAppMapVertex.OutOfTheBoxAppMapVertexProperty.ProcessName, process);
            appmapNode.getProperties().put(AAppMapVertex.OutOfTheBoxAppMapVertexProperty.AgentName, agent);
            // The fully qualified host name always comes from the environment administrator,
            // whatever host was passed.
            appmapNode.getProperties()
                .put(AAppMapVertex.OutOfTheBoxAppMapVertexProperty.FullyQualifiedHostName,
                    getAgent().IAgent_getEnvironmentAdministrator().getFullyQualifiedHostname());
            // A null owner becomes the no-info owner so that getId and getName below have an
            // object to call.
            if (owner == null)
            {
                owner = AbstractAppMapElement.NoInfoAppMapOwner.getInstance();
            }

            // Stores an AAppMapOwner built from the owner's id and name, not the owner object
            // itself.
            appmapNode.getProperties().put(AAppMapVertex.OutOfTheBoxAppMapVertexProperty.agentSideOwner,
                AAppMapOwner.getInstance(owner.getId(), owner.getName()));
            appmapNode.getUserDefinedProperties().putAll(targetProperties);
            return appmapNode;
        }

        public override IAppMapStackCollectDataStructure getEdge(IAppMapOwner owner, IAppMapStackCollectDataStructure head,
            IAppMapStackCollectDataStructure tail, IAppMapOwner headOwner, IAppMapOwner tailOwner)
        {
            if (shouldNotRun())
            {
                return AAppMapEdge.getNullInstance();
            }

            // Each end is checked for type before null, and null passes the type check because of
            // its own guard. A bad end is logged as an error and gives null, unlike the null
            // object returned by the shouldNotRun guard.
            if (head != null && !(head is IAppMapVertex))
            {
                getAgent().IAgent_getModuleFeedback().error(kModule,
                    "Illegal object vertex of type " + head.GetType() + " used for edge");
                return null;
            }

            if (head == null)
            {
                getAgent().IAgent_getModuleFeedback().error(kModule, "null object vertex used for edge");
                return null;
            }

            if (tail != null && !(tail is IAppMapVertex))
            {
                getAgent().IAgent_getModuleFeedback().error(kModule,
                    "Illegal object vertex of type " + tail.GetType() + " used for edge");
                return null;
            }

            if (tail == null)
            {
                getAgent().IAgent_getModuleFeedback().error(kModule, "null object vertex used for edge");
                return null;
            }

            IAppMapVertex headVertex = (IAppMapVertex) head;
            IAppMapVertex tailVertex = (IAppMapVertex) tail;
            IAppMapEdgeOwnerType ownertype = null;
            // Only AppDef owners are typed as Application; every other owner is typed as a
            // business transaction component.
            if (owner is AppDef)
            {
                ownertype = AAppMapEdge.OutOfTheBoxAppMapOwnerType.Application;
            }
            else
            {
                ownertype = AAppMapEdge.OutOfTheBoxAppMapOwnerType.BusinessTransactionComponent;
            }

            AAppMapOwner appmapowner = AAppMapOwner.getInstance(owner.getId(), owner.getName());
            IAppMapOwner headowner = null;
            // Missing end owners become the shared no-info edge owner.
            headowner = headOwner == null ? AbstractAppMapElement.NOINFO_EDGE_OWNER : headOwner;
            IAppMapOwner tailowner = null;
            tailowner = tailOwner == null ? AbstractAppMapElement.NOINFO_EDGE_OWNER : tailOwner;
            AAppMapEdge appmapedge = new AAppMapEdge(headVertex, tailVertex, appmapowner, ownertype, headowner,
                tailowner);
            // Once the edge is built, ends that are concrete AAppMapVertex instances have their
            // metrics erased.
            if (head is AAppMapVertex)
            {
                ((AAppMapVertex) head).eraseMetrics();
            }

            if (tail is AAppMapVertex)
            {
                ((AAppMapVertex) tail).eraseMetrics();
            }

            return appmapedge;
        }

        /// <summary>
        /// Returns true only when the edge command is queued. After the shouldNotRun guard, a
        /// failure also calls onSent(false); the guard itself returns false without calling the
        /// callback.
        /// </summary>
        public override bool reportEdge(ICallBackOnSent callback, ListGlue data)
        {
            if (shouldNotRun())
            {
                return false;
            }

            IsengardServerConnectionManager connectionManager = getAgent().IAgent_getIsengardServerConnection();
            if (connectionManager != null && data != null)
            {
                // The collection is turned into a string only when debug output is on.
                if (getAgent().IAgent_getModuleFeedback().isDebugEnabled(kModule))
                {
                    getAgent().IAgent_getModuleFeedback()
                        .debug(kModule,
                            "Sending edges" + SupportClass.CollectionToString(data));
                }

                // Queue refusal reports onSent(false) here; on success the queued command receives
                // the callback.
                if (!connectionManager.addToCommandQueue(new DependencyMapEdgeCommand(callback,
                        getAgent().IAgent_getModuleFeedback(), data)))
                {
                    callback.onSent(false);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                callback.onSent(false);
            }

            return false;
        }

        /// <summary>
        /// data maps each vertex to a map of metric name to value. Each value becomes a metric path
        /// on that vertex, and all vertices go out in one node command. Example: {v1: {"a": "x",
        /// "b": "y"}} adds paths for "x" and "y" to v1 and sends [v1].
        /// </summary>
        public override bool reportMetrics(ICallBackOnSent callback, MapGlue data)
        {
            if (shouldNotRun())
            {
                return false;
            }

            IsengardServerConnectionManager connectionManager = getAgent().IAgent_getIsengardServerConnection();
            if (connectionManager != null && data != null)
            {
                ListGlue listOfNodes = new ArrayListGlue();
                IteratorGlue iter = data.entrySet().iterator();
                while (iter.hasNext())
                {
                    // When debug is on, the whole map is logged once for each vertex entry.
                    if (getAgent().IAgent_getModuleFeedback().isDebugEnabled(kModule))
                    {
                        getAgent().IAgent_getModuleFeedback().debug(kModule,
                            "Sending metrics" + SupportClass.CollectionToString(data));
                    }

                    MapEntryGlue entry = (MapEntryGlue) iter.next();
                    AAppMapVertex vertex = (AAppMapVertex) entry.getKey();
                    MapGlue metricsToSend = (MapGlue) entry.getValue();
                    IteratorGlue iter2 = metricsToSend.entrySet().iterator();
                    while (iter2.hasNext())
                    {
                        MapEntryGlue entry2 = (MapEntryGlue) iter2.next();
                        String metricName = (String) entry2.getKey();
                        String metricValue = (String) entry2.getValue();
                        // The metric name is passed in but not used; the path is built from the
                        // value alone.
                        IMetricPath path = getMetricPath(metricName, metricValue);
                        vertex.getMetricPaths().add(path);
                    }

                    listOfNodes.add(vertex);
                }

                if (!connectionManager.addToCommandQueue(new DependencyMapNodeCommand(callback,
                        getAgent().IAgent_getModuleFeedback(), listOfNodes)))
                {
                    callback.onSent(false);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                callback.onSent(false);
            }

            return false;
        }

        private IMetricPath getMetricPath(String key, String value)
        {
            IMetricPath path = new AMetricPath(value);
            return path;
        }

        /// <summary>
        /// Linear scan of the vertex type enum comparing names with exact, case-sensitive string
        /// equality.
        /// </summary>
        public override bool isNodeTypeValid(String nodeType)
        {
            if (shouldNotRun())
            {
                return false;
            }

            IteratorGlue iter = ArraysGlue
                .asList(
                    (object[])AAppMapVertex.OutOfTheBoxAppMapVertexType.values()).iterator();
            while (iter.hasNext())
            {
                AAppMapVertex.OutOfTheBoxAppMapVertexType type =
                    (AAppMapVertex.OutOfTheBoxAppMapVertexType) iter.next();
                if (type.name().Equals(nodeType))
                {
                    return true;
                }
            }

            // An unknown type is logged as a warning that lists every valid name, and then false
            // is returned.
            getAgent().IAgent_getModuleFeedback().warn(kModule, "Value " + nodeType +
                                                                " is not in the collection of valid values " +
                                                                SupportClass.CollectionToString(
                                                                    ArraysGlue.asList(
                                                                        (object[])AAppMapVertex.OutOfTheBoxAppMapVertexType
                                                                            .values())));
            return false;
        }

        protected internal override IAgedSet getCrossProcessEdgeMap()
        {
            return fCrossProcessEdgeMap;
        }

        protected internal override IAgedSet getNoticedDependenciesMap()
        {
            return fNoticedDependenciesMap;
        }

        protected internal override IAgedSet getNoticedMetrics()
        {
            return fNoticedMetrics;
        }

        protected internal override IAgedSet getNoticedParentChildDependency()
        {
            return fParentChildMap;
        }

        /// <summary>
        /// A known level counts as a parent level unless it is MethodClass; an unknown level is
        /// logged as a warning and returns false.
        /// </summary>
        public override bool isParentLevel(String nodeLevel)
        {
            if (shouldNotRun())
            {
                return false;
            }

            IteratorGlue iter = ArraysGlue
                .asList(
                    (object[])AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel.values()).iterator();
            while (iter.hasNext())
            {
                AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel level =
                    (AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel) iter.next();
                if (level.name().Equals(nodeLevel))
                {
                    return !(AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel.MethodClass == level);
                }
            }

            getAgent().IAgent_getModuleFeedback().warn(kModule, "Value " + nodeLevel +
                                                                " is not in the collection of valid values " +
                                                                SupportClass.CollectionToString(
                                                                    ArraysGlue.asList(
                                                                        (object[])AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel
                                                                            .values())));

            return false;
        }

        /// <summary>
        /// Wraps both vertices, links the child to its parent, and sends only the child, which
        /// carries the parent link, in a node command.
        /// </summary>
        public override bool reportParentChildRelation(ICallBackOnSent callback,
            IAppMapStackCollectDataStructure parent, IAppMapStackCollectDataStructure child)
        {
            if (shouldNotRun())
            {
                return false;
            }

            IsengardServerConnectionManager connectionManager = getAgent().IAgent_getIsengardServerConnection();
            // When the child is valid but the parent is null or not an AAppMapVertex, the callback
            // is told of the failure and control falls through to the warning and false.
            if (connectionManager != null && child != null && (child is AAppMapVertex))
            {
                if (parent != null && (parent is AAppMapVertex))
                {
                    AParentChildVertex childVertex = new AParentChildVertex((AAppMapVertex) child);
                    AParentChildVertex parentVertex = new AParentChildVertex((AAppMapVertex) parent);
                    childVertex.setParent(parentVertex);
                    ListGlue listOfNodes = new ArrayListGlue();
                    listOfNodes.add(childVertex);
                    if (!connectionManager.addToCommandQueue(new DependencyMapNodeCommand(callback,
                            getAgent().IAgent_getModuleFeedback(), listOfNodes)))
                    {
                        callback.onSent(false);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    callback.onSent(false);
                }
            }
            else
            {
                // A missing connection or an invalid child also reaches the warning below after
                // the callback is told.
                callback.onSent(false);
            }

            getAgent().IAgent_getModuleFeedback().warn(kModule, "Unable to sent parent child relation");
            return false;
        }

        /// <summary>
        /// Creates all four sets without thread-local storage, reporting to the agent's feedback
        /// channel. Aging starts only when startDataStructureAging runs. A repeat call replaces the
        /// sets with empty ones, and the result is always true.
        /// </summary>
        protected internal override bool initializeAgingStructures(IAgent agent)
        {
            IModuleFeedbackChannel channel = agent.IAgent_getModuleFeedback();
            fCrossProcessEdgeMap = new MyConcurrentSet(channel, false);
            fNoticedDependenciesMap = new MyConcurrentSet(channel, false);
            fNoticedMetrics = new MyConcurrentSet(channel, false);
            fParentChildMap = new MyConcurrentSet(channel, false);
            return true;
        }
    }

    /// <summary>
    /// Exposes the shared oracle as trace support, version 1.
    /// </summary>
    public class AppMapOracleFactory : ITraceSupportFactory
    {
        public virtual int ITraceSupportFactory_getVersion()
        {
            return 1;
        }

        public virtual ITraceSupport getTraceSupportInstance()
        {
            return AppMapOracleDotNet.getInstance();
        }

        public AppMapOracleFactory()
        {
        }

        /// <summary>
        /// Every factory built this way passes its agent to the same shared instance, and the
        /// result of setAgent is ignored.
        /// </summary>
        public AppMapOracleFactory(IAgent agent)
        {
            AppMapOracleDotNet.getInstance().setAgent(agent);
        }
    }
}
