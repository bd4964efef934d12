using System;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.blame;
using ConcurrentHashMap = com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap;

namespace com.melsabex.introscope.agent.blame
{
	/// <summary>
	/// The per-thread stack of the traced calls of the current transaction, outside old mode.
	/// The tracers push a call when they submit it to the transaction structure and pop it when
	/// they submit its end; the call that opened the transaction tears the stack down when it ends,
	/// which also starts a new TransactionCache for the thread's next transaction (a first push
	/// onto an empty stack does the same if a used cache was left behind).
	/// <para>
	/// push answers where the call goes: StartTransactionStackElement.kInstance when the stack was
	/// empty (the call opens a transaction), AbortedStackElement.kInstance while the transaction is
	/// aborted, otherwise the call below it, whose cursor is the parent of the new element.
	/// </para>
	/// <para>
	/// An instance is the thread's blame stack as the ComponentTracer sees it: components are
	/// recorded by the tracers through push and pop, so adding and removing components does
	/// nothing; extra, root and boundary information goes to the current call and transaction.
	/// </para>
	/// </summary>
	public class VirtualStack : IBlameStack
	{
		private static readonly ThreadLocalGlue sThreadStack = new ThreadStackThreadLocal();

		private readonly IAgent fAgent;

		public VirtualStack(IAgent agent)
		{
			fAgent = agent;
		}

		//--
		// The thread's stack
		//--

		private static ThreadStack getThreadStack()
		{
			return (ThreadStack) sThreadStack.getValue();
		}

		/// <summary>
		/// Pushes the call; see the class comment for the answer. Null when there is no call.
		/// </summary>
		public static IStackElement push(InvocationData data)
		{
			if (data == null)
			{
				return null;
			}
			ThreadStack threadStack = getThreadStack();
			IStackElement below = threadStack.peek();
			if (below == null && threadStack.fCache.hasStarted())
			{
				// the previous transaction of the thread ended without tearDown
				threadStack.fCache = new TransactionCache();
			}
			threadStack.fElements.Add(data);
			if (threadStack.fCache.isTransactionAborted())
			{
				return AbortedStackElement.kInstance;
			}
			if (below == null)
			{
				return StartTransactionStackElement.kInstance;
			}
			return below;
		}

		/// <summary>
		/// Pops the call, and with it any call above it that never ended. A call that is not on
		/// the stack changes nothing.
		/// </summary>
		public static void pop(InvocationData data)
		{
			List<IStackElement> elements = getThreadStack().fElements;
			int index = elements.LastIndexOf(data);
			if (index >= 0)
			{
				elements.RemoveRange(index, elements.Count - index);
			}
		}

		/// <summary>
		/// The call on top of the thread's stack, or null when the thread is in no transaction.
		/// </summary>
		public static IStackElement peek()
		{
			return getThreadStack().peek();
		}

		/// <summary>
		/// Ends the thread's transaction: empties the stack and starts a new transaction cache.
		/// </summary>
		public static void tearDown()
		{
			ThreadStack threadStack = getThreadStack();
			threadStack.fElements.Clear();
			threadStack.fCache = new TransactionCache();
		}

		/// <summary>
		/// No call pushed before the transaction's end is recorded any more.
		/// </summary>
		public static void abortTransaction()
		{
			getThreadStack().fCache.abortTransaction();
		}

		/// <summary>
		/// The cache of the thread's current transaction (never null).
		/// </summary>
		public static TransactionCache getTransactionCache()
		{
			return getThreadStack().fCache;
		}

		public static TransactionCollectStatus getTransactionCollectStatus()
		{
			return getTransactionCache().getTransactionCollectionStatus();
		}

		/// <summary>
		/// Notes the async state machine frontend that the thread runs for.
		/// </summary>
		public static void setAsyncFrontend(string componentName)
		{
			getTransactionCache().fAsyncFrontend = componentName;
		}

		public static void clearAsyncFrontend()
		{
			getTransactionCache().fAsyncFrontend = null;
		}

