using System;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.EDU.oswego.cs.dl.util.concurrent
{
	/// <summary>
	/// Runs each command in the calling thread, before execute returns.
	/// </summary>
	public class DirectExecutor : Executor
	{
		/// <summary>Runs the command now.</summary>
		public virtual void execute(RunnableGlue command)
		{
			command.run();
		}
	}

	/// <summary>
	/// Runs commands one at a time, in the order given, in one background thread made by its
	/// thread factory when the first command comes. A command that throws does not stop the
	/// thread.
	/// </summary>
	public class QueuedExecutor : Executor
	{
		private readonly Channel fQueue;
		private ThreadFactory fThreadFactory = new DefaultThreadFactory();
		private ThreadGlue fThread;
		private bool fShutdown;

		/// <summary>Queues commands in <paramref name="queue"/>.</summary>
		public QueuedExecutor(Channel queue)
		{
			fQueue = queue;
		}

		/// <summary>Queues commands in an unbounded queue.</summary>
		public QueuedExecutor() : this(new LinkedQueue())
		{
		}

		/// <summary>The factory of the background thread.</summary>
		public virtual void setThreadFactory(ThreadFactory factory)
		{
			lock (this)
			{
				fThreadFactory = factory;
			}
		}

		/// <summary>Queues the command, starting the background thread if none runs.</summary>
		public virtual void execute(RunnableGlue command)
		{
			lock (this)
			{
				if (fShutdown)
				{
					return;
				}
				if (fThread == null)
				{
					fThread = fThreadFactory.newThread(new RunLoop(this));
					fThread.start();
				}
			}
			fQueue.put(command);
		}

		/// <summary>
		/// Lets the thread finish the commands queued so far, then end; later commands are dropped.
		/// </summary>
		public virtual void shutdownAfterProcessingCurrentlyQueuedTasks()
		{
			lock (this)
			{
				if (fShutdown)
				{
					return;
				}
				fShutdown = true;
				if (fThread == null)
				{
					return;
				}
			}
			fQueue.put(kEndTask);
		}

		private static readonly RunnableGlue kEndTask = new EndTask();

		private sealed class EndTask : RunnableGlue
		{
			public void run()
			{
			}
		}

		private sealed class RunLoop : RunnableGlue
		{
			private readonly QueuedExecutor fExecutor;

			internal RunLoop(QueuedExecutor executor)
			{
				fExecutor = executor;
			}

			public void run()
			{
				try
				{
					while (true)
					{
						RunnableGlue task = (RunnableGlue) fExecutor.fQueue.take();
						if (task == kEndTask)
						{
							return;
						}
						try
						{
							task.run();
						}
						catch (ThreadInterruptedException)
						{
							throw;
						}
						catch (Exception)
						{
							// A failed command is dropped; the next one runs.
						}
					}
				}
				catch (ThreadInterruptedException)
				{
					// interrupted: the thread ends.
				}
				finally
				{
					lock (fExecutor)
					{
						fExecutor.fThread = null;
					}
				}
			}
		}

		private sealed class DefaultThreadFactory : ThreadFactory
		{
			public ThreadGlue newThread(RunnableGlue command)
			{
				return new ThreadGlue(command);
			}
		}
	}
}
