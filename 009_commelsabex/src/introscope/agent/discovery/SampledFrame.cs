/*
 * Wraps raw profiler samples in frame objects that can find their parent frame and the method they
 * ran, and builds session data rooted at a chosen frame. SampledFrameCollection creates a
 * SampledFrame for each raw frame, indexes them by function id and stack depth so a frame can find
 * its parent from its raw parentId, and keeps them in depth order for list-style access.
 * GetSessionDataWithRoot copies the raw frames under one root with rebased depths, and
 * SampledCollectionSessionData serves that copy through ITraceProfileSessionData.
 */
using com.melsabex.introscope.agent.profiling;
using System.Collections.Generic;
using System.Reflection;

namespace com.melsabex.introscope.agent.discovery
{
    public class SampledFrame
    {
        private SampledFrameCollection collection;
        private TraceProfileSession.TraceProfileFrame rawFrame;

        private TraceProfiler.SampledMethodInfo methodInfo;

        private SampledFrame parent;

        public SampledFrame(TraceProfileSession.TraceProfileFrame rawFrame, SampledFrameCollection collection)
        {
            this.collection = collection;
            this.rawFrame = rawFrame;
        }

        public TraceProfileSession.TraceProfileFrame RawFrame
        {
            get
            {
                return rawFrame;
            }
        }

        public SampledFrameCollection Collection
        {
            get
            {
                return collection;
            }
        }

        /// <summary>
        /// Looked up through the collection on first use and cached; when no parent is found the
        /// result stays null and the lookup is repeated on each call.
        /// </summary>
        public SampledFrame Parent
        {
            get
            {
                if (parent == null)
                {
                    parent = collection.GetParent(this);
                }
                return parent;
            }
        }

        /// <summary>
        /// The method info is resolved from the raw frame's functionId once and cached; the setter
        /// instead installs a given MethodBase, but only when its method handle equals that
        /// functionId, and throws otherwise.
        /// </summary>
        public MethodBase Method
        {
            get
            {
                if (methodInfo == null)
                {
                    methodInfo = TraceProfiler.GetSampledMethodInfo(RawFrame.functionId);
                }
                return methodInfo.GetMethodBase();
            }
            set
            {
                if (value.MethodHandle.Value.ToInt64() == (long)RawFrame.functionId)
                {
                    methodInfo = new TraceProfiler.SampledMethodInfo(value);
                }
                else
                {
                    throw new System.InvalidOperationException("MethodBase handle does not match functionID of raw frame.");
                }
            }
        }

        public int Depth
        {
            get
            {
                return rawFrame.stackDepth;
            }
        }
    }

    public class SampledFrameCollection : IEnumerable<SampledFrame>
    {
        /// <summary>
        /// Provides a key to the frameMap dictionary that identifies a particular stack frame.
        /// </summary>
        internal class FrameKey : IEqualityComparer<FrameKey>
        {
            /// <summary>
            /// A frame is identified by function id plus stack depth, so two frames of the same
            /// function at the same depth under different parents get equal keys.
            /// </summary>
            private ulong functionId;
            private int depth;

            public FrameKey(ulong functionId, int depth)
            {
                this.functionId = functionId;
                this.depth = depth;
            }

            /// <summary>
            /// With parent set, the key names the frame's parent: its parentId one level shallower,
            /// so a frame at depth 4 with parentId P yields the key (P, 3).
            /// </summary>
            public FrameKey(TraceProfileSession.TraceProfileFrame rawFrame, bool parent = false)
            {
                this.functionId = parent ? rawFrame.parentId : rawFrame.functionId;
                this.depth = parent ? rawFrame.stackDepth - 1 : rawFrame.stackDepth;
            }

            /// <summary>
            /// Serves to create the comparer instance passed to frameMap's constructor; its fields
            /// stay at their defaults.
            /// </summary>
            internal FrameKey()
            {
            }

            public bool Equals(FrameKey a, FrameKey b)
            {
                return a.functionId == b.functionId && a.depth == b.depth;
            }

            public int GetHashCode(FrameKey k)
            {
                // Only the low 32 bits of functionId feed the hash and depth is left out, so keys
                // differing only in depth share a hash and are told apart by Equals.
                return (int)k.functionId;
            }
        }

        // Relates a function id and depth to the corresponding frame instance.  Used for finding the parent frame.
        private Dictionary<FrameKey, SampledFrame> frameMap = new Dictionary<FrameKey, SampledFrame>(new FrameKey());
        // The raw TraceProfileFrame list.
        private List<TraceProfileSession.TraceProfileFrame> rawFrames;
        // SampledFrame instances sorted by depth.
        private List<SampledFrame> sortedFrames;

        /// <summary>
        /// Builds one SampledFrame per raw frame; when two raw frames share a function id and
        /// depth, frameMap keeps the later one while sortedFrames keeps both.
        /// </summary>
        public SampledFrameCollection(List<TraceProfileSession.TraceProfileFrame> frames)
        {
            rawFrames = frames;
            sortedFrames = new List<SampledFrame>();
            foreach (TraceProfileSession.TraceProfileFrame frame in frames)
            {
                SampledFrame sampleFrame = new SampledFrame(frame, this);
                frameMap[new FrameKey(frame)] = sampleFrame;
                sortedFrames.Add(sampleFrame);
            }

            // Sorts shallowest first; List.Sort is not stable, so frames of equal depth may not
            // keep their input order.
            sortedFrames.Sort(DepthCompare);
        }