		/// <summary>
		/// Adds the transaction's root parameters (see addRootParameter) to the parameters of a
		/// call, without replacing what the call has already set.
		/// </summary>
		public static void addParameterCallbacks(MapGlue parameters, IStackElement data)
		{
			if (parameters == null)
			{
				return;
			}
			HashMapGlue rootParameters = getTransactionCache().fRootParameters;
			if (rootParameters == null)
			{
				return;
			}
			IteratorGlue entries = rootParameters.entrySet().iterator();
			while (entries.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) entries.next();
				if (!parameters.containsKey(entry.getKey()))
				{
					parameters.put(entry.getKey(), entry.getValue());
				}
			}
		}

		//--
		// The App Map stack: the calls of the App Map marker tracers, in their own stack
		//--

		/// <summary>
		/// Pushes a call of an App Map marker tracer.
		/// </summary>
		public static void pushAppMap(object markerTracer, InvocationData data)
		{
			getThreadStack().fAppMapElements.Add(data);
		}

		/// <summary>
		/// Pops the call, and any App Map call above it that never ended.
		/// </summary>
		public static void popAppMap(InvocationData data)
		{
			List<InvocationData> elements = getThreadStack().fAppMapElements;
			int index = elements.LastIndexOf(data);
			if (index >= 0)
			{
				elements.RemoveRange(index, elements.Count - index);
			}
		}

		/// <summary>
		/// The innermost App Map call of the thread, or null.
		/// </summary>
		public static InvocationData peekAppMap()
		{
			List<InvocationData> elements = getThreadStack().fAppMapElements;
			return elements.Count == 0 ? null : elements[elements.Count - 1];
		}

		//--
		// IBlameStack
		//--

		public virtual void IBlameStack_addComponent(string component)
		{
		}

		public virtual void IBlameStack_addComponent(string component, string paramName, string paramValue)
		{
		}

		public virtual void IBlameStack_addComponent(string component, IComponentParameterCallback callback)
		{
		}

		public virtual void IBlameStack_removeComponent(string component)
		{
		}

		/// <summary>
		/// Adds the parameter to the call on top of the stack.
		/// </summary>
		public virtual void IBlameStack_addExtraParameter(string paramName, string paramValue)
		{
			IBlameStack_addExtraParameter(paramName, paramValue, peek());
		}

		/// <summary>
		/// Adds the parameter to the given call; nothing happens without one.
		/// </summary>
		public virtual void IBlameStack_addExtraParameter(string paramName, string paramValue, IStackElement element)
		{
			if (element != null)
			{
				element.setParameterCallback(new ExtraParameterCallback(paramName, paramValue));
			}
		}

		/// <summary>
		/// Blame stack snapshots belong to old mode; the transaction structure records the calls here.
		/// </summary>
		public virtual BlameStackSnapshot IBlameStack_getSnapshot(string component)
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		public virtual bool IBlameStack_isEmpty()
		{
			return peek() == null;
		}

		/// <summary>
		/// Nothing to do: the call that opened the transaction tears the stack down (tearDown).
		/// </summary>
		public virtual void IBlameStack_tearDown()
		{
		}

		public virtual void setEndBoundary(string component)
		{
			getTransactionCache().setEndBoundary(component);
		}

		public virtual void setFrontBoundary(string component)
		{
			getTransactionCache().setFrontBoundary(component);
		}

		/// <summary>
		/// Only while a call is on the stack: classic tracers push nothing here, so the frontend
		/// they set is answered for by the other blame stacks, which drop it when it is popped.
		/// </summary>
		public virtual bool hasFrontBoundary()
		{
			return peek() != null && getTransactionCache().getFrontend() != null;
		}

		public virtual void endBoundaryPopped(string component)
		{
			getTransactionCache().unsetEndBoundary(component);
		}

		public virtual void frontBoundaryPopped(string component)
		{
			getTransactionCache().unsetFrontBoundary(component);
		}

		public virtual void addMapComponent(IStackType type, string component)
		{
		}

