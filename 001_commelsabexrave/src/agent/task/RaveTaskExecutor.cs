/*
 * Runs an IRaveTask from a heartbeat: the constructor registers the executor as a heartbeat
 * behavior, and each execute initializes the task once before its first collect, then collects. A
 * one-run schedule removes the behavior after its first collect. Any exception shuts the whole
 * agent down.
 */
using System;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.rave.agent.task
{
	public class RaveTaskExecutor : ITimestampedRunnable, ITaskId
	{
		private IRaveTask task;
		private bool initialized;
		private Schedule schedule;
		private IRegisteredBehavior behavior;
		private IntervalHeartbeat heartbeat;
		private IModuleFeedbackChannel feedback;
		private RaveAgent raveAgent;
		
		public RaveTaskExecutor(RaveAgent agent, IModuleFeedbackChannel feedback, IRaveTask task, Schedule schedule, IntervalHeartbeat heartbeat)
		{
			lock (this)
			{
				this.raveAgent = agent;
				this.feedback = feedback;
				this.task = task;
				this.schedule = schedule;
				this.initialized = false;
				this.heartbeat = heartbeat;
				// Repetitive schedules pass their interval in milliseconds, so 30 seconds gives
				// 30000; a one-run schedule passes 1.
				this.behavior = heartbeat.addBehavior(this, "Rave task: " + task.getTaskName(), true, schedule.isRepetitive() ? schedule.getIntervalInMillisec() : 1, true);
			}
		}
		
		internal virtual void  initTask()
		{
			task.init();
		}
		
		public virtual void  ITimestampedRunnable_execute(long nowInMillis)
		{
			try
			{
				// Returning early also defers initialization and, for a one-run schedule, the
				// removal of the behavior to a later tick.
				if (raveAgent.raveShuttingDown() || !raveAgent.shouldSendData())
				{
					return ;
				}
				if (!initialized)
				{
					initTask();
					// Set only after init returns, so a failed init is never marked done; the
					// catch then shuts the agent down.
					initialized = true;
				}
				
				task.collect();
				if (schedule.isRepetitive() == false)
				{
					stopTask();
				}
			}
			catch (System.Exception ex)
			{
				feedback.error("Caught unexpected exception while processing Rave task " + task.getTaskName() + ". Rave agent will be shutdown!", ex);
				raveAgent.shutDown();
			}
		}
		
		public virtual void  stopTask()
		{
			heartbeat.removeBehavior(behavior);
		}
	}
}
