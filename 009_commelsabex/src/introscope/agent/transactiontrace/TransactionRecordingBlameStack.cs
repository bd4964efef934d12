/*
 * Records one transaction's nested component calls as a tree and hands the finished root to a
 * trace listener when the configured filters accept it. Each addComponent pushes a
 * TransactionStackElement onto a doubly linked stack. While no filter has passed yet, the head
 * filters are re-run against the parameters gathered for the new top. Each removeComponent pops
 * the top and turns it into TransactionComponentData, which is attached to its parent or, for the
 * last element, put through the final filter checks and reported. Two limits cut recording short:
 * a total component count, after which further pushes are only counted, and a head push count that
 * stops a trace whose filters are still undecided. Fail-fast filters are tracked in per-stack
 * pending arrays with state slots, and tearDown resets the stack, those arrays and the flags so
 * the instance can record the next transaction under a fresh GUID.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.melsabex.util.feedback;
using com.melsabex.util.clock;
using com.melsabex.util.text;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.install;

namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// Several IBlameStack members here do nothing or return empty values; only component pushes,
	/// pops and parameters feed the trace.
	/// </summary>
	internal sealed class TransactionRecordingBlameStack : IBlameStack
	{
		/// <summary>
		/// Receives each root that passes the final filter checks in reportIfPassesFilters.
		/// </summary>
		private ITransactionTraceListener fListener;
		/// <summary>
		/// The configured filter set; it is not modified itself, but is copied into fPendingFilters
		/// on construction and on every tearDown.
		/// </summary>
		private ITransactionTraceFilter[] fFilters;

		/// <summary>
		/// Minimal doubly linked list used as the component stack: head is the first pushed (root)
		/// element and tail is the current top. The links live in the elements themselves
		/// (fPrevious/fNext). The asserted invariant is that head, tail and count are either all
		/// empty together or all set together.
		/// </summary>
		class StackLinkedList
		{
			TransactionStackElement head;
			TransactionStackElement tail;
			int count;

			internal StackLinkedList()
			{
				init();
			}

			void init()
			{
				head = tail = null;
				count = 0;
			}

			internal void clear()
			{
				init();
			}

			/// <summary>
			/// Appends e as the new top; on an empty list it becomes both head and tail, otherwise
			/// addAfter links it behind the old tail before tail moves to it.
			/// </summary>
			internal void add(TransactionStackElement e)
			{
				Assertion.melsabexAssert((head == null && tail == null && count == 0) || (head != null && tail != null && count > 0));
				if (tail == null)
				{
					head = tail = e;
				}
				else
				{
					e.addAfter(tail);
				}
				tail = e;

				count ++;
			}

			internal TransactionStackElement getHead()
			{
				return head;
			}

			internal TransactionStackElement getTail()
			{
				Assertion.melsabexAssert((head == null && tail == null && count == 0) || (head != null && tail != null && count > 0));
				return tail;
			}

			public int getSize()
			{
				return count;
			}

			/// <summary>
			/// Unlinks and returns the top element, or null when empty. The new tail's fNext is
			/// cleared, and when the last element goes head is cleared too, so the empty-state
			/// invariant holds.
			/// </summary>
			internal TransactionStackElement removeLast()
			{
				Assertion.melsabexAssert((head == null && tail == null && count == 0) || (head != null && tail != null && count > 0));
				TransactionStackElement f = tail;
				if (f != null)
				{
					tail = f.fPrevious;
					if (tail != null)
					{
						tail.fNext = null;
					}
					else
					{
						head = null;
					}
					count --;
				}
				return f;
			}

			internal bool isEmpty()
			{
				Assertion.melsabexAssert((head == null && tail == null && count == 0) || (head != null && tail != null && count > 0));
				return count == 0;
			}

			internal int size()
			{
				Assertion.melsabexAssert((head == null && tail == null && count == 0) || (head != null && tail != null && count > 0));
				return count;
			}
		}

		/// <summary>
		/// One recorded component call. It is stamped with its start time when constructed, gathers
		/// finished children through addSubElement, and becomes a TransactionComponentData in
		/// finish when popped. fParent is the stack whose parameter and URL handling finish relies
		/// on.
		/// </summary>
		internal sealed class TransactionStackElement
		{
			private void InitBlock(TransactionRecordingBlameStack enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private TransactionRecordingBlameStack enclosingInstance;
			public TransactionRecordingBlameStack Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}

			private TransactionRecordingBlameStack fParent;
			internal string fComponent;
			private long fStartTime;
			private ArrayListGlue fSubElements;
			/// <summary>
			/// fCallback supplies parameters at finish; fParamCallback gathers name/value pairs
			/// added later and is chained into fCallback on first use.
			/// </summary>
			public IComponentParameterCallback fCallback;
			public ParameterGatheringCallback fParamCallback;
			/// <summary>
			/// Parameter map built by collectIfPassesFilters while this element was the top; the
			/// next element pushed copies it, so each map also holds its ancestors' parameters.
			/// </summary>
			internal HashMapGlue fParams;

			internal TransactionStackElement fPrevious;
			internal TransactionStackElement fNext;

			public TransactionStackElement(TransactionRecordingBlameStack enclosingInstance, TransactionRecordingBlameStack parent, string component, IComponentParameterCallback callback)
			{
				InitBlock(enclosingInstance);
				fParent = parent;
				fComponent = component;
				fStartTime = MasterClock.currentTimeMillis();
				fCallback = callback;
				fParamCallback = null;
				fSubElements = null;
				fPrevious = fNext = null;
			}

			public long getStartTime()
			{
				return fStartTime;
			}

			public void setParameters(HashMapGlue parameters)
			{
				fParams = parameters;
			}

			public HashMapGlue getParameters()
			{
				return fParams;
			}

			public string getComponent()
			{
				return fComponent;
			}

			/// <summary>
			/// The children list is created lazily, so leaf elements carry no list, and finish
			/// turns a null list into a null sub-element array.
			/// </summary>
			public void addSubElement(TransactionComponentData elementData)
			{
				if (fSubElements == null)
				{
					fSubElements = new ArrayListGlue();
				}
				fSubElements.add(elementData);
			}

			/// <summary>
			/// Links this element after oldTail; StackLinkedList.add then moves its tail pointer
			/// here.
			/// </summary>
			internal void addAfter(TransactionStackElement oldTail)
			{
				oldTail.fNext = this;
				fPrevious = oldTail;
				fNext = null;
			}

			internal TransactionStackElement getPrevious()
			{
				return fPrevious;
			}

			/// <summary>
			/// Duration is the MasterClock time now minus the construction time; for example,
			/// started at 1000 ms and finished at 1250 ms gives 250. Callback parameters are
			/// gathered first, which may set the stack's fURL, and only then the one-time set, so a
			/// URL from the root's own callback is already visible when includeOneTimeParams reads
			/// fURL. Only the pop that empties the stack passes true.
			/// </summary>
			public TransactionComponentData finish(bool shouldIncludeOneTimeParams)
			{
				long finishTime = MasterClock.currentTimeMillis();
				long duration = finishTime - fStartTime;

				TransactionComponentData[] subElements = null;
				if (fSubElements != null)
				{
					subElements = (TransactionComponentData[])fSubElements.toArray(new TransactionComponentData[fSubElements.size()]);
				}

				HashMapGlue params_Renamed = new HashMapGlue(3);
				fParent.addCallbackParameters(fCallback, params_Renamed);
				if (shouldIncludeOneTimeParams)
				{
					includeOneTimeParams(params_Renamed);
				}
				
				return new TransactionComponentData(fComponent, fStartTime, duration, params_Renamed, subElements);
			}
			
			/// <summary>
			/// The first extra parameter creates a gathering callback and wraps the existing
			/// callback together with it in a compound callback, so both contribute at finish;
			/// later calls only add pairs to the gathering callback.
			/// </summary>
			public void addCallbackParams(string paramName, string paramValue)
			{
				if (fParamCallback == null)
				{
					fParamCallback = new ParameterGatheringCallback();
					fCallback = new CompoundComponentParameterCallback(fCallback, fParamCallback);
				}
				fParamCallback.addParameter(paramName, paramValue);
			}

			/// <summary>
			/// Copies cross-process correlation data into the root's parameters. Nothing is added
			/// unless an agent exists, its cross-process cache is available and a correlation ID is
			/// set. Within that, the sequence ID, caller trace ID, caller timestamp and
			/// non-blocking flag are each added only when present, while this stack's own
			/// TxnTraceId is always added.
			/// </summary>
			private void includeCorParams(HashMapGlue parameters)
			{
				SharedCrossProcessData s = Enclosing_Instance.agent != null ? Enclosing_Instance.agent.IAgent_getComponentTracer().getCrossProcessDataCache() : null;
				if (s != null)
				{
					string CorID = s.getCorrelationID();
					if (CorID != null)
					{
						parameters.put("CorCrossProcessData", CorID);
						SequenceId sqID = s.getSeqID();
						if (sqID != null)
						{
							string sqIDstr = sqID.getSequenceId();
							if (sqIDstr != null)
							{
								parameters.put("SeqNoCrossProcessData", sqIDstr);
							}
						}
						// The caller's trace ID is read from the incoming parameters, while this
						// stack's own ID is written below under the key TxnTraceId.
						string myCallerGUID = s.getStringParamIn("TxnTraceId");
						if (Enclosing_Instance.agent.IAgent_getModuleFeedback().isTraceEnabled())
						{
							Enclosing_Instance.agent.IAgent_getModuleFeedback().trace("TransactionRecordingBlameStack my Caller GUID " + myCallerGUID);
						}
						if (myCallerGUID != null)
						{
							parameters.put("CallerTxnTraceId", myCallerGUID);
						}
						if (Enclosing_Instance.agent.IAgent_getModuleFeedback().isTraceEnabled())
						{
							Enclosing_Instance.agent.IAgent_getModuleFeedback().trace("TransactionRecordingBlameStack my GUID " + Enclosing_Instance.fTransactionIdentity);
						}
						parameters.put("TxnTraceId", Enclosing_Instance.fTransactionIdentity);

						string myCallerTimestamp = s.getStringParamIn("CallerTimestamp");
						if (Enclosing_Instance.agent.IAgent_getModuleFeedback().isTraceEnabled())
						{
							Enclosing_Instance.agent.IAgent_getModuleFeedback().trace("TransactionRecordingBlameStack my Caller's timestamp " + myCallerTimestamp);
						}
						if (myCallerTimestamp != null)
						{
							parameters.put("CallerTimestamp", myCallerTimestamp);
						}
						string nonBlockingTxn = s.getStringParamIn("NBThreadTxn");
						if (Enclosing_Instance.agent.IAgent_getModuleFeedback().isTraceEnabled())
						{
							Enclosing_Instance.agent.IAgent_getModuleFeedback().trace("TransactionRecordingBlameStack current Txn Non Blocking = " + nonBlockingTxn);
						}
						if (nonBlockingTxn != null)
						{
							parameters.put("NBThreadTxn", nonBlockingTxn);
						}
					}
				}
			}

			/// <summary>
			/// Parameters attached only to the root: trace type Normal, the current thread and
			/// thread group names passed through InvocationData.limitSize and skipped when null,
			/// correlation data, and the URL last captured by the stack, if any.
			/// </summary>
			private void includeOneTimeParams(HashMapGlue parameters)
			{
				parameters.put("Trace Type", "Normal");
				string threadName = InvocationData.limitSize(ThreadGlue.currentThread().getName());
				if (threadName != null)
				{
					parameters.put("Thread Name", threadName);
				}

				string tgName = InvocationData.limitSize(ThreadGlue.currentThread().getThreadGroup().getName());
				if (tgName != null)
				{
					parameters.put("Thread Group Name", tgName);
				}

				includeCorParams(parameters);

				if (fParent.fURL != null)
				{
					parameters.put("URL", fParent.fURL);
				}
			}
		}

		/// <summary>
		/// While false, pushes are ignored (or only counted after a clamp), pops return early and
		/// extra parameters are dropped.
		/// </summary>
		private bool fKeepCollecting;
		/// <summary>
		/// True until a filter passes or checking is abandoned; head filters run on pushes only
		/// while it is true.
		/// </summary>
		private bool fKeepChecking;

		//keeps copy of filters to eliminate during execution
		private ITransactionTraceFilter[] fPendingFilters;
		//keeps localized filter status
		private object[] fPendingFailFastFilterStatus;
		// Leftover Filters on the Tail, lets us know if we even need to check
		// against the tail filters
		private IFailFastTransactionTraceFilter[] fPendingFailFastTailFilters;
		// Only care about Head Counts to fail Fast
		private int fPendingFailFastHeadFilterCount;

		/// <summary>
		/// Created once and reused across transactions; tearDown only clears it.
		/// </summary>
		private StackLinkedList fComponentStack;
		/// <summary>
		/// Set when any configured filter is not a head filter; it disables the head push limit and
		/// keeps collection going after the fail-fast head filters run out.
		/// </summary>
		private bool fTailFilter;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		/// <summary>
		/// Taken from any callback map that yields a "URL" value during finish, and copied into the
		/// root's parameters when non-null.
		/// </summary>
		public string fURL;
		/// <summary>
		/// fComponentCountClamp limits how many components one transaction records;
		/// fHeadFilterClamp limits pushes before the first pop while filters are undecided;
		/// fMagnitude counts recorded components starting at 1 and is never lowered by pops.
		/// </summary>
		private int fComponentCountClamp, fHeadFilterClamp, fMagnitude;

		// When we clamp, we start a different clock, the number of components
		// in the trace after the first clamp.
		private int fComponentClampAfterCount;
		// When we clamp, we start a different clock.
		private int fComponentClampMarker;

		/// <summary>
		/// Set once the total component limit is hit and stays set until the next
		/// initializeSimpleState.
		/// </summary>
		private bool fComponentClampOcurred;
		/// <summary>
		/// Accepted pushes before the first pop, compared against fHeadFilterClamp in push.
		/// </summary>
		private int fInitialPushCount;
		/// <summary>
		/// Set by the first pop; from then on the head push limit no longer applies.
		/// </summary>
		private bool fHasPopped;
		/// <summary>
		/// Keeps the clamp warning to at most once per transaction.
		/// </summary>
		private bool fSpewedClampError;

		private ITransactionEnvironment fTransactionEnv;
		/// <summary>
		/// Stays null when AgentShim reports no agent, and then GUID publishing, correlation data
		/// and the propagation flag are skipped.
		/// </summary>
		private IAgent agent;

		private bool fFilterPassed;		// Also see ShouldPropagate, however that might not be set yet if called before the trace is done (i.e during the trace)
		/// <summary>
		/// Set when a head filter, or a fail-fast Or filter, accepts during a push; it makes
		/// shouldCurrentTraceBePropagated answer true.
		/// </summary>
		private bool fHeadFilterPassed;
		/// <summary>
		/// Set only for fail-fast passes, letting reportIfPassesFilters skip its final fail-fast
		/// checks.
		/// </summary>
		private bool fFailFastFilterPassed;
		/// <summary>
		/// Counts clamp events across all stacks in the process; a warning is written only while
		/// the count stays below kErrorMsgSoftLimit, so at most 49 clamp warnings appear.
		/// </summary>
		private static int sErrorMsgCount = 0;
		private const int kErrorMsgSoftLimit = 50;

		private static GUIDGenerator sGuidGenerator = GUIDGenerator.getInstance();//each new BlameStack gets a new GUID
		/// <summary>
		/// GUID of this transaction, published as the outgoing TxnTraceId and written into the
		/// root's parameters; at construction it is replaced by an outgoing value already present
		/// in the cross-process cache.
		/// </summary>
		private string fTransactionIdentity;

		/// <summary>
		/// Uses the configured default component and head filter limits.
		/// </summary>
		public TransactionRecordingBlameStack(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ITransactionTraceListener listener, ITransactionTraceFilter[] filters
			, ITransactionEnvironment transactionenv)
			: this(feedback, localizer, listener, filters, KIntroscopeConfigConstants.kTransactionTraceComponentCountDefaultLimit, KIntroscopeConfigConstants.kTransactionTraceHeadFilterDefaultLimit, transactionenv)
		{
		}

		public TransactionRecordingBlameStack(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ITransactionTraceListener listener, ITransactionTraceFilter[] filters
			, int componentCountClamp, int headFilterClamp, ITransactionEnvironment transactionenv)
		{
			fComponentStack = new StackLinkedList();
			initialize(feedback, localizer, listener, filters, componentCountClamp, headFilterClamp, transactionenv);
		}

		/// <summary>
		/// Rebuilds the per-transaction copies of the filters. The three pending arrays are
		/// reallocated only when the filter count differs and are otherwise reused. fPendingFilters
		/// is refilled, the fail-fast head filters are counted (collectIfPassesFilters decrements
		/// this count as they decide), and each stateful filter's status slot is initialised.
		/// </summary>
		private void populateFailFastFilters(ITransactionTraceFilter[] filters)
		{
			fPendingFailFastHeadFilterCount = 0;
			if (fPendingFilters == null || fPendingFilters.Length != filters.Length)
			{
				fPendingFilters = new ITransactionTraceFilter[filters.Length];
				fPendingFailFastFilterStatus = new object[filters.Length];
				fPendingFailFastTailFilters = new IFailFastTransactionTraceFilter[filters.Length];
			}
			// Copies from fFilters rather than from the parameter; every caller passes fFilters.
			Array.Copy(fFilters, 0, fPendingFilters, 0, fPendingFilters.Length);

			for (int i = 0; i < filters.Length; i++)
			{
				if (filters[i].isHeadFilter() && filters[i] is IFailFastTransactionTraceFilter)
				{
					fPendingFailFastHeadFilterCount++;
				}
			}
			initializePendingFilterStatus();
		}

		/// <summary>
		/// Order matters: initializeSimpleState generates a fresh GUID before the agent lookup.
		/// When the cross-process cache has no outgoing TxnTraceId, that fresh GUID is published;
		/// when it has one, the existing ID replaces the fresh GUID.
		/// </summary>
		private void initialize(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ITransactionTraceListener listener, ITransactionTraceFilter[] filters, int componentCountClamp,
			int headFilterClamp, ITransactionEnvironment transactionenv)
		{
			fListener = listener;
			fFilters = filters;
			populateFailFastFilters(fFilters);
			fFeedback = feedback;
			fLocalizer = localizer;
			fComponentCountClamp = componentCountClamp;
			fHeadFilterClamp = headFilterClamp;
			fComponentClampMarker = 0;
			fComponentClampAfterCount = 0;
			initializeSimpleState();
			fTransactionEnv = transactionenv;
			try {
				// If no agent is available, the exception is caught below and agent stays null;
				// recording still works without cross-process data.
				agent = AgentShim.getAgent();
				SharedCrossProcessData s = agent.IAgent_getComponentTracer().getCrossProcessDataCache();

				string currentGUID = s.getStringParamOut("TxnTraceId");

				if (currentGUID != null)
				{
					fTransactionIdentity = currentGUID;
					if (agent.IAgent_getModuleFeedback().isTraceEnabled())
					{
						agent.IAgent_getModuleFeedback().trace("TransactionRecordingBlameStack re-using existing GUID " + currentGUID);
					}
				}
				else
				{
					s.addParamOut("TxnTraceId", fTransactionIdentity);
					if (agent.IAgent_getModuleFeedback().isTraceEnabled())
					{
						agent.IAgent_getModuleFeedback().trace("TransactionRecordingBlameStack added new  GUID " + fTransactionIdentity);
					}
				}
			}
			catch (AgentNotAvailableException )
			{
			}
		}


		/// <summary>
		/// Only ever sets fTailFilter, so initializeSimpleState clears it before calling this.
		/// </summary>
		private void checkForTailFilters()
		{
			for (int i = 0; i < fFilters.Length; i++)
			{
				if(!fFilters[i].isHeadFilter())
				{
					fTailFilter = true;
				}
			}
		}
		/// <summary>
		/// Resets the per-transaction flags for both construction and tearDown, including a new
		/// GUID from the shared generator and the tail filter flag recomputed from fFilters.
		/// </summary>
		private void initializeSimpleState()
		{
			fKeepCollecting = true;
			fKeepChecking = true;
			fURL = null;//this is the default, if it remains null, then it isn't propagated
			fSpewedClampError = false;
			fMagnitude = 1;
			fInitialPushCount = 0;
			fHasPopped = false;
			fTailFilter = false;
			checkForTailFilters();
			fFilterPassed = false;
			fHeadFilterPassed = false;
			fFailFastFilterPassed = false;
			fTransactionIdentity = sGuidGenerator.generateKey();
			fComponentClampOcurred = false;
		}

		internal long getComponentCountClamp()
		{
			return fComponentCountClamp;
		}

		internal long getHeadCountClamp()
		{
			return fHeadFilterClamp;
		}

		/// <summary>
		/// While collecting and unclamped, the component is recorded. After the total clamp, each
		/// further push is only counted: fComponentClampMarker tracks how deep the unrecorded calls
		/// go so matching pops can be skipped, fComponentClampAfterCount is the total later
		/// reported as "Components Not Shown", and the fail-fast filters are asked for their final
		/// verdict again. Pushes made while collection stopped for another reason are ignored.
		/// </summary>
		public void IBlameStack_addComponent(string component)
		{
			if (fKeepCollecting && !fComponentClampOcurred)
			{
				handleAdd(component, null);
			}
			else if (fComponentClampOcurred)
			{
				fComponentClampMarker++;
				fComponentClampAfterCount++;
				fKeepCollecting = false;
				fFilterPassed = finalPendingHeadFiltersExecute();
			}
		}

		/// <summary>
		/// Same as the single-argument overload, with one preset name/value parameter for the
		/// component.
		/// </summary>
		public void IBlameStack_addComponent(string component, string paramName, string paramValue)
		{
			if (fKeepCollecting && !fComponentClampOcurred)
			{
				handleAdd(component, new PreformedCallback(paramName, paramValue));
			}
			else if (fComponentClampOcurred)
			{
				fComponentClampMarker++;
				fComponentClampAfterCount++;
				fKeepCollecting = false;
				fFilterPassed = finalPendingHeadFiltersExecute();
			}
		}

		/// <summary>
		/// Same as the other overloads, with a caller-supplied parameter callback.
		/// </summary>
		public void IBlameStack_addComponent(string component, IComponentParameterCallback callback)
		{
			if (fKeepCollecting && !fComponentClampOcurred)
			{
				handleAdd(component, callback);
			}
			else if (fComponentClampOcurred)
			{
				fComponentClampMarker++;
				fComponentClampAfterCount++;
				fKeepCollecting = false;
				fFilterPassed = finalPendingHeadFiltersExecute();
			}
		}

		/// <summary>
		/// Adds a parameter to the current top component only while collecting; with an empty stack
		/// it is dropped.
		/// </summary>
		public void IBlameStack_addExtraParameter(string paramName, string paramValue)
		{
			if (!fKeepCollecting)
			{
				return;
			}

			TransactionStackElement f = peek();
			if (f != null)
			{
                f.addCallbackParams(paramName, paramValue);
			}
		}

        /// <summary>
        /// Adds a parameter to the root element even when collection has stopped, so it appears on
        /// the root if that root is later finished; it is ignored when nothing has been pushed.
        /// </summary>
        public void addRootParameter(string key, string value)
		{
			if (fComponentStack != null)
			{
				TransactionStackElement head = fComponentStack.getHead();
				if (head != null)
				{
                    head.addCallbackParams(key, value);
				}
			}
		}

		/// <summary>
		/// Lets the callback fill map, and when the map then holds a "URL" string, records it in
		/// fURL for the root's one-time parameters. Any other callback failure is logged at verbose
		/// level and swallowed, so it does not abort the pop; failures while logging are dropped
		/// too.
		/// </summary>
		private void addCallbackParameters(IComponentParameterCallback callback, HashMapGlue map)
		{
			try
			{
				if (callback != null)
				{
					callback.IComponentParameterCallback_addParameters(map);
					string URLval = (string)map.getValue("URL");
					if (URLval != null)
						fURL = URLval;
				}
			}
				//propagate any interrupt exceptions that may have arrived. Do not swallow here.
				//we should let either the process terminate, or let the thread bomb.
			catch (ThreadInterruptedException e) 
			{
				throw e;
			}
			catch (ThreadAbortException te) 
			{
				throw te;
			}
			catch (Exception e)
			{	
				try 
				{
					AgentShim.getAgent().IAgent_getModuleFeedback().verbose(AgentShim.getAgent().IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Transaction_Trace_Error_Accessing_Parameters"));
					AgentShim.getAgent().IAgent_getModuleFeedback().verbose(e);
				}
				catch (ThreadInterruptedException te) 
				{
					throw te;
				}
				catch (ThreadAbortException tae) 
				{
					throw tae;
				}
				catch (Exception )
				{}	//drop the exception - it occurred while attempting to log
			}
		}

        /// <summary>
        /// Returns an empty string unless the agent triplet has exactly three entries.
        /// </summary>
        private string getAgentNameQualifier()
		{
			string[] HostProcessAgentTriplet = this.agent.IAgent_getHostProcessAgentTriplet();
			StringBuilder sb = new StringBuilder();

			//joins the array into one string separated by a single |
			//first string will be the host name.
			//second string will be the jvm_id.
			//third string will be the agent name.
			//The final string may be "hostname|jvm_id|agentname".
			if (HostProcessAgentTriplet.Length == 3)
			{
				sb.Append(HostProcessAgentTriplet[0]);
				for (int i = 1; i < HostProcessAgentTriplet.Length; i++)
				{
					sb.Append("|");
					sb.Append(HostProcessAgentTriplet[i]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// push returns whether the stack was empty beforehand, so together with the null head test
		/// this detects a new root. For a new root, this stack's own GUID is written again as the
		/// outgoing TxnTraceId, replacing whatever value is in the cache.
		/// </summary>
		private bool handleAdd(string component, IComponentParameterCallback callback)
		{
			bool createdNewLinkedListHead = false;
			bool pushResult = false;
			if (fComponentStack.getHead() == null)
			{
				createdNewLinkedListHead = true;
			}
			pushResult = push(new TransactionStackElement(this, this, component, callback));
			if (createdNewLinkedListHead & pushResult && agent != null)
			{
				//set it to the initial GUID that was created with this BlameStack, not just any GUID that happens to be there
				SharedCrossProcessData s = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
				s.addParamOut("TxnTraceId", fTransactionIdentity);
			}

			// The clamp fires on the push that reaches the limit: with a limit of 3, the first two
			// pushes raise fMagnitude to 2 and 3, and the third is recorded and then sets the
			// clamp, so no further components are recorded.
			if (fMagnitude < fComponentCountClamp)
			{
				fMagnitude ++;
			}
			else
			{
				fKeepCollecting = false;
				fComponentClampOcurred = true;
				int errMsgCount = ++sErrorMsgCount;
				if (!fSpewedClampError && errMsgCount < kErrorMsgSoftLimit)
				{
					fSpewedClampError = true;
					fFeedback.warn("Transaction trace component limit of " + fComponentCountClamp + " reached, recording of any new components will cease for this transaction.");
				}
			}
			
			// Head filters are re-run for each new top until one passes; the result is also what
			// getHeadFilteringStatus reports.
			if (fKeepChecking)
            {
                fFilterPassed = collectIfPassesFilters(fComponentStack);
                if (fFilterPassed)
                {
                    fKeepChecking = false;
                }
			}

			return pushResult;
		}

		/// <summary>
		/// Pops the top component, or only unwinds the clamp counters. After a clamp, pops that
		/// match unrecorded pushes decrement the marker and return; when the marker is already 0
		/// the pop belongs to a recorded element, so collecting resumes to let it finish. Example:
		/// two pushes after the clamp give marker 2; two pops bring it to 0, and the third pop
		/// finishes the recorded top.
		/// </summary>
		public void IBlameStack_removeComponent(string component)
		{
			fHasPopped = true;
			if (fComponentClampOcurred)
			{
				if (fComponentClampMarker > 0)
				{
					fComponentClampMarker--;
				}
				else if (fComponentClampMarker == 0)
				{
					fKeepCollecting = true;
				}
			}
			if (!fKeepCollecting)
			{
				return;
			}
			// The first pop with no undecided fail-fast head filters ends head checking. Without a
			// tail filter, collection stops for later calls, but this pop is still processed
			// below.
			if (fKeepChecking && fPendingFailFastHeadFilterCount == 0)//shortcut if there are no more head filters left, leftover filters will be stored in the final array
			{
				//if no filters pass, then the traces fail to get collected
				fKeepChecking = false;	// nothing matched and we're at the bottom of the stack
				if (!fTailFilter)
				{
					fKeepCollecting = false;	// nothing more to collect, if we had a tail filter, we would
					// collect the rest of the trace
					// we ran out of filters and we 
					// didn't have a tail filter, so we
					// know this trace won't pass.
				}
			}
			Assertion.melsabexAssert(false);
			if (!fComponentStack.isEmpty())//in case there are pushes that came in after the clamp we don't want an exception to be thrown
			{
				TransactionStackElement f = pop();
				Assertion.melsabexAssert(false);
				// Emptying the stack means the root was just popped. Only then are one-time
				// parameters added and the filters asked whether to report; any other element is
				// attached as a child of the new top.
				bool reportData = fComponentStack.isEmpty();
				TransactionComponentData data = f.finish(reportData);
                if (data != null)
                {
                    if (reportData)
                    {
                        if (fComponentClampOcurred)
                        {
                            data.setParameterValue("Components Not Shown", IntegerGlue.toString(fComponentClampAfterCount));
                        }
                        reportIfPassesFilters(data);
                    }
                    else
                    {
                        peek().addSubElement(data);
                    }
                }
			}
		}

		/// <summary>
		/// Decides whether and how the finished root is reported. Fail-fast filters that did not
		/// pass during the pushes first get their final and tail verdicts. Then every remaining
		/// non-fail-fast filter is tested against the data: a sampling match reports a copy marked
		/// Sampled only when nothing else passed, a type-neutral match reports the data as is, and
		/// any other match reports as is and ends the loop. With no match, nothing is sent to the
		/// listener.
		/// </summary>
		private void reportIfPassesFilters(TransactionComponentData data)
		{
			bool samplingFilterPassed = false;
			bool r = fFailFastFilterPassed;
			bool typeNeutralFilterPassed = false;
			if (!fFailFastFilterPassed)
			{
				r = finalPendingHeadFiltersExecute() || finalPendingTailFiltersExecute(data);
			}
			for (int i = 0; i < fPendingFilters.Length; i++)
			{
				ITransactionTraceFilter f = fPendingFilters[i];
				if( f != null && !(f is IFailFastTransactionTraceFilter) && f.ITransactionTraceFilter_passesFilter(data))
				{
					if( f is ISamplingTransactionTraceFilter)
					{
						samplingFilterPassed = true;
					}
					else if( f is INeutralTransactionTypeTraceFilter)
					{
						typeNeutralFilterPassed = true;
					}
					else
					{
						r = true;
						break;
					}
				}
			}

			if(samplingFilterPassed && !r)
			{
				TransactionComponentData sampledData = replaceEventTypeWithSampled(data);
				fListener.ITransactionTraceListener_reportTransaction(sampledData);
			}
			else if(typeNeutralFilterPassed || r)
			{		
					fListener.ITransactionTraceListener_reportTransaction(data);
			}
		}

		/// <summary>
		/// Builds a new root with the same resource, times and children, and a parameter map copied
		/// from the root with "Trace Type" overwritten to "Sampled".
		/// </summary>
		private TransactionComponentData replaceEventTypeWithSampled(TransactionComponentData root)
		{
			TransactionComponentData[] children =
				new TransactionComponentData[root.getSubNodeCount()];
			for (int i = 0; i < children.Length; i++)
			{
				children[i] = (TransactionComponentData) root.getSubNode(i);
			}

			HashMapGlue parameter = new HashMapGlue();
			
			parameter.putAll(root.getParameters());
			parameter .put ("Trace Type","Sampled");
			
			TransactionComponentData replacedRoot = new TransactionComponentData(root.getResource(), 
			                                                     root.getStartTime(),
			                                                     root.getDuration(),
			                                                     parameter,
			                                                     children);
			return replacedRoot;
		}

		/// <summary>
		/// Runs the filters for the element just pushed, which is the tail despite the local name
		/// head. Its parameter map starts as a copy of its parent's map and is stored on the
		/// element so its own children inherit it. It then receives the element's callback
		/// parameters; a callback failure is logged and the check continues with what was gathered.
		/// </summary>
		private bool collectIfPassesFilters(StackLinkedList transactionStackElements)
		{
			Assertion.melsabexAssert(false);
			TransactionStackElement head = transactionStackElements.getTail();

			//handle parameters from previous element (id, url, other parameters...)
			HashMapGlue params_Renamed = new HashMapGlue();
			if (head != null)
			{
				TransactionStackElement t = head.getPrevious();
				if (t != null)
				{
					HashMapGlue previousParams = t.getParameters();
					if (previousParams != null)
					{
						params_Renamed.putAll(previousParams);
					}
				}
				if (params_Renamed == null)
				{
					params_Renamed = new HashMapGlue(4);
					//only has url and 1, and a HashMap of capacity 4 has the capacity to not resize with those in it, but
					//leaves room for expansion
				}
				head.setParameters(params_Renamed);
				if (head.fCallback != null)
				{
					try
					{
						head.fCallback.IComponentParameterCallback_addParameters(params_Renamed);
					}
					catch (Exception e)
					{
						fFeedback.error(fLocalizer.IStringLocalizer_getLocalizedString("Agent_Transaction_Trace_Error_Accessing_Parameters"));
						fFeedback.verbose(e);
					}
				}
			}

			bool passesOneFilter = false;
			bool setPropagationFlag = false;
			SharedCrossProcessData s = agent != null ? agent.IAgent_getComponentTracer().getCrossProcessDataCache() : null;
			// Fail-fast head filters return null while undecided and stay pending; once decided
			// they are removed, and true passes the trace. Fail-fast non-head And filters that
			// decide true move to the tail list for the end check, while false drops them. Or
			// filters that decide true pass at once, while false moves them to the tail list. A
			// plain head filter passes when shouldCollect accepts the parameters and stays
			// pending. The first pass ends the loop.
			for (int i = 0; i < fPendingFilters.Length; i++)
			{
				if (fPendingFilters[i] != null)
				{
					if (fPendingFilters[i].isHeadFilter() && fPendingFilters[i] is IFailFastTransactionTraceFilter
						 && fPendingFailFastHeadFilterCount > 0)
					{
						IFailFastTransactionTraceFilter filter = (IFailFastTransactionTraceFilter) fPendingFilters[i];
						BooleanGlue r = shouldCollectHead((IFailFastTransactionTraceFilter) fPendingFilters[i], params_Renamed, fPendingFailFastFilterStatus[i]);
						if (r != null)
						{
							fPendingFilters[i] = null;
							fPendingFailFastHeadFilterCount--;
							if (r.booleanValue())
							{
								passesOneFilter = true;
								fHeadFilterPassed = true;
								fFailFastFilterPassed = true;
								break;
							}
							fPendingFilters[i] = null;
						}
					}
					else if (!fPendingFilters[i].isHeadFilter() && fPendingFilters[i] is IFailFastTransactionTraceFilter)
					{
						if (fPendingFilters[i] is AndTransactionTraceFilter)
						{
							BooleanGlue b = shouldCollectHead((IFailFastTransactionTraceFilter)fPendingFilters[i], params_Renamed, fPendingFailFastFilterStatus[i]);
							if (b != null)
							{
								if (b.booleanValue())
								{
									fPendingFailFastTailFilters[i] = (IFailFastTransactionTraceFilter) fPendingFilters[i];
									fPendingFilters[i] = null;
							
								}
								else
								{
									fPendingFilters[i] = null;
								}
							}
						}
						else if (fPendingFilters[i] is OrTransactionTraceFilter)
						{
							BooleanGlue b = shouldCollectHead((IFailFastTransactionTraceFilter) fPendingFilters[i], params_Renamed, fPendingFailFastFilterStatus[i]);
							if (b != null)
							{
								if (b.booleanValue())
								{
									passesOneFilter = true;
									fHeadFilterPassed = true;
									fFailFastFilterPassed = true;
									break;
								}
								else
								{
									fPendingFailFastTailFilters[i] = (IFailFastTransactionTraceFilter) fPendingFilters[i];
									fPendingFilters[i] = null;
								}
							}
						}
					}
					else if (fPendingFilters[i].isHeadFilter() 
						&& fPendingFilters[i].shouldCollect(params_Renamed))
					{
						passesOneFilter = true;
						fHeadFilterPassed = true;
						break;
					}
				}
			}//end of for loop

			// On a pass, the cross-process data is flagged for propagation when it is available.
			if (passesOneFilter && s != null && !setPropagationFlag)//we may be gatherering these params for a thread that isn't instrumented, or on which biq isn't started.
			{
				s.setPropagationFlag(1);
				setPropagationFlag = true;
			}

			return passesOneFilter;
		}

		/// <summary>
		/// Calls the stateful overload with the filter's own status slot when the filter keeps
		/// state, otherwise the stateless one; a null result means undecided.
		/// </summary>
		private BooleanGlue shouldCollectHead(IFailFastTransactionTraceFilter filter, MapGlue parameters, object status)
		{
			if (filter is IStatefulTransactionTraceFilter)
			{
				return (BooleanGlue)((IStatefulTransactionTraceFilter) filter).shouldCollectHead(parameters, status);
			}	
			return filter.shouldCollectHead(parameters);
		}

		/// <summary>
		/// Same dispatch for the final verdict, which returns a plain bool.
		/// </summary>
		private bool shouldCollectFinal(IFailFastTransactionTraceFilter filter, object status)
		{
			if (filter is IStatefulTransactionTraceFilter)
			{
				return ((IStatefulTransactionTraceFilter) filter).shouldCollectFinal(status);
			}
			return filter.shouldCollectFinal();
		}

		/// <summary>
		/// Each stateful filter's status comes from initializeFilterState, which is given the
		/// slot's previous value, so a reused array passes back the old status.
		/// </summary>
		private void initializePendingFilterStatus()
		{
			for (int i = 0; i < fPendingFilters.Length; i++)
			{
				ITransactionTraceFilter filter = fPendingFilters[i];
				if (filter != null && filter is IStatefulTransactionTraceFilter)
				{
					fPendingFailFastFilterStatus[i] = ((IStatefulTransactionTraceFilter) filter).initializeFilterState(fPendingFailFastFilterStatus[i]);
				}
			}
		}

		/// <summary>
		/// True as soon as one entry in the tail list accepts the finished data; entries are only
		/// set by the And/Or branches, and each is cast to AFilterListTransactionTraceFilter.
		/// </summary>
		private bool finalPendingTailFiltersExecute(TransactionComponentData data)
		{
			for (int i = 0; i < fPendingFailFastTailFilters.Length; i++)
			{
				AFilterListTransactionTraceFilter filter = (AFilterListTransactionTraceFilter) fPendingFailFastTailFilters[i];
				if (filter != null && filter.passesTailFilter(data))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gives the final verdict for fail-fast filters still pending: a head filter or an Or
		/// filter answering true passes the trace at once, while an And filter answering true, or
		/// an Or filter answering false, is added to the tail list for
		/// finalPendingTailFiltersExecute. Pending entries are not removed, so repeated calls after
		/// a clamp re-ask the same filters.
		/// </summary>
		private bool finalPendingHeadFiltersExecute()
		{
			for (int i = 0; i < fPendingFilters.Length; i++)
			{
				ITransactionTraceFilter filter = fPendingFilters[i];
				if (filter != null && filter is IFailFastTransactionTraceFilter)
				{
					if (filter.isHeadFilter() && shouldCollectFinal((IFailFastTransactionTraceFilter)filter, fPendingFailFastFilterStatus[i]))
					{
						return true;
					}
					if (!filter.isHeadFilter())
					{
						if (filter is AndTransactionTraceFilter)
						{
							bool r = shouldCollectFinal((IFailFastTransactionTraceFilter)filter, fPendingFailFastFilterStatus[i]);
							if (r)
							{
								fPendingFailFastTailFilters[i] = (IFailFastTransactionTraceFilter) filter;
							}
						}
						else if (filter is OrTransactionTraceFilter)
						{
							bool r = shouldCollectFinal((IFailFastTransactionTraceFilter) filter, fPendingFailFastFilterStatus[i]);
							if (r)
							{
								return true;
							}
							fPendingFailFastTailFilters[i] = (IFailFastTransactionTraceFilter) filter;
						}
					}
				}
			}
			return false;
		}

        /// <summary>
        /// This stack supplies no blame snapshots and always returns the empty one.
        /// </summary>
        public BlameStackSnapshot IBlameStack_getSnapshot(string component)
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

        /// <summary>
        /// Reports empty whenever collection is off, even if elements remain on the stack.
        /// </summary>
        public bool IBlameStack_isEmpty()
		{
			if (!fKeepCollecting)
			{
				return true;
			}
			return fComponentStack.isEmpty();
		}

        /// <summary>
        /// Prepares the instance for the next transaction: clears the stack, empties both pending
        /// filter arrays, rebuilds them from fFilters, and resets the flags with a new GUID.
        /// </summary>
        public void IBlameStack_tearDown()
		{
			fComponentStack.clear();
			if (fPendingFilters != null && fPendingFilters.Length > 0)
			{
				SupportClass.ArraySupport.Fill(fPendingFilters, null);
			}
			if (fPendingFailFastTailFilters != null && fPendingFailFastTailFilters.Length > 0)
			{
				SupportClass.ArraySupport.Fill(fPendingFailFastTailFilters, null);
			}
			populateFailFastFilters(fFilters);
			initializeSimpleState();
		}

		// Boundary stuff - used by EJB agent.  Keeps track of stack components while doing
		// context switches.
		public void setEndBoundary(string component)
		{}
		public void setFrontBoundary(string component)
		{}
		public bool hasFrontBoundary()
		{
			return false;
		}
		public bool noteBoundaryError()
		{
			return false;
		}
		/// <summary>
		/// Top of the stack, or null when it is empty.
		/// </summary>
		private TransactionStackElement peek()
		{
			return fComponentStack.getTail();
		}
		/// <summary>
		/// Returns whether the stack was empty before the call, whether or not the element was
		/// added. The head push limit applies only before the first pop, while checking, and with
		/// no tail filter. The check precedes the increment, so a limit of 2 accepts three pushes
		/// and refuses the fourth, which also stops checking and collecting.
		/// </summary>
		private bool push(TransactionStackElement component)
		{
			bool isEmptyResult = fComponentStack.isEmpty();
			bool shouldPush = true;
            if (fKeepChecking && !fHasPopped && !fTailFilter)
            {
				if (fInitialPushCount > fHeadFilterClamp)
				{
					shouldPush = false;
					fKeepChecking = false;	// Don't need to check filters
					fKeepCollecting = false;// We know this trace is not going to pass, stop collecting
					fFeedback.warn("Transaction trace head component limit of " + fHeadFilterClamp + " reached, transaction will stop recording.");
				}
				else
				{
					fInitialPushCount ++;
				}
			}
			if (shouldPush)
			{
				fComponentStack.add(component);
			}
			return isEmptyResult;
		}
		/// <summary>
		/// Removes and returns the top, or null when the stack is empty.
		/// </summary>
		private TransactionStackElement pop()
		{
			Assertion.melsabexAssert(false);
			return fComponentStack.removeLast();
		}

		/// <summary>
		/// The debug_ members expose internal state and the report decision.
		/// </summary>
		public ITransactionTraceFilter[] debug_getFilters()
		{
			return fFilters;
		}

		public bool debug_getKeepCollecting()
		{
			return fKeepCollecting;
		}

		public bool debug_getKeepChecking()
		{
			return fKeepChecking;
		}

		public void debug_reportIfPassesFilters(TransactionComponentData data)
		{
			reportIfPassesFilters(data);
		}

		// Method used for component ID to traceview parameters mapping
		public string[] getDefaultBackendData()
		{
			return null;
		}

		// Method used for default backend diagnosis
		public void setDefaultBackendComponent(string componentToReplace, string backendComponent)
		{
		}

		/// <summary>
		/// Always the empty snapshot, like IBlameStack_getSnapshot.
		/// </summary>
		public BlameStackSnapshot getDefaultBackendSnapshot()
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		// Get current size of blame stack
		public int getSize()
		{
			return fComponentStack.getSize();
		}

		/// <summary>
		/// Number of components pushed after the total clamp, the same count reported as
		/// "Components Not Shown".
		/// </summary>
		public int getComponentCountAfterClampSet()
		{
			return fComponentClampAfterCount;
		}

		public bool isTransactionTraceClamped()
		{
			return fComponentClampOcurred;
		}

		public void endBoundaryPopped(string component)
		{
		}

		public void frontBoundaryPopped(string component)
		{
		}

		// Method used to provide map information to the blame technology.
		public void addMapComponent(IStackType type, string component)
		{
		}

		// Method used to provide map information to the blame technology.
		public void removeMapComponent(IStackType type, string component)
		{
		}

		/// <summary>
		/// Last head filter result from a push, or from the final fail-fast check made on a push
		/// after a clamp.
		/// </summary>
		public bool getHeadFilteringStatus()
		{
			return fFilterPassed;
		}

		/// <summary>
		/// Checks in order: when both checking and collecting are off it answers false; a passed
		/// head filter answers true; with a tail filter, the agent's transaction trace controller
		/// decides; otherwise the stored filter result is returned.
		/// </summary>
		public bool shouldCurrentTraceBePropagated()
		{
			// Notes:
			// * fKeepChecking is true before the first filter has passed
			// * fKeepCollecting is true before the first clamp has been hit
			if (fKeepChecking == false && fKeepCollecting == false)
			{
				return false;	// Trace has passed a head or a tail filter
			}
			if (fHeadFilterPassed)
			{
				// return true even if fKeepCollecting is false, since the head filter might have passed
				// while fKeepCollecting was true.
				return true;
			}
			if (fTailFilter)
			{
				// trace hasn't cleared any head filters yet keep going until we hit a tail filter
				if (!agent.IAgent_getTransactionTraceController().isTailFilterPropagationEnabled())
				{
					return false;
				}
				return true;
			}
			return fFilterPassed;	// This could change at the end of the trace when we determine tail filters
			// that weren't complete at matching time
		}

		public void addMapComponent(IStackType type, string component, string paramName, string paramVal)
		{
		}

		public void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed)
		{
		}

		/// <summary>
		/// Head is the root (first pushed) component and tail the current innermost one; both print
		/// as null on an empty stack.
		/// </summary>
		public override string ToString()
		{
			string headComponent = null;
			string tailComponent = null;
			TransactionStackElement head = fComponentStack.getHead();
			TransactionStackElement tail = fComponentStack.getTail();
			if (head != null)
			{
				headComponent = head.getComponent();
			}
			if (tail != null)
			{
				tailComponent = tail.getComponent();
			}
			return "[TransactionRecordingBlameStack: head=" + headComponent + ", tail=" + tailComponent + "]";
		}

		public void popMapComponent(IStackType stackType, string component)
		{
		}
	}
}
