/*
 * Turns the sampled stack frames of one profiled method call into a tree of
 * TransactionComponentData and queues it on the agent as an event. Initialize must run first,
 * because it stores the agent and logger that the processing methods use. StartTraceProfileSession
 * attaches a TraceProfileTransactionData to the invocation. ProcessSingleTrace later takes that
 * data, groups the frames by depth and parent, and builds the tree recursively through
 * BuildTransactionComponentStructureFiltered and GetTraceCompoent. It then trims the tree
 * breadth-first by depth and component count, adding gap-method scores to a list shared on
 * TraceProfileProcessService. Static counters at the end total the processed sessions and the
 * processing time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.agent.transactiontrace;
using System.Diagnostics;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.profiling
{
    /// <summary>
    /// Utility class to profile a method
    /// </summary>
    public class TraceProfileUtils
    {
        /// <summary>
        /// Set only by Initialize and null before that; StartTraceProfileSession and
        /// ProcessSingleTrace call through it without a check.
        /// </summary>
        private static IAgent fAgent;
        
        /// <summary>
        /// Every debug and trace message in this class is gated on and logged under this module.
        /// </summary>
        public static com.melsabex.util.feedback.Module TraceProfilerModule = new com.melsabex.util.feedback.Module("DeepInstrumentation");
        public static IModuleFeedbackChannel logger;

        public const String TraceProfileData = "TraceProfileTransactionData";
        public const String kAutoTriggerCriterionKey = "Autotrace Trigger Criteria";
        public const String kDeepTracingKey = "Deep Instrumentation";
        public const String kRootComponentName = "RootComponentName";
        
        /// <summary>
        /// Appended to the transaction path to name the wrapping root component when the parameters
        /// carry no RootComponentName.
        /// </summary>
        private const String kDeepTracingWithSeparatorKey = "|Deep Instrumentation";
        public const string kEventType = "ErrorSnapshot";
        
        //const
        private const String kMethodInfoName = "Name";
        /// <summary>
        /// These keys, together with kDataSource and kNativeProfiler, are written into the
        /// parameters of every component that FilterTraceByComponentCountAndDepth visits.
        /// </summary>
        private const String kMethodInfoClassName = "Class Name";
        private const String kMethodInfoNamespaceName = "Namespace Name";
        private const String kMethodInfoModule = "Module";
        private const String kDataSource = "Data Source";
        private const String kNativeProfiler = "Native Profiler";
        
        /// <summary>
        /// Used to build display names of the form "[Namespace]Class::Method", the same form that
        /// the ignore and include globs are matched against.
        /// </summary>
        private const String bracketL = "[";
        private const String bracketR = "]";
        private const String dotdot = "::";
        /// <summary>
        /// Namespace prefixes that trigger the stricter handling in GetTraceCompoent, where
        /// non-public methods below the first level are dropped.
        /// </summary>
        private const String kSystem = "System";
        private const String kMicrosoft = "Microsoft";

        /// <summary>
        /// There is no guard against a second call; each call replaces the agent and logger used by
        /// every later trace.
        /// </summary>
        public static void Initialize(com.melsabex.introscope.agent.IAgent agent)
        {
            fAgent = agent;

            logger = agent.IAgent_getModuleFeedback();
        }

        public static void ProcessSingleTrace(com.melsabex.introscope.agent.profiling.TraceProfileTransactionData tpData)
        {
            ProcessSingleTraceInternal(tpData);
        }

        /// <summary>
        /// Records a node for each frame under its parent's key, builds the tree from the depth-1
        /// frame, trims it, adds the fixed and caller parameters, and queues it only if the trimmed
        /// tree has at least one component below the root.
        /// </summary>
        private static void ProcessSingleTraceInternal(com.melsabex.introscope.agent.profiling.TraceProfileTransactionData tpData)
        {
           // The elapsed time covers building, filtering and queuing, and is added to the
           // sustainability totals in microseconds.
           Stopwatch sw = new Stopwatch();
           sw.Start();

           ITraceProfileSessionData data = tpData.SessionData;
           MethodBase method = tpData.Method; 
            
            List<TraceProfileSession.TraceProfileFrame> sList = data.GetSamples();
            // A null or empty sample list returns here, so nothing is queued and the
            // sustainability counters are not touched.
            if (sList == null || sList.Count == 0)
            {
                if (logger.isDebugEnabled(TraceProfilerModule))
                {
                    logger.debug(TraceProfilerModule, "No sample data from method [" + method.Module?.ToString() + ":" + method.Name + "]");
                }
                return;
            }
            
            // childComponents keys are "depth-functionId" and hold the frames called from that
            // node. For example, a frame at depth 2 with function 7 and parent 3 is added to the
            // list under "1-3", and an empty list is also registered under its own key "2-7".
            Dictionary<String, List<TraceProfileSession.TraceProfileFrame>> childComponents = new Dictionary<string, List<TraceProfileSession.TraceProfileFrame>>();
            Dictionary<String, long> startTimes = new Dictionary<string, long>();
            // startTimes holds each component's start under "depth-functionId-parentId".
            // startTimesParent holds, under "depth-functionId", the next free start for that
            // node's children and advances as siblings are placed.
            Dictionary<String, long> startTimesParent = new Dictionary<string, long>();            
            TraceProfileSession.TraceProfileFrame sample = new TraceProfileSession.TraceProfileFrame();
            long naiveStartTime = tpData.StartTime;
            long methodDuration = tpData.Duration;
            long sampleInterval = data.SampleIntervalMs;

            // maxDepth is only reported in the debug message at the end.
            int maxDepth = 0;
            foreach (TraceProfileSession.TraceProfileFrame s in sList)
            {
                maxDepth = (s.stackDepth > maxDepth) ? s.stackDepth : maxDepth;
                String key = s.stackDepth.ToString() + "-" + s.functionId.ToString();
                // The depth-1 frame is the root. It starts at the call's start time, and its
                // sample count resets the per-sample interval.
                if (s.stackDepth == 1)
                {
                    sample = s;
                    startTimes.Add(key + "-" + s.parentId.ToString(), naiveStartTime);
                    startTimesParent.Add(key, naiveStartTime);
                    // The call's duration is spread evenly over the root's samples, replacing the
                    // session's own interval. For example, a duration of 300 and a root count of
                    // 20 give 15 per sample.
                    sampleInterval = methodDuration / sample.count; //initial default sample interval
                }
                else
                {
                    if (!childComponents.ContainsKey(key))
                    {
                        childComponents.Add(key, new List<TraceProfileSession.TraceProfileFrame>());
                    }

                    // pkey is the parent's own key, formed from one depth shallower and the
                    // parent's function id. The child is appended to the parent's list, and the
                    // list is created if the parent has not been seen yet.
                    String pkey = (s.stackDepth - 1).ToString() + "-" + s.parentId.ToString();
                    List<TraceProfileSession.TraceProfileFrame> childList;
                    if (childComponents.ContainsKey(pkey))
                    {
                        childComponents.TryGetValue(pkey, out childList);
                    }
                    else
                    {
                        childList = new List<TraceProfileSession.TraceProfileFrame>();
                        childComponents.Add(pkey, childList);
                    }
                    childList.Add(s);
                }
            }
            int count = 0;
            // count is raised once for each component GetTraceCompoent creates, and is only
            // reported in the debug message.
            TransactionComponentData[] temp = BuildTransactionComponentStructureFiltered(sample, childComponents, startTimes, startTimesParent, sampleInterval, methodDuration, ref count);
            if (temp != null && temp.Length != 0)
            {
                TransactionComponentData sampleTTData = temp[0];
                int out_component_count = 0;
                // out_component_count receives the number of child components the trim kept, not
                // counting the root.
                sampleTTData = FilterTraceByComponentCountAndDepth(sampleTTData, 0, ref out_component_count);
                
                String deepKey;
                // A RootComponentName parameter takes priority. Otherwise, the path plus the
                // deep-tracing suffix is used. If neither is present, deepKey stays null and the
                // tree is not wrapped.
                if (!tpData.Parameters.TryGetValue(kRootComponentName, out deepKey) && tpData.Path != null)
                    deepKey = tpData.Path + kDeepTracingWithSeparatorKey;
                if (deepKey != null)
                {
                    // The wrapper spans the whole call, from tpData.StartTime for tpData.Duration,
                    // and has the trimmed tree as its only child.
                    sampleTTData = TransactionComponentData.createMilliSecTransactionComponentData(deepKey, tpData.StartTime, tpData.Duration, new TransactionComponentData[] { sampleTTData });
                }

                MapGlue parameters = (MapGlue)sampleTTData.getParameters();
                parameters.put(kAutoTriggerCriterionKey, kDeepTracingKey);	
                parameters.put("Is Unmonitored", System.Boolean.TrueString);
                parameters.put("Trace Type", kEventType);
                if (tpData.TxnTraceId != null)
                    parameters.put("TxnTraceId", tpData.TxnTraceId);

                #region Sample Data
                int successfulSampleCount = 0;
                int failedSampleCount = 0;
                int successfulSampleRate = 0;
                // The sample statistics are gathered only when debug logging is on, and otherwise
                // stay zero. The rate is a whole percentage: 90 successful and 10 failed samples
                // give 90.
                if (logger.isDebugEnabled(TraceProfilerModule))
                {
                    successfulSampleCount = data.SampleCount;
                    failedSampleCount = data.FailedSampleCount;
                    successfulSampleRate = successfulSampleCount * 100 / (successfulSampleCount + failedSampleCount);
                    parameters.put("Total Deep Component Count", out_component_count.ToString());
                    parameters.put("Successful Sample Count", successfulSampleCount.ToString());
                    parameters.put("Failed Sample Count", failedSampleCount.ToString());
                    parameters.put("Successful Sample Rate", successfulSampleRate.ToString() + "%");
                    parameters.put("Duration", data.DurationMs.ToString() + " ms");
                    parameters.put("Total Sample Frames", sList.Count.ToString());
                }
                #endregion

                // Caller-supplied parameters are written after the fixed entries, so a same-named
                // key is put last.
                foreach (KeyValuePair<string, string> element in tpData.Parameters)
                {
                    parameters.put(element.Key, element.Value);
                }

                // A tree whose trim kept nothing below its root is not queued.
                if (out_component_count > 0)
                {
                    if (TraceProfileProcessService.enableCorID && (tpData.CorId != null))
                    {
                        parameters.put("CorCrossProcessData", tpData.CorId);
                        sampleTTData.setParameters(parameters);
                    }
                    fAgent.IAgent_queueEvent(sampleTTData);
                }

                sw.Stop();
                // Stopwatch.Frequency divided by one million is the number of ticks per
                // microsecond. For example, a frequency of 10,000,000 gives 10 ticks, so 2,500
                // ticks are 250 µs. Both divisions are integer divisions.
                long totalTimeMicros = sw.ElapsedTicks / (Stopwatch.Frequency / (1000L * 1000L));
                SustainabilityMetrics(totalTimeMicros);
                if (logger.isDebugEnabled(TraceProfilerModule))
                {
                    logger.debug(TraceProfilerModule, "method [" + method.Module?.ToString() + ":" + method.Name + "], Successful sample count =" + successfulSampleCount + ", Failed sample count =" + failedSampleCount + ", Successful Sample Rate =" + successfulSampleRate + "%, Sample frame count =" + sList.Count + ", Depth =" + maxDepth + 
                                                 ", totolTime(us) =" + totalTimeMicros +
                                                 ", Sample Duration =" + data.DurationMs + " ms, Method Duration =" + sampleTTData.getDuration() + " ms, Total Deep Component Count =" + out_component_count + ", Temp Created Component Count =" + count);
                }
            }
        }

        /// <summary>
        /// Walks the tree breadth-first from the root, stamps the method-info parameters on each
        /// node, and scores gap methods. It cuts off children at maxStackDepth and keeps at most
        /// maxComponentCount descendants, longest first. The same root object is returned after
        /// being changed in place, and componentCount ends as the number of descendants kept.
        /// </summary>
        private static TransactionComponentData FilterTraceByComponentCountAndDepth(TransactionComponentData component, int stackDepth, ref int componentCount)
        {
            Queue<TransactionComponentData> bfsQueue = new Queue<TransactionComponentData>();
            MapGlue parameters = (MapGlue)component.getParameters();
            TraceProfiler.SampledMethodInfo methodInfo = component.MethodInfo;

            parameters.put(kMethodInfoName, methodInfo.Name);
            parameters.put(kMethodInfoClassName, methodInfo.ClassName);
            parameters.put(kMethodInfoNamespaceName, methodInfo.NamespaceName);
            parameters.put(kMethodInfoModule, methodInfo.Module);
            parameters.put(kDataSource, kNativeProfiler);
            parameters.put("Is Unmonitored", System.Boolean.TrueString);

            bfsQueue.Enqueue(component);
            
            // Depth is tracked by counting down the nodes left on the current level; when the
            // count reaches zero, the next level begins. For example, with a root and three
            // children, the root is processed, current becomes 0 and next becomes 3, and the
            // following pass moves to depth 1 with 3 nodes.
            int numOfNecessaryNodeInCurrentDepth = 1;
            int numOfNecessaryNodeInNextDepth = 0;
            long rootMethodDuration = component.getDuration();
            
            while (bfsQueue.Count != 0)
            {
                if (numOfNecessaryNodeInCurrentDepth == 0)
                {
                    stackDepth++;
                    numOfNecessaryNodeInCurrentDepth = numOfNecessaryNodeInNextDepth;
                    numOfNecessaryNodeInNextDepth = 0;
                }
                
                TransactionComponentData peekComponent = bfsQueue.Peek();

                //using gap method analysis
                if (TraceProfileProcessService.enableInstrument || TraceProfileProcessService.enablePBD)
                {
                    // Gap scoring runs only when instrumenting or PBD is enabled, and only for
                    // methods not matched by the class-method filter globs.
                    if (!ShouldFilterClassmethodInstrument(peekComponent.MethodInfo))
                    {
                        long durataion = peekComponent.getDuration(); //us
                        //calc durationPercentageOfRootMethod
                        int durationPercentageOfRootMethod = (int)Math.Ceiling(((durataion) * 100.0 / rootMethodDuration));
                        // A qualifying node lies below the root, lasts at least
                        // gapMethodAbsoluteDuration, and takes at least
                        // gapMethodPercentageOfRootMethod of the root's time, with the percentage
                        // rounded up. Its score is depth × percentage × duration, added to any
                        // earlier score for the same MethodInfo, and the old entry is replaced.
                        // For example, at depth 2, 40 of 200 gives 20%, for a score of 1600.
                        if (durataion >= gapMethodAbsoluteDuration && durationPercentageOfRootMethod >= gapMethodPercentageOfRootMethod && stackDepth > 0)
                        {
                            //calc score
                            long calcScore = stackDepth * durationPercentageOfRootMethod * durataion;
                            GapMethod b = TraceProfileProcessService.gapMethods.Find(t => t.MethodInfo.Equals(peekComponent.MethodInfo));
                            if (b != null)
                            {
                                calcScore += b.Score;
                                TraceProfileProcessService.gapMethods.Remove(b);
                            }
                            b = new GapMethod(peekComponent.MethodInfo);
                            b.Score = calcScore;
                            TraceProfileProcessService.gapMethods.Add(b);
                        }
                    }
                }

                // Clearing the children at the depth limit keeps anything deeper from being
                // enqueued.
                if (stackDepth == TraceProfileProcessService.maxStackDepth)
                    peekComponent.setSubNodes(TransactionComponentData.kNoCalledComponents);
                if (peekComponent.getSubNodes() != null)
                {
                    // Children are sorted by duration in descending order, so that when the
                    // component cap is reached the longest calls are the ones kept.
                    Array.Sort(peekComponent.getSubNodes(),
                        (x,
                        y) => y.getDuration().CompareTo(x.getDuration()));
                    List<TransactionComponentData> filteredComponents = new List<TransactionComponentData>(TransactionComponentData.kNoCalledComponents);
                    foreach (TransactionComponentData node in peekComponent.getSubNodes())
                    {
                        parameters = (MapGlue)node.getParameters();
                        methodInfo = node.MethodInfo;

                        parameters.put(kMethodInfoName, methodInfo.Name);
                        parameters.put(kMethodInfoClassName, methodInfo.ClassName);
                        parameters.put(kMethodInfoNamespaceName, methodInfo.NamespaceName);
                        parameters.put(kMethodInfoModule, methodInfo.Module);
                        parameters.put(kDataSource, kNativeProfiler);
                        parameters.put("Is Unmonitored", System.Boolean.TrueString);

                        numOfNecessaryNodeInNextDepth++;
                        // With a cap of 100, the node that brings componentCount to 100 is kept
                        // but loses its children, and any later siblings are dropped.
                        if (componentCount + 1 <= TraceProfileProcessService.maxComponentCount)
                        {
                            if (componentCount + 1 == TraceProfileProcessService.maxComponentCount)
                                node.setSubNodes(TransactionComponentData.kNoCalledComponents);
                            bfsQueue.Enqueue(node);
                            filteredComponents.Add(node);
                            componentCount++;
                        }
                    }
                    // The node's children are replaced by the kept subset; dropped children vanish
                    // from the tree.
                    peekComponent.setSubNodes(filteredComponents.ToArray());
                }
                // The node is removed only now, because Peek left it at the head while its
                // children were processed.
                bfsQueue.Dequeue();
                numOfNecessaryNodeInCurrentDepth--;
            }
            return component;
        }

        /// <summary>
        /// Start to trace profile session for the specified method 
        /// NOTE: the profile session is bound to current thread and all methods called by the specified method
        /// </summary>
        public static void StartTraceProfileSession(com.melsabex.introscope.agent.trace.InvocationData data, bool gapCheck)
        {
            // Nothing is attached when the called method is unknown; only a debug message is
            // logged.
            MethodBase method = data.getCalledMethod();
            String probeName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            String className = data.getProbeInformation().getProbeIdentification().getRuntimePackageAndClassName();
            
            if (method != null)
            {
                // A negative wall-clock start means none has been stored yet, so it is stored
                // here, before it is copied into the transaction data.
                if (data.getWallClockStartTime() < 0)
                    data.storeWallClockStartTime();

                // The correlation id comes from the shared cross-process cache. When that cache
                // has none, the id is taken from the cache of a new CorrelationId.
                SharedCrossProcessData crossProcessdata = fAgent.IAgent_getComponentTracer().getCrossProcessDataCache();
                String corId = crossProcessdata.getCorrelationID();
                if (corId == null)
                {
                    corId = new CorrelationId().cache.getCorrelationID();
                }
                // The session is stored in the invocation data under TraceProfileData so that
                // later processing can find it through this key.
                TraceProfileSession session = new TraceProfileSession(method);
                TraceProfileTransactionData tpData = new TraceProfileTransactionData(data.getWallClockStartTime(), session, method, corId);
                data.put(TraceProfileData, tpData);
            }
            else
            {
                if (logger.isDebugEnabled(TraceProfilerModule))
                {
                    logger.debug(TraceProfilerModule, "MethodBase is null, method [" + probeName + ":" + className + "]");
                }
            }
        }
        
        /// <summary>
        /// Builds the components for one frame and, recursively, for its children. A frame's sample
        /// count caps the total count its children may claim. Children beyond that cap go to a
        /// leftover list, which replaces the frame's entry in childComponents so that a later
        /// occurrence of the same key takes them. Children are laid out one after another in time,
        /// starting from the parent's next free slot.
        /// </summary>
        public static TransactionComponentData[] BuildTransactionComponentStructureFiltered(TraceProfileSession.TraceProfileFrame sample, Dictionary<String, List<TraceProfileSession.TraceProfileFrame>> childComponents, Dictionary<String, long> startTimes, Dictionary<String, long> startTimesParent, long sampleIntervalMs, long rootDuration, ref int count)
        {
            String key = sample.stackDepth.ToString() + "-" + sample.functionId.ToString();
            String longkey = key + "-" + sample.parentId.ToString();
            int totalChildsCount = 0; //of current component
            // parentChildCount is the number of samples the children of this frame may share
            // between them.
            int parentChildCount = sample.count;
            int remainChildCount;
            
            List<TraceProfileSession.TraceProfileFrame> remainlist = new List<TraceProfileSession.TraceProfileFrame>();
            TransactionComponentData[] sampleTT;

            List<TraceProfileSession.TraceProfileFrame> children;
            childComponents.TryGetValue(key, out children);
            List<TransactionComponentData> childTransactionComponentDataList = new List<TransactionComponentData>();
            
            if (children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    TraceProfileSession.TraceProfileFrame child = children[i];
                    int childCount = child.count;
                    // For example, with a parent count of 10 and children counted 6, 7 and 3: the
                    // 6 fits (total 6). The 7 is split into 4 kept and 3 left over (total 10). The
                    // 3 finds nothing remaining and is left over whole.
                    remainChildCount = parentChildCount - totalChildsCount;

                    if (remainChildCount == 0)
                    {
                        if (logger.isTraceEnabled()) logger.trace(TraceProfilerModule, "Build trace: other child =" + child.functionId.ToString() + ";totalChildsCount=" + totalChildsCount.ToString());
                        remainlist.Add(child);
                        continue;
                    }
					else if ((remainChildCount - childCount) < 0)
					{
						if (logger.isTraceEnabled()) logger.trace(TraceProfilerModule, "Build trace: before separate,  parent count =" + parentChildCount.ToString() + "; coming child count=" + child.count.ToString() + "; totalChildsCount=" + totalChildsCount.ToString());
						// Only the part that fits stays on the child; the excess becomes a new
						// frame with the same ids, saved for a later occurrence of this parent.
						int newchildCount = childCount - remainChildCount;
						TraceProfileSession.TraceProfileFrame newchild = new TraceProfileSession.TraceProfileFrame(child.functionId, child.parentId, child.stackDepth, newchildCount);
						child.count = remainChildCount;
						remainlist.Add(newchild);
						totalChildsCount = parentChildCount;
						if (logger.isTraceEnabled()) logger.trace(TraceProfilerModule, "Build trace: after separate, remain child count = "+newchildCount.ToString()+ "; new child count=" + child.count.ToString() + "; totalChildsCount=" + totalChildsCount.ToString());
					}
					else
						{
							if (logger.isTraceEnabled()) logger.trace(TraceProfilerModule, "Build trace: TotalChildsCount=" + totalChildsCount.ToString());
							totalChildsCount += childCount;
						}

                    // For a child of this frame, parentKey names the same entry as key, so
                    // advancing it moves the next sibling's start forward.
                    String parentKey = (child.stackDepth - 1).ToString() + "-" + child.parentId.ToString();
                    // set this start time to be that of the first sibling, then increment based on cycles of the sample
                    long startTime;
                    // A missing entry yields 0 as the start time, because TryGetValue returns the
                    // default value.
                    startTimesParent.TryGetValue(key, out startTime);
                    String childKey = child.stackDepth.ToString() + "-" + child.functionId.ToString();
                    String longchildKey = childKey + "-" + child.parentId.ToString();
                    startTimes[longchildKey] = startTime; // now save it in the permanent collection

                    if (!startTimesParent.ContainsKey(childKey))
                        startTimesParent.Add(childKey, startTime);
                    // For example, with a parent slot of 100, an interval of 15 and a child count
                    // of 4, the child starts at 100 and the next sibling at 160.
                    startTime += sampleIntervalMs * child.count;
                    if (startTimesParent.ContainsKey(parentKey))
                        startTimesParent[parentKey] = startTime;

                    TransactionComponentData[] temp = BuildTransactionComponentStructureFiltered(child, childComponents, startTimes, startTimesParent, sampleIntervalMs, rootDuration, ref count);
                    if (temp != null && temp.Length != 0)
                    {
                        childTransactionComponentDataList.AddRange(temp);
                    }
                }
            }
            // The consumed list is dropped. Any leftovers take its place, and the start slot is
            // removed so that their next use begins again from 0.
            childComponents.Remove(key);
            if (remainlist.Count > 0)
            {
                childComponents.Add(key, remainlist);
                if (logger.isTraceEnabled()) logger.trace(TraceProfilerModule, "Build trace: Remainlist exist, parentkey="+key);
                startTimesParent.Remove(key);
            }
            return GetTraceCompoent(sample, startTimes, sampleIntervalMs, longkey, out sampleTT, childTransactionComponentDataList, rootDuration, ref count);
        }
        
        /// <summary>
        /// Decides how one frame appears in the tree. It may appear as its own component, be
        /// replaced by its single matching child, be dissolved so that its children rise to the
        /// parent, or be dropped along with everything under it. The chosen components are returned
        /// through sampleTT.
        /// </summary>
        private static TransactionComponentData[] GetTraceCompoent(TraceProfileSession.TraceProfileFrame sample, Dictionary<String, long> startTimes, long sampleIntervalMs, String longkey, out TransactionComponentData[] sampleTT, List<TransactionComponentData> childTransactionComponentDataList, long rootDuration, ref int count)
        {
            // Without method info, the name is the function id, no component is created, and the
            // children are passed up unchanged.
            TraceProfiler.SampledMethodInfo methodInfo = TraceProfiler.GetSampledMethodInfo(sample.functionId);
            bool createData = false;
            String name = sample.functionId.ToString();
            if (methodInfo == null)
            {
                if (logger.isTraceEnabled())
                {
                    logger.trace(TraceProfilerModule, "MethodInfo is null, functionid=" + name);
                }
            }
            else
            {
                String ns = methodInfo.NamespaceName;
                String cn = methodInfo.ClassName;
                String mn = methodInfo.Name;
                if (ns != null)
                    name = bracketL + ns + bracketR;
                if (cn != null)
                    name += cn;
                if (mn != null)
                    name = name + dotdot + mn;
                // Frames whose name contains the agent's own namespace prefix are discarded
                // together with all their children.
                if (name.Contains("com.melsabex"))
                {
                    sampleTT = TransactionComponentData.kNoCalledComponents;
                    if (logger.isTraceEnabled())
                    {
                        logger.trace(TraceProfilerModule, "Ignore melsabex class, name = " + name);
                    }
                    return sampleTT;
                }
                
                // Include globs are checked first, so a method matching both the include and the
                // ignore lists is kept.
                if (ShouldIncludeComponent(methodInfo))
                {
                    createData = true;
                    if (logger.isTraceEnabled())
                    {
                        logger.trace(TraceProfilerModule, "Keep component in keep class method property, name=" + name);
                    }
                }
                else if (ShouldIgnoreComponent(methodInfo))
                {
                    createData = false;
                    if (logger.isTraceEnabled())
                    {
                        logger.trace(TraceProfilerModule, "Ignore component in ignore class method property, name=" + name);
                    }
                }
                else
                {
                    createData = true;
                    if (ns != null)
                    {
                        // Framework namespaces are handled more strictly: a method whose
                        // MethodBase cannot be resolved is dropped. A non-public one is kept only
                        // at the root when no component has been created yet.
                        if (ns.StartsWith(kSystem) || ns.StartsWith(kMicrosoft))
                        {
                            /* Saving .NET Private method in pp*/
                            MethodBase me = methodInfo.GetMethodBase();
                            if (me == null)
                            {
                                createData = false;
                                if (logger.isTraceEnabled()) { logger.trace(TraceProfilerModule, "Ignore component,gnore, methodInfo.GetMethodBase() == null"); }
                            }
                            if (me != null && !me.IsPublic)
                            {
                                if (count > 0 || sample.stackDepth > 1)
                                {
                                    createData = false;
                                    if (logger.isTraceEnabled()) { logger.trace(TraceProfilerModule, "Ignore component, system or microsoft private method, " + (methodInfo.GetMethodBase() == null ? "methodbase is null" : "method is public=" + methodInfo.GetMethodBase().IsPublic) + ", n = " + name); }
                                }
                                else
                                {
                                    if (logger.isTraceEnabled()) logger.trace(TraceProfilerModule, "First level, nothing there, keep private method=" + methodInfo.GetMethodBase().Name);
                                }
                            }

                            // If every child has the same class and namespace as this frame, the
                            // children are replaced by their own children. This happens whether or
                            // not this frame itself is kept. A null class or namespace on either
                            // side counts as equal.
                            bool equalToParent = true;
                            List<TransactionComponentData> childList = new List<TransactionComponentData>();
                            foreach (TransactionComponentData t in childTransactionComponentDataList)
                            {

                                string childNamespace = t.MethodInfo.NamespaceName;
                                string childClass = t.MethodInfo.ClassName;
                                if (t.getSubNodeCount() > 0)
                                    childList.AddRange(t.getSubNodes());
                                if ((childClass != null && cn != null && !(childClass.Equals(cn))))
                                {
                                    equalToParent = false;
                                    break;
                                }
                                else if ((childNamespace != null && ns != null && !(childNamespace.Equals(ns))))
                                {
                                    equalToParent = false;
                                    break;
                                }
                            }
                            if (equalToParent)
                            {
                                childTransactionComponentDataList = (childList == null) ? null : childList;
                                if (logger.isTraceEnabled())
                                {
                                    logger.trace(TraceProfilerModule, "Remove children components, because same class as parent, name=" + name);
                                }
                            }
                        }
                    }
                    // A single child that lasts exactly this frame's sampled time stands in for
                    // it. For example, with an interval of 15 and a count of 4 the frame's time is
                    // 60, so a child lasting 60 is returned in place of this frame.
                    if (childTransactionComponentDataList != null && childTransactionComponentDataList.Count == 1 && sample.stackDepth > 1)
                    {
                        TransactionComponentData temp = childTransactionComponentDataList[0];
                        if(temp.getDuration() == (sampleIntervalMs * sample.count))
                        {
                            sampleTT = new TransactionComponentData[] { temp };
                            return sampleTT;
                        }
                    }
                }
            }
            
            // The root is given the full call duration, and every other component interval ×
            // count. count rises only when a component is really created.
            if (createData)
            {
                // don't attach the sampling overhead to the first (and maybe only) function seen
                TransactionComponentData t = TransactionComponentData.createMilliSecTransactionComponentData(name, startTimes[longkey], sample.stackDepth == 1 ? rootDuration : sampleIntervalMs * sample.count, (childTransactionComponentDataList == null) ? TransactionComponentData.kNoCalledComponents : childTransactionComponentDataList.ToArray());
                t.MethodInfo = methodInfo;
                sampleTT = new TransactionComponentData[] { t };
                count++;
            }
            else
            {
                // When no component is made, its children are returned as they are, so the caller
                // attaches them one level higher.
                sampleTT = (childTransactionComponentDataList == null) ? TransactionComponentData.kNoCalledComponents : childTransactionComponentDataList.ToArray();
            }
            return sampleTT;
        }

        /// <summary>
        /// A null method info is always ignored; otherwise the "[Namespace]Class::Method" form is
        /// matched against each ignore glob in turn.
        /// </summary>
        private static bool ShouldIgnoreComponent(TraceProfiler.SampledMethodInfo methodInfo)
        {
            if (methodInfo == null)
            {
                return true;
            }
            string sindexTemp = "[" + methodInfo.NamespaceName + "]" + methodInfo.ClassName + dotdot + methodInfo.Name;
            for (int i = 0; i < TraceProfileProcessService.IgnoreGlobs.Length; i++)
            {
                if (TraceProfileProcessService.IgnoreGlobs[i].matches(sindexTemp))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirrors ShouldIgnoreComponent, but returns false for null, so a missing method info is
        /// never forced into the tree.
        /// </summary>
        private static bool ShouldIncludeComponent(TraceProfiler.SampledMethodInfo methodInfo)
        {
            if (methodInfo == null)
            {
                return false;
            }
            string sindexTemp = "[" + methodInfo.NamespaceName + "]" + methodInfo.ClassName + dotdot + methodInfo.Name;
            for (int i = 0; i < TraceProfileProcessService.MustIncludeGlobs.Length; i++)
            {
                if (TraceProfileProcessService.MustIncludeGlobs[i].matches(sindexTemp))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Unlike the other two checks, the match is on "Class|Method" without the namespace. A
        /// null method info counts as filtered and is never scored.
        /// </summary>
        private static bool ShouldFilterClassmethodInstrument(TraceProfiler.SampledMethodInfo methodInfo)
        {
            if (methodInfo == null)
            {
                return true;
            }
            string sindexTemp = methodInfo.ClassName + "|" + methodInfo.Name;
            for (int i = 0; i < TraceProfileProcessService.instrumentClassmethodFilterGlobs.Length; i++)
            {
                if (TraceProfileProcessService.instrumentClassmethodFilterGlobs[i].matches(sindexTemp))
                {
                    return true;
                }
            }
            return false;
        }
        
        #region Sustainability
        /// <summary>
        /// These totals are public and static. Of them, only processedSessionCountInterval and
        /// processTimeTotalInterval are changed in this class.
        /// </summary>
        public static long sessionCountInterval = 0; //session count start from agent init or last counter reset 
        public static long processedSessionCountInterval = 0; //session count start from agent init or last counter reset 
        public static long processTimeTotalInterval = 0; //process time total start from agent init or last counter reset 

        /// <summary>
        /// These are the thresholds for gap scoring: a duration of at least 2 and at least 5
        /// percent of the root method's duration.
        /// </summary>
        private static long gapMethodAbsoluteDuration = 2L; //series of gap method related configurate parameter
        private static Int32 gapMethodPercentageOfRootMethod = 5; //series of gap method related configurate parameter

        /// <summary>
        /// Reached once for each trace whose built tree was not empty, whether or not an event was
        /// queued; the time is in microseconds.
        /// </summary>
        private static void SustainabilityMetrics(long processtime)
        {
            processedSessionCountInterval++;
            processTimeTotalInterval += processtime;
        }
        #endregion
    }
}
