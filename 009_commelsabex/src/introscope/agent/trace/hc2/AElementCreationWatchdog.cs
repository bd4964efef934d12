/*
 * Keeps the transaction structure from growing without bound. Before an element is added,
 * checkAddedElement estimates the size as the last full count plus the elements admitted since,
 * and compares it with a static level of 100000. When three times the estimate passes that level,
 * it queues one normal aging item, using fStartedForcedAging as a compare-and-set latch. It
 * refuses the element once the estimate itself passes the level. The queued item rechecks the
 * count, takes ownership through fStartedAging, ages from the root, and may queue an emergency
 * item that ages everything. Each item then stores a fresh total, which also resets the partial
 * counter.
 */
namespace com.melsabex.introscope.agent.trace.hc2
{

	using System;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using Module = com.melsabex.util.feedback.Module;
	using IGuaranteedCounter = com.melsabex.util.adt.IGuaranteedCounter;
	using IExecutableItem = com.melsabex.util.task.IExecutableItem;
	using AtomicReference = com.melsabex.dotnetglue.java.util.AtomicReference;
	using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;

	internal class AElementCreationWatchdog
	{
		private static readonly Module kModule;

		/// <summary>
		/// Static and volatile, so one threshold applies to every watchdog; the static constructor
		/// sets it.
		/// </summary>
		internal static volatile int kAbsoluteCreationAttentionLevel;

		/// <summary>
		/// Counts the elements admitted since the last full count; setTotalNumberOfNodesAsOfNow
		/// resets it.
		/// </summary>
		private IGuaranteedCounter countNodesPartial;
		/// <summary>
		/// The last full element count, written by the aging items after each pass.
		/// </summary>
		internal volatile int currentEstimateNumberofNodes;

		internal IAgent fAgent;
		internal MelsabexTransactionStructure fStructure;

		/// <summary>
		/// Holds the queued normal aging item, or null; while it is set, checkTransactionStructure
		/// queues nothing further.
		/// </summary>
		internal AtomicReference fStartedForcedAging = new AtomicReference();
		/// <summary>
		/// Holds the item that currently owns aging; only that item can clear it again.
		/// </summary>
		internal AtomicReference fStartedAging = new AtomicReference();

		public AElementCreationWatchdog(IAgent agent, MelsabexTransactionStructure structure)
		{
			countNodesPartial = agent.IAgent_getGuaranteedCounter();
			fAgent = agent;
			fStructure = structure;
		}

		/// <summary>
		/// With no agent, the counter below reports zero and never advances, so the estimate is
		/// currentEstimateNumberofNodes alone.
		/// </summary>
		public AElementCreationWatchdog()
		{
			fAgent = null;
			countNodesPartial = new AnonymousClassIGuaranteedCounter(this);
		}

