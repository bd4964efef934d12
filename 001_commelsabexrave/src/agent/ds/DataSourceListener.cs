/*
 * Tracks change collection for one data source instance. A persisted state and context (state.dat)
 * and a content cache (cache.dat) live in a per-instance directory under the agent's data
 * directory, and the state is wrapped in a state engine that receives content change events,
 * end-of-scan calls and scan-restart requests. Each public entry point first runs checkState and
 * then resumeCollectionIfNeeded. Restart exceptions raised during those calls set flags that block
 * later calls until restartScan or restartCollection clears them. Change events are batched and
 * counted, and a heartbeat behavior publishes the counters as metrics. HashCodeUtils adds static
 * helpers that combine field hashes with a multiplier of 37.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.rave.agent.ds
{
    using com.melsabex.introscope.agent;
    using com.melsabex.introscope.agent.stat;
    using com.melsabex.isengard.messageprimitives;
    using com.melsabex.rave.agent.api;
    using com.melsabex.rave.agent.cache;
    using com.melsabex.rave.agent.ds.exception;
    using com.melsabex.rave.agent.ds.states;
    using com.melsabex.rave.agent.ds.task;
    using com.melsabex.rave.agent.task;
    using com.melsabex.rave.exceptions;
    using com.melsabex.rave.server.api;
    using com.melsabex.rave.spec;
    using com.melsabex.rave.utils;
    using com.melsabex.util.feedback;
    using com.melsabex.util.heartbeat;
    public class DataSourceListener : IDataSourceListener
	{
		private const System.String STATE_FILE_NAME = "state.dat";
		private const System.String CACHE_FILE_NAME = "cache.dat";
		/// <summary>
		/// Passed to the heartbeat as the sampling period of the metric behavior, both in the
		/// constructor and in restartCollection.
		/// </summary>
		private const long SAMPLING_PERIOD = 15000L;
		private RaveAgent raveAgent;
		private IAgent coreAgent;
		private IntervalHeartbeat heartbeat;
		private com.melsabex.rave.agent.cache.RaveCache dataCache;
		private IAgentDataSourceState stateEngine;
		private PersistentState persistState;
		/// <summary>
		/// The current persisted state; stateEngine is the engine built around it, and
		/// setStateAndCtx keeps state.dat in step with this field and stateCtx.
		/// </summary>
		private IAgentDataSourceState state;
		private IStateEngineAdminInterface stateEngineAdmin;
		private System.Object stateCtx;
		private IWatchedAgent watchedAgent;
		private DataSourceInstance dsInstance;
		/// <summary>
		/// Overwritten in the constructor, where values below 1 are clamped to 1.
		/// </summary>
		private int batchSize = 10;
		/// <summary>
		/// Holds only the ids of tasks with repetitive schedules, which stopCollection cancels.
		/// </summary>
		private LinkedListGlue collectionTasks;
		private bool collectionStopped_Renamed = false;
		private bool collectionResumed = false;
		private bool restartScanThrown = false;
		private bool restartCollectionThrown = false;
		private IModuleFeedbackChannel feedback;
		private IRegisteredBehavior metricBehavior;
		private int dataPointsTotalCounter;
		private ILongIntervalCounterDataAccumulator fDataPointsPerIntervalAccumulator;
		private int additionsTotalCounter;
		private int deletionsTotalCounter;
		private int modificationsTotalCounter;
		private int scansCompletedCounter;
		/// <summary>
		/// Set by forceCleanStart so that the next resumeCollectionIfNeeded restarts the engine
		/// from the start state instead of calling crash.
		/// </summary>
		private bool dbDeleted;
		/// <summary>
		/// Keeps needToCommit true until the first successful commit after construction or a
		/// restart.
		/// </summary>
		private bool firstScanAfterRestart;
		/// <summary>
		/// Pending events; bufferEvent hands them out as an array once batchSize is reached.
		/// </summary>
		private ListGlue changeEventBuffer;
		
		/// <summary>
		/// Any failure creating the directory or reading saved state is logged and surfaces as
		/// StopCollectionException, so no listener exists without a state file and a cache.
		/// </summary>
		public DataSourceListener(RaveAgent raveAgent, IModuleFeedbackChannel feedback, System.String dsInstanceName, System.String dsInstanceDisplayName, System.String dsInstanceType, bool dsDeletionSupport, int batchSize, IAgent coreAgent, IntervalHeartbeat heartbeat)
		{
			this.raveAgent = raveAgent;
			this.coreAgent = coreAgent;
			this.heartbeat = heartbeat;
			this.feedback = feedback;
			this.dbDeleted = false;
			// For example, a requested batch size of 0 or -5 becomes 1.
			this.batchSize = (batchSize < 1)?1:batchSize;
			
			this.changeEventBuffer = new com.melsabex.dotnetglue.java.util.ArrayListGlue(this.batchSize);
			this.dataPointsTotalCounter = 0;
			this.additionsTotalCounter = 0;
			this.deletionsTotalCounter = 0;
			this.modificationsTotalCounter = 0;
			this.scansCompletedCounter = 0;
			this.collectionTasks = new LinkedListGlue();
			this.collectionStopped_Renamed = false;
			this.collectionResumed = false;
			this.restartScanThrown = false;
			this.restartCollectionThrown = false;
			this.firstScanAfterRestart = true;
			
			// Must come before getRootDirPath, which reads the instance name and type.
			dsInstance = com.melsabex.rave.spec.DataSourceInstance.get_Renamed(dsInstanceName, dsInstanceDisplayName, dsInstanceType, raveAgent.getName(), dsDeletionSupport);
			
			System.String rootPath = getRootDirPath();
			
			try
			{
				com.melsabex.dotnetglue.java.io.FileGlue rootDir = new com.melsabex.dotnetglue.java.io.FileGlue(rootPath);
				// mkdirs is tried only when the directory is missing; a failure stops collection.
				if (!rootDir.exists() && !rootDir.mkdirs())
				{
					getFeedback().error("Failed creating state directory: " + rootDir.getAbsolutePath());
					throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed creating state directory: " + rootDir.getAbsolutePath());
				}
				
				// Has to exist before any setState call, because setState writes through it.
				persistState = new PersistentState(rootPath, STATE_FILE_NAME, false);
				
				// A null result means no saved state. Otherwise the array follows the layout
				// setStateAndCtx writes: index 0 is the state, index 1 the context.
				System.Object[] savedState = (System.Object[]) persistState.read();
				if (savedState == null)
				{
					setState(com.melsabex.rave.agent.ds.states.StartState.getDataSourceState());
					newCache();
				}
				else
				{
					// Assigned directly rather than through setState, so the file is not rewritten
					// with what was just read.
					state = (IAgentDataSourceState) savedState[0];
					stateCtx = savedState[1];
					dataCache = loadCache();
					// An unreadable or missing cache resets to the start state with an empty
					// cache, so a saved state is never paired with no cache.
					if (dataCache == null)
					{
						setState(com.melsabex.rave.agent.ds.states.StartState.getDataSourceState());
						newCache();
					}
				}
				
				System.Object[] ctorArgs = new System.Object[]{this};
				System.Type[] paramsTypes = new System.Type[]{typeof(com.melsabex.rave.agent.ds.DataSourceListener)};
				// The engine is built around the current state, with the transition and crash
				// constants, this listener as constructor argument, and ACommException and
				// ConnectionException as the listed exception types.
				StateEngine.StateEngineTuple seTuple = StateEngine.getStateEngine(this.state,
						com.melsabex.rave.agent.ds.states.IAgentDataSourceState_Fields.kTransitionToState,
						com.melsabex.rave.agent.ds.states.IAgentDataSourceState_Fields.kCrash, ctorArgs, paramsTypes,
						typeof(IAgentDataSourceState), new System.Type[]{typeof(ACommException), typeof(ConnectionException)});
				stateEngine = (IAgentDataSourceState) seTuple.getStateEngine();
				stateEngineAdmin = seTuple.getStateEngineAdmin();
				
				// Stays null when coreAgent or its factory is missing, which leaves
				// fDataPointsPerIntervalAccumulator null and skips the per-interval metric.
				DataAccumulatorFactory factory = null;
				if (coreAgent != null)
				{
					factory = coreAgent.IAgent_getDataAccumulatorFactory();
					if (factory == null)
					{
						getFeedback().error("DataAccumulatorFactory was null! Some supportability metrics may not be created!");
					}
				}
				else
				{
					getFeedback().error("CoreAgent was null! Some supportability metrics may not be created!");
				}
				fDataPointsPerIntervalAccumulator = createClosesPerIntervalAccumulator(factory);
				
				if (fDataPointsPerIntervalAccumulator != null)
				{
					// Seeds the per-interval counter with zero.
					fDataPointsPerIntervalAccumulator.ILongIntervalCounterDataAccumulator_addBatchIncidents(0L);
				}
				
				if (heartbeat != null)
				{
					// Locking the heartbeat serializes this check-and-add with stopCollection and
					// restartCollection, which also touch metricBehavior.
					lock (this.heartbeat)
					{
						if (metricBehavior == null)
						{
							metricBehavior = this.heartbeat.addBehavior(createMetricBehavior(), "ChangeDetector Data Source (" + dsInstance.getDisplayName() + ") Metric Behavior", true, SAMPLING_PERIOD, true);
						}
					}
				}
			}
			catch (IOException e)
			{
				getFeedback().error("Failed loading state!", e);
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed loading state! " + e.Message);
			}
			catch (System.Security.SecurityException e)
			{
				getFeedback().error("Failed loading state!", e);
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed loading state! " + e.Message);
			}
			catch (System.MissingMethodException e)
			{
				getFeedback().error("Failed loading state!", e);
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed loading state! " + e.Message);
			}
			catch (System.ArgumentException e)
			{
				getFeedback().error("Failed loading state!", e);
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed loading state! " + e.Message);
			}
		}
		
		/// <summary>
		/// Builds a name of the form root|datasources|instanceName:metric from the instance name,
		/// whereas the total metrics use the display name; returns null without a factory.
		/// </summary>
		private ILongIntervalCounterDataAccumulator createClosesPerIntervalAccumulator(DataAccumulatorFactory factory)
		{
			if (factory != null)
			{
				return factory.safeGetLongIntervalCounterDataAccumulator(IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_ROOT_NAME + "|" + IRaveAgentServerConstants_Fields.DATASOURCES_ROOT_NAME + "|" + dsInstance.getName() + ":" + IRaveAgentServerConstants_Fields.DATA_POINTS_PER_INTERVAL);
			}
			return null;
		}
		
		private ITimestampedRunnable createMetricBehavior()
		{
			return new AnonymousClassITimestampedRunnable(this);
		}
		
		/// <summary>
		/// Each send method locks this so that the counter it reads is consistent with updates in
		/// getEventsBuffer. It fetches the accumulator by name on every call and relies on the
		/// behavior's own coreAgent null check.
		/// </summary>
		private void  sendAdditionsTotalDataPointsMetricValue()
		{
			lock (this)
			{
				DataAccumulatorFactory fact = coreAgent.IAgent_getDataAccumulatorFactory();
				IIntegerFluctuatingCounterDataAccumulator metric = fact.getIntegerFluctuatingCounterDataAccumulator(IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_ROOT_NAME + "|DataSources|" + dsInstance.getDisplayName() + ":" + IRaveAgentServerConstants_Fields.ADDITION_TOTAL);
				metric.IIntegerCounterDataAccumulator_setValue(additionsTotalCounter);
			}
		}
		
		private void  sendDeletionsTotalDataPointsMetricValue()
		{
			lock (this)
			{
				DataAccumulatorFactory fact = coreAgent.IAgent_getDataAccumulatorFactory();
				IIntegerFluctuatingCounterDataAccumulator metric = fact.getIntegerFluctuatingCounterDataAccumulator(IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_ROOT_NAME + "|DataSources|" + dsInstance.getDisplayName() + ":" + IRaveAgentServerConstants_Fields.DELETIONS_TOTAL);
				metric.IIntegerCounterDataAccumulator_setValue(deletionsTotalCounter);
			}
		}
		
		private void  sendModificationsTotalDataPointsMetricValue()
		{
			lock (this)
			{
				DataAccumulatorFactory fact = coreAgent.IAgent_getDataAccumulatorFactory();
				IIntegerFluctuatingCounterDataAccumulator metric = fact.getIntegerFluctuatingCounterDataAccumulator(IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_ROOT_NAME + "|DataSources|" + dsInstance.getDisplayName() + ":" + IRaveAgentServerConstants_Fields.MODIFICATIONS_TOTAL);
				metric.IIntegerCounterDataAccumulator_setValue(modificationsTotalCounter);
			}
		}
		
		private void  sendTotalDataPointsMetricValue()
		{
			lock (this)
			{
				DataAccumulatorFactory fact = coreAgent.IAgent_getDataAccumulatorFactory();
				IIntegerFluctuatingCounterDataAccumulator metric = fact.getIntegerFluctuatingCounterDataAccumulator(IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_ROOT_NAME + "|DataSources|" + dsInstance.getDisplayName() + ":" + IRaveAgentServerConstants_Fields.DATA_POINTS_TOTAL);
				metric.IIntegerCounterDataAccumulator_setValue(dataPointsTotalCounter);
			}
		}
		
		private void  sendCompletedScansMetricValue()
		{
			lock (this)
			{
				DataAccumulatorFactory fact = coreAgent.IAgent_getDataAccumulatorFactory();
				IIntegerFluctuatingCounterDataAccumulator metric = fact.getIntegerFluctuatingCounterDataAccumulator(IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_ROOT_NAME + "|" + IRaveAgentServerConstants_Fields.DATASOURCES_ROOT_NAME + "|" + dsInstance.getDisplayName() + ":" + IRaveAgentServerConstants_Fields.COMPLETED_SCANS);
				metric.IIntegerCounterDataAccumulator_setValue(scansCompletedCounter);
			}
		}
		
		/// <summary>
		/// For example, name "orders" and type "db" give "orders_db".
		/// </summary>
		private System.String getDSInstanceFullName()
		{
			return dsInstance.getName() + "_" + dsInstance.getType();
		}
		
		private System.String getRootDirPath()
		{
			// No separator is inserted, so the data directory must end with one; "/data/" gives
			// "/data/orders_db".
			return raveAgent.getDataDir() + getDSInstanceFullName();
		}
		
		/// <summary>
		/// Creates the cache on first use or empties the existing one, then writes and commits it
		/// so the file on disk is empty too.
		/// </summary>
		public virtual void  newCache()
		{
			if (dataCache == null)
			{
				dataCache = new com.melsabex.rave.agent.cache.RaveCache(raveAgent.getDataDir() + getDSInstanceFullName(), CACHE_FILE_NAME);
			}
			else
			{
				dataCache.clear();
			}
			
			dataCache.writeAndCommit();
		}
		
		private com.melsabex.rave.agent.cache.RaveCache loadCache()
		{
			// An IOException yields null, which the constructor treats as a missing cache.
			try
			{
				com.melsabex.rave.agent.cache.RaveCache ret = com.melsabex.rave.agent.cache.RaveCache.deSerialize(raveAgent.getDataDir() + getDSInstanceFullName(), CACHE_FILE_NAME);
				return ret;
			}
			catch (IOException)
			{
				return null;
			}
		}

		public virtual IRaveContentCache getCache()
		{
			return dataCache;
		}

		public virtual com.melsabex.rave.agent.cache.IRaveContentFullCache getFullCache()
		{
			return dataCache;
		}

		public virtual IAgentDataSourceState getStateEngine()
		{
			return stateEngine;
		}

		public virtual IStateEngineAdminInterface getStateEngineAdmin()
		{
			return stateEngineAdmin;
		}

		/// <summary>
		/// Keeps the current context; setStateContext below likewise keeps the current state.
		/// </summary>
		public virtual void  setState(IAgentDataSourceState state)
		{
			setStateAndCtx(state, stateCtx);
		}

		public virtual IAgentDataSourceState getState()
		{
			return state;
		}

		public virtual void  setStateContext(System.Object stateCtx)
		{
			setStateAndCtx(state, stateCtx);
		}

		public virtual System.Object getStateContext()
		{
			return stateCtx;
		}

		public virtual void  setStateAndCtx(IAgentDataSourceState state, System.Object stateCtx)
		{
			// The file is written before the fields change, so a failed write leaves the in-memory
			// state as it was and stops collection.
			try
			{
				System.Object[] saveToPFile =new System.Object[]{state, stateCtx};
				persistState.writeAndCommit(saveToPFile);
			}
			catch (IOException e)
			{
				getFeedback().error("Failed storing state!", e);
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed storing state! " + e.Message);
			}
			this.state = state;
			this.stateCtx = stateCtx;
		}

		/// <summary>
		/// Fetched lazily and cached; notifyConnectionDeath clears it so the next call fetches a
		/// fresh bean.
		/// </summary>
		public virtual IWatchedAgent getWatchedAgentBean()
		{
			if (watchedAgent == null)
			{
				watchedAgent = raveAgent.getWatchedAgentBean();
			}
			return watchedAgent;
		}

		public virtual void  notifyConnectionDeath()
		{
			watchedAgent = null;
		}

		public virtual IModuleFeedbackChannel getFeedback()
		{
			return feedback;
		}

		public virtual IDataSourceInstance getDSInstance()
		{
			return dsInstance;
		}

		public virtual void  contentChangeEvent(IAgentContentChangeEvent contentChangeEvent)
		{
			// Throws immediately if a restart is pending or collection has stopped, before the
			// engine sees the event.
			checkState();
			try
			{
				resumeCollectionIfNeeded();
				getStateEngine().contentChangeEvent(this, contentChangeEvent);
			}
			catch (ConnectionException e)
			{
				getFeedback().error("" + "Unexpected exception!" + e);
				// Connection and communication failures are not expected here and are rethrown as
				// SystemException with only the message.
				throw new System.SystemException(e.Message);
			}
			catch (ACommException e)
			{
				getFeedback().error("" + "Unexpected exception!" + e);
				throw new System.SystemException(e.Message);
			}
			catch (ADataSourceCollectionException e)
			{
				handleADataSourceCollectionException(e);
			}
		}

		/// <summary>
		/// Restart exceptions set their flag and are rethrown unchanged, so checkState rejects
		/// later calls until the matching restart method runs. Any other collection exception stops
		/// collection and becomes StopCollectionException.
		/// </summary>
		private void  handleADataSourceCollectionException(ADataSourceCollectionException ex)
		{
			if (ex is RestartScanException)
			{
				restartScanThrown = true;
				
				throw (RestartScanException) ex;
			}
            else if (ex is RestartCollectionException)
			{
				restartCollectionThrown = true;
				
				throw (RestartCollectionException) ex;
			}
			
			getFeedback().error("Unexpected ADataSourceCollectionException!", ex);
			//stop collection at least
			stopCollection();
			throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Unexpected data source collection exception!" + ex.Message);
		}
		
		public virtual void  endOfScan()
		{
			checkState();
			
			try
			{
				resumeCollectionIfNeeded();
				getStateEngine().endOfScan(this);
				// Counted only when the engine returns without throwing.
				scansCompletedCounter++;
			}
			catch (ConnectionException e)
			{
				getFeedback().error("" + "Unexpected exception!" + e);
				throw new System.SystemException(e.Message);
			}
			catch (ACommException e)
			{
				getFeedback().error("" + "Unexpected exception!" + e);
				throw new System.SystemException(e.Message);
			}
			catch (ADataSourceCollectionException e)
			{
				handleADataSourceCollectionException(e);
			}
		}
		
		/// <summary>
		/// Runs its body once per resume cycle; forceCleanStart and forceScanRestart clear
		/// collectionResumed so the next entry point runs it again.
		/// </summary>
		protected internal virtual void  resumeCollectionIfNeeded()
		{
			if (collectionResumed)
			{
				return ;
			}
			// After a clean start, the start state is persisted and set on the engine before the
			// transition runs; otherwise the engine receives crash with no exception.
			if (dbDeleted)
			{
				setState(com.melsabex.rave.agent.ds.states.StartState.getDataSourceState());
				getStateEngineAdmin().IStateEngineAdmin_setEngineState(com.melsabex.rave.agent.ds.states.StartState.getDataSourceState());
				getStateEngine().transitionToState(this);
				dbDeleted = false;
			}
			else
			{
				getStateEngine().crash(this, null);
			}
			// Set only after the steps above succeed, so a throwing call is retried on the next
			// entry.
			collectionResumed = true;
		}
		
		/// <summary>
		/// Empties and commits the cache, then resets the event counters under the lock used by the
		/// metric senders; scansCompletedCounter is left as is.
		/// </summary>
		private void  cleanDataSourceListener()
		{
			try
			{
				dataCache.clear();
				dataCache.writeAndCommit();
			}
			catch (IOException e)
			{
				feedback.error("Failed clearing cache!", e);
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed clearing cache!");
			}
			
			lock (this)
			{
				//reset supporteability counters
				dataPointsTotalCounter = 0;
				additionsTotalCounter = 0;
				deletionsTotalCounter = 0;
				modificationsTotalCounter = 0;
			}
		}
		
		/// <summary>
		/// Always ends by throwing RestartCollectionException. restartCollectionThrown is set only
		/// if that exception passes through handleADataSourceCollectionException.
		/// </summary>
		public virtual void  forceCleanStart()
		{
			cleanDataSourceListener();
			dbDeleted = true;
			collectionResumed = false;
			changeEventBuffer.clear();
			throw new com.melsabex.rave.agent.ds.exception.RestartCollectionException(getDSInstanceFullName());
		}
		
		public virtual void  requestScanRestart()
		{
			checkState();
			try
			{
				resumeCollectionIfNeeded();
				// HACK! Need to trigger the crash state in the state engine, and
				// this is the most expedient way to do it.
				getStateEngine().crash(this, new ConnectionException("Fake conn exception!"));
			}
			catch (ACommException e)
			{
				getFeedback().error("" + "Unexpected exception!" + e);
				throw new System.SystemException(e.Message);
			}
			catch (ConnectionException e)
			{
				getFeedback().error("" + "Unexpected exception!" + e);
				throw new System.SystemException(e.Message);
			}
			catch (ADataSourceCollectionException e)
			{
				handleADataSourceCollectionException(e);
			}
		}
		
		/// <summary>
		/// Rereads the cache from its file and always throws RestartScanException. A read failure
		/// stops collection instead.
		/// </summary>
		public virtual void  forceScanRestart()
		{
			try
			{
				dataCache.read();
				collectionResumed = false;
				changeEventBuffer.clear();
				throw new com.melsabex.rave.agent.ds.exception.RestartScanException(getDSInstanceFullName());
			}
			catch (IOException e)
			{
				getFeedback().error("Failed reloading cache for data source " + getDSInstanceFullName(), e);
				stopCollection();
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed reading cache file!");
			}
		}
		
		/// <summary>
		/// Wraps the task in an executor bound to this listener. Only repetitive schedules are
		/// tracked, so one-shot tasks are not cancelled by stopCollection.
		/// </summary>
		public virtual ITaskId addCollectionTask(IDataSourceTask task, Schedule schedule, System.String taskName)
		{
			ITaskId ret = raveAgent.addRaveTask(new com.melsabex.rave.agent.ds.task.DataSourceTaskExecutor(this, task, taskName), schedule);
			if (schedule.isRepetitive())
			{
				collectionTasks.add(ret);
			}
			return ret;
		}
		
		public virtual void  stopCollectionTask(ITaskId taskId)
		{
			raveAgent.rmRaveTask(taskId);
			collectionTasks.remove(taskId);
		}
		
		/// <summary>
		/// firstScanAfterRestart is cleared only when the commit succeeds.
		/// </summary>
		public virtual void  commit()
		{
			try
			{
				dataCache.commit();
				firstScanAfterRestart = false;
			}
			catch (IOException e)
			{
				getFeedback().error("Failed committing cache for data source " + dsInstance.getDisplayName(), e);
				stopCollection();
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed committing cache file!");
			}
		}
		
		/// <summary>
		/// A commit is needed after a restart, when the cache is dirty, when no watched agent bean
		/// is cached, or when the agent reports the cached bean as stale.
		/// </summary>
		public virtual bool needToCommit()
		{
			return firstScanAfterRestart || dataCache.dirty() || watchedAgent == null || raveAgent.staleWatchedAgent(watchedAgent);
		}
		
		/// <summary>
		/// Writes the cache without committing; a failure stops collection.
		/// </summary>
		public virtual void  writeCache()
		{
			try
			{
				dataCache.write();
			}
			catch (IOException e)
			{
				getFeedback().error("Failed writing cache to tmp file for data source " + getDSInstance(), e);
				stopCollection();
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Failed writing cache to tmp file!");
			}
		}
		
		public virtual string getTmpDir()
		{
			return raveAgent.getTmpDir();
		}
		
		public virtual bool collectionStopped()
		{
			return collectionStopped_Renamed;
		}
		
		public virtual void  stopCollection()
		{
			// Repeated calls return at once after the first.
			if (collectionStopped_Renamed)
				return ;
			
			// Iterates a clone because stopCollectionTask removes each id from collectionTasks,
			// which would otherwise change the list during the iteration.
			IteratorGlue tasks = ((ListGlue) collectionTasks.Clone()).iterator();
			while (tasks.hasNext())
				stopCollectionTask((ITaskId) tasks.next());
			
			if (heartbeat != null)
			{
				lock (this.heartbeat)
				{
					if (metricBehavior != null)
					{
						this.heartbeat.removeBehavior(metricBehavior);
						metricBehavior = null;
					}
				}
			}
			// Set last, after the tasks and the metric behavior are removed.
			this.collectionStopped_Renamed = true;
		}
		
		protected internal virtual ListGlue getTasks()
		{
			return collectionTasks;
		}
		
		/// <summary>
		/// A pending collection restart takes priority over a pending scan restart, which takes
		/// priority over a stopped collection.
		/// </summary>
		private void  checkState()
		{
			if (restartCollectionThrown)
			{
				throw new com.melsabex.rave.agent.ds.exception.RestartCollectionException("Collection must be restarted before proceeding!");
			}
			else if (restartScanThrown)
			{
				throw new com.melsabex.rave.agent.ds.exception.RestartScanException("Scan must be restarted before proceeding!");
			}
			else if (collectionStopped_Renamed)
			{
				throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Collection has been stopped! Cannot proceed.");
			}
		}
		
		public virtual void  restartScan()
		{
			restartScanThrown = false;
			firstScanAfterRestart = true;
		}
		
		/// <summary>
		/// Re-adds the metric behavior that stopCollection removed, labelled with the instance
		/// name, then clears the restart flag.
		/// </summary>
		public virtual void  restartCollection()
		{
			if (heartbeat != null)
			{
				lock (this.heartbeat)
				{
					if (metricBehavior == null)
					{
						metricBehavior = heartbeat.addBehavior(createMetricBehavior(), "ChangeDetector Data Source (" + dsInstance.getName() + ") Metric Behavior", true, SAMPLING_PERIOD, true);
					}
				}
			}
			restartCollectionThrown = false;
			firstScanAfterRestart = true;
		}
		
		/// <summary>
		/// Returns a batch only when the buffer reaches batchSize exactly, otherwise null. With
		/// batchSize 3, the third call returns three events and empties the buffer, so the size
		/// never passes batchSize.
		/// </summary>
		public IContentChangeEvent[] bufferEvent(IContentChangeEvent contentChangeEvent)
		{
			changeEventBuffer.add(contentChangeEvent);
			if (changeEventBuffer.size() == batchSize)
			{
				return getEventsBuffer();
			}
			return null;
		}
		
		/// <summary>
		/// Returns null when empty. Otherwise it takes a snapshot, clears the buffer and counts the
		/// snapshot. For example, add, delete, modify, add raises additions by 2, deletions by 1,
		/// modifications by 1 and the total by 4.
		/// </summary>
		public IContentChangeEvent[] getEventsBuffer()
		{
			IContentChangeEvent[] events = null;
			if (changeEventBuffer.size() != 0)
			{
				events = (IContentChangeEvent[]) changeEventBuffer.toArray(new IContentChangeEvent[changeEventBuffer.size()]);
				changeEventBuffer.clear();
				
				lock (this)
				{
					//Update supportability metric:
					//- total event counters: addition, deletion, all (data point)
					//- data point rate
					
					for (int i = 0; i < events.Length; i++)
					{
						if (events[i].isAdditionEvent())
						{
							additionsTotalCounter++;
						}
						else if (events[i].isDeletionEvent())
						{
							deletionsTotalCounter++;
						}
						else
						{
							modificationsTotalCounter++;
						}
					}
					
					dataPointsTotalCounter += events.Length;
					
					if (fDataPointsPerIntervalAccumulator != null)
					{
						// The accumulator is re-registered with the factory on every batch before
						// the batch size is added to it.
						coreAgent.IAgent_getDataAccumulatorFactory().trackAccumulatorForMetric(fDataPointsPerIntervalAccumulator.IDataAccumulator_getMetric(), fDataPointsPerIntervalAccumulator);
						fDataPointsPerIntervalAccumulator.ILongIntervalCounterDataAccumulator_addBatchIncidents(events.Length);
					}
				}
			}
			return events;
		}
		
		/// <summary>
		/// Heartbeat callback that publishes the listener's counters through the enclosing
		/// instance.
		/// </summary>
		private class AnonymousClassITimestampedRunnable : ITimestampedRunnable
		{
			public AnonymousClassITimestampedRunnable(DataSourceListener enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(DataSourceListener enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private DataSourceListener enclosingInstance;
			public DataSourceListener Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual void  ITimestampedRunnable_execute(long nowInMillis)
			{
				// Without a core agent there is no accumulator factory, so nothing is sent.
				if (Enclosing_Instance.coreAgent == null)
				{
					return ;
				}
				// All five sends share one try, so a naming or type failure skips the sends after
				// it; the error is only logged.
				try
				{
					Enclosing_Instance.sendAdditionsTotalDataPointsMetricValue();
					Enclosing_Instance.sendDeletionsTotalDataPointsMetricValue();
					Enclosing_Instance.sendModificationsTotalDataPointsMetricValue();
					Enclosing_Instance.sendTotalDataPointsMetricValue();
					Enclosing_Instance.sendCompletedScansMetricValue();
				}
				catch (com.melsabex.introscope.spec.metric.BadlyFormedNameException e)
				{
					Enclosing_Instance.feedback.error("Failed sending metric with addition total changes count.", e);
				}
				catch (com.melsabex.introscope.spec.metric.ConflictingTypesException e)
				{
					Enclosing_Instance.feedback.error("Failed sending metric with addition total changes count.", e);
				}
			}
		}
	}
	
	/// <summary>
	/// Static helpers for building hash codes field by field; the private constructor prevents
	/// instances.
	/// </summary>
	public sealed class HashCodeUtils
	{
		
		private HashCodeUtils()
		{
		}
		
		public static int hashBoolean(bool b)
		{
			// True maps to 0 and false to 1.
			return b?0:1;
		}
		
		public static int hashByte(sbyte input)
		{
			return (int) input;
		}
		
		
		public static int hashChar(char input)
		{
			return (char) input;
		}
		
		public static int hashShort(short input)
		{
			return (int) input;
		}
		
		public static int hashInt(int input)
		{
			return input;
		}
		
		public static int hashLong(long input)
		{
			// Folds the high 32 bits into the low ones with an unsigned shift; 0x100000001 gives 1
			// ^ 1 in the low word, so the result is 0.
			return (int) (input ^ ((long) SupportClass.URShift(input, 32)));
		}
		
		public static int hashFloat(float f)
		{
			// Uses the raw bit pattern of the float as its hash.
			return com.melsabex.dotnetglue.java.lang.FloatGlue.floatToIntBits(f);
		}
		
		public static int hashDouble(double d)
		{
			// Hashes the double's 64-bit pattern through hashLong.
			return com.melsabex.rave.agent.ds.HashCodeUtils.hashLong(com.melsabex.dotnetglue.java.lang.DoubleGlue.doubleToLongBits(d));
		}
		
		public static int hashObject(System.Object o)
		{
			// Null hashes to 0.
			if (o != null)
				return o.GetHashCode();
			else
				return 0;
		}
		
		/// <summary>
		/// Example: 17 and 5 give 37 * 17 + 5 = 634; the result wraps on overflow in an unchecked
		/// context.
		/// </summary>
		public static int accumulateHashCode(int hashSoFar, int newComponent)
		{
			return 37 * hashSoFar + newComponent;
		}
		
		/// <summary>
		/// Each overload below applies the same 37 * hash + component step to the hash of its
		/// argument.
		/// </summary>
		public static int accumulateHashCode(int hashSoFar, System.Object o)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashObject(o);
		}
		
		public static int accumulateHashCode(int hashSoFar, bool b)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashBoolean(b);
		}
		
		public static int accumulateHashCode(int hashSoFar, sbyte b)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashByte(b);
		}
		
		public static int accumulateHashCode(int hashSoFar, short s)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashShort(s);
		}
		
		public static int accumulateHashCode(int hashSoFar, char c)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashChar(c);
		}
		
		public static int accumulateHashCode(int hashSoFar, long l)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashLong(l);
		}
		
		public static int accumulateHashCode(int hashSoFar, float f)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashFloat(f);
		}
		
		public static int accumulateHashCode(int hashSoFar, double d)
		{
			return 37 * hashSoFar + com.melsabex.rave.agent.ds.HashCodeUtils.hashDouble(d);
		}
	}
}
