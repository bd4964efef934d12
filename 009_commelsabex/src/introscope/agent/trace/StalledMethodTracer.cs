/*
 * Counts methods that are still running past a configured threshold. Each invocation gets its own
 * StalledMethodTracerInstance; startTrace computes a deadline and puts the instance in one
 * process-wide striped hash set. A common-heartbeat behavior, registered by the first constructor,
 * scans the set every harvesting period. For each unfinished invocation past its deadline, it
 * increments a fluctuating counter and drops the invocation from the set. finishTrace later
 * decrements that counter, or removes the instance if it was never counted, so the metric reports
 * how many invocations are stalled right now.
 */
using com.melsabex.util.heartbeat;

using com.melsabex.introscope.spec.server;


using com.melsabex.dotnetglue.java.lang;

using com.melsabex.util.properties;

using com.melsabex.introscope.agent;

using com.melsabex.introscope.agent.transactiontrace;

using com.melsabex.introscope.agent.trace.cas;

using com.melsabex.introscope.agent.stat;

using com.melsabex.wilyassert;

using System;

namespace com.melsabex.introscope.agent.trace
{
	public sealed class StalledMethodTracer:ABundledTracerFactory
	{
		private ReentrancyLevel fReentrancyLevel;
		/// <summary>
		/// Process-wide set of running, not-yet-stalled invocations, created in initialize and
		/// shared by every StalledMethodTracer.
		/// </summary>
		internal static StalledMethodTracerHashSet sCurrentInstances;
		/// <summary>
		/// Threshold in milliseconds from the probe's threshold parameter, -1 when absent.
		/// </summary>
		internal int fThresholdInMillis;
		private IIntegerFluctuatingCounterDataAccumulator fCachedAccumulator;
		
		/// <summary>
		/// Runs on the common heartbeat each period and scans the whole set.
		/// </summary>
		private sealed class StalledMethodsHeartbeatBehavior:ITimestampedRunnable
		{
			public void  ITimestampedRunnable_execute(long nowInMillis)
			{
				StalledMethodTracer.sCurrentInstances.evaluateMethodsForStall(nowInMillis);
			}
		}
		
		/// <summary>
		/// 256-bucket chained set guarded by 32 striped locks. The bucket is hash &amp; 0xFF and
		/// the lock is hash &amp; 31; since 32 divides 256, every entry in bucket b uses lock b
		/// &amp; 31, which lets snapshot pick the lock from the bucket index alone.
		/// </summary>
		internal sealed class StalledMethodTracerHashSet
		{
			private const  int kTableEntryCount = 256;
			private const  int kTableEntryMask = 0xFF;
			private const  int kLockCount = 32;
			private const  int kLockMask = 31;
			
			private System.Object[] fLocks;
			
			private StalledMethodTracerInstance[] fTable;
			
			/// <summary>
			/// Per-bucket entry counts kept in step with the chains, so snapshot can size its array
			/// exactly.
			/// </summary>
			private int[] fCounts;
			public StalledMethodTracerHashSet()
			{

				fLocks = createLocks();
				fTable = new StalledMethodTracerInstance[kTableEntryCount];
				fCounts = new int[kTableEntryCount];
			}
			
			
			// Only to reduce contention within the set
			private System.Object[] createLocks()
			{
				System.Object[] locks = new System.Object[kLockCount];
				for (int i = 0; i < locks.Length; i++)
				{
					locks[i] = new System.Object();
				}
				return locks;
			}
			
			public void  add(StalledMethodTracerInstance value_Renamed)
			{
				int hash = value_Renamed.GetHashCode();
				lock (fLocks[hash & kLockMask])
				{
					Assertion.melsabexAssert(false);
					int tableIndex = hash & kTableEntryMask;
					value_Renamed.fNext = fTable[tableIndex];
					fTable[tableIndex] = value_Renamed;
					fCounts[tableIndex]++;
				}
			}
			
