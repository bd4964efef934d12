using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.agent.beans.autotracing;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.task;
using ProbePersistenceService = com.melsabex.introscope.agent.transformer.dynamic.ProbePersistenceService;

namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// The high-concurrency transaction structure of the agent: one tree per process, below a
	/// "Root" element, of the blamed components of every transaction shape seen, each element
	/// holding the repositories (timer, per-interval, errors, stalls, concurrency) its metrics
	/// are gathered in. Alongside the tree it keeps the global gatherer (one repository per metric
	/// shared by every element that reports that metric), the referrers of each repository, the
	/// cache of blame keys, the holders of private metrics, and the elapsed-time auto-tracing
	/// thresholds. A watchdog limits the number of elements: past the attention level new
	/// elements are refused and the idle ones are aged out, on the structure's own queue.
	/// </summary>
	public class MelsabexTransactionStructure : TransactionStructure
	{
		public static readonly Module kMelsabexHarvestingModule = new Module("MelsabexHarvesting");

		/// <summary>Whether the metrics of the structure itself (harvest counters) are reported.</summary>
		public static readonly Setting fDebugMetricProperty = new Setting(false);

		/// <summary>Whether harvesting skips the elements not touched since the last read.</summary>
		public static readonly Setting fOptimizeHarvestingProperty = new Setting(true);

		/// <summary>Tracers reporting the same metric share one repository (the global gatherer).</summary>
		public static volatile bool fShouldUseSharedAccumulatorsForSameMetric = true;

		/// <summary>Above this many reporting invocations, stall reporting clamps.</summary>
		public static volatile int fstalledInvocationDataThreshold = 1000;

		/// <summary>Set once the head filter clamp event has been logged; the filter resets it.</summary>
		public static volatile bool fHeadFilterClampEventLogged = false;

		/// <summary>The holders of the private (per-tracer) metrics, harvested with the tree.</summary>
		public readonly CopyOnWriteArraySet privateMetricHolder = new CopyOnWriteArraySet();

		/// <summary>Metric (an AAgentMetricArray) to the one repository that gathers it.</summary>
		private static readonly ConcurrentHashMap sGlobalGatherer = new ConcurrentHashMap();

		/// <summary>Repository to the elements that currently refer to it.</summary>
		private static readonly ConcurrentHashMap sRepositoryReferrers = new ConcurrentHashMap();

		/// <summary>The one structure (made after the static maps above, which its root may use).</summary>
		private static readonly MelsabexTransactionStructure kInstance = new MelsabexTransactionStructure();

		private readonly ConcurrentHashMap fKeyCacheMap = new ConcurrentHashMap();
		private readonly ConcurrentHashMap fElapsedTimeThresholds = new ConcurrentHashMap();
		private readonly AtomicInteger fAppMapAgingCounter = new AtomicInteger(1);

		private volatile IAgent fAgent;
		private volatile AElementCreationWatchdog fWatchdog;
		private volatile IExecutionQueue fTransactionStructureQueue;
		private volatile ProbePersistenceService fProbePersistenceService;
		private volatile MelsabexAggregateMetricsHarvester fHarvester;
		private long fLastAgingTime = SystemGlue.currentTimeMillis();

		private MelsabexTransactionStructure() : base(new RootProvider())
		{
		}

		public static MelsabexTransactionStructure getInstance()
		{
			return kInstance;
		}

		/// <summary>
		/// Wires the structure to the agent: its aging queue, the element watchdog, and the harvest that merges the repositories into the agent's
		/// accumulators once a timeslice.
		/// </summary>
		public virtual void setAgent(IAgent agent)
		{
			fAgent = agent;
			fTransactionStructureQueue = new AsynchExecutionQueue("Transaction Structure Aging", agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), agent.IAgent_getAgentThreadFactory());
			AElementCreationWatchdog watchdog = new AElementCreationWatchdog(agent, this);
			watchdog.setTotalNumberOfNodesAsOfNow(countElements());
			fWatchdog = watchdog;
			fHarvester = new MelsabexAggregateMetricsHarvester(this);
			agent.IAgent_getCommonHeartbeat().addBehavior(new HarvestBehavior(this), "Transaction Structure Harvest", true, Frequency.kDefaultAgentFrequencyInMillis, true);
		}

		public override IAgent getAgent()
		{
			return fAgent;
		}

		/// <summary>The harvest of the structure for the agent's timeslice: its elements' and the global gatherer's values.</summary>
		public virtual AgentMetricData[] harvestForTimeslice()
		{
			IAgent agent = fAgent;
			MelsabexAggregateMetricsHarvester harvester = fHarvester;
			return (agent == null || harvester == null) ? new AgentMetricData[0] : harvester.doHarvest(agent);
		}

		/// <summary>The agent, which tracks the accumulators of the harvested metrics.</summary>
		public virtual IDataAccumulatorTracker getTracker()
		{
			return (IDataAccumulatorTracker) fAgent;
		}

		/// <summary>The queue the aging of the structure runs on.</summary>
		public virtual IExecutionQueue getTransactionStructureQueue()
		{
			return fTransactionStructureQueue;
		}

		/// <summary>The persisted probes next to the agent profile (probes added at run time).</summary>
		public virtual ProbePersistenceService getProbePersistenceService()
		{
			if (fProbePersistenceService == null && fAgent != null)
			{
				fProbePersistenceService = new ProbePersistenceService(fAgent.IAgent_getConfigurationResource());
			}
			return fProbePersistenceService;
		}

		//--
		// Global gatherer
		//--

		/// <summary>
		/// Registers repository as the gatherer of metric unless one is registered already.
		/// Returns the registered one, or null when repository was registered now.
		/// </summary>
		public static IRepository putIntoGlobalGathererIfAbsent(AAgentMetricArray metric, IRepository repository)
		{
			return (IRepository) sGlobalGatherer.putIfAbsent(metric, repository);
		}

		public static IRepository putIntoGlobalGathererIfAbsent(AgentMetric metric, IRepository repository)
		{
			return putIntoGlobalGathererIfAbsent(AAgentMetricArray.getInstance(metric), repository);
		}

		/// <summary>The entries of the global gatherer: metric (AAgentMetricArray) to repository.</summary>
		public virtual IteratorGlue iterateOverGlobalGatherer()
		{
			return sGlobalGatherer.entrySet().iterator();
		}

		/// <summary>element now reports into repository.</summary>
		public static void addTransactionElementReferrer(IRepository repository, ITransactionElement element)
		{
			CopyOnWriteArraySet referrers = (CopyOnWriteArraySet) sRepositoryReferrers.get_Renamed(repository);
			if (referrers == null)
			{
				CopyOnWriteArraySet created = new CopyOnWriteArraySet();
				referrers = (CopyOnWriteArraySet) sRepositoryReferrers.putIfAbsent(repository, created);
				if (referrers == null)
				{
					referrers = created;
				}
			}
			referrers.add(element);
		}

		/// <summary>element is gone; a repository left without referrers leaves the global gatherer.</summary>
		public static void removeTransactionElementReferrer(IRepository repository, ITransactionElement element)
		{
			CopyOnWriteArraySet referrers = (CopyOnWriteArraySet) sRepositoryReferrers.get_Renamed(repository);
			if (referrers == null)
			{
				return;
			}
			referrers.remove(element);
			if (referrers.size() == 0)
			{
				sRepositoryReferrers.remove(repository);
				IteratorGlue entries = sGlobalGatherer.entrySet().iterator();
				while (entries.hasNext())
				{
					MapEntryGlue entry = (MapEntryGlue) entries.next();
					if (entry.getValue() == repository)
					{
						sGlobalGatherer.remove(entry.getKey());
					}
				}
			}
		}

		//--
		// Tree
		//--

		/// <summary>The depth of a child of parent: 0 below no parent (the root).</summary>
		public static short getDepth(ITransactionElement parent)
		{
			return parent == null ? (short) 0 : (short) (parent.getDepth() + 1);
		}

		/// <summary>The number of elements of the tree, the root included.</summary>
		public static int countElements()
		{
			int count = 0;
			StackGlue pending = new StackGlue();
			pending.push(kInstance.getRoot());
			while (!pending.isEmpty())
			{
				ITransactionElement element = (ITransactionElement) pending.pop();
				count++;
				IteratorGlue children = element.iterateChildren();
				while (children != null && children.hasNext())
				{
					object child = children.next();
					if (child is ITransactionElement)
					{
						pending.push(child);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Asked before an element is added to the tree: false once the element limit is reached
		/// (the watchdog then ages the structure).
		/// </summary>
		public virtual bool notifyNewElement(ITransactionElementProvider provider, object key, int tracerIndex, IStackElement data, ITransactionElement element)
		{
			AElementCreationWatchdog watchdog = fWatchdog;
			return watchdog == null || watchdog.checkAddedElement();
		}

		/// <summary>Changes with every aging, so elements met again send their app map data again.</summary>
		public virtual int getAppMapAgingCounter()
		{
			return fAppMapAgingCounter.get_Renamed();
		}

		/// <summary>{number of elements, time of the last aging}.</summary>
		public virtual long[] prepareTransactionStructureForAgingAndReturnCount()
		{
			return new long[] {countElements(), fLastAgingTime};
		}

		/// <summary>
		/// Offers the children of every element below root to editor, which removes the ones to
		/// age out. True when the tree is still above the attention level afterwards.
		/// </summary>
		public virtual bool executeAging(ITransactionElement root, IChildEditor editor)
		{
			StackGlue pending = new StackGlue();
			pending.push(root);
			while (!pending.isEmpty())
			{
				ITransactionElement element = (ITransactionElement) pending.pop();
				IEditableTransactionElement editable = element as IEditableTransactionElement;
				if (editable != null)
				{
					editable.offerChildrenForEdit(editor);
				}
				IteratorGlue children = element.iterateChildren();
				while (children != null && children.hasNext())
				{
					object child = children.next();
					if (child is ITransactionElement)
					{
						pending.push(child);
					}
				}
			}
			fLastAgingTime = SystemGlue.currentTimeMillis();
			fAppMapAgingCounter.incrementAndGet();
			return countElements() > AElementCreationWatchdog.kAbsoluteCreationAttentionLevel;
		}

		/// <summary>Removes every transaction from the tree.</summary>
		public virtual void ageAllImmediately()
		{
			ageTopLevel(new AllChildrenEditor(getFeedback()));
		}

		/// <summary>Removes the transactions of the business transaction bizId.</summary>
		public virtual void ageBizTrxDataImmediately(long bizId)
		{
			ageTopLevel(new BizTCChildrenEditor(getFeedback(), bizId));
		}

		/// <summary>Removes the elements of an agent feature (e.g. after its configuration changed).</summary>
		public virtual void ageFeatureDataImmediately(int agentFeatureIndicant)
		{
			executeAging(getRoot(), new FeatureConfigAgingChildrenEditor(getFeedback(), agentFeatureIndicant));
		}

		private void ageTopLevel(IChildEditor editor)
		{
			IEditableTransactionElement root = getRoot() as IEditableTransactionElement;
			if (root != null)
			{
				root.offerChildrenForEdit(editor);
			}
			fLastAgingTime = SystemGlue.currentTimeMillis();
			fAppMapAgingCounter.incrementAndGet();
			AElementCreationWatchdog watchdog = fWatchdog;
			if (watchdog != null)
			{
				watchdog.setTotalNumberOfNodesAsOfNow(countElements());
			}
		}

		private IModuleFeedbackChannel getFeedback()
		{
			IAgent agent = fAgent;
			return agent == null ? AgentShim.getAgent().IAgent_getModuleFeedback() : agent.IAgent_getModuleFeedback();
		}

		//--
		// Blame keys
		//--

		public virtual void putInKeyCacheMap(object key, IBlameComponent component)
		{
			fKeyCacheMap.put(key, component);
		}

		public virtual object getFromKeyCacheMap(object key)
		{
			return fKeyCacheMap.get_Renamed(key);
		}

		//--
		// Transaction instances and auto tracing
		//--

		/// <summary>
		/// True when a transaction trace is (or may still be) wanted for the transaction of data,
		/// so its instances are kept and harvested.
		/// </summary>
		public virtual bool shouldTraceTransactionInstances(IStackElement data)
		{
			if (data == null || data.isTransactionAborted())
			{
				return false;
			}
			TransactionCollectStatus status = data.getTransactionCollectionStatus();
			if (status == null || status.getStopTracingFlag())
			{
				return false;
			}
			return status.getDoTraceFlag() || status.anyPendingTailFilters() || status.isSampled() || !fElapsedTimeThresholds.isEmpty();
		}

		/// <summary>
		/// At a transaction's start, gives it a collect status holding the session filters, and runs
		/// their head part; then records the call's start instance while a trace may be wanted.
		/// </summary>
		protected internal override bool conditionalStartTransactionInstanceCreate(ITransactionInstanceProvider instanceProvider, IStackElement data, ITransactionElement element, int tracerIndex, bool onStartTransaction, bool doTrySampling)
		{
			if (onStartTransaction)
			{
				TransactionCollectStatus status = FilterController.updateTransactionCollectStatus(data, false, false, 0);
				FilterController.prepareFiltersForTransaction(status, fAgent);
				if (FilterController.optimisticFilterExecute(FilterEncodeHelper.sCatchAllFilterBit, status, data, fAgent))
				{
					status.setDoTraceFlag(true);
				}
			}
			if (!shouldTraceTransactionInstances(data))
			{
				return false;
			}
			instanceProvider.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, element);
			return true;
		}

		/// <summary>Records the call's end instance while a trace may be wanted.</summary>
		protected internal override void conditionalEndTransactionInstanceCreate(ITransactionInstanceProvider instanceProvider, IStackElement data, ITransactionElement element, int tracerIndex)
		{
			if (shouldTraceTransactionInstances(data))
			{
				instanceProvider.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, element);
			}
		}

		/// <summary>Adds the elapsed-time thresholds that start auto tracing; true when any was new or changed.</summary>
		public virtual bool setElapsedTimeAutoTracingThresholds(AgentMetricThresholdTriggerExt[] triggers)
		{
			bool changed = false;
			for (int i = 0; i < triggers.Length; i++)
			{
				AgentMetricThresholdTriggerExt previous = (AgentMetricThresholdTriggerExt) fElapsedTimeThresholds.put(triggers[i].getMetricKey(), triggers[i]);
				changed |= previous == null || previous.getElapsedTimeThreshold() != triggers[i].getElapsedTimeThreshold();
			}
			return changed;
		}

		/// <summary>Removes those thresholds; true when each of them was set.</summary>
		public virtual bool clearElapsedTimeAutoTracingThresholds(AgentMetricThresholdTriggerExt[] triggers)
		{
			bool allRemoved = true;
			for (int i = 0; i < triggers.Length; i++)
			{
				allRemoved &= fElapsedTimeThresholds.remove(triggers[i].getMetricKey()) != null;
			}
			return allRemoved;
		}

		public virtual void clearAllElapsedTimeAutoTracingThresholds()
		{
			fElapsedTimeThresholds.clear();
		}

		/// <summary>Writes the metrics of a sent timeslice to the log, when the structure's debug metrics are on.</summary>
		public virtual void DumpMetrics(AgentMetricData[] bindings)
		{
			IAgent agent = fAgent;
			if (!fDebugMetricProperty.value_Renamed || agent == null || bindings == null)
			{
				return;
			}
			IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
			for (int i = 0; i < bindings.Length; i++)
			{
				feedback.debug(kMelsabexHarvestingModule, "Sent " + bindings[i]);
			}
		}

		/// <summary>Each timeslice: merges the repositories into the accumulators, then cleans them up.</summary>
		private sealed class HarvestBehavior : com.melsabex.util.heartbeat.ITimestampedRunnable
		{
			private readonly MelsabexTransactionStructure fStructure;

			internal HarvestBehavior(MelsabexTransactionStructure structure)
			{
				fStructure = structure;
			}

			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				IAgent agent = fStructure.fAgent;
				MelsabexAggregateMetricsHarvester harvester = fStructure.fHarvester;
				if (agent == null || harvester == null)
				{
					return;
				}
				harvester.doCleanup(agent);
			}
		}

		/// <summary>A switch read by the harvester on every cycle.</summary>
		public sealed class Setting
		{
			public volatile bool value_Renamed;

			public Setting(bool initialValue)
			{
				value_Renamed = initialValue;
			}
		}

		/// <summary>Makes the "Root" element the tree hangs below.</summary>
		private sealed class RootProvider : ITransactionElementProvider
		{
			public ITransactionElement getElement(object key, ITransactionElement parent)
			{
				return new AMixedTransactionElement(parent, false);
			}

			public ITransactionElement getElementOnStartTrace(object key, int tracerIndex, IStackElement data, ITransactionElement parent)
			{
				return getElement(key, parent);
			}

			public ITransactionElement getElementOnEndTrace(object key, int tracerIndex, IStackElement data, ITransactionElement parent)
			{
				return getElement(key, parent);
			}
		}

		/// <summary>Ages out every child it is offered.</summary>
		private sealed class AllChildrenEditor : AAgingChildrenEditor
		{
			public AllChildrenEditor(IModuleFeedbackChannel feedback) : base(feedback)
			{
			}

			protected override bool meetsAgingCriterion(ITransactionElement element, object key)
			{
				return true;
			}
		}
	}
}
