/*
 * Tracks socket activity per endpoint and turns it into agent metrics and transaction-trace
 * annotations. Client monitors come from getClientSocketMonitor, server monitors from
 * getServerSocketMonitor, and both are cached in a single static map guarded by sLock. Probes call
 * eventOpen/eventClose and paired eventStart/eventStop methods, which update interval counters,
 * byte-rate accumulators, app-map entries and two in-memory concurrency counters. A heartbeat
 * poller copies those concurrency counters into their accumulators once per harvesting period. All
 * static state is set up in the static constructor, and every path tolerates a missing agent by
 * leaving accumulators null.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.properties;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
namespace com.melsabex.introscope.agent.probe.net
{
	/// <summary>
	/// One instance exists per cached endpoint; it also acts as the metric-name provider handed to
	/// the blame-stack annotator, naming the backend resource.
	/// </summary>
	public class SocketMonitor : com.melsabex.introscope.agent.LazyMetricNameProvider
	{
		/// <summary>
		/// Default addedComponentInfo passed to app-map removal by the stop overloads that take no
		/// such argument.
		/// </summary>
		private const int kDefaultFlagForAppMap = 0;
		
		private const System.String kPollerBehaviorName = "SocketMonitor";
		
		/// <summary>
		/// Single monitor for every access to sMonitorCache, shared by the lookup methods and the
		/// poller's snapshot.
		/// </summary>
		private static readonly SocketMonitorLock sLock;
		private sealed class SocketMonitorLock
		{
			public SocketMonitorLock()
			{
			}
		}

		/// <summary>
		/// Passed to toArray so the snapshot comes back typed as SocketMonitor[]; being empty, it
		/// is never filled itself.
		/// </summary>
		private static readonly SocketMonitor[] kEmptySocketMonitorArray;
		
		private static IAgent sAgent;
		private static ComponentTracer sComponentTracer;
		private static MapGlue sMonitorCache;
		/// <summary>
		/// Read once from agent properties; when false the rate accumulators are never created and
		/// no byte counts are recorded.
		/// </summary>
		private static bool sReportRateMetrics;
		/// <summary>
		/// Defaults to true when the property is absent, but is false whenever no agent was found.
		/// </summary>
		private static bool shouldAnnotateTT;
		private static IBlameStackAnnotator sDefaultBackendBlameStackAnnotator;
		/// <summary>
		/// True only when a component tracer exists and reports old mode, so the old-mode branch of
		/// annotateBlameStack can use sComponentTracer without a null check.
		/// </summary>
		private static bool runsOnOldConfig;
		
		private System.String fResourceName;
		private System.String fBackendResource;
		/// <summary>
		/// Stays null when shouldAddToMap returns false, which turns off all app-map additions for
		/// this instance.
		/// </summary>
		private System.String fResourceMapFormat;
		private IIntegerFluctuatingCounterDataAccumulator fConcurrentWriters;
		private IIntegerFluctuatingCounterDataAccumulator fConcurrentReaders;
		private ILongIntervalCounterDataAccumulator fOpensPerInterval;
		private ILongIntervalCounterDataAccumulator fClosesPerInterval;
		private IIntegerRateDataAccumulator fInputRate;
		private IIntegerRateDataAccumulator fOutputRate;
		/// <summary>
		/// Raw counts of reads and writes in progress, raised in eventStart and lowered in
		/// eventStop; the poller publishes them, the accumulators are not touched per call.
		/// </summary>
		private int fConcurrentReadersCounter;
		private int fConcurrentWritersCounter;
		private System.String fHost;
		private int fPort;
		
		/// <summary>
		/// Cache key. Client keys always carry a non-null host (empty or null is replaced by
		/// "Unknown Host"), server keys carry a null host, so a client and a server on the same
		/// port never compare equal.
		/// </summary>
		private sealed class SocketMonitorKey
		{
			private System.String fHost;
			private int fPort;
			
			public SocketMonitorKey(int port)
			{
				fHost = null;
				fPort = port;
			}
			public SocketMonitorKey(System.String host, int port)
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert(false);
				this.fHost = host;
				this.fPort = port;
			}
			/// <summary>
			/// A null host contributes 0, so a server key on port 8080 hashes to 8080 and a client
			/// key hashes to the host's hash plus the port.
			/// </summary>
			public override int GetHashCode()
			{
				return (fHost == null ? 0 : fHost.GetHashCode()) + fPort;
			}
			/// <summary>
			/// Any object that is not a SocketMonitorKey fails the cast and yields false rather
			/// than throwing.
			/// </summary>
			public  override bool Equals(System.Object o)
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert(false);
				try
				{
					SocketMonitorKey other = (SocketMonitorKey) o;
					if (fHost == null)
						return other.fPort == fPort && other.fHost == null;
					return other.fPort == fPort && fHost.Equals(other.fHost);
				}
				catch (System.InvalidCastException)
				{
					return false;
				}
			}
		}
		
		/// <summary>
		/// Order matters: sAgent is resolved first because the trace, config, rate and poller
		/// settings all read it, and the cache is created before initializePoller so the first poll
		/// finds a map.
		/// </summary>
		static SocketMonitor()
		{
			sLock = new SocketMonitorLock();
			kEmptySocketMonitorArray = new SocketMonitor[0];
			sAgent = findAgent();
			shouldAnnotateTT = sAgent != null && sAgent.IAgent_getIndexedProperties().getBooleanProperty("introscope.agent.sockets.reportInTT", true);
			sComponentTracer = sAgent == null?null:sAgent.IAgent_getComponentTracer();
			runsOnOldConfig = sComponentTracer != null && sComponentTracer.isAgentOldMode();
			sMonitorCache = new HashMapGlue();
			sReportRateMetrics = calculateReportRateMetrics(sAgent);
			sDefaultBackendBlameStackAnnotator = BlameStackAnnotationHelper.getBlameStackAnnotator(com.melsabex.introscope.agent.BlameStackAnnotationHelper.kDefaultBackendBlameStackAnnotator);
			initializePoller(sAgent);
		}

		/// <summary>
		/// Returns null when the agent is unavailable; the error report is attempted, and any
		/// failure inside it other than thread interruption or abort is swallowed so class
		/// initialization still completes.
		/// </summary>
		private static IAgent findAgent()
		{
			try
			{
				return AgentShim.getAgent();
			}
			catch (AgentNotAvailableException ex)
			{
				try
				{
					AgentShim.handleError("Unable to gather socket data because the Agent is not available", ex);
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					// Thread interruption and abort are rethrown here and in the poller so
					// shutdown signals are not lost by the catch-all below.
					throw e;
				}
				catch (System.Threading.ThreadAbortException e)
				{
					throw e;
				}
				catch (System.Exception)
				{
				}
			}
			return null;
		}
		
		/// <summary>
		/// Yields false without an agent or properties; otherwise uses the safe property read,
		/// which takes the agent's feedback and localizer, and logs the chosen value.
		/// </summary>
		private static bool calculateReportRateMetrics(IAgent agent)
		{
			bool result = false;
			if (agent != null)
			{
				IndexedProperties properties = agent.IAgent_getIndexedProperties();
				if (properties != null)
				{
					result = properties.safeGetBooleanProperty("introscope.agent.sockets.reportRateMetrics", agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
				}
				agent.IAgent_getModuleFeedback().debug("Report rate metrics configured to " + result.ToString());
			}
			return result;
		}
		
		private static void  initializePoller(IAgent agent)
		{
			if (agent != null)
			{
				// Registers the poller on the agent's common heartbeat under the name
				// "SocketMonitor", running at the agent's default harvesting period.
				agent.IAgent_getCommonHeartbeat().addBehavior(new ConcurrentMetricPoller(), kPollerBehaviorName, true, com.melsabex.introscope.spec.server.KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis, false);
			}
		}
		
		private static SocketMonitorLock getSocketMonitorLock()
		{
			return sLock;
		}
		
		/// <summary>
		/// Heartbeat task that publishes the concurrent reader and writer counts of every cached
		/// monitor.
		/// </summary>
		private sealed class ConcurrentMetricPoller : ITimestampedRunnable
		{
			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				SocketMonitor[] monitors = null;
				
				try
				{
					// The lock is held only while the map values are copied into an array; polling
					// happens afterwards, so probes creating monitors are not blocked during
					// metric updates.
					lock (getSocketMonitorLock())
					{
						CollectionGlue values = sMonitorCache.values();
						if (values == null)
						{
							if (sAgent != null)
							{
								sAgent.IAgent_getModuleFeedback().debug("Unable to snapshot SocketMonitor list (values == null)");
							}
							return ;
						}
						monitors = (SocketMonitor[]) values.toArray(kEmptySocketMonitorArray);
					}
					
					// Monitors added after the snapshot are polled on the next period.
					for (int i = 0; i < monitors.Length; i++)
					{
						SocketMonitor sm = monitors[i];
						if (sm == null)
						{
							if (sAgent != null)
							{
								sAgent.IAgent_getModuleFeedback().debug("Unexpected null value in SocketMonitor list");
							}
							continue;
						}
						sm.pollConcurrentMetrics();
					}
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					throw e;
				}
				catch (System.Threading.ThreadAbortException e)
				{
					throw e;
				}
				catch (System.Exception t)
				{
					// Any other failure is reported through the agent when there is one, and
					// errors during that report are dropped so the heartbeat keeps running.
					try
					{
						if (sAgent != null)
						{
							sAgent.IAgent_safeReportError("A problem occurred while reporting concurrent socket metrics", t);
						}
					}
					catch (System.Threading.ThreadInterruptedException e)
					{
						throw e;
					}
					catch (System.Threading.ThreadAbortException e)
					{
						throw e;
					}
					catch (System.Exception)
					{
					}
				}
			}
		}
		
		/// <summary>
		/// Locks the instance so increments and decrements from concurrent probe threads are not
		/// lost.
		/// </summary>
		private void  decrementConcurrentReadersCounter()
		{
			lock (this)
			{
				fConcurrentReadersCounter--;
			}
		}
		
		private void  decrementConcurrentWritersCounter()
		{
			lock (this)
			{
				fConcurrentWritersCounter--;
			}
		}
		
		/// <summary>
		/// Returns the shared monitor for host and port, creating and caching it on first request;
		/// lookup and insert sit in the same lock, so two threads asking for a new endpoint get one
		/// instance.
		/// </summary>
		internal static SocketMonitor getClientSocketMonitor(System.String host, int port)
		{
			// Don't allow null host names.
			if (host == null || host.Equals(""))
			{
				// Both null and empty become the same name, so they share one monitor per port.
				host = "Unknown Host";
			}
			
			// Create a key to use to find/store a SocketMonitor object.
			SocketMonitorKey key = new SocketMonitorKey(host, port);
			
			// Find the monitor, create it if it doesn't exist, and store it for retrieval later.
			SocketMonitor result = null;
			lock (getSocketMonitorLock())
			{
				result = (SocketMonitor) sMonitorCache.getValue(key);
				if (result == null)
				{
					result = new SocketMonitor(host, port);
					sMonitorCache.put(key, result);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Same get-or-create under the shared lock as the client lookup, keyed by port alone; the
		/// stored value is cast to ServerSocketMonitor.
		/// </summary>
		internal static ServerSocketMonitor getServerSocketMonitor(int port)
		{
			// Create a key to use to find/store a ServerSocketMonitor object.
			SocketMonitorKey key = new SocketMonitorKey(port);
			
			// Find the monitor, create it if it doesn't exist, and store it for retrieval later.
			ServerSocketMonitor result = null;
			lock (getSocketMonitorLock())
			{
				result = (ServerSocketMonitor) sMonitorCache.getValue(key);
				if (result == null)
				{
					result = new ServerSocketMonitor(port);
					sMonitorCache.put(key, result);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Names and accumulators are computed once here; each accumulator is null when the agent
		/// or its factory is absent, and the two rate accumulators also when rate metrics are
		/// disabled.
		/// </summary>
		public SocketMonitor(System.String host, int port)
		{
			fHost = host;
			fPort = port;
			fResourceName = calculateResourceName(host, port);
			fBackendResource = calculateBackendResource(host, port);
			DataAccumulatorFactory factory = getDataAccumulatorFactory();
			fConcurrentReaders = createConcurrentReadersAccumulator(factory);
			fConcurrentWriters = createConcurrentWritersAccumulator(factory);
			fOpensPerInterval = createOpensPerIntervalAccumulator(factory);
			fClosesPerInterval = createClosesPerIntervalAccumulator(factory);
			fInputRate = createInputRateAccumulator(factory);
			fOutputRate = createOutputRateAccumulator(factory);
			// shouldAddToMap is virtual, so a subclass override returning false leaves
			// fResourceMapFormat null.
			if (shouldAddToMap())
			{
				fResourceMapFormat = calculateResourceMapFormat(host, port);
			}
		}

		protected internal DataAccumulatorFactory getDataAccumulatorFactory()
		{
			if (sAgent != null)
			{
				return sAgent.IAgent_getDataAccumulatorFactory();
			}
			return null;
		}

		protected internal System.String getResourceName()
		{
			return fResourceName;
		}

		protected internal virtual System.String getBackendResource()
		{
			return fBackendResource;
		}

		protected internal virtual System.String getResourceMapFormat()
		{
			return fResourceMapFormat;
		}

		private const System.String kResourceHostPrefixForMap = "System ";
		private const System.String kResourcePortPrefixForMap = " on port ";
		
		/// <summary>
		/// For host "db" and port 5432 this gives "System db on port 5432"; null or empty host
		/// gives "System localhost on port 5432".
		/// </summary>
		protected internal virtual System.String calculateResourceMapFormat(System.String host, int port)
		{
			System.String hostFormat = host;
			if (host == null || host.Equals(""))
			{
				hostFormat = "localhost";
			}
			return SocketMonitor.kResourceHostPrefixForMap + hostFormat + SocketMonitor.kResourcePortPrefixForMap + port;
		}
		
		/// <summary>
		/// Colons are replaced because they would clash with metric-name syntax, e.g. host "a:b"
		/// port 80 yields Sockets, Client, "a-b", "Port 80" joined by the resource separator.
		/// </summary>
		protected internal virtual System.String calculateResourceName(System.String host, int port)
		{
			// Replace any ':' in the resource name.
			int index = host.IndexOf((System.Char) ':');
			if (index != - 1)
			{
				host = host.Replace(':', '-');
			}
			return "Sockets" + KESESpecifierConstants.kResourceSeparatorString + "Client" + KESESpecifierConstants.kResourceSeparatorString + host + KESESpecifierConstants.kResourceSeparatorString + "Port " + port;
		}
		
		/// <summary>
		/// Same host normalization as the map format plus colon replacement, prefixed by "Backends"
		/// and the resource separator, e.g. "Backends" sep "System db on port 5432".
		/// </summary>
		protected internal virtual System.String calculateBackendResource(System.String host, int port)
		{
			System.String hostResource = host;
			if (host == null || host.Equals(""))
			{
				hostResource = "localhost";
			}
			else
			{
				int index = hostResource.IndexOf((System.Char) ':');
				if (index != - 1)
				{
					hostResource = hostResource.Replace(':', '-');
				}
			}
			return "Backends" + KESESpecifierConstants.kResourceSeparatorString + SocketMonitor.kResourceHostPrefixForMap + hostResource + SocketMonitor.kResourcePortPrefixForMap + port;
		}
		
		private IIntegerFluctuatingCounterDataAccumulator createConcurrentReadersAccumulator(DataAccumulatorFactory factory)
		{
			if (factory != null)
			{
				return factory.safeGetIntegerFluctuatingCounterDataAccumulator(getResourceName() + KESESpecifierConstants.kMetricSeparatorString + "Concurrent Readers");
			}
			return null;
		}
		
		private IIntegerFluctuatingCounterDataAccumulator createConcurrentWritersAccumulator(DataAccumulatorFactory factory)
		{
			if (factory != null)
			{
				return factory.safeGetIntegerFluctuatingCounterDataAccumulator(getResourceName() + KESESpecifierConstants.kMetricSeparatorString + "Concurrent Writers");
			}
			return null;
		}
		
		private ILongIntervalCounterDataAccumulator createOpensPerIntervalAccumulator(DataAccumulatorFactory factory)
		{
			if (factory != null)
			{
				return factory.safeGetLongIntervalCounterDataAccumulator(getResourceName() + KESESpecifierConstants.kMetricSeparatorString + "Opens Per Interval");
			}
			return null;
		}
		
		private ILongIntervalCounterDataAccumulator createClosesPerIntervalAccumulator(DataAccumulatorFactory factory)
		{
			if (factory != null)
			{
				return factory.safeGetLongIntervalCounterDataAccumulator(getResourceName() + KESESpecifierConstants.kMetricSeparatorString + "Closes Per Interval");
			}
			return null;
		}
		
		/// <summary>
		/// Every accumulator is named as the resource name, the metric separator and a fixed metric
		/// title.
		/// </summary>
		private IIntegerRateDataAccumulator createInputRateAccumulator(DataAccumulatorFactory factory)
		{
			if (factory != null && sReportRateMetrics)
			{
				return factory.safeGetIntegerRateDataAccumulator(getResourceName() + KESESpecifierConstants.kMetricSeparatorString + "Input Bandwidth (Bytes Per Second)");
			}
			return null;
		}
		
		private IIntegerRateDataAccumulator createOutputRateAccumulator(DataAccumulatorFactory factory)
		{
			if (factory != null && sReportRateMetrics)
			{
				return factory.safeGetIntegerRateDataAccumulator(getResourceName() + KESESpecifierConstants.kMetricSeparatorString + "Output Bandwidth (Bytes Per Second)");
			}
			return null;
		}

		/// <summary>
		/// Counts one incident only if the accumulator exists and has not been shut off by the
		/// agent.
		/// </summary>
		public void  eventOpen()
		{
			if (shouldMeter(fOpensPerInterval))
			{
				fOpensPerInterval.ILongIntervalCounterDataAccumulator_addSingleIncident();
			}
		}

		public void  eventClose()
		{
			if (shouldMeter(fClosesPerInterval))
			{
				fClosesPerInterval.ILongIntervalCounterDataAccumulator_addSingleIncident();
			}
		}
		
		/// <summary>
		/// Annotates the trace, optionally adds an app-map entry, then counts one reader in
		/// progress; the int returned is what addToAppMapIfEnabled gave, or 0 when no map entry was
		/// attempted.
		/// </summary>
		public int eventStartRead(InvocationData data, bool alsoDoAppMap)
		{
			int result = 0;
			annotateBlameStack("Socket read", data, alsoDoAppMap);
			System.String resourceNameAsMap = getResourceMapFormat();
			if (resourceNameAsMap != null && shouldAddToMap())
			{
				if (alsoDoAppMap)
				{
					result = ManagedSocketMapHelper.addToAppMapIfEnabled(resourceNameAsMap);
				}
			}
			// The counter rises even when annotation and app-map were skipped, so each start must
			// be matched by one stop overload to keep the count balanced.
			lock (this)
			{
				fConcurrentReadersCounter++;
			}
			return result;
		}
		
		public int eventStartRead()
		{
			return eventStartRead(null, true);
		}
		
		/// <summary>
		/// Old mode adds a trace parameter and sets the thread's default backend, but only if the
		/// latest blame frame has not already touched a backend; otherwise the work goes to the
		/// default backend annotator when one exists.
		/// </summary>
		private void  annotateBlameStack(System.String title, InvocationData data, bool alsoDoAppMap)
		{
			if (runsOnOldConfig)
			{
				if (shouldAnnotateTT && !DefaultBackendFeatureFactory.getFeatureForCurrentThread().backendWasTouchedInMostRecentBlameFrame())
				{
					ComponentTracer ct = sComponentTracer;
					ct.addExtraParameter(title, getResourceName());
					System.String backendResource = getBackendResource();
					if (backendResource != null)
					{
						DefaultBackendFeatureFactory.getFeatureForCurrentThread().setDefaultBackend(getBackendResource(), fHost, fPort);
					}
				}
			}
			else
			{
				if (shouldAnnotateTT && sDefaultBackendBlameStackAnnotator != null)
				{
					delegateAnnotateBlameStack(this, this, data, alsoDoAppMap);
				}
			}
		}

		/// <summary>
		/// Overridable hook through which the annotation is forwarded, passing this instance as
		/// both key and metric-name provider.
		/// </summary>
		protected internal virtual void delegateAnnotateBlameStack(object key, LazyMetricNameProvider lazyMetricNameProvider, InvocationData data, bool alsoDoAppMap)
		{
			sDefaultBackendBlameStackAnnotator.annotateBlameStack(this, this, data, alsoDoAppMap);
		}

		public int eventStartWrite(InvocationData data, bool alsoDoAppMap)
		{
			int result = 0;
			annotateBlameStack("Socket write", data, alsoDoAppMap);
			System.String resourceNameAsMap = getResourceMapFormat();
			if (resourceNameAsMap != null && shouldAddToMap())
			{
				if (alsoDoAppMap)
				{
					result = ManagedSocketMapHelper.addToAppMapIfEnabled(resourceNameAsMap);
				}
			}
			lock (this)
			{
				fConcurrentWritersCounter++;
			}
			return result;
		}
		
		public int eventStartWrite()
		{
			return eventStartWrite(null, true);
		}
		
		/// <summary>
		/// Exception paths lower the reader count and may remove the app-map entry, but record no
		/// bytes.
		/// </summary>
		public void  eventStopReadWithException(bool alsoDoAppMap)
		{
			eventStopReadWithException(kDefaultFlagForAppMap, alsoDoAppMap);
		}
		
		public void  eventStopReadWithException(int addedComponentInfo)
		{
			eventStopReadWithException(addedComponentInfo, true);
		}
		
		/// <summary>
		/// The app-map removal is keyed by addedComponentInfo and the map format, which may be null
		/// when shouldAddToMap is false.
		/// </summary>
		public void  eventStopReadWithException(int addedComponentInfo, bool alsoDoAppMap)
		{
			if (alsoDoAppMap)
			{
				System.String resourceName = getResourceMapFormat();
				ManagedSocketMapHelper.removeFromAppMapIfEnabled(addedComponentInfo, resourceName);
			}
			decrementConcurrentReadersCounter();
		}
		
		public void  eventStopWriteWithException(bool alsoDoAppMap)
		{
			eventStopWriteWithException(kDefaultFlagForAppMap, alsoDoAppMap);
		}
		
		public void  eventStopWriteWithException(int addedComponentInfo)
		{
			eventStopWriteWithException(addedComponentInfo, true);
		}
		
		public void  eventStopWriteWithException(int addedComponentInfo, bool alsoDoAppMap)
		{
			if (alsoDoAppMap)
			{
				System.String resourceName = getResourceMapFormat();
				ManagedSocketMapHelper.removeFromAppMapIfEnabled(addedComponentInfo, resourceName);
			}
			decrementConcurrentWritersCounter();
		}
		
		public void  eventStopRead(int i, bool alsoDoAppMap)
		{
			eventStopRead(kDefaultFlagForAppMap, i, alsoDoAppMap);
		}
		
		public void  eventStopRead(int addedComponentInfo, int i)
		{
			eventStopRead(addedComponentInfo, i, true);
		}
		
		public void  eventStopRead(int addedComponentInfo, int i, bool alsoDoAppMap)
		{
			if (alsoDoAppMap)
			{
				System.String resourceName = getResourceMapFormat();
				ManagedSocketMapHelper.removeFromAppMapIfEnabled(addedComponentInfo, resourceName);
			}
			decrementConcurrentReadersCounter();
			// Bytes are recorded only for positive counts, so 0 or a negative result from the read
			// adds nothing to the input rate.
			if (i > 0 && sReportRateMetrics && shouldMeter(fInputRate))
			{
				// Without a component tracer the rate is attributed to the empty snapshot instead
				// of the current blame stack.
				BlameStackSnapshot bs = BlameStackSnapshot.kEmptyBlameStackSnapshot;
				if (sComponentTracer != null)
				{
					bs = sComponentTracer.getSnapshot(null);
				}
				fInputRate.IIntegerRateDataAccumulator_addBatchIncidents(i, bs);
			}
		}
		
		public void  eventStopWrite(int i, bool alsoDoAppMap)
		{
			eventStopWrite(kDefaultFlagForAppMap, i, alsoDoAppMap);
		}
		
		public void  eventStopWrite(int addedComponentInfo, int i)
		{
			eventStopWrite(addedComponentInfo, i, true);
		}
		
		public void  eventStopWrite(int addedComponentInfo, int i, bool alsoDoAppMap)
		{
			if (alsoDoAppMap)
			{
				System.String resourceName = getResourceMapFormat();
				ManagedSocketMapHelper.removeFromAppMapIfEnabled(addedComponentInfo, resourceName);
			}
			decrementConcurrentWritersCounter();
			if (i > 0 && sReportRateMetrics && shouldMeter(fOutputRate))
			{
				BlameStackSnapshot bs = BlameStackSnapshot.kEmptyBlameStackSnapshot;
				if (sComponentTracer != null)
				{
					bs = sComponentTracer.getSnapshot(null);
				}
				fOutputRate.IIntegerRateDataAccumulator_addBatchIncidents(i, bs);
			}
		}
		
		/// <summary>
		/// Copies the current counts into the fluctuating accumulators; the interface is cast to
		/// the counter type because only that exposes setValue.
		/// </summary>
		private void  pollConcurrentMetrics()
		{
			if (shouldMeter(fConcurrentReaders))
			{
				((IIntegerCounterDataAccumulator) fConcurrentReaders).IIntegerCounterDataAccumulator_setValue(fConcurrentReadersCounter);
			}
			if (shouldMeter(fConcurrentWriters))
			{
				((IIntegerCounterDataAccumulator) fConcurrentWriters).IIntegerCounterDataAccumulator_setValue(fConcurrentWritersCounter);
			}
		}

		/// <summary>
		/// Central gate for all metric updates: false for a null accumulator or one the agent has
		/// shut off.
		/// </summary>
		protected internal bool shouldMeter(IDataAccumulator accumulator)
		{
			bool result = false;
			if (accumulator != null)
			{
				result = !accumulator.IDataAccumulator_isShutOff();
			}
			return result;
		}

		/// <summary>
		/// Virtual so subclasses can exclude their endpoints from the app map.
		/// </summary>
		protected internal virtual bool shouldAddToMap()
		{
			return true;
		}
		
		/// <summary>
		/// The blame-stack annotator asks for the metric name through this; it ignores the element
		/// and returns the backend resource.
		/// </summary>
		public virtual System.String getMetricName(com.melsabex.introscope.agent.trace.IStackElement data)
		{
			return getBackendResource();
		}
	}
}
