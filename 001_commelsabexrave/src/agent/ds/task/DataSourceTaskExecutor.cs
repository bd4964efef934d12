/*
 * Wraps a data source task so that init, collect and stop all run through one retry loop selected
 * by a short code. A restart exception makes the task restart its collection or scan and repeats
 * the same call; a StopCollectionException or other DataSourceRuntimeException stops the
 * listener's collection and ends the loop. Other exceptions propagate to the caller.
 */
using System;
using com.melsabex.rave.agent.ds.exception;
using com.melsabex.rave.agent.task;
using com.melsabex.util.feedback;

namespace com.melsabex.rave.agent.ds.task
{
	public class DataSourceTaskExecutor : IRaveTask
	{
		private const short COLLECT = 0;
		private const short INIT = 1;
		private const short STOP = 2;
		
		public DataSourceTaskExecutor(IDataSourceListener listener, IDataSourceTask collection, System.String taskName)
		{
			this.listener = listener;
			this.task = collection;
			this.taskName = taskName;
		}
		
		public virtual void  init()
		{
			handleCall(INIT);
		}
		
		public virtual void  collect()
		{
			handleCall(COLLECT);
		}
		
		public virtual void  stop()
		{
			handleCall(STOP);
		}
		
		public virtual System.String getTaskName()
		{
			return taskName;
		}
		
		private void  handleCall(short callToMake)
		{
			while (true)
			{
				// Checked on every pass, so a retry after a restart is skipped once the listener
				// reports collection stopped.
				if (listener.collectionStopped())
				{
					return ;
				}
				try
				{
					// Any code other than COLLECT and INIT is treated as STOP.
					if (callToMake == COLLECT)
					{
						task.collect();
					}
					else if (callToMake == INIT)
					{
						task.init(listener);
					}
					else
					{
						task.stop();
					}
				}
				catch (RestartCollectionException)
				{
					listener.getFeedback().debug("Restarting collection...");
					task.restartCollection();
					continue;
				}
				catch (RestartScanException)
				{
					listener.getFeedback().debug("Restarting scan...");
					task.restartScan();
					continue;
				}
				catch (StopCollectionException ex)
				{
					listener.getFeedback().debug("Stopping collection due to: " + ex.Message);
					stopCollection();
				}
				catch (DataSourceRuntimeException ex)
				{
					listener.getFeedback().error("Stopping collection of data source" + listener.getDSInstance() + " due to an unexpected exception in the task " + getTaskName() + ". Exception: ", ex);
					stopCollection();
				}
				
				// Reached after a normal return or a stop; only the two restart handlers loop
				// again.
				break;
			}
		}
		
		private void  stopCollection()
		{
			listener.stopCollection();
		}
		
		protected internal IDataSourceListener listener;
		private IDataSourceTask task;
		private System.String taskName;
	}
}
