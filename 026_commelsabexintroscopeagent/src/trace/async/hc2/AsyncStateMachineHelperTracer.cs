/*
 * Traces async state machine methods by sharing one StateMachineTransactionContext per async flow.
 * loadStartTraceData finds or creates that context, keeps it in an AsyncLocal and stores it in the
 * invocation data under TransactionContextKey, so the later callbacks and the name formatter can
 * read it. doOnStartTrace updates the stall flag and records per-thread CPU start readings.
 * doOnEndTrace pushes a weak reference to the transaction element and records CPU end readings; it
 * calls UpdateMetricsAndConstructAndSendTrace only once the state machine's task has reached a
 * final state. That method pops the element, updates the timer, per-interval, error and CPU
 * repositories and builds a transaction trace, which a context owner queues to the agent and any
 * other tracer passes on under CalledComponentKey. InitMainTraceRelated, ProcessMainTraceRelated
 * and ReleaseContext manage the main trace id in the cross-process caches and clear the AsyncLocal
 * after an owner has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.dotnetglue;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.filter;
using com.melsabex.util.clock;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.async.hc2 
{
	using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
	public class AsyncStateMachineHelperTracer : BlamePointTracer 
	{
		private readonly string CalledComponentKey = "agent.trace.async.child.ttcomponent";
		private readonly com.melsabex.util.feedback.Module module;
		readonly IModuleFeedbackChannel logger;
		public static readonly string TransactionContextKey = "agent.trace.async.hc2.statmachineTxnKey";
		/// <summary>
		/// AsyncLocal flows with the execution context, so continuations that resume on other
		/// threads after an await see the same context; it is set on first entry in
		/// loadStartTraceData and cleared only by ReleaseContext.
		/// </summary>
		private AsyncLocal<StateMachineTransactionContext> smTransactionContext = new AsyncLocal<StateMachineTransactionContext>();
		readonly IAgent agent;
		/// <summary>
		/// Each of these three flags is read once from the tracer parameters and defaults to false.
		/// isContextOwner decides whether this tracer queues the trace itself and marks the context
		/// for release. IsBTRole stops trace construction entirely, and bIsFragmentsEnabled turns
		/// "Fragments" into "Frontends" in component names.
		/// </summary>
		bool isContextOwner;
		bool IsBTRole;
		bool bIsFragmentsEnabled;
		/// <summary>
		/// Shared empty array, used when no inner tracer stored a child component under
		/// CalledComponentKey.
		/// </summary>
		public static readonly TransactionComponentData[] kNoCalledComponents = new TransactionComponentData[0];
		public static readonly string ApplicationPlaceHolder = "{applicationname}";
		public AsyncStateMachineHelperTracer(IAgent agent, AttributeListing parameters, com.melsabex.introscope.agent.trace.ProbeIdentification probe, object sampleTracedObject, com.melsabex.util.feedback.Module moduleIn) : base(agent, parameters, probe, sampleTracedObject) 
		{
			this.logger = agent.IAgent_getModuleFeedback();
			this.agent = agent;
			this.module = moduleIn;
			this.isContextOwner = this.calculateBooleanParameter("isTransactionContextOwner", false);
			this.IsBTRole = this.calculateBooleanParameter("IsBTRole", false);
			this.bIsFragmentsEnabled = this.calculateBooleanParameter("IsFragmentsEnabled", false);
		}

		/// <summary>
		/// Returns the context already stored in the invocation data if there is one. Otherwise it
		/// enables tracing for the state machine's type, reuses the AsyncLocal context or builds a
		/// new one, and stores the result in the data so that later callbacks for this invocation
		/// find it directly.
		/// </summary>
		public object loadStartTraceData(InvocationData data)
		{
			bool dEBUG = logger.isDebugEnabled();
			InvocationData _data = data;
			StateMachineTransactionContext context = null;
			int threadId = Thread.CurrentThread.ManagedThreadId;
			String methodSig = "ITracer_startTrace ";
			Object stateMachineObject = _data.getInvocationObject();
			Type stateMachineType = stateMachineObject.GetType();
			String name = stateMachineType.AssemblyQualifiedName;
			int? stateTracker = AsyncStateMachineProcessor.GetState(_data, logger, module, methodSig);
			if ((context = (data.get_Renamed(TransactionContextKey)) as StateMachineTransactionContext) == null)
			{
				var declType = _data.getInvocationObject().GetType().FullName;
				// Enables async state machine tracing for this state machine's full type name
				// before any context is looked up.
				AsyncStateMachineEnablingTracer.EnableAsyncStateMachine(declType);
				// Obtain CorId of parent
				String corId = new CorrelationId().getCurrentOutgoingCorrelationIdStrippedForHeader();
				// if there is a context in the async local, return it else create new one
				context = smTransactionContext.Value;
				if (context == null)
				{
					// This empty stack becomes txnElementHolder: doOnEndTrace pushes onto it and
					// UpdateMetricsAndConstructAndSendTrace pops from it.
					Stack prevOutboundCorrIdStack = new Stack();
					
					// Records the wall-clock start in the invocation data and returns it; this
					// becomes the context start unless a frontend start time was set earlier in
					// the flow.
					long startTime = data.storeWallClockStartTime();
					// The map returned here becomes the context's FormatterCache, the source for
					// placeholders such as {method} used by the name formatter and by
					// constructAndSendTrace.
					HashMapGlue cache = AsyncStateMachineEnablingTracer.getFormatterCacheCopy();

                    // When an earlier frontend stored a positive start time, the whole async
                    // transaction is timed from that point. The duration later computed in
                    // UpdateMetricsAndConstructAndSendTrace therefore covers the time since the
                    // frontend began.
                    if (com.melsabex.introscope.agent.util.AsyncLocalHelper.firstFrontendStartTime.Value > 0)
                    {
                        startTime = com.melsabex.introscope.agent.util.AsyncLocalHelper.firstFrontendStartTime.Value;
					}

					context = new StateMachineTransactionContext(corId, cache, startTime, prevOutboundCorrIdStack);
					//Store cross process data in context
					context.mainCache = (new ThreadCorrelationId().getOutgoingNonSerializedCrossProcessData());
					// Remove the Caller Component ID
					context.mainCache.removeParamIn("Caller Component ID");
					// Publishing the new context in the AsyncLocal lets later steps of the same
					// flow take the "existing context" branch instead of starting a second
					// transaction.
					smTransactionContext.Value = context;
					if (dEBUG)
					{
						logger.debug(module, String.Format("AsyncStateMachineHelperTracer: Thr[{0,2}] - {1} in {2}, creating NEW Context, for {3}, CorId = {4}", threadId, methodSig, stateMachineType.Name, name, context.CorId));
					}
				}
				else if (dEBUG)
				{
					logger.debug(module, String.Format("AsyncStateMachineHelperTracer: Thr[{0,2}] - {1} in {2}, found EXISTING Context, for {3}, CorId = {4}", threadId, methodSig, stateMachineType.Name, name, context.CorId));
				}
				// The context is stored in the data in both branches, whether it is new or reused.
				data.put(TransactionContextKey, context);
			}
			return context;
		}

		/// <summary>
		/// Runs at each entry into the state machine step. It counts a concurrent invocation,
		/// registers the element's stall repository, updates the shared stall flag and captures CPU
		/// start readings for the current thread. It relies on loadStartTraceData having already
		/// put the context into the data.
		/// </summary>
		public override void doOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement param3) 
		{
			bool dEBUG = logger.isDebugEnabled();
			InvocationData _data = data as InvocationData;
			string methodSig = "doOnStartTrace ";
			int? stateTracker = AsyncStateMachineProcessor.GetState(_data, logger, module, methodSig);
			#region AddConcurrentInvocationsRepo
			logger.debug(module, "AsyncStateMachineHelperTracer: Increasing the concurrent invocation");
			IncreaseConcurrentInvocations(data.getWallClockStartTime(), param3 as MelsabexTransactionElement);
			#endregion
			StateMachineTransactionContext context = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;

			MelsabexTransactionElement melsabexTransactionElement = param3 as MelsabexTransactionElement;
			if (melsabexTransactionElement != null)
			{
				//Get actual element's TT blamepoint (not ticker/child-ticker)
				melsabexTransactionElement = melsabexTransactionElement.getMelsabexStartTraceBlamePoint();
				var methodName = ((BlameTransactionElement)melsabexTransactionElement).getComponentName();
				var stallRepo = melsabexTransactionElement.getStallsRepository();
				if (stallRepo != null)
				{
					logger.debug($"Saving stall repo for {methodName}");
					// The repository is registered under the component name, so stall handling for
					// async methods can look it up by that name.
					StallFeatureBase.RegisterAsyncStallRepository(methodName, stallRepo);
				}
			}

			// Stalled is sticky: once the time since the context start exceeds the stall threshold
			// it stays true, and every later step is marked stalled. Example: StartTime 1000, now
			// 7000 and threshold 5000 give an elapsed 6000, which is over 5000, so the context
			// becomes stalled.
			if (!context.Stalled)
			{
				long elapsed = MasterClock.currentTimeMillis() - context.StartTime;
				if (StallFeatureBase.sStallThreshold.get() < elapsed)
				{
					context.Stalled = true;
				}
			}

			if (context.Stalled)
				data.setStalled();
			//Add CPU Timing
			var perThreadContext = context.GetThreadContext();
			// A start value of -1 means this thread has not yet run a step for this context. Start
			// readings are taken only once per thread, so CPU time from repeated resumptions on
			// the same thread is measured from the first one.
			if (perThreadContext.fTotalStartTimeNanos < 0)
			{
				perThreadContext.fTotalStartTimeNanos = CpuTimingFeature.GetTotalProcessorTimeNanos();
				perThreadContext.fUserStartTimeNanos = CpuTimingFeature.GetUserProcessorTimeNanos();
			}

			//Reset values in case this isn't the first thread to call this method (otherwise values will get overwritten as tracer is finished)
			perThreadContext.fTotalEndTimeNanos = 0;
			perThreadContext.fUserEndTimeNanos = 0;
		}

		/// <summary>
		/// NoInlining keeps this method's own frame on the stack, so the frame index a caller
		/// passes counts from a consistent position.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetCurrentMethod(int index)
		{
			var st = CoreCompat.GetStackFrames();
			var sf = st[index];
			return sf.GetMethod().Name;
		}

		/// <summary>
		/// Same as GetCurrentMethod, but returns the full name of the declaring type of the frame
		/// at the given index.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetCurrentType(int index)
		{
			var st = CoreCompat.GetStackFrames();
			var sf = st[index];
			return sf.GetMethod().DeclaringType.FullName;
		}
		/// <summary>
		/// Runs each time a step ends, including when the method is only suspended at an await.
		/// Every call pushes the element, records CPU end readings and decrements the concurrency
		/// count. Metrics and the trace are produced only when the task is in a final state;
		/// otherwise a stalled element marks the context stalled and is set finished.
		/// </summary>
		public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement param3) 
		{
			InvocationData _data = elementData as InvocationData;
			object stateMachine = _data.getInvocationObject();
			Type stateMachineType = stateMachine.GetType();
			String name = stateMachineType.AssemblyQualifiedName;
			int threadId = Thread.CurrentThread.ManagedThreadId;
			String methodSig = "doOnEndTrace";
			StateMachineTransactionContext context = _data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;

			//Hold a reference to the current tracer for when we need to update timers
			context.txnElementHolder.Push(new WeakReference(param3));

			//Store CPU time
			var perThreadContext = context.GetThreadContext();
			// A value of 0 means doOnStartTrace reset it and no end reading has been taken since,
			// so only the first end after a start on this thread records CPU time.
			if (perThreadContext.fTotalEndTimeNanos == 0)
			{
				//Save end values. This can't be done within doOnFinal as we can't be sure that it is the actual end of the audited method (due to async statemachine subtransactions finishing)
				perThreadContext.fTotalEndTimeNanos = CpuTimingFeature.GetTotalProcessorTimeNanos();
				perThreadContext.fUserEndTimeNanos = CpuTimingFeature.GetUserProcessorTimeNanos();

				//Sometimes OS/CLR time values decrease far faster than how quickly the next piece of audited code is executed. In this case, we set the end time = start time to prevent the time from being negative
				if(perThreadContext.fTotalEndTimeNanos < perThreadContext.fTotalStartTimeNanos)
					perThreadContext.fTotalEndTimeNanos = perThreadContext.fTotalStartTimeNanos;
				if (perThreadContext.fUserEndTimeNanos < perThreadContext.fUserStartTimeNanos)
					perThreadContext.fUserEndTimeNanos = perThreadContext.fUserStartTimeNanos;

			}
			logger.debug(module, "AsyncStateMachineHelperTracer: Decreasing the concurrent invocation");
			DecreaseConcurrentInvocations(_data.getWallClockStartTime(), (param3 as MelsabexTransactionElement).getMelsabexStartTraceBlamePoint());
			
			int? stateTracker = AsyncStateMachineProcessor.GetState(_data, logger, module, methodSig);
			if (stateTracker == null)
			{
				//Indicates invalid arguments. Logging is done in GetState() 
				if (elementData.isStalled())
				{
					context.Stalled = true;
					elementData.setFinished(true);
				}
				return;
			}
			bool taskFinished = true;
			// The task that belongs to the state machine decides whether this end is the real
			// completion of the async method or only a suspension.
			object task = AsyncStateMachineProcessor.GetTaskFromStateMachine(_data, logger, module, methodSig);
			if (!AsyncStateMachineProcessor.IsTaskInFinalState(task))
			{
				taskFinished = false;
			}
			// If the task is not final, the method has only awaited; the pushed element stays on
			// the stack for a later end.
			if (!taskFinished)
			{
				if (elementData.isStalled())
				{
					context.Stalled = true;
					elementData.setFinished(true);
				}
				return;
			}
			UpdateMetricsAndConstructAndSendTrace(_data, task, methodSig);
		}

		/// <summary>
		/// Duration runs from the context start, which may be the frontend start, to this
		/// invocation's finish time. For example, a start of 1000 and a finish of 1450 give 450.
		/// The method then updates repositories for the popped element, builds the trace and, for a
		/// context owner, flags the context for release.
		/// </summary>
		public void UpdateMetricsAndConstructAndSendTrace(InvocationData data, object taskObject, string location )
		{
			var context = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;

			long startTime = context.StartTime;
			long finishTime = data.getWallClockFinishTime();
			long duration = finishTime - startTime;

			var exception = AsyncStateMachineProcessor.GetExceptionFromTask(data, taskObject, logger, module, location);
			//Task has or will complete. Assume this is the audited method. Two issues: (i) other sub-transactions may have ended before us (ii) Someone else may have called OnFinal after us
			
			//Retrieve stored element
			var weakTxnElement = context.txnElementHolder.Pop() as WeakReference;
			if(weakTxnElement == null)
			{
				logger.error(module, $"TransactionElementHolder is of the type : {weakTxnElement.GetType()}");
			}
			// Target is null if the element has been collected. In that case no metrics or trace
			// are produced, but the owner still flags the context for release below.
			var txnElement = weakTxnElement.Target as MelsabexTransactionElement;
			if(txnElement != null)
			{
				var melsabexTransactionElement = txnElement.getMelsabexStartTraceBlamePoint();
				if (ShouldUpdateMetrics())
				{
					IRepository repo = melsabexTransactionElement.getTimerRepository();
					if (repo != null)
					{
						repo.update(BlamePointTracer.getUpdater(), duration, startTime, finishTime);
					}

					repo = melsabexTransactionElement.getPerIntervalRepository();
					if (repo != null)
					{
						// The per-interval repository and, only when the task carries an
						// exception, the error repository are given the increaser with a value of
						// 0.
						repo.update(BlamePointTracer.getIncreaser(), 0, startTime, finishTime);
					}

					repo = melsabexTransactionElement.getErrorsRepository();
					if (repo != null && exception != null)
					{
						repo.update(BlamePointTracer.getIncreaser(), 0, startTime, finishTime);
					}
					//Update cpu time metrics
					var cpuTimeElement = melsabexTransactionElement as CpuTimingTransactionElement;
					if (cpuTimeElement != null)
					{
						long totalThreadDurationNanos = 0;
						long userThreadDurationNanos = 0;
						// CPU time is summed over every thread that ran a step of this flow. Each
						// difference is divided by 1,000,000 and skipped if negative. Example:
						// user 2,000,000 to 5,000,000 adds 3, and total 1,000,000 to 9,000,000
						// adds 8.
						foreach (var contextKV in context.perThreadContext)
						{
							var threadContext = contextKV.Value;
							long userDurationNanos = (threadContext.fUserEndTimeNanos - threadContext.fUserStartTimeNanos) / 1000000L;
							if (userDurationNanos >= 0)
								userThreadDurationNanos += userDurationNanos;

							long pendingDuration = (threadContext.fTotalEndTimeNanos - threadContext.fTotalStartTimeNanos) / 1000000L;
							if (pendingDuration >= 0)
								totalThreadDurationNanos += pendingDuration;
						}

						// User time is capped at total time, so the system part is never negative.
						// With total 8 and user 3, system is 5.
						if (userThreadDurationNanos > totalThreadDurationNanos)
							totalThreadDurationNanos = userThreadDurationNanos;
						long systemThreadDurationThreaded = totalThreadDurationNanos - userThreadDurationNanos;

						repo = cpuTimeElement.getCPUUserTimerRepository();
						if (repo != null)
						{
							repo.update(BlamePointTracer.getUpdater(), userThreadDurationNanos, startTime, finishTime);
						}
						repo = cpuTimeElement.getCPUSystemTimerRepository();
						if (repo != null)
						{
							repo.update(BlamePointTracer.getUpdater(), systemThreadDurationThreaded, startTime, finishTime);
						}

						// The remaining wall time is the duration minus total CPU time; for a
						// duration of 450 and a total of 8 it is 442. It is passed as the third
						// figure to decorateTT.
						long systemDuration = duration - totalThreadDurationNanos;
						//Decorate transaction trace
						CpuTimingFeature.decorateTT(data, totalThreadDurationNanos, userThreadDurationNanos,  systemDuration);
					}
				}
				// The data is marked finished before the trace is built from it.
				data.setFinished(true);
				constructAndSendTrace(data, startTime, finishTime, melsabexTransactionElement, context);
			}
			// Only an owner sets releaseContext; ReleaseContext then clears the AsyncLocal so the
			// next flow on this execution context starts fresh.
			if (isContextOwner)
			{
				context.releaseContext = true;
			}
		}

		/// <summary>
		/// The AsyncLocal is cleared only after an owner has completed. Without an owner's
		/// completion the context stays for later steps of the flow.
		/// </summary>
		public void ReleaseContext(IStackElement elementData)
		{
			var _data = elementData as InvocationData;
			var context = _data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;
			if (context != null && context.releaseContext)
			{
				smTransactionContext.Value = null;
			}
		}

		/// <summary>
		/// Builds a component trace from the component name, the start time and the duration, with
		/// any child stored under CalledComponentKey as its single called component. It does
		/// nothing in BT role, and it needs mainCache from loadStartTraceData.
		/// </summary>
		private void constructAndSendTrace(InvocationData data, long startTime, long finishTime, MelsabexTransactionElement element, StateMachineTransactionContext context) 
		{
			if (IsBTRole) return;

			SharedCrossProcessData fetchedCache = context.mainCache;
			logger.debug(module, "Preparing to send the transaction trace");
			TransactionComponentData[] calledComponents;
			// check to see if a child component data to TransactionComponentData and save that in data
			TransactionComponentData calledTTCData = (data.get_Renamed(CalledComponentKey)) as TransactionComponentData;
			if (calledTTCData != null){
				calledComponents = new TransactionComponentData[]{calledTTCData};
			}
			else{
				calledComponents = kNoCalledComponents;
			}

			string componentName = GetUpdatedComponentName(element);

			long duration = finishTime - startTime;
			TransactionComponentData ttcd = TransactionComponentData.createMilliSecTransactionComponentData(componentName, startTime, duration, calledComponents);

			//Check if the current running transaction is being marked for collection
			bool markForCollection = FilterController.isCurrentTransactionMarkedForCollection();
			
			if (fetchedCache != null) 
			{
				//Class and method details needs to be added
				ttcd.getParameters().put("Class", context.FormatterCache.getValue("{namespaceandclassname}"));
				ttcd.getParameters().put("AsyncMethod", context.FormatterCache.getValue("{method}"));
				
				object appName = context.FormatterCache.getValue(AsyncStateMachineHelperTracer.ApplicationPlaceHolder);
				if (appName != null)
				{
					ttcd.getParameters().put("Application Name", appName);
				}				

				ttcd.getParameters().put("IsAsyncTrace", "true");

				// Legacy filters run only when the transaction is not already marked, because of
				// the short-circuit.
				markForCollection = markForCollection || FilterController.pessimisticLegacyFiltersExecute(ttcd);

				if(markForCollection)
				{
					// An owner queues the finished trace. A non-owner stores its component in the
					// data under CalledComponentKey instead, so an enclosing tracer attaches it as
					// a child.
					if(this.isContextOwner)
					{
						TransactionComponentData mTTC = ttcd;
						object bizDefMTTC = context.FormatterCache.getValue(AsyncStateMachineBlamePointTracer.BIZDEF_PLACEHOLDER);
	
						string placeholder = bizDefMTTC as string;
						// A non-empty business definition name wraps ttcd as the only child of a
						// new component with the same start and duration. If deferred BT
						// parameters were stored as a HashMapGlue, they replace that wrapper's
						// parameters.
						if (!(String.IsNullOrEmpty(placeholder)))
						{
							mTTC = TransactionComponentData.createMilliSecTransactionComponentData((string)(bizDefMTTC), startTime, finishTime - startTime, new TransactionComponentData[]{ttcd});
							object deferableBTParams = context.FormatterCache.getValue("Async.BT.Params");
							// If BT has params defer till now
							if (deferableBTParams is HashMapGlue)
							{
								mTTC.setParameters((MapGlue)(context.FormatterCache.getValue("Async.BT.Params") as HashMapGlue));
							}
						}
						else
						{
							mTTC = ttcd;
						}
						
						TransactionHarvestHelper.includeCorParams(mTTC.getParameters(), fetchedCache);

						//Set Trace Type to Normal. Its untraced by default
						mTTC.getParameters().put("Trace Type", "Normal");

		        		// The ID of the BT transaction trace, that made the outgoing call leading to this async trace generation, will be present in cache
						String btTxnTraceId = fetchedCache.getStringParamIn("TxnTraceId");
						if (btTxnTraceId != null)
						{
							mTTC.getParameters().put("CallerTxnTraceId", btTxnTraceId);
						}
						SequenceId seqID = fetchedCache.getSeqID();
						if (seqID != null)
						{
							String seqNoStr = seqID.getSequenceId();
							if (seqNoStr != null)
							{
								mTTC.getParameters().put("SeqNoCrossProcessData", seqNoStr);
							}
						}
						//Update all nested TTCs and Trace types
						string traceId = mTTC.getParameters().getValue("TxnTraceId") as string;
						int calledCmpCount = mTTC.getCalledComponentCount();
						var nextCmpnt = calledCmpCount > 0 ? mTTC.getCalledComponent(0) : null;
						while (calledCmpCount > 0) 
						{
							nextCmpnt.getParameters().put("TxnTraceId", traceId);
							calledCmpCount = nextCmpnt.getCalledComponentCount();
							if(calledCmpCount > 0)
								nextCmpnt = nextCmpnt.getCalledComponent(0);
						}
						
						agent.IAgent_queueEvent(mTTC);
						logger.debug(module, "Sent transaction trace");
					}
					else
					{
						//Add as a called component to the next component tracer's TT
						data.put(CalledComponentKey, ttcd);
					}
				}
			}
			else 
			{
				logger.error(module, "Valid Cross Process Data not received");
			}
		}

		/// <summary>
		/// Returns an empty name for a null element; with fragments enabled, every "Fragments" in
		/// the name becomes "Frontends".
		/// </summary>
		private string GetUpdatedComponentName(MelsabexTransactionElement element)
		{
			if (element == null)
			{
				return string.Empty;
			}
			string componentName = (element as BlameTransactionElement).getComponentName();
			if (this.bIsFragmentsEnabled)
			{
				if (componentName.Contains("Fragments"))
					componentName = componentName.Replace("Fragments", "Frontends");
			}
			return componentName;
		}


		/// <summary>
		/// The factory never shuts off and returns this same instance for every allocation, and
		/// release does nothing. State for each invocation therefore lives in InvocationData and
		/// the context, not in tracer fields.
		/// </summary>
		public override bool ITracerFactory_isShutoff() {
			return false;
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel() {
			return ReentrancyLevel.kInstance;
		}
		
			public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData param2) {
			return this;
		}

		public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer param2) {
		}

		/// <summary>
		/// On the first call for a context, this generates the main trace id and publishes it: as
		/// TxnTraceId going out in mainCache and as FrontendTxnTraceId in the component cache.
		/// Later calls only republish it, and the resulting id is pushed into AsyncLocalHelper.
		/// </summary>
		public void InitMainTraceRelated(InvocationData data)
		{
			StateMachineTransactionContext context = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;
			if(context != null)
			{
				SharedCrossProcessData componentCache = this.getComponentTracer().getCrossProcessDataCache();
				// initially main Trace Id is null. So set a new Id. FE has only Async TTs. So verify if a BT has been set as caller. 
				//If not remove the caller params
				if(context.mainTxnTraceId == null)
				{
					context.mainTxnTraceId = data.GenerateNewTraceId();
					context.mainCache.addParamOut("TxnTraceId", context.mainTxnTraceId);
					componentCache.addParamOut("FrontendTxnTraceId", context.mainTxnTraceId);
					componentCache.removeParamOut("Caller Component ID");
					// With no caller trace id from the incoming header, the caller's TxnTraceId,
					// timestamp and frontend id are removed from the incoming side of mainCache,
					// so the trace is not linked to a caller.
					if (com.melsabex.introscope.agent.util.AsyncLocalHelper.callerTxnTraceIdFromHeaderAsyncLocal.Value == null)
					{
						context.mainCache.removeParamIn("TxnTraceId");
						context.mainCache.removeParamIn("CallerTimestamp");
						context.mainCache.removeParamIn("FrontendTxnTraceId");
					}
				}
				else
				{
					componentCache.addParamOut("FrontendTxnTraceId", context.mainTxnTraceId);
				}
				var txnTraceId = componentCache.getStringParamOut("FrontendTxnTraceId");
				if (txnTraceId != null)
				{
					com.melsabex.introscope.agent.util.AsyncLocalHelper.UpdateFrontTxnTraceId(txnTraceId, logger, this.module);
				}
			}
		}

		/// <summary>
		/// Puts the main trace id into the incoming side of the component cache as both
		/// FrontendTxnTraceId and TxnTraceId, and removes the caller component id. It does nothing
		/// without a context.
		/// </summary>
		public void ProcessMainTraceRelated(IStackElement elementData)
		{
			InvocationData _data = elementData as InvocationData;
			StateMachineTransactionContext context = _data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;
			if (context != null)
			{
				var frontEndComponentCache = this.getComponentTracer().getCrossProcessDataCache();
				// Now invoke processIncomingCrossProcessData() so that nested sync/async TTs get correct corId through this cache						
				frontEndComponentCache.addParamIn("FrontendTxnTraceId", context.mainTxnTraceId);
				frontEndComponentCache.addParamIn("TxnTraceId", context.mainTxnTraceId);	
				frontEndComponentCache.removeParamIn("Caller Component ID");			
			}
		}
	}
}