		/// <summary>
		/// The counter advances only for admitted elements, so refused elements do not raise the
		/// estimate.
		/// </summary>
		public virtual bool checkAddedElement()
		{
			int nodesPartial = countNodesPartial.peek();
			bool result = checkTransactionStructure(nodesPartial);
			if (result)
			{
				countNodesPartial.next();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Worked example with level 100000: an estimate of 30000 gives 90000, which is not above
		/// it, so the element is admitted and nothing is queued. An estimate of 40000 gives 120000,
		/// so an aging item is queued if none is pending and the element is still admitted. An
		/// estimate of 100001 is refused.
		/// </summary>
		internal virtual bool checkTransactionStructure(int nodesPartial)
		{
			int estimateNodes = currentEstimateNumberofNodes + nodesPartial;
			if (!(estimateNodes * 3 > kAbsoluteCreationAttentionLevel))
			{
			}
			else if (!(fStartedForcedAging.get_Renamed() == null))
			{
			}
			else
			{
				IExecutableItem item = new ExecuteNormalAgingOnAbsoluteCreationLevelHit(this);
				// Among concurrent callers only the one whose compareAndSet wins enqueues its
				// item; the other items are dropped unused.
				if (fStartedForcedAging.compareAndSet(null, item))
				{
					fStructure.getTransactionStructureQueue().IExecutionQueue_addExecutableItem(item);
				}
				if (estimateNodes > kAbsoluteCreationAttentionLevel)
				{
					return false;
				}
			}
			if (estimateNodes > kAbsoluteCreationAttentionLevel)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public virtual void resetPartialCount()
		{
			countNodesPartial.reset();
		}

		public virtual void setTotalNumberOfNodesAsOfNow(int numberOfAliveElement)
		{
			currentEstimateNumberofNodes = numberOfAliveElement;
			resetPartialCount();
		}

		public virtual int getApproximateSize()
		{
			return currentEstimateNumberofNodes;
		}

		public virtual int getPartialNodesCreated()
		{
			return countNodesPartial.peek();
		}

		/// <summary>
		/// This succeeds only while no item owns aging; the argument then becomes the owner.
		/// </summary>
		public virtual bool setIsExecutingAging(object object_Renamed)
		{
			return fStartedAging.compareAndSet(null, object_Renamed);
		}

		public virtual bool isExecutingAging(object object_Renamed)
		{
			return fStartedAging.get_Renamed() == object_Renamed;
		}

		public virtual bool isAnyExecutingAging()
		{
			return fStartedAging.get_Renamed() != null;
		}

		/// <summary>
		/// This clears ownership only when the argument is the current owner, so one item cannot
		/// release another's hold.
		/// </summary>
		public virtual void unsetIsExecutingAging(object object_Renamed)
		{
			fStartedAging.compareAndSet(object_Renamed, null);
		}

		/// <summary>
		/// A counter used by the no-argument constructor; every query returns 0 or null and reset
		/// does nothing.
		/// </summary>
		private class AnonymousClassIGuaranteedCounter : IGuaranteedCounter
		{
			public AnonymousClassIGuaranteedCounter(AElementCreationWatchdog enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(AElementCreationWatchdog enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AElementCreationWatchdog enclosingInstance;
			public AElementCreationWatchdog Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			public virtual int next()
			{
				return 0;
			}

			public virtual void reset()
			{
			}

			public virtual IGuaranteedCounter getNewInstance()
			{
				return null;
			}

			public virtual int peek()
			{
				return 0;
			}

			public virtual int getAndSet(int i)
			{
				return 0;
			}

			public virtual int prev()
			{
				return 0;
			}
		}

		static AElementCreationWatchdog()
		{
			kAbsoluteCreationAttentionLevel = 100000;
			{
				kModule = new Module("AElementCreationWatchdog");
			}
		}
		/// <summary>
		/// Queued by checkTransactionStructure. shouldStillExecute recounts the structure and
		/// claims aging ownership. execute ages from the root with a verification editor, and when
		/// executeAging returns true it follows up with the emergency item.
		/// </summary>
		private sealed class ExecuteNormalAgingOnAbsoluteCreationLevelHit : IExecutableItem
		{
			public ExecuteNormalAgingOnAbsoluteCreationLevelHit(AElementCreationWatchdog enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(AElementCreationWatchdog enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AElementCreationWatchdog enclosingInstance;
			public AElementCreationWatchdog Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			/// <summary>
			/// Filled by shouldStillExecute and read by execute, so execute relies on that call
			/// having run first; index 0 is tested against the threshold, and index 1 is subtracted
			/// from the current time.
			/// </summary>
			internal long[] counters;

			public bool IExecutableItem_shouldStillExecute()
			{
				counters = Enclosing_Instance.fStructure.prepareTransactionStructureForAgingAndReturnCount();
				// Repeats the three-times test on a fresh count; if the structure has shrunk since
				// the item was queued, the item declines.
				if (counters[0] * 3 > AElementCreationWatchdog.kAbsoluteCreationAttentionLevel)
				{
					bool ret = Enclosing_Instance.setIsExecutingAging(this);
					if (!ret)
					{
						Enclosing_Instance.fAgent.IAgent_getModuleFeedback().debug(MelsabexTransactionStructure.kMelsabexHarvestingModule, "Executing aging on absolute creation of transaction nodes attention level reached not performed because " + Enclosing_Instance.fStartedAging.get_Renamed()?.ToString() + " is already aging");
					}
					return ret;
				}
				return false;
			}

			public void IExecutableItem_executionAborted()
			{
				Enclosing_Instance.fStartedForcedAging.set_Renamed(null);
			}

			public void IExecutableItem_execute()
			{
				IExecutableItem newItem = null;
				try
				{
					long currentTime = SystemGlue.currentTimeMillis();
					long timeElapsedSinceIterator = currentTime - counters[1];
					VerifyAgingChildrenEditor editor = new VerifyAgingChildrenEditor(Enclosing_Instance.fAgent.IAgent_getModuleFeedback(), currentTime, timeElapsedSinceIterator, 0);
					Enclosing_Instance.fAgent.IAgent_getModuleFeedback().debug(MelsabexTransactionStructure.kMelsabexHarvestingModule, "Executing aging on absolute creation of transaction nodes attention level reached");
					if (Enclosing_Instance.fStructure.executeAging(Enclosing_Instance.fStructure.getRoot(), editor))
					{

						newItem = new ExecuteEmergencyAgingOnAbsoluteCreationLevelHit(enclosingInstance);
					}
					int sizeTotal = MelsabexTransactionStructure.countElements();
					Enclosing_Instance.setTotalNumberOfNodesAsOfNow(sizeTotal);
				}
				finally
				{
					// The latch and the ownership are released even if aging throws. The emergency
					// item is queued only after ownership is released, so it can claim ownership
					// for itself.
					Enclosing_Instance.fStartedForcedAging.set_Renamed(null);
					Enclosing_Instance.unsetIsExecutingAging(this);
					if (newItem != null)
					{
						try
						{
							// An exception from enqueueing is ignored, so it cannot replace an
							// exception already leaving the try block.
							Enclosing_Instance.fStructure.getTransactionStructureQueue().IExecutionQueue_addExecutableItem(newItem);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Queued after a normal pass whose executeAging returned true. It claims aging ownership,
		/// ages every element at once and stores the new total.
		/// </summary>
		private sealed class ExecuteEmergencyAgingOnAbsoluteCreationLevelHit : IExecutableItem
		{
			public ExecuteEmergencyAgingOnAbsoluteCreationLevelHit(AElementCreationWatchdog enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(AElementCreationWatchdog enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AElementCreationWatchdog enclosingInstance;
			public AElementCreationWatchdog Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			internal long[] counters;

			public bool IExecutableItem_shouldStillExecute()
			{
				bool result = Enclosing_Instance.setIsExecutingAging(this);
				if (!result)
				{
					Enclosing_Instance.fAgent.IAgent_getModuleFeedback().debug(MelsabexTransactionStructure.kMelsabexHarvestingModule, "Executing emergency aging on absolute creation of transaction nodes attention level reached not performed because " + Enclosing_Instance.fStartedAging.get_Renamed()?.ToString() + " is already aging");
				}

				return result;
			}

			public void IExecutableItem_executionAborted()
			{
				Enclosing_Instance.fStartedForcedAging.set_Renamed(null);
			}

			public void IExecutableItem_execute()
			{
				try
				{
					long currentTime = SystemGlue.currentTimeMillis();
					Enclosing_Instance.fAgent.IAgent_getModuleFeedback().debug(MelsabexTransactionStructure.kMelsabexHarvestingModule, "Executing Emergency aging on absolute creation of transaction nodes attention level reached");
					Enclosing_Instance.fStructure.ageAllImmediately();
					int sizeTotal = MelsabexTransactionStructure.countElements();
					Enclosing_Instance.setTotalNumberOfNodesAsOfNow(sizeTotal);
				}
				finally
				{
					// Ownership is released even if ageAllImmediately throws.
					Enclosing_Instance.unsetIsExecutingAging(this);
				}
			}
		}
	}

}
