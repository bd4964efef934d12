/*
 * Turns the flat list of stack-sample frames from a profiling session into a tree of timed
 * transaction components, then queues that tree on the agent. ProcessSingleTraceWithoutFilters
 * first files every frame under its parent's "depth-functionId" key. It then passes the depth-1
 * frame to BuildTransactionComponentStructure, which recurses through that index. The two methods
 * share three dictionaries: the child index, which the recursion consumes and refills with
 * deferred frames; startTimes, which holds each frame's computed start; and startTimesParent,
 * which holds a running time cursor per parent node. Each duration is a sample count multiplied by
 * an interval derived from the transaction's duration.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace com.melsabex.introscope.agent.profiling
{
    public class TraceProfileTempUtils
    {
        const String kAutoTriggerCriterionKey = "Autotrace Trigger Criteria";
        const String kDeepTracingKey = "DeepTracing";
        const String kDeepTracingWithSeparatorKey = "|DeepTracing";
        const String kDeepTracingComponentCountKey = "DeepTracing Component Count";

        /// <summary>
        /// Queues nothing when the session returned no samples; otherwise it builds exactly one
        /// root component, optionally wraps it, tags it and queues it.
        /// </summary>
        internal static void ProcessSingleTraceWithoutFilters(TraceProfileTransactionData tpData, IAgent agent)
        {
            TraceProfileSession session = tpData.Session;
            MethodBase method = tpData.Method;
            List<TraceProfileSession.TraceProfileFrame> samples = session.GetSamples();
            if (samples != null && samples.Count > 0)
            {
                Dictionary<string, List<TraceProfileSession.TraceProfileFrame>> childComponents = new Dictionary<string, List<TraceProfileSession.TraceProfileFrame>>();
                Dictionary<string, long> startTimes = new Dictionary<string, long>();
                Dictionary<string, long> startTimesParent = new Dictionary<string, long>();
                Dictionary<int, List<TraceProfileSession.TraceProfileFrame>> stackComponents = new Dictionary<int, List<TraceProfileSession.TraceProfileFrame>>();
                TraceProfileSession.TraceProfileFrame root = new TraceProfileSession.TraceProfileFrame();
                long startTime = tpData.StartTime;
                long duration = tpData.Duration;
                long sampleIntervalMs = session.SampleIntervalMs;
                foreach (TraceProfileSession.TraceProfileFrame sample in samples)
                {
                    // Node keys combine depth and function ID, so the same function at the same
                    // depth shares one child list even under different callers. The start-time key
                    // adds the parent ID to tell such frames apart.
                    String nodeID = sample.stackDepth + "-" + sample.functionId;
                    String nodeKeyInStartTimes = sample.stackDepth + "-" + sample.functionId + "-" + sample.parentId;
                    long startTimeOfParent = 0;
                    if (sample.stackDepth == 1)
                    {
                        root = sample;
                        startTimes.Add(nodeKeyInStartTimes, startTime);
                        startTimesParent.Add(nodeID, startTime);
                        // The interval is recomputed from the real transaction time so that child
                        // spans add up to the root's. For example, 500 ms over 50 root samples
                        // gives 10 ms per sample.
                        sampleIntervalMs = duration / root.count;
                    }
                    else
                    {
                        String parentNodeID = (sample.stackDepth - 1) + "-" + sample.parentId;
                        List<TraceProfileSession.TraceProfileFrame> sampsOfParent = new List<TraceProfileSession.TraceProfileFrame>();
                        // Every non-root node gets an entry, even an empty one for a leaf; the
                        // recursion removes the entry once the node is built.
                        if (!childComponents.ContainsKey(nodeID))
                        {
                            childComponents.Add(nodeID, new List<TraceProfileSession.TraceProfileFrame>());
                        }
                        // Taking the parent's list out and adding it back with this frame appended
                        // keeps each parent's children in the order the samples arrived. That
                        // order later decides their start times.
                        if (childComponents.ContainsKey(parentNodeID))
                        {
                            childComponents.TryGetValue(parentNodeID, out sampsOfParent);
                            childComponents.Remove(parentNodeID);
                        }
                        sampsOfParent.Add(sample);
                        childComponents.Add(parentNodeID, sampsOfParent);
                    }
                }

                Dictionary<String, TransactionComponentData> processedTraceComponents = new Dictionary<String, TransactionComponentData>();
                // If no depth-1 frame was seen, the default root frame is used. If the root's
                // method info is unknown, the array can be empty and nothing is queued.
                TransactionComponentData[] components = BuildTransactionComponentStructure(root, childComponents, startTimes, startTimesParent, sampleIntervalMs, stackComponents, duration);
                if (components == null || components.Length == 0)
                {
                    return;
                }
                TransactionComponentData rootComponent = components[0];
                // With a path, the sampled tree is wrapped in an outer component named after the
                // caller's component plus the DeepTracing suffix. The wrapper spans the
                // transaction's own start and duration.
                if (tpData.Path != null)
                {
                    rootComponent = TransactionComponentData.createMilliSecTransactionComponentData(tpData.Path + kDeepTracingWithSeparatorKey,
                        tpData.StartTime, tpData.Duration, new TransactionComponentData[] { rootComponent });
                }
                // These parameters go on the outermost component, so a wrapper gets them rather
                // than the sampled root. Only the correlation branch writes the map back with
                // setParameters.
                MapGlue parameters = rootComponent.getParameters();
                parameters.put(kAutoTriggerCriterionKey, "Deep Instrumentation");
                parameters.put("Is Unmonitored", "True");
                parameters.put("Trace Type", "ErrorSnapshot");
                if (tpData.CorId != null)
                {
                    parameters.put("CorCrossProcessData", tpData.CorId);
                    rootComponent.setParameters(parameters);
                }
                agent.IAgent_queueEvent(rootComponent);
            }
        }

        /// <summary>
        /// Builds all children of a frame before the frame itself. Returns a one-element array
        /// holding the frame's component, or, when the frame's method info is unknown, just its
        /// children's components, so they attach to the nearest known ancestor.
        /// </summary>
        public static TransactionComponentData[] BuildTransactionComponentStructure(TraceProfileSession.TraceProfileFrame sample,
            Dictionary<String, List<TraceProfileSession.TraceProfileFrame>> childComponents, Dictionary<String, long> startTimes,
            Dictionary<String, long> startTimesParent, long sampleIntervalMs, Dictionary<int, List<TraceProfileSession.TraceProfileFrame>> stackComponents,
            long rootDuration)
        {
            String nodeID = sample.stackDepth + "-" + sample.functionId;
            String nodeKeyInStartTimes = sample.stackDepth + "-" + sample.functionId + "-" + sample.parentId;
            int sampleCount = sample.count;
            // processedCount is how many of this frame's samples children already cover; together
            // the children may claim no more than the frame's own count.
            int processedCount = 0;
            List<TraceProfileSession.TraceProfileFrame> remainingSamps = new List<TraceProfileSession.TraceProfileFrame>();
            List<TransactionComponentData> childComponentsOfThisSample = new List<TransactionComponentData>();
            List <TraceProfileSession.TraceProfileFrame> childsOfThisSample = new List<TraceProfileSession.TraceProfileFrame>();
            childComponents.TryGetValue(nodeID, out childsOfThisSample);

            if (childsOfThisSample != null)
            {
                for (int i = 0; i < childsOfThisSample.Count; i++)
                {
                    TraceProfileSession.TraceProfileFrame childSample = childsOfThisSample[i];
                    int childSampleCount = childSample.count;
                    // Once the parent's samples are used up, any further child is deferred to a
                    // later occurrence of the same node key.
                    if (sampleCount - processedCount == 0)
                    {
                        remainingSamps.Add(childSample);
                        continue;
                    }
                    else if (sampleCount - processedCount - childSampleCount < 0)
                    {
                        // A child that overflows is split: it keeps what is left and the excess
                        // becomes a new deferred frame. Example: with a parent count of 5, child A
                        // of 3 and child B of 4, A takes 3, B is cut to 2, and a frame of 2 is
                        // deferred. This changes the shared frame's count in place.
                        int extraSampCount = childSampleCount - (sampleCount - processedCount);
                        TraceProfileSession.TraceProfileFrame extraSamp = new TraceProfileSession.TraceProfileFrame(childSample.functionId,
                                        childSample.parentId, childSample.stackDepth, extraSampCount);
                        childSample.count = sampleCount - processedCount;
                        remainingSamps.Add(extraSamp);
                        processedCount = sampleCount;
                    }
                    else
                    {
                        processedCount += childSampleCount;
                    }
                    String parentID = (childSample.stackDepth - 1) + "-" + childSample.parentId;
                    long startTimeOfParent0 = 0;
                    // The parent's cursor in startTimesParent is where this child starts; the
                    // cursor is 0 when none exists.
                    startTimesParent.TryGetValue(nodeID, out startTimeOfParent0);

                    String childNodeIDForStartTimesParent = childSample.stackDepth + "-" + childSample.functionId;
                    String childNodeIDForStartTimes = childSample.stackDepth + "-" + childSample.functionId + "-" + childSample.parentId;
                    // The child's start is overwritten, so a frame key seen again takes the latest
                    // cursor.
                    if (startTimes.ContainsKey(childNodeIDForStartTimes))
                    {
                        startTimes.Remove(childNodeIDForStartTimes);
                    }
                    startTimes.Add(childNodeIDForStartTimes, startTimeOfParent0);
                    // The child's own cursor is seeded only if absent, so its first child begins
                    // where it begins.
                    if (!startTimesParent.ContainsKey(childNodeIDForStartTimesParent))
                    {
                        startTimesParent.Add(childNodeIDForStartTimesParent, startTimeOfParent0);
                    }

                    // Advancing the cursor by the child's span places the next sibling right after
                    // it. With 10 ms per sample and a cursor at 1000, a child of 3 samples starts
                    // at 1000 and the next sibling at 1030.
                    startTimeOfParent0 = startTimeOfParent0 + (sampleIntervalMs * childSample.count);
                    if (startTimesParent.ContainsKey(parentID))
                    {
                        startTimesParent.Remove(parentID);
                        startTimesParent.Add(parentID, startTimeOfParent0);
                    }
                    TransactionComponentData[] childComp = BuildTransactionComponentStructure(childSample, childComponents,
                                startTimes, startTimesParent, sampleIntervalMs, stackComponents, rootDuration);
                    if (childComp != null && childComp.Length > 0)
                    {
                        childComponentsOfThisSample.AddRange(childComp);
                    }
                }
            }
            // The node's entry is consumed. Deferred frames go back under the same key and its
            // cursor is dropped, so the next occurrence gets a fresh cursor seeded from its own
            // parent.
            childComponents.Remove(nodeID);
            if (remainingSamps.Count > 0)
            {
                childComponents.Add(nodeID, remainingSamps);
                startTimesParent.Remove(nodeID);
            }

            long startTime = 0;
            startTimes.TryGetValue(nodeKeyInStartTimes, out startTime);
            string name = sample.functionId.ToString();
            MapGlue methodParameters = new HashMapGlue();
            methodParameters.put("ID", sample.functionId.ToString());
            methodParameters.put("Parent ID", sample.parentId.ToString());

            TransactionComponentData[] traceComps;
            // A frame whose function ID has no resolved method info produces no component of its
            // own.
            TraceProfiler.SampledMethodInfo sampledMethodinfo = TraceProfiler.GetSampledMethodInfo(sample.functionId);
            if (sampledMethodinfo != null)
            {
                name = "[" + sampledMethodinfo.NamespaceName + "]" + sampledMethodinfo.ClassName + "::" + sampledMethodinfo.Name;
                methodParameters.put("Name", sampledMethodinfo.Name);
                methodParameters.put("Class Name", sampledMethodinfo.ClassName);
                methodParameters.put("Namespace Name", sampledMethodinfo.NamespaceName);
                methodParameters.put("Module", sampledMethodinfo.Module);
                methodParameters.put("Data Source", "Native Profiler");
                // The root spans the whole measured duration; any other frame spans its sample
                // count times the interval.
                traceComps = new TransactionComponentData[] { TransactionComponentData.createMilliSecTransactionComponentData(name,
                        startTime, sample.stackDepth == 1 ? rootDuration: sampleIntervalMs * sample.count,
                        methodParameters, childComponentsOfThisSample == null ? TransactionComponentData.kNoCalledComponents: childComponentsOfThisSample.ToArray())};
            }
            else
            {
                methodParameters.put("sample.functionId", sample.functionId.ToString());
                traceComps = childComponentsOfThisSample == null ? TransactionComponentData.kNoCalledComponents : childComponentsOfThisSample.ToArray();
            }
            return traceComps;
        }
    }
}
