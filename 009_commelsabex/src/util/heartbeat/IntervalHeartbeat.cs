using System;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.thread;

namespace com.melsabex.util.heartbeat
{
	/// <summary>
	/// One thread that runs many behaviors, each on its own period. A behavior is added with
	/// addBehavior, which returns its handle; closing the handle or calling removeBehavior takes
	/// it out. Behaviors run one after another on the heartbeat thread, so a slow behavior delays
	/// the others. Nothing runs before start() or after tearDownIntervalHeartbeat().
	/// </summary>
	public class IntervalHeartbeat
	{
		/// <summary>No limit on the number of runs of a behavior.</summary>
		private const int kUnlimitedExecutions = 0;

		private System.String fName;

		private IThreadFactory fThreadFactory;

		private IModuleFeedbackChannel fFeedback;

		private IStringLocalizer fLocalizer;

		/// <summary>
		/// The registered behaviors. Also the monitor that the heartbeat thread waits on, so a
		/// change to the behaviors wakes it.
		/// </summary>
		private List<RegisteredBehavior> fBehaviors;

		private ThreadGlue fHeartbeatThread;

		private bool fTornDown;

		/// <summary>
		/// The heartbeat thread comes from a factory of daemon threads.
		/// </summary>
		public IntervalHeartbeat(System.String name, IModuleFeedbackChannel feedback, IStringLocalizer localizer) : this(name, new DefaultThreadFactory(DefaultThreadFactory.kGenerateDaemonThreads), feedback, localizer)
		{
		}

		public IntervalHeartbeat(System.String name, IThreadFactory threadFactory, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			fName = name;
			fThreadFactory = threadFactory;
			fFeedback = feedback;
			fLocalizer = localizer;
			fBehaviors = new List<RegisteredBehavior>();
		}

		/// <summary>
		/// Starts the heartbeat thread. Behaviors added before run from here on; a second call,
		/// or a call after teardown, does nothing.
		/// </summary>
		public virtual void start()
		{
			lock (fBehaviors)
			{
				if (fHeartbeatThread != null || fTornDown)
				{
					return;
				}
				fHeartbeatThread = fThreadFactory.IThreadFactory_createNewThread(fName, new HeartbeatRunnable(this));
				fHeartbeatThread.start();
			}
		}

		/// <summary>
		/// Stops the heartbeat: a behavior running now finishes, no other runs, and every behavior
		/// is removed.
		/// </summary>
		public virtual void tearDownIntervalHeartbeat()
		{
			lock (fBehaviors)
			{
				fTornDown = true;
				foreach (RegisteredBehavior behavior in fBehaviors)
				{
					behavior.fRegistered = false;
				}
				fBehaviors.Clear();
				ObjectSyncUtilities.notifyAll(fBehaviors);
			}
		}

		/// <summary>
		/// Adds a behavior that runs every period. With phase alignment its runs fall on multiples
		/// of the period (so behaviors of equal period run on the same tick); without, the first run
		/// is one period from now.
		/// </summary>
		/// <param name="silent">when false, each run is reported at debug level</param>
		public virtual IRegisteredBehavior addBehavior(ITimestampedRunnable behavior, System.String name, bool silent, long periodInMillis, bool alignToPhase)
		{
			return addBehavior(behavior, name, silent, periodInMillis, alignToPhase, kUnlimitedExecutions);
		}

		/// <summary>
		/// Adds a behavior that runs every period, ending after the given number of runs.
		/// </summary>
		public virtual IRegisteredBehavior addBehavior(ITimestampedRunnable behavior, System.String name, bool silent, long periodInMillis, bool alignToPhase, int maximumExecutions)
		{
			RegisteredBehavior registered = new RegisteredBehavior(this, behavior, name, silent, periodInMillis, alignToPhase, maximumExecutions);
			lock (fBehaviors)
			{
				registered.scheduleFrom(SystemGlue.currentTimeMillis());
				register(registered);
			}
			return registered;
		}

		/// <summary>
		/// Adds a behavior that runs first at the given time, then every period.
		/// </summary>
		public virtual IRegisteredBehavior addBehavior(ITimestampedRunnable behavior, System.String name, bool silent, long periodInMillis, long firstExecutionTimeInMillis)
		{
			RegisteredBehavior registered = new RegisteredBehavior(this, behavior, name, silent, periodInMillis, false, kUnlimitedExecutions);
			lock (fBehaviors)
			{
				registered.fNextExecutionTime = firstExecutionTimeInMillis;
				register(registered);
			}
			return registered;
		}

		/// <summary>
		/// Removes a behavior. Returns false when the handle is null or no longer registered.
		/// </summary>
		public virtual bool removeBehavior(IRegisteredBehavior handle)
		{
			RegisteredBehavior registered = handle as RegisteredBehavior;
			if (registered == null || registered.fHeartbeat != this)
			{
				return false;
			}
			lock (fBehaviors)
			{
				if (!registered.fRegistered)
				{
					return false;
				}
				registered.fRegistered = false;
				fBehaviors.Remove(registered);
				ObjectSyncUtilities.notifyAll(fBehaviors);
				return true;
			}
		}

		/// <summary>
		/// The shortest period of the registered behaviors, 0 when there are none.
		/// </summary>
		public virtual long getMinimumPeriodInMillis()
		{
			lock (fBehaviors)
			{
				long minimum = 0;
				foreach (RegisteredBehavior behavior in fBehaviors)
				{
					if (minimum == 0 || behavior.fPeriod < minimum)
					{
						minimum = behavior.fPeriod;
					}
				}
				return minimum;
			}
		}