        private int DepthCompare(SampledFrame a, SampledFrame b)
        {
            return a.Depth - b.Depth;
        }

        internal SampledFrame GetParent(SampledFrame child)
        {
            return GetParent(child.RawFrame);
        }

        internal SampledFrame GetParent(TraceProfileSession.TraceProfileFrame child)
        {
            // Returns null when no frame in the collection has the parent's key.
            FrameKey parentKey = new FrameKey(child, true);
            SampledFrame parentFrame;
            frameMap.TryGetValue(parentKey, out parentFrame);
            return parentFrame;
        }


        /// <summary>
        /// List-like methods and properties.
        /// </summary>
        public SampledFrame this[int index]
        {
            get
            {
                return sortedFrames[index];
            }
        }

        public int IndexOf(SampledFrame frame)
        {
            return sortedFrames.IndexOf(frame);
        }

        public int Count
        {
            get
            {
                return sortedFrames.Count;
            }
        }

        IEnumerator<SampledFrame> IEnumerable<SampledFrame>.GetEnumerator()
        {
            return sortedFrames.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return sortedFrames.GetEnumerator();
        }

        /// <summary>
        /// Copies the given frame and every raw frame below it, rebasing depths so the given frame
        /// lands at depth 1: with the root at depth 3, a descendant at depth 5 gets depth 3. The
        /// root's parentId becomes 0, and the duration is the session's interval times the root's
        /// sample count, so SampledCollectionSessionData can divide it back into the original
        /// interval.
        /// </summary>
        public ITraceProfileSessionData GetSessionDataWithRoot(SampledFrame frame, TraceProfileSession session)
        {
            List<TraceProfileSession.TraceProfileFrame> resultFrames = new List<TraceProfileSession.TraceProfileFrame>();
            foreach (TraceProfileSession.TraceProfileFrame rawFrame in rawFrames)
            {
                if (rawFrame.Equals(frame.RawFrame) || IsDescendant(rawFrame, frame))
                {
                    var parentId = rawFrame.Equals(frame.RawFrame) ? 0 : rawFrame.parentId;
                    var result = new TraceProfileSession.TraceProfileFrame(rawFrame.functionId, parentId,
                                                                           rawFrame.stackDepth - frame.Depth + 1, rawFrame.count);
                    resultFrames.Add(result);
                }
            }

            return new SampledCollectionSessionData(resultFrames, session.StartTime, session.SampleIntervalMs * frame.RawFrame.count);
        }

        /// <summary>
        /// Walks up from frame until it reaches ancestor's depth, then checks that the frame
        /// reached is ancestor itself. A frame at depth 6 under an ancestor at depth 3 takes three
        /// steps; a frame no deeper than ancestor never enters the loop and gives false, as does a
        /// walk that meets a missing parent.
        /// </summary>
        private bool IsDescendant(TraceProfileSession.TraceProfileFrame frame, SampledFrame ancestor)
        {
            SampledFrame parent = null;
            while (frame.stackDepth - ancestor.Depth > 0)
            {
                parent = GetParent(frame);
                if (parent == null)
                {
                    break;
                }
                frame = parent.RawFrame;
            }
            return parent == ancestor;
        }

        /// <summary>
        /// An ITraceProfileSessionData generated from another ProfileSession.
        /// </summary>
        internal class SampledCollectionSessionData : ITraceProfileSessionData
        {
            private List<TraceProfileSession.TraceProfileFrame> samples;
            private long startTime;
            private long durationMs;

            public SampledCollectionSessionData(List<TraceProfileSession.TraceProfileFrame> samples, long startTime, long durationMs)
            {
                this.samples = samples;
                this.startTime = startTime;
                this.durationMs = durationMs;
            }

            public int SampleCount
            {
                get
                {
                    return samples.Count;
                }
            }

            public int FailedSampleCount
            {
                get { return 0; }
            }

            public long StartTime
            {
                get
                {
                    return startTime;
                }
            }

            public long DurationMs
            {
                get
                {
                    return durationMs;
                }
            }

            long ITraceProfileSessionData.SampleIntervalMs
            {
                get
                {
                    // The interval is the duration divided by the number of samples. With 500 ms
                    // and 50 samples the result is 10 ms. The root frame's count is used as the
                    // sample count.
                    long rootCount = 0;
                    foreach (TraceProfileSession.TraceProfileFrame sample in samples)
                    {
                        if (sample.stackDepth == 1)
                        {
                            rootCount = sample.count;
                            break;
                        }
                    }
                    // With no depth-1 sample, or a root count of 0, the interval is reported as 0
                    // instead of dividing by zero.
                    return rootCount > 0 ? DurationMs / rootCount : 0;
                }
            }

            List<TraceProfileSession.TraceProfileFrame> ITraceProfileSessionData.GetSamples()
            {
                // Returns the stored list itself, so callers share it with this object.
                return samples;
            }
        }
    }
}
