/*
 * Runs tasks on a pool that starts a new worker for each submitted task until the maximum is
 * reached, and only then hands tasks to the channel. Idle workers above the minimum leave after
 * the one-second keep-alive, so the pool shrinks back toward the minimum. Worker threads come from
 * a nested factory that names them and sets their priority.
 */
using com.melsabex.util.concurrent;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util.concurrent {
	public class PooledVaryingExecutor : PooledExecutor {
		
		public PooledVaryingExecutor (string name, int minPoolSize, int maxPoolSize) : this (name, new LinkedQueue (), minPoolSize, maxPoolSize, (int) System.Threading.ThreadPriority.Normal) {
		}
		
		public PooledVaryingExecutor (string name, Channel channel, int minPoolSize, int maxPoolSize) : this (name, channel, minPoolSize, maxPoolSize, (int) System.Threading.ThreadPriority.Normal) {
		}
		
		public PooledVaryingExecutor (string name, int minPoolSize, int maxPoolSize, int threadPriority) : this (name, new LinkedQueue (), minPoolSize, maxPoolSize, threadPriority) {
		}
		
		public PooledVaryingExecutor (string name, Channel channel, int minPoolSize, int maxPoolSize, int threadPriority) : base (channel, maxPoolSize) {
			// Wait-when-blocked handling is set here. When the pool is full and the channel
			// refuses a task, execute falls back on this handler and retries for as long as the
			// handler reports failure.
			waitWhenBlocked ();
			setThreadFactory (new PooledVaryingThreadFactory (name, threadPriority));
			setMinimumPoolSize (minPoolSize);
			//one second
			setKeepAliveTime (1000L);
		}
		
		protected internal override RunnableGlue getTask ()  {
			long afterTime;
			RunnableGlue r = null;
			
			lock (this)  {
				if (poolSize_ > maximumPoolSize_)  {
					return null;
				}
				// During shutdown the wait becomes 0, so a worker polls once without waiting. A
				// negative keep-alive makes the loop block in take instead.
				afterTime = (shutdown_? 0 : keepAliveTime_);
			}
			do {
				r = null;
				
				if (afterTime >= 0)  {
					r = (RunnableGlue) (handOff_.poll (afterTime));
				}else  {
					r = (RunnableGlue) (handOff_.take ());
				}
				
				if (shutdown_)  {
					return r;
				}
				if (r != null)  {
					return r;
				}
				
				lock (this)  {
					// Example: with a minimum of 2 and a pool of 3, if nothing arrives within the
					// wait, this worker gets null. With a pool of 2 it keeps waiting.
					if (poolSize_ > minimumPoolSize_)  {
						return null;
					}
				}
			} while (true);
		}
		
		public override void execute (RunnableGlue command) {
			do  {
				lock (this)  {
					if (!shutdown_)  {
						int size = poolSize_;
						// Threads are added before tasks are queued. With a maximum of 4 and three
						// busy workers, a new task starts a fourth thread rather than waiting.
						if (size < maximumPoolSize_)  {
							addThread (command);
							return;
						}
						if (handOff_.offer (command, 0L))  {
							return;
						}
					}
				}
			}while (!(getBlockedExecutionHandler ().blockedAction (command)));
		}
		
		
		private class PooledVaryingThreadFactory : ThreadFactory {
			private string fName;
			private int fPriority;
			internal PooledVaryingThreadFactory (string name, int priority) {
				fName = name;
				fPriority = priority;
			}
			
			public virtual ThreadGlue newThread (RunnableGlue command)  {
				ThreadGlue thread = new ThreadGlue (command);
				thread.setName (fName + " Pooled Worker");
				thread.setPriority (fPriority);
				return thread;
			}
		}
	}
}
