using System;
using System.Threading;
using com.melsabex.util.task;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The agent's execution queues (the shared async queue, transaction structure aging) are
	/// tasks: a task ends, and tells its handlers, however its work ends, and a caller waiting
	/// for it to pause is let go once it can no longer pause.
	/// </summary>
	public class TaskTests
	{
		private sealed class TestTask : AAsynchTask
		{
			public readonly ManualResetEvent fEntered = new ManualResetEvent(false);
			public readonly ManualResetEvent fRelease = new ManualResetEvent(false);
			public Exception fToThrow;

			protected override void doTask()
			{
				fEntered.Set();
				fRelease.WaitOne();
				if (fToThrow != null)
				{
					throw fToThrow;
				}
			}

			public bool isPaused()
			{
				return getState() == kPausedState;
			}
		}

		private sealed class RecordingHandler : ITaskCompletionHandler
		{
			public int fFailed;

			public void ITaskCompletionHandler_taskFinished()
			{
			}

			public void ITaskCompletionHandler_taskFailed(TaskException exception)
			{
				fFailed++;
			}

			public void ITaskCompletionHandler_taskCancelled()
			{
			}
		}

		private static void waitFor(Func<bool> condition)
		{
			DateTime deadline = DateTime.UtcNow.AddSeconds(5);
			while (!condition() && DateTime.UtcNow < deadline)
			{
				Thread.Sleep(10);
			}
			Assert.True(condition());
		}

		[Fact]
		public void TaskThatThrowsEndsFailedAndCanBeReset()
		{
			TestTask task = new TestTask();
			RecordingHandler handler = new RecordingHandler();
			task.ITask_addTaskCompletionHandler(handler);
			task.fToThrow = new InvalidOperationException("task failed");
			task.fRelease.Set();
			task.ITask_startTask(true);

			waitFor(() => task.ITask_isCompleted());
			Assert.True(task.ITask_wasFailed());
			waitFor(() => handler.fFailed == 1);
			task.ITask_resetTask();
			Assert.False(task.ITask_isStarted());
		}

		[Fact]
		public void SynchronousPauseReturnsWhenTheTaskFinishes()
		{
			TestTask task = new TestTask();
			task.ITask_startTask(true);
			Assert.True(task.fEntered.WaitOne(5000));

			// The task never reaches a pause check: it finishes while the caller waits.
			Thread pauser = new Thread(() => task.IInterruptableTask_pauseSynch());
			pauser.IsBackground = true;
			pauser.Start();
			waitFor(() => task.isPaused());
			task.fRelease.Set();

			Assert.True(pauser.Join(5000));
			Assert.True(task.ITask_wasSuccessful());
		}

		[Fact]
		public void ResetOfARunningTaskWaitsForItsThreadToEnd()
		{
			TestTask task = new TestTask();
			task.ITask_startTask(true);
			Assert.True(task.fEntered.WaitOne(5000));

			// The reset cancels synchronously: it returns once doTask has returned, not before.
			Thread resetter = new Thread(() => task.ITask_resetTask());
			resetter.IsBackground = true;
			resetter.Start();
			Assert.False(resetter.Join(300));
			task.fRelease.Set();

			Assert.True(resetter.Join(5000));
			Assert.False(task.ITask_isStarted());
		}
	}
}
