/*
 * Two tests drive a real IntervalHeartbeat with RecordingBehavior, which logs the milliseconds
 * since its own construction at each run and wakes any waiting test thread. The first test
 * registers one 60 ms behavior, checks when it runs, then closes its handle and checks that no
 * runs follow. The second registers a disabled behavior and one allowed a single run, then enables
 * the first. Each test tears the heartbeat down in a finally block, so a failed assertion still
 * stops it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using com.melsabex.util.heartbeat;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The agent's periodic work (harvest, aging, sampling, reconnect checks) rests on the
	/// heartbeat running each behavior on its period, skipping disabled ones, and stopping a
	/// behavior once its handle is closed.
	/// </summary>
	public class HeartbeatTests
	{
		/// <summary>
		/// Run times come from this stopwatch, not from the nowInMillis the heartbeat passes, so
		/// the timing checks measure from just before registration.
		/// </summary>
		private sealed class RecordingBehavior : ITimestampedRunnable
		{
			private readonly Stopwatch fClock = Stopwatch.StartNew();
			private readonly List<long> fRuns = new List<long>();

			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				lock (fRuns)
				{
					fRuns.Add(fClock.ElapsedMilliseconds);
					// Wakes waitForRuns, which blocks in Monitor.Wait on this same list; Wait and
					// PulseAll both need this lock.
					Monitor.PulseAll(fRuns);
				}
			}

			public int count()
			{
				lock (fRuns)
				{
					return fRuns.Count;
				}
			}

			/// <summary>
			/// Fails the test if fewer than runs entries arrive within timeoutMillis; the returned
			/// array is a snapshot, so later runs don't change it.
			/// </summary>
			public long[] waitForRuns(int runs, int timeoutMillis)
			{
				lock (fRuns)
				{
					DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
					while (fRuns.Count < runs && DateTime.UtcNow < deadline)
					{
						// Wait gives up the lock so execute can add runs, and its 50 ms limit lets
						// the deadline be checked even without a pulse.
						Monitor.Wait(fRuns, 50);
					}
					Assert.True(fRuns.Count >= runs, "ran " + fRuns.Count + " times, expected " + runs);
					return fRuns.ToArray();
				}
			}
		}

		[Fact]
		public void BehaviorRunsOnItsPeriodAndStopsWhenClosed()
		{
			IntervalHeartbeat heartbeat = new IntervalHeartbeat("test heartbeat", null, null);
			try
			{
				heartbeat.start();
				RecordingBehavior behavior = new RecordingBehavior();
				// This 60 ms period is the only one registered, so it is also the heartbeat's
				// minimum period.
				IRegisteredBehavior handle = heartbeat.addBehavior(behavior, "recorder", true, 60, false);
				Assert.True(handle.IRegisteredBehavior_isActive());
				Assert.Equal(60L, heartbeat.getMinimumPeriodInMillis());

				long[] runs = behavior.waitForRuns(3, 5000);
				// The first run comes one period after registration, the next ones on the following
				// periods (a run that comes late doesn't move them).
				Assert.True(runs[0] >= 50, "first run at " + runs[0]);
				// The third run is due at 180 ms and the first at 60 ms; both checks allow 10 ms
				// of slack.
				Assert.True(runs[2] >= 170, "runs at " + string.Join(",", runs));

				handle.close();
				Assert.False(handle.IRegisteredBehavior_isActive());
				Assert.False(heartbeat.removeBehavior(handle));
				// This pause lets a run already under way finish before the count is taken; the
				// 300 ms that follow span five periods with no new run.
				Thread.Sleep(100);
				int afterClose = behavior.count();
				Thread.Sleep(300);
				Assert.Equal(afterClose, behavior.count());
			}
			finally
			{
				heartbeat.tearDownIntervalHeartbeat();
			}
		}

		[Fact]
		public void DisabledBehaviorIsSkippedAndLimitedBehaviorEnds()
		{
			IntervalHeartbeat heartbeat = new IntervalHeartbeat("test heartbeat", null, null);
			try
			{
				heartbeat.start();
				RecordingBehavior disabled = new RecordingBehavior();
				IRegisteredBehavior disabledHandle = heartbeat.addBehavior(disabled, "disabled", true, 20, false);
				disabledHandle.IRegisteredBehavior_setEnableState(false);
				RecordingBehavior once = new RecordingBehavior();
				// The trailing 1 caps this behavior at one run, after which its handle reports
				// inactive.
				IRegisteredBehavior onceHandle = heartbeat.addBehavior(once, "once", true, 20, false, 1);

				once.waitForRuns(1, 5000);
				Thread.Sleep(200);
				Assert.Equal(0, disabled.count());
				Assert.True(disabledHandle.IRegisteredBehavior_isActive() == false);
				Assert.Equal(1, once.count());
				Assert.False(onceHandle.IRegisteredBehavior_isActive());

				disabledHandle.IRegisteredBehavior_setEnableState(true);
				// Once enabled again it must run twice within five seconds.
				disabled.waitForRuns(2, 5000);
			}
			finally
			{
				heartbeat.tearDownIntervalHeartbeat();
			}
		}
	}
}
