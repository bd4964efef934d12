using System.Collections.Generic;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.util.concurrent
{
	/// <summary>
	/// Runs commands on a pool of worker threads. A command starts a new worker while the pool is
	/// under its minimum size; otherwise it is handed to an idle worker through the hand-off
	/// channel, or starts a new worker while the pool is under its maximum. A command that none
	/// of these take goes to the blocked-execution handler. A worker that waits longer than the
	/// keep-alive time for a command ends.
	/// </summary>
	public class PooledExecutor : Executor
	{
		/// <summary>The keep-alive time until set: one minute.</summary>
		public const long kDefaultKeepAliveTime = 60 * 1000;

		/// <summary>The minimum pool size until set.</summary>
		public const int kDefaultMinimumPoolSize = 1;

		protected internal int maximumPoolSize_;

		protected internal int minimumPoolSize_ = kDefaultMinimumPoolSize;

		/// <summary>The number of live workers.</summary>
		protected internal int poolSize_;

		/// <summary>How long, in milliseconds, an idle worker waits for a command; negative waits forever.</summary>
		protected internal long keepAliveTime_ = kDefaultKeepAliveTime;

		protected internal bool shutdown_;

		/// <summary>The channel through which commands reach idle workers.</summary>
		protected internal Channel handOff_;

		/// <summary>The live workers and their threads.</summary>
		protected internal Dictionary<Worker, ThreadGlue> threads_ = new Dictionary<Worker, ThreadGlue>();

		private BlockedExecutionHandler fBlockedExecutionHandler;

		private ThreadFactory fThreadFactory;

		public PooledExecutor(Channel channel, int maxPoolSize)
		{
			maximumPoolSize_ = maxPoolSize;
			handOff_ = channel;
			fBlockedExecutionHandler = new RunWhenBlocked();
		}

		/// <summary>The factory of the worker threads; without one, plain threads are made.</summary>
		public virtual void setThreadFactory(ThreadFactory factory)
		{
			lock (this)
			{
				fThreadFactory = factory;
			}
		}

		public virtual void setMinimumPoolSize(int newMinimum)
		{
			lock (this)
			{
				if (newMinimum < 0)
				{
					throw new System.ArgumentException("Negative minimum pool size: " + newMinimum);
				}
				minimumPoolSize_ = newMinimum;
			}
		}

		public virtual void setKeepAliveTime(long msecs)
		{
			lock (this)
			{
				keepAliveTime_ = msecs;
			}
		}

		/// <summary>A command that finds no worker waits until the hand-off channel takes it.</summary>
		public virtual void waitWhenBlocked()
		{
			lock (this)
			{
				fBlockedExecutionHandler = new WaitWhenBlocked(this);
			}
		}

		public virtual BlockedExecutionHandler getBlockedExecutionHandler()
		{
			lock (this)
			{
				return fBlockedExecutionHandler;
			}
		}

		/// <summary>Starts a worker whose first command is the given one. Called holding the lock on this.</summary>
		protected internal virtual void addThread(RunnableGlue command)
		{
			Worker worker = new Worker(this, command);
			ThreadGlue thread = fThreadFactory != null ? fThreadFactory.newThread(worker) : new ThreadGlue(worker);
			threads_[worker] = thread;
			++poolSize_;
			thread.start();
		}

		/// <summary>
		/// The next command for a worker, or null when the worker should end: the pool is over its
		/// maximum, or no command came within the keep-alive time.
		/// </summary>
		protected internal virtual RunnableGlue getTask()
		{
			long waitTime;
			lock (this)
			{
				if (poolSize_ > maximumPoolSize_)
				{
					return null;
				}
				waitTime = shutdown_ ? 0 : keepAliveTime_;
			}
			if (waitTime >= 0)
			{
				return (RunnableGlue) handOff_.poll(waitTime);
			}
			return (RunnableGlue) handOff_.take();
		}

		public virtual void execute(RunnableGlue command)
		{
			while (true)
			{
				lock (this)
				{
					if (!shutdown_)
					{
						int size = poolSize_;
						if (size < minimumPoolSize_)
						{
							addThread(command);
							return;
						}
						if (handOff_.offer(command, 0))
						{
							return;
						}
						if (size < maximumPoolSize_)
						{
							addThread(command);
							return;
						}
					}
				}
				if (getBlockedExecutionHandler().blockedAction(command))
				{
					return;
				}
			}
		}

		/// <summary>
		/// A worker has ended. When the pool falls under its minimum, a queued command starts a
		/// new worker, so queued commands are not left without one.
		/// </summary>
		protected internal virtual void workerDone(Worker worker)
		{
			lock (this)
			{
				threads_.Remove(worker);
				--poolSize_;
				if (poolSize_ == 0 || poolSize_ < minimumPoolSize_)
				{
					RunnableGlue next = null;
					try
					{
						next = (RunnableGlue) handOff_.poll(0);
					}
					catch (System.Threading.ThreadInterruptedException)
					{
						return;
					}
					if (next != null && !shutdown_)
					{
						addThread(next);
					}
				}
			}
		}

		/// <summary>What execute does with a command that no worker takes. True when it is dealt with.</summary>
		public interface BlockedExecutionHandler
		{
			bool blockedAction(RunnableGlue command);
		}

		/// <summary>Runs the command in the calling thread.</summary>
		protected internal class RunWhenBlocked : BlockedExecutionHandler
		{
			public virtual bool blockedAction(RunnableGlue command)
			{
				command.run();
				return true;
			}
		}

		/// <summary>Waits until the hand-off channel takes the command.</summary>
		protected internal class WaitWhenBlocked : BlockedExecutionHandler
		{
			private PooledExecutor fExecutor;

			internal WaitWhenBlocked(PooledExecutor executor)
			{
				fExecutor = executor;
			}

			public virtual bool blockedAction(RunnableGlue command)
			{
				lock (fExecutor)
				{
					if (fExecutor.shutdown_)
					{
						return true;
					}
				}
				fExecutor.handOff_.put(command);
				return true;
			}
		}

		/// <summary>Runs its first command, then commands from getTask until it gets none.</summary>
		protected internal class Worker : RunnableGlue
		{
			private PooledExecutor fExecutor;

			private RunnableGlue fFirstTask;

			internal Worker(PooledExecutor executor, RunnableGlue firstTask)
			{
				fExecutor = executor;
				fFirstTask = firstTask;
			}

			public virtual void run()
			{
				try
				{
					RunnableGlue task = fFirstTask;
					fFirstTask = null;
					if (task != null)
					{
						task.run();
					}
					while ((task = fExecutor.getTask()) != null)
					{
						task.run();
					}
				}
				catch (System.Threading.ThreadInterruptedException)
				{
					// the worker ends
				}
				finally
				{
					fExecutor.workerDone(this);
				}
			}
		}
	}
}