		/// <summary>
		/// Called holding the lock on fBehaviors. A heartbeat that was torn down takes no more
		/// behaviors; the handle is then inactive.
		/// </summary>
		private void register(RegisteredBehavior registered)
		{
			if (fTornDown)
			{
				return;
			}
			registered.fRegistered = true;
			fBehaviors.Add(registered);
			ObjectSyncUtilities.notifyAll(fBehaviors);
		}

		/// <summary>
		/// The heartbeat loop: waits for the behavior due first, runs it outside the lock, and
		/// reschedules it one period after its due time (skipping runs missed while busy).
		/// </summary>
		private void runHeartbeat()
		{
			while (true)
			{
				RegisteredBehavior due = null;
				long now;
				lock (fBehaviors)
				{
					while (true)
					{
						if (fTornDown)
						{
							return;
						}
						now = SystemGlue.currentTimeMillis();
						due = null;
						foreach (RegisteredBehavior behavior in fBehaviors)
						{
							if (behavior.fEnabled && (due == null || behavior.fNextExecutionTime < due.fNextExecutionTime))
							{
								due = behavior;
							}
						}
						try
						{
							if (due == null)
							{
								ObjectSyncUtilities.wait(fBehaviors);
							}
							else if (due.fNextExecutionTime > now)
							{
								ObjectSyncUtilities.wait(fBehaviors, due.fNextExecutionTime - now);
							}
							else
							{
								break;
							}
						}
						catch (System.Threading.ThreadInterruptedException)
						{
							// look again at the behaviors
						}
					}
					due.reschedule(now);
				}
				runBehavior(due, now);
			}
		}

		private void runBehavior(RegisteredBehavior due, long now)
		{
			try
			{
				if (!due.fSilent && fFeedback != null && fFeedback.isDebugEnabled())
				{
					fFeedback.debug("Heartbeat \"" + fName + "\" running behavior \"" + due.fName + "\"");
				}
				due.fBehavior.ITimestampedRunnable_execute(now);
			}
			catch (System.Exception e)
			{
				// A failing behavior stays registered, so one bad run does not end it.
				if (fFeedback != null)
				{
					fFeedback.warn("Heartbeat \"" + fName + "\" behavior \"" + due.fName + "\" failed: " + e.Message);
					fFeedback.debug(e);
				}
			}
			lock (fBehaviors)
			{
				due.fExecutions++;
				if (due.fMaximumExecutions != kUnlimitedExecutions && due.fExecutions >= due.fMaximumExecutions && due.fRegistered)
				{
					due.fRegistered = false;
					fBehaviors.Remove(due);
				}
			}
		}

		/// <summary>
		/// The handle of one behavior and its schedule. Its fields are guarded by the lock on the
		/// heartbeat's behaviors.
		/// </summary>
		private sealed class RegisteredBehavior : IRegisteredBehavior
		{
			internal IntervalHeartbeat fHeartbeat;
			internal ITimestampedRunnable fBehavior;
			internal System.String fName;
			internal bool fSilent;
			internal long fPeriod;
			internal bool fAlignToPhase;
			internal int fMaximumExecutions;
			internal int fExecutions;
			internal long fNextExecutionTime;
			internal bool fEnabled = true;
			internal bool fRegistered;

			internal RegisteredBehavior(IntervalHeartbeat heartbeat, ITimestampedRunnable behavior, System.String name, bool silent, long periodInMillis, bool alignToPhase, int maximumExecutions)
			{
				fHeartbeat = heartbeat;
				fBehavior = behavior;
				fName = name;
				fSilent = silent;
				// A period under one millisecond would keep the heartbeat busy.
				fPeriod = Math.Max(1L, periodInMillis);
				fAlignToPhase = alignToPhase;
				fMaximumExecutions = maximumExecutions;
			}

			/// <summary>The next run is one period after the given time, or the next multiple of the period when aligned.</summary>
			internal void scheduleFrom(long nowInMillis)
			{
				if (fAlignToPhase)
				{
					fNextExecutionTime = (nowInMillis / fPeriod + 1) * fPeriod;
				}
				else
				{
					fNextExecutionTime = nowInMillis + fPeriod;
				}
			}

			/// <summary>After a run that was due: one period later, or from now when runs were missed.</summary>
			internal void reschedule(long nowInMillis)
			{
				fNextExecutionTime += fPeriod;
				if (fNextExecutionTime <= nowInMillis)
				{
					scheduleFrom(nowInMillis);
				}
			}

			public void close()
			{
				fHeartbeat.removeBehavior(this);
			}

			public void IRegisteredBehavior_setPeriod(long periodInMillis)
			{
				lock (fHeartbeat.fBehaviors)
				{
					fPeriod = Math.Max(1L, periodInMillis);
					scheduleFrom(SystemGlue.currentTimeMillis());
					ObjectSyncUtilities.notifyAll(fHeartbeat.fBehaviors);
				}
			}

			public void IRegisteredBehavior_setEnableState(bool enabled)
			{
				lock (fHeartbeat.fBehaviors)
				{
					if (enabled && !fEnabled)
					{
						scheduleFrom(SystemGlue.currentTimeMillis());
					}
					fEnabled = enabled;
					ObjectSyncUtilities.notifyAll(fHeartbeat.fBehaviors);
				}
			}

			public bool IRegisteredBehavior_isActive()
			{
				lock (fHeartbeat.fBehaviors)
				{
					return fRegistered && fEnabled;
				}
			}

			public override System.String ToString()
			{
				return fName;
			}
		}

		private sealed class HeartbeatRunnable : RunnableGlue
		{
			private IntervalHeartbeat fHeartbeat;

			internal HeartbeatRunnable(IntervalHeartbeat heartbeat)
			{
				fHeartbeat = heartbeat;
			}

			public void run()
			{
				fHeartbeat.runHeartbeat();
			}
		}
	}
}