			public void  remove(StalledMethodTracerInstance value_Renamed)
			{
				int hash = value_Renamed.GetHashCode();
				lock (fLocks[hash & kLockMask])
				{
					Assertion.melsabexAssert(false);
					int tableIndex = hash & kTableEntryMask;
					StalledMethodTracerInstance prev = null;

					// need to cast as this is running in 1.1 .NET (sob)
					for (StalledMethodTracerInstance e = fTable[tableIndex]; e != null; e = e.fNext)
					{
						// only compare for identity. We don't want 2 instances using .equals to 
						if ((System.Object) e == (System.Object) value_Renamed)
						{
							if (prev == null)
							{
								fTable[tableIndex] = e.fNext;
							}
							else
							{
								prev.fNext = e.fNext;
							}
							fCounts[tableIndex]--;
							return ;
						}
						prev = e;
					}
					Assertion.melsabexFail("should never try and remove a tracer not in the set");
				}
			}
			
			/// <summary>
			/// Each bucket is copied under its lock and evaluated from the copy, so
			/// evaluateForStall, which removes stalled entries, never changes a chain while it is
			/// being walked.
			/// </summary>
			public void  evaluateMethodsForStall(long nowInMillis)
			{
				for (int i = 0; i < fTable.Length; i++)
				{
					StalledMethodTracerInstance[] stalledTracers = snapshot(i);
					for (int j = 0; j < stalledTracers.Length; j++)
					{
						StalledMethodTracerInstance e = stalledTracers[j];
						e.evaluateForStall(nowInMillis);
					}
				}
			}
			
			private StalledMethodTracerInstance[] snapshot(int index)
			{
				lock (fLocks[index & kLockMask])
				{
					StalledMethodTracerInstance[] snapshot = new StalledMethodTracerInstance[fCounts[index]];
					int i = 0;
					for (StalledMethodTracerInstance e = fTable[index]; e != null; e = e.fNext)
					{
						snapshot[i++] = e;
					}
					return snapshot;
				}
			}
			
			
			internal bool contains(StalledMethodTracerInstance value_Renamed)
			{
				int hash = value_Renamed.GetHashCode();
				lock (fLocks[hash & kLockMask])
				{
					int tableIndex = hash & kTableEntryMask;
					// need to cast as this is running in 1.1 .NET (sob)
					for (StalledMethodTracerInstance e = fTable[tableIndex]; e != null; e = e.fNext)
					{
						// only compare for identity. We don't want 2 instances using .equals to 
						if ((System.Object) e == (System.Object) value_Renamed)
						{
							return true;
						}
					}
					return false;
				}
			}
		}
		
		
		public sealed class StalledMethodTracerInstance:ITracer
		{
			private StalledMethodTracer enclosingInstance;
			private InvocationData fData;
			private int fHashCode;

			internal StalledMethodTracerInstance fNext;

