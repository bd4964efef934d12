/*
 * Per-thread stack of components whose entry objects are preallocated and reused, with nextIndex
 * as the current depth. Each push and pop notifies the features built from the factory list, and
 * the first push onto an empty stack resets those features. makeAndSendSnapshot turns the live
 * entries, plus an optional just-popped entry, into a chain of nested component records with the
 * bottom entry as root, and hands that chain to the event receiver. Public methods take the
 * private lock object, while push relies on callers already holding it. Boundary, map and backend
 * members do nothing or return fixed values.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.clock;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.blamestackfeature
{
	public class BlameStackFeatureBlameStack : IBlameStack
	{
		private static readonly TransactionComponentData[] NoComponentDataArray = new TransactionComponentData[0];

		/// <summary>
		/// Slots below nextIndex are live; slots at or above it wait for reuse.
		/// </summary>
		private BlameStackFeatureStackEntry[] stackEntries;
		private int nextIndex;
		protected internal IBlameStackFeature[] features;
		protected internal int featuresSize;
		/// <summary>
		/// Weak reference to the constructing thread, so the stack does not keep a finished thread
		/// alive; the thread's name and group go into snapshots.
		/// </summary>
		private WeakReferenceGlue thread;
		private IEventReceiver eventReceiver;

		public BlameStackFeatureBlameStack(ListGlue featureFactories) : this(featureFactories, AgentEventReceiver.INSTANCE)
		{
		}

		public BlameStackFeatureBlameStack(ListGlue featureFactories, IEventReceiver eventReceiver)
		{
			this.eventReceiver = eventReceiver;
			// One feature per factory, each given this stack; featuresSize ends up equal to the
			// factory count.
			features = new IBlameStackFeature[featureFactories.size()];
			IteratorGlue it = featureFactories.iterator();
			while (it.hasNext())
			{
				IBlameStackFeatureFactory factory = (IBlameStackFeatureFactory)it.next();
				features[featuresSize++] = factory.newFeature(this);
			}
			// Starts with ten slots; the push path doubles the array when it is full.
			stackEntries = new BlameStackFeatureStackEntry[10];
			for (int i = 0; i < stackEntries.Length; i++)
			{
				stackEntries[i] = new BlameStackFeatureStackEntry();
			}
			nextIndex = 0;
			thread = new WeakReferenceGlue(ThreadGlue.currentThread());
		}

		/// <summary>
		/// Re-entering this lock is allowed, for example isEmpty called from inside push, because
		/// Monitor locks are reentrant.
		/// </summary>
		private System.Object lock_Renamed = new System.Object();

		public virtual System.Object getLock()
		{
			return lock_Renamed;
		}

		public virtual void IBlameStack_addComponent(string component)
		{
			lock (getLock())
			{
				push(component);
			}
		}

		public virtual void IBlameStack_addComponent(string component, string paramName, string paramValue)
		{
			lock (getLock())
			{
				BlameStackFeatureStackEntry entry = push(component);
				entry.decorate(paramName, paramValue);
			}
		}

		public virtual void IBlameStack_addComponent(string component, IComponentParameterCallback callback)
		{
			lock (getLock())
			{
				BlameStackFeatureStackEntry entry = push(component);
				entry.decorate(callback);
			}
		}

		/// <summary>
		/// Adds the parameter to the top entry; nothing happens on an empty stack.
		/// </summary>
		public virtual void IBlameStack_addExtraParameter(string paramName, string paramValue)
		{
			lock (getLock())
			{
				BlameStackFeatureStackEntry entry = peek();
				if (entry == null)
				{
					return;
				}
				entry.decorate(paramName, paramValue);
			}
		}

		protected internal virtual BlameStackFeatureStackEntry peek()
		{
			if (nextIndex == 0)
			{
				return null;
			}
			return stackEntries[nextIndex - 1];
		}

		/// <summary>
		/// The component name is not checked; whatever entry is on top gets popped.
		/// </summary>
		public virtual void IBlameStack_removeComponent(string component)
		{
			lock (getLock())
			{
				pop();
			}
		}

		/// <summary>
		/// Callers hold the lock. Features see the popped entry and the new top (null once the
		/// stack is empty) before the slot is reset, so they can still read its component and start
		/// time.
		/// </summary>
		protected internal virtual void pop()
		{
			if (!IBlameStack_isEmpty())
			{
				nextIndex--;
			}
			if (nextIndex < 0)
			{
				AgentShim.handleError("nextIndex < 0 on thread " + ThreadGlue.currentThread().getName(), null);
				IBlameStack_tearDown();
				return;
			}
			BlameStackFeatureStackEntry poppedEntry = stackEntries[nextIndex];
			BlameStackFeatureStackEntry stackTopEntry;
			if (IBlameStack_isEmpty())
			{
				stackTopEntry = null;
			}
			else
			{
				stackTopEntry = stackEntries[nextIndex - 1];
			}
			for (int i = 0; i < featuresSize; i++)
			{
				IBlameStackFeature feature = features[i];
				feature.onAfterPop(poppedEntry, stackTopEntry);
			}
			stackEntries[nextIndex].reset();
		}

		public virtual BlameStackSnapshot IBlameStack_getSnapshot(string component)
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		public override string ToString()
		{
			System.Object[] a = stackEntries;
			// Lists only the live slots below nextIndex.
			return SupportClass.CollectionToString(ArraysGlue.asList(a).subList(0, nextIndex));
		}

		public virtual bool IBlameStack_isEmpty()
		{
			lock (getLock())
			{
				return nextIndex == 0;
			}
		}

		/// <summary>
		/// Depth goes back to zero, but the slots are not reset here; each one is re-initialized on
		/// its next push.
		/// </summary>
		public virtual void IBlameStack_tearDown()
		{
			lock (getLock())
			{
				if (features != null)
				{
					for (int i = 0; i < featuresSize; i++)
					{
						IBlameStackFeature feature = features[i];
						feature.tearDown();
					}
				}
				nextIndex = 0;
			}
		}

		public virtual void setEndBoundary(string component)
		{
		}

		public virtual void setFrontBoundary(string component)
		{
		}

		public virtual bool hasFrontBoundary()
		{
			return false;
		}

		public virtual bool noteBoundaryError()
		{
			return false;
		}

		/// <summary>
		/// Example with entries A, B, C and popped entry P: P's record is built without parameters,
		/// C wraps P, B wraps C, and A (slot 0) wraps B and gets the thread and header parameters;
		/// A is then sent. With an empty stack, P itself gets the parameters and is sent. Nothing
		/// is sent if the stack is empty and nothing was popped, or if the thread is gone or has no
		/// group.
		/// </summary>
		public virtual void makeAndSendSnapshot(BlameStackFeatureStackEntry poppedEntry, MapGlue headerParams)
		{
			if (IBlameStack_isEmpty() && poppedEntry == null)
			{
				return;
			}
			if (thread == null || (thread != null && (thread.getTarget() == null || ((ThreadGlue)thread.getTarget()).getThreadGroup() == null)))
			{
				return;
			}
			// A copy is needed because createComponentEventData adds parameters into the map it is
			// given; copying leaves headerParams unchanged.
			HashMapGlue params_Renamed = new HashMapGlue(headerParams);
			string limitedThreadName = InvocationData.limitSize(((ThreadGlue)thread.getTarget()).getName());
			if (limitedThreadName != null)
			{
				params_Renamed.put("Thread Name", limitedThreadName);
			}
			string limitedThreadGroupName = InvocationData.limitSize(((ThreadGlue)thread.getTarget()).getThreadGroup().getName());
			if (limitedThreadGroupName != null)
			{
				params_Renamed.put("Thread Group Name", limitedThreadGroupName);
			}
			long now = MasterClock.currentTimeMillis();
			TransactionComponentData[] children = NoComponentDataArray;
			TransactionComponentData earliest = null;
			lock (getLock())
			{
				if (poppedEntry != null)
				{
					TransactionComponentData event_Renamed;
					if (nextIndex == 0)
					{
						// give this snapshot the credit for the parameters
						event_Renamed = poppedEntry.createComponentEventData(now, params_Renamed, children);
					}
					else
					{
						event_Renamed = poppedEntry.createComponentEventData(now, null, children);
					}
					children = new TransactionComponentData[] { event_Renamed };
					earliest = event_Renamed;
				}
				// Builds from the top down toward slot 1, each record wrapping the previous one as
				// its only child.
				for (int i = nextIndex - 1; i > 0; i--)
				{
					// do not include the earliest BlameStackEntry, it is created below
					BlameStackFeatureStackEntry entry = stackEntries[i];
					TransactionComponentData event_Renamed = entry.createComponentEventData(now, null, children);
					children = new TransactionComponentData[] { event_Renamed };
				}
				if (nextIndex != 0)
				{
					earliest = getEarliestStackEntry().createComponentEventData(now, params_Renamed, children);
				}
			}
			if (earliest != null)
			{
				eventReceiver.receiveSnapshot(earliest);
			}
		}

		private BlameStackFeatureStackEntry getEarliestStackEntry()
		{
			return stackEntries[0];
		}

		/// <summary>
		/// Name of the bottom entry, slot 0.
		/// </summary>
		public virtual string getHeadComponentName()
		{
			return getEarliestStackEntry().getComponent();
		}

		protected internal virtual BlameStackFeatureStackEntry push(string component)
		{
			// Asserts that the caller holds the lock, since depth and slots change together.
			Assertion.melsabexAssert(System.Threading.Monitor.IsEntered(getLock()));
			BlameStackFeatureStackEntry entry = newStackEntryResizingIfNecessary(component);
			// Checked before nextIndex rises, so it is true exactly for a push onto an empty
			// stack.
			bool first = IBlameStack_isEmpty();
			for (int i = 0; i < featuresSize; i++)
			{
				IBlameStackFeature feature = features[i];
				if (first)
				{
					feature.reset();
				}
				feature.onBeforePush(entry);
			}
			nextIndex++;
			return entry;
		}

		/// <summary>
		/// When the array is full, for example with 10 live slots, it doubles to 20: the live slots
		/// are copied and slots 10 to 19 get new entries. The slot at nextIndex is then initialized
		/// with the component and the current time.
		/// </summary>
		private BlameStackFeatureStackEntry newStackEntryResizingIfNecessary(string component)
		{
			BlameStackFeatureStackEntry entry;
			if (nextIndex == stackEntries.Length)
			{
				BlameStackFeatureStackEntry[] newStackEntries = new BlameStackFeatureStackEntry[stackEntries.Length * 2];
				System.Array.Copy(stackEntries, 0, newStackEntries, 0, stackEntries.Length);
				for (int i = nextIndex; i < newStackEntries.Length; i++)
				{
					newStackEntries[i] = new BlameStackFeatureStackEntry();
				}
				stackEntries = newStackEntries;
			}
			entry = stackEntries[nextIndex];
			entry.init(component);
			return entry;
		}

		/// <summary>
		/// Zero-based index of the top entry: 0 with one entry, -1 when the stack is empty.
		/// </summary>
		protected internal virtual int getStackDepth()
		{
			lock (getLock())
			{
				return nextIndex - 1;
			}
		}

		public virtual string getBoundaryComponent()
		{
			return null;
		}

		public virtual void dump()
		{
			lock (getLock())
			{
				try
				{
					if (thread != null && thread.getTarget() != null)
					{
						AgentShim.getAgent().IAgent_getModuleFeedback().debug("Dumping stack for " + ((ThreadGlue)thread.getTarget()).getName());
					}
					for (int i = nextIndex - 1; i >= 0; i--)
					{
						stackEntries[i].dump();
					}
				}
				catch (AgentNotAvailableException e)
				{
					AgentShim.handleError("The unthinkable has happened", e);
				}
			}
		}

		public virtual string[] getDefaultBackendData()
		{
			return null;
		}

		public virtual void setDefaultBackendComponent(string componentToReplace, string backendComponent)
		{
		}

		public virtual BlameStackSnapshot getDefaultBackendSnapshot()
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		protected internal virtual string getComponentAt(int i)
		{
			lock (getLock())
			{
				if (i >= 0 && i < nextIndex)
				{
					return stackEntries[i].getComponent();
				}
				return null;
			}
		}

		/// <summary>
		/// Decorates the bottom entry, which becomes the root record of a snapshot; ignored on an
		/// empty stack.
		/// </summary>
		public virtual void addRootParameter(string key, string value_Renamed)
		{
			lock (getLock())
			{
				if (!IBlameStack_isEmpty())
				{
					BlameStackFeatureStackEntry entry = stackEntries[0];
					if (entry != null)
					{
						entry.decorate(key, value_Renamed);
					}
				}
			}
		}

		public virtual void endBoundaryPopped(string component)
		{
		}

		public virtual void frontBoundaryPopped(string component)
		{
		}

		public virtual void addMapComponent(IStackType type, string component)
		{
		}

		public virtual void removeMapComponent(IStackType type, string component)
		{
		}

		public virtual bool getHeadFilteringStatus()
		{
			return false;
		}

		public virtual bool shouldCurrentTraceBePropagated()
		{
			return false;
		}

		public virtual void addMapComponent(IStackType type, string component, string paramName, string paramVal)
		{
		}

		public virtual void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed)
		{
		}

		public virtual void popMapComponent(IStackType stackType, string component)
		{
		}
	}
}