		public virtual void addMapComponent(IStackType type, string component, string paramName, string paramVal)
		{
		}

		public virtual void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed)
		{
		}

		public virtual void removeMapComponent(IStackType type, string component)
		{
		}

		public virtual void popMapComponent(IStackType stackType, string component)
		{
		}

		/// <summary>
		/// Counts an error of the transaction when it has a front boundary; true when counted.
		/// </summary>
		public virtual bool noteBoundaryError()
		{
			TransactionCache cache = getTransactionCache();
			if (cache.getFrontend() == null)
			{
				return false;
			}
			cache.incrementErrorMetric();
			return true;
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

		/// <summary>
		/// A parameter of the whole transaction, added to its calls (see addParameterCallbacks).
		/// </summary>
		public virtual void addRootParameter(string key, string value_Renamed)
		{
			TransactionCache cache = getTransactionCache();
			if (cache.fRootParameters == null)
			{
				cache.fRootParameters = new HashMapGlue();
			}
			cache.fRootParameters.put(key, value_Renamed);
		}

		public virtual bool getHeadFilteringStatus()
		{
			return FilterController.isCurrentTransactionMarkedForCollection();
		}

		public virtual bool shouldCurrentTraceBePropagated()
		{
			return FilterController.shouldCurrentTraceBePropagated();
		}

		public override string ToString()
		{
			return "VirtualStack" + getThreadStack().fElements.Count;
		}

		//--
		// Nested types
		//--

		/// <summary>
		/// The stack keeps the InvocationData of the calls themselves; these name the kinds of
		/// other elements a stack walk may meet: a stand-in for a call (VirtualElement) and a
		/// placeholder that stands for no call (DummyVirtualElement).
		/// </summary>
		public abstract class VirtualElement
		{
		}

		public abstract class DummyVirtualElement : VirtualElement
		{
		}

		private class ThreadStack
		{
			internal readonly List<IStackElement> fElements = new List<IStackElement>();
			internal readonly List<InvocationData> fAppMapElements = new List<InvocationData>();
			internal TransactionCache fCache = new TransactionCache();

			internal IStackElement peek()
			{
				return fElements.Count == 0 ? null : fElements[fElements.Count - 1];
			}
		}

		private class ThreadStackThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new ThreadStack();
			}
		}

		private class ExtraParameterCallback : IInvocationDataParameterCallback
		{
			private readonly string fName;
			private readonly string fValue;

			internal ExtraParameterCallback(string name, string value)
			{
				fName = name;
				fValue = value;
			}

			public virtual void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
			{
				parameters.put(fName, fValue);
			}

			public override bool Equals(object obj)
			{
				ExtraParameterCallback other = obj as ExtraParameterCallback;
				return other != null && other.fName == fName && other.fValue == fValue;
			}

			public override int GetHashCode()
			{
				return (fName == null ? 0 : fName.GetHashCode()) ^ (fValue == null ? 0 : fValue.GetHashCode());
			}
		}

		/// <summary>
		/// What one thread keeps for its current transaction: the collection status and filters,
		/// the start element, the instance list, the stall point, errors seen, boundaries, a free
		/// cache, the business transaction, and the correlation ids the async tracers hand on.
		/// </summary>
		public class TransactionCache : ITransactionCache
		{
			/// <summary>
			/// Set once a tracer of the transaction has looked for a lazily named App Map owner.
			/// </summary>
			public bool fHasAlreadyCheckedAppMapLazyName;

			internal string fAsyncFrontend;
			internal HashMapGlue fRootParameters;

			private readonly ListGlue fTransactionInstanceList = new ArrayListGlue();
			private readonly HashMapGlue fCache = new HashMapGlue();
			private readonly HashSetGlue fErrorsSeen = new HashSetGlue();
			private readonly IStallPoint fStallPoint = new StallPoint();
			private readonly int fThreadHashCode = ThreadGlue.currentThread().GetHashCode();
			private readonly InvocationData.InvocationDataThreadLocal fInvocationDataThreadLocal = new InvocationData.InvocationDataThreadLocal();
			private readonly ArrayListGlue fLateCorrelationElements = new ArrayListGlue();
			private bool fAborted;
			private bool fCorrelationIdWasInvoked;
			private TransactionCollectStatus fCollectStatus;
			private ITransactionElement fStartTransactionElement;
			private MapEntryGlue[] fPendingFilterArray;
			private object[] fPendingFilterStatusArray;
			private ITransactionTraceFilter[] fTailFilterArray;
			private string fFrontend;
			private string fBackend;
			private int fErrorCount;
			private bool fDownstreamServletTracingDisabled;
			private IBizTrx fBizTrx;
			private MapGlue fProfileSessions;
			private ConcurrentHashMap fZeroSIMethodCountMap;
			private string fFrontendTxnTraceId;
			private string fCallerTxnTraceId;
			private string fCallerTimestamp;

			/// <summary>
			/// The key under which a call registered with addStackElementForNotificationOnCrossCorrelation
			/// gets the correlation key seen later in its transaction.
			/// </summary>
			public const string kLateCrossCorrelationKey = "LateCrossCorrelationKey";

			internal virtual void abortTransaction()
			{
				fAborted = true;
			}

			/// <summary>
			/// Whether a transaction has already used this cache (it has a start element or was aborted).
			/// </summary>
			internal virtual bool hasStarted()
			{
				return fStartTransactionElement != null || fAborted;
			}

			public virtual bool isTransactionAborted()
			{
				return fAborted;
			}

			public virtual ListGlue getTransactionInstanceList()
			{
				return fTransactionInstanceList;
			}

			public virtual object putInCache(object key, object value_Renamed)
			{
				return fCache.put(key, value_Renamed);
			}

			public virtual object getFromCache(object key)
			{
				return fCache.getValue(key);
			}

			public virtual TransactionCollectStatus getTransactionCollectionStatus()
			{
				return fCollectStatus;
			}

			/// <summary>
			/// The status also learns of this cache, where it keeps its pending filters.
			/// </summary>
			public virtual void setTransactionCollectStatus(TransactionCollectStatus tcs)
			{
				fCollectStatus = tcs;
				if (tcs != null)
				{
					tcs.setTransactionCache(this);
				}
			}

			/// <summary>
			/// Sets the status's head filter trigger; without a status there is nothing to set.
			/// </summary>
			public virtual void setfTriggerHeadFilterPass(bool triggerHeadFilterPass)
			{
				if (fCollectStatus != null)
				{
					fCollectStatus.fTriggerHeadFilterPass = triggerHeadFilterPass;
				}
			}

			public virtual ITransactionElement getStartTransactionElement()
			{
				return fStartTransactionElement;
			}

			public virtual void setStartTransactionElement(ITransactionElement element)
			{
				fStartTransactionElement = element;
			}

			public virtual MapEntryGlue[] getPendingFilterArray()
			{
				return fPendingFilterArray;
			}

			public virtual object[] getPendingFilterStatusArray()
			{
				return fPendingFilterStatusArray;
			}

			public virtual void setPendingFilterArray(MapEntryGlue[] pendingFilterArray, object[] pendingFilterStatusArray)
			{
				fPendingFilterArray = pendingFilterArray;
				fPendingFilterStatusArray = pendingFilterStatusArray;
			}

			public virtual ITransactionTraceFilter[] getfTailFilterArray()
			{
				return fTailFilterArray;
			}

			public virtual void setfTailFilterArray(ITransactionTraceFilter[] fTailFilterArray)
			{
				this.fTailFilterArray = fTailFilterArray;
			}

			public virtual IStallPoint getStallPoint()
			{
				return fStallPoint;
			}

			public virtual int getThreadHashCode()
			{
				return fThreadHashCode;
			}

			public virtual HashSetGlue getErrorsSeenInThisTxn()
			{
				return fErrorsSeen;
			}

			/// <summary>
			/// The first frontend of the transaction is its front boundary.
			/// </summary>
			public virtual void setFrontBoundary(string frontend)
			{
				if (fFrontend == null)
				{
					fFrontend = frontend;
				}
			}

			public virtual string getFrontend()
			{
				return fFrontend;
			}

			public virtual string getBackend()
			{
				return fBackend;
			}

			/// <summary>
			/// The first backend entered is the end boundary until it is left.
			/// </summary>
			public virtual void setEndBoundary(string backend)
			{
				if (fBackend == null)
				{
					fBackend = backend;
				}
			}

			public virtual void unsetFrontBoundary(string frontend)
			{
				if (fFrontend != null && fFrontend.Equals(frontend))
				{
					fFrontend = null;
				}
			}

			public virtual void unsetEndBoundary(string backend)
			{
				if (fBackend != null && fBackend.Equals(backend))
				{
					fBackend = null;
				}
			}

			/// <summary>
			/// True while the transaction is inside a backend call.
			/// </summary>
			public virtual bool isInBackend()
			{
				return fBackend != null;
			}

			public virtual void incrementErrorMetric()
			{
				fErrorCount++;
			}

			public virtual InvocationData.InvocationDataThreadLocal getInvocationDataThreadLocal()
			{
				return fInvocationDataThreadLocal;
			}

			/// <summary>
			/// Gives the key to every call registered for late notification, and notes that a
			/// correlation id was seen.
			/// </summary>
			public virtual void notifyStackElementOfNewCrossCorrelation(object key)
			{
				fCorrelationIdWasInvoked = true;
				for (int i = 0; i < fLateCorrelationElements.size(); i++)
				{
					((InvocationData) fLateCorrelationElements.getValue(i)).put(kLateCrossCorrelationKey, key);
				}
			}

			public virtual bool isCorrelationIdWasInvoked()
			{
				return fCorrelationIdWasInvoked;
			}

			public virtual void addStackElementForNotificationOnCrossCorrelation(InvocationData data)
			{
				if (!fLateCorrelationElements.contains(data))
				{
					fLateCorrelationElements.add(data);
				}
			}

			/// <summary>
			/// Servlet tracers of calls made further down this transaction stay off while disabled.
			/// </summary>
			public virtual void disableDownstreamServletTracing()
			{
				fDownstreamServletTracingDisabled = true;
			}

			public virtual void enableDownstreamServletTracing()
			{
				fDownstreamServletTracingDisabled = false;
			}

			public virtual IBizTrx getBizTrx()
			{
				return fBizTrx;
			}

			public virtual void setBizTrx(IBizTrx bizTrx)
			{
				fBizTrx = bizTrx;
			}

			/// <summary>
			/// The trace profile sessions that ended in this transaction.
			/// </summary>
			public virtual MapGlue getProfileSessions()
			{
				if (fProfileSessions == null)
				{
					fProfileSessions = new HashMapGlue();
				}
				return fProfileSessions;
			}

			/// <summary>
			/// How often each probe took no measurable time in this transaction.
			/// </summary>
			public virtual ConcurrentHashMap getZeroSIMethodCountMap()
			{
				if (fZeroSIMethodCountMap == null)
				{
					fZeroSIMethodCountMap = new ConcurrentHashMap();
				}
				return fZeroSIMethodCountMap;
			}

			public virtual string GetFrontendTxnTraceId()
			{
				return fFrontendTxnTraceId;
			}

			public virtual void SetFrontendTxnTraceId(string frontendTxnTraceId)
			{
				fFrontendTxnTraceId = frontendTxnTraceId;
			}

			public virtual string GetCallerTxnTraceId()
			{
				return fCallerTxnTraceId;
			}

			public virtual void SetCallerTxnTraceId(string callerTxnTraceId)
			{
				fCallerTxnTraceId = callerTxnTraceId;
			}

			public virtual string GetCallerTimestamp()
			{
				return fCallerTimestamp;
			}

			public virtual void SetCallerTimestamp(string callerTimestamp)
			{
				fCallerTimestamp = callerTimestamp;
			}
		}
	}
}