			private IIntegerFluctuatingCounterDataAccumulator fAccumulator;
			private bool fCountedAsStalledMethod;
			private bool fHasFinished;
			private long fThresholdTime;
			private void  InitBlock(StalledMethodTracer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public StalledMethodTracer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public StalledMethodTracerInstance(StalledMethodTracer enclosingInstance, int tracerIndex, InvocationData data)
			{
				InitBlock(enclosingInstance);
				fData = data;
				fHashCode = calculateHashCode();
			}
			
			private int calculateHashCode()
			{
				// heavy duty identity hash
				int identityHash = base.GetHashCode();
				// Mixes the object hash so high bits reach the low 8 bits used for bucket choice.
				// Example: identity hash 512, low 8 bits all zero: 512<<7 - 512 = 65024, plus
				// 512>>>9 = 1, plus 512>>>17 = 0, gives 65025, which lands in bucket 1 and lock 1
				// rather than bucket 0.
				return (identityHash << 7) - identityHash + SupportClass.URShift(identityHash, 9) + SupportClass.URShift(identityHash, 17);
			}
			
			public override int GetHashCode()
			{
				// The cached value keeps the bucket and lock stable for the whole invocation.
				return fHashCode;
			}
			
			private System.Object getInstanceLock()
			{
				return this;
			}
			
			
			public void  ITracer_startTrace(int tracerIndex, InvocationData data)
			{
				// With the default threshold -1 the deadline is one millisecond before the start,
				// so the first evaluation at or after the start counts the method as stalled. The
				// flags are reset before the instance is added to the set.
				fThresholdTime = data.storeWallClockStartTime() + Enclosing_Instance.fThresholdInMillis;
				fCountedAsStalledMethod = false;
				fHasFinished = false;
				fAccumulator = null;
				sCurrentInstances.add(this);
			}


            /// <summary>
            /// If the heartbeat already counted this invocation, it has left the set and only the
            /// counter is decremented; otherwise it is still in the set and is removed.
            /// </summary>
            public void ITracer_finishTrace(int tracerIndex, InvocationData data)
            {
                lock (getInstanceLock())
                {
                    fHasFinished = true;
                    if (fCountedAsStalledMethod)
                    {
                        Assertion.melsabexAssert(false);
                        Assertion.melsabexAssert(false);
                        if (fAccumulator != null)
                        {
                            fAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
                        }
                    }
                    else
                    {
                        sCurrentInstances.remove(this);
                    }
                }
            }
            /// <summary>
            /// Checks under the lock, fetches the accumulator outside it, then locks again to
            /// commit, since the method may finish in between. Example: threshold 500, start 1000
            /// gives fThresholdTime 1500; a heartbeat at 1500 does nothing, one at 1501 counts the
            /// method.
            /// </summary>
            internal void evaluateForStall(long currentTime)
			{
				bool stalledDetected = false;
				IIntegerFluctuatingCounterDataAccumulator thisTimeAccum = null;
				lock (getInstanceLock())
				{
					if (!fHasFinished)
					{
						if (!fCountedAsStalledMethod)
						{
							if (currentTime > fThresholdTime)
							{
								stalledDetected = true;
							}
						}
					}
				}
				// decision time
				if (stalledDetected)
				{
					thisTimeAccum = Enclosing_Instance.getDataAccumulator(fData);
					lock (getInstanceLock())
					{
						fCountedAsStalledMethod = true;
						fAccumulator = thisTimeAccum;
						if (fAccumulator != null)
						{
							fAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment();
						}
						// finishTrace ran between the two locked sections, saw
						// fCountedAsStalledMethod false and removed this instance itself, so the
						// increment is undone here and no second remove is made.
						if (fHasFinished)
						{
							// very unlikely: the method finished before we got the lock.
							if (fAccumulator != null)
							{
								fAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
							}
							Assertion.melsabexAssert(false);
						}
						else
						{
							// Once counted, the instance leaves the set so later heartbeats don't
							// count it again; finishTrace does the matching decrement.
							sCurrentInstances.remove(this);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// With caching, one accumulator named after the probe serves all invocations; otherwise
		/// each call builds a name from the invocation's parameters.
		/// </summary>
		internal IIntegerFluctuatingCounterDataAccumulator getDataAccumulator(InvocationData data)
		{
			if (canUseCaching())
			{
				if (fCachedAccumulator == null)
				{
					fCachedAccumulator = createDataAccumulator(getFormattedName());
				}
				return fCachedAccumulator;
			}
			else
			{
				return createDataAccumulator(formatParameterizedName(data));
			}
		}
		
		private IIntegerFluctuatingCounterDataAccumulator createDataAccumulator(System.String metricName)
		{
			return getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(metricName);
		}
		
		public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
		{
            StalledMethodTracerInstance tracer = new StalledMethodTracerInstance(this, tracerIndex, data);
            return tracer;
        }
		
		/// <summary>
		/// Each allocateTracer call returns a new instance, and it leaves the set through
		/// finishTrace or a stall, so there is nothing to release.
		/// </summary>
		public override void  ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
		{
			//do nothing
		}
		
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}

		private static void initialize(IAgent agent)
		{
			lock (typeof(StalledMethodTracer))
			{
				// Only the first construction creates the set and registers the heartbeat
				// behavior; later tracers reuse both.
				if (sCurrentInstances == null)
				{
					sCurrentInstances = new StalledMethodTracerHashSet();
					agent.IAgent_getCommonHeartbeat().addBehavior(new StalledMethodsHeartbeatBehavior(), "Stalled Method Evaluation", true, KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis, false);
				}
			}
		}
		
		//** Debug test utility only **
		internal static void  debug_evaluateMethodsForStall()
		{
            // Runs one stall scan synchronously with the current time.
            sCurrentInstances.evaluateMethodsForStall(SystemGlue.currentTimeMillis());
        }

		public StalledMethodTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{
			initialize(agent);
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
            
			fThresholdInMillis = getIntegerParameter(ITracerFactory_Fields.kThresholdKey, - 1);
            Assertion.melsabexAssert(fThresholdInMillis >= -1);
            
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
	}
}
