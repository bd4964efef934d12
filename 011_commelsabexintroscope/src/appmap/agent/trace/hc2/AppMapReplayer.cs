/*
 * Replays application-map tracers from enclosing invocation frames onto an app map stack, so that
 * work run by a subclass or a socket helper sees that stack as those frames set it up. A replay
 * picks the stack for a stack type and walks from the given InvocationData up through ancestor
 * frames that carry replayer tracers. It starts name tracers from the outermost frame inward, plus
 * the first non-name tracer that agrees to start, and links each started tracer into a callback
 * chain. The work then runs against the stack, and afterwards the chain is shut down. Errors other
 * than thread aborts go to a shared feedback channel that the static constructor builds once.
 */
using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.probe.net;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.socket;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.appmap.agent.trace.hc2 {

	public abstract class AppMapReplayer {
		private static readonly Module kModule = new Module("AppMapReplayer");

		/// <summary>
		/// Stays null when there is no agent, when getting the agent throws
		/// AgentNotAvailableException, or when the agent gives no feedback channel; every error
		/// handler below then drops the error silently.
		/// </summary>
		private static IModuleFeedbackChannel fFeedback;

		static AppMapReplayer() {
			IModuleFeedbackChannel ifc = null;
			try {
				IAgent agent = AgentShim.getAgent();
				if (agent != null) {
					IModuleFeedbackChannel temp = AgentShim.getAgent().IAgent_getModuleFeedback();
					if (temp != null) {
						IModuleFeedbackChannel safeWrapper = new AnonymousClassSafeFeedbackWrapper(temp, agent.IAgent_getGuaranteedCounter(), 20);
						ifc = safeWrapper;
					}
				}
			}
			catch (AgentNotAvailableException) {
			}
			fFeedback = ifc;
		}

		private class AnonymousClassSafeFeedbackWrapper : SafeFeedbackWrapper {
			internal AnonymousClassSafeFeedbackWrapper(IModuleFeedbackChannel Param1, IGuaranteedCounter Param2, int Param3) : base(Param1, Param2, Param3) {
			}
			/// <summary>
			/// Overridden empty, so reaching the wrapper's limit set in the base class triggers no
			/// further action.
			/// </summary>
			public override void doOnMaxError(int kMaxReportedErrors) {
			}
		}

		/// <summary>
		/// Node of a singly linked chain of started tracers; shutdown runs this node's doShutdown
		/// and then recurses into nextCallback, so a chain of n nodes recurses n calls deep.
		/// </summary>
		internal abstract class AppMapReplayerTracerCallback {
			internal AppMapReplayerTracerCallback nextCallback;

			internal abstract void doShutdown();

			internal virtual void shutdown() {
				doShutdown();
				if (nextCallback != null) {
					nextCallback.shutdown();
				}
			}
		}

		/// <summary>
		/// Runs between starting and shutting down the replayed tracers; if it throws,
		/// callback.shutdown is skipped and the exception reaches the error report in
		/// replayAppMapOnStack.
		/// </summary>
		public abstract void executeAppMap(IAppMapStack stack);

		/// <summary>
		/// Passes skipParentTracer as false, so ancestor frames are searched for a non-name tracer.
		/// </summary>
		public virtual void replayAppMapOnStack(IStackType type, InvocationData data, int tracerIndex) {
			try {
				replayAppMapOnStack(type, data, tracerIndex, false);
			}
			catch (System.Threading.ThreadAbortException tae) {
				throw tae;
			}
			catch (System.Exception e) {
				// The error entry carries only the message text; the debug entry carries the full
				// exception.
				if (fFeedback != null) {
					fFeedback.error(kModule, "Error while replying app map " + e.Message);
					fFeedback.debug(kModule, "Error while replying app map", e);
				}
			}
		}

		public virtual void replayAppMapOnStack(IStackType type, InvocationData data, int tracerIndex, bool skipParentTracer) {
			try {
				// With no data or an aborted transaction, nothing is replayed and executeAppMap is
				// not called.
				if (data == null || data.isTransactionAborted()) {
					return;
				}

				IAppMapStack stack = AppMapService.getStack(type);
				// The returned chain is null when no tracer was started; otherwise it must be shut
				// down after executeAppMap.
				AppMapReplayerTracerCallback callback = searchPreviousTracerAndExecute(type, stack, data, tracerIndex, skipParentTracer);
				executeAppMap(stack);
				if (callback != null) {
					callback.shutdown();
				}
			}
			catch (System.Threading.ThreadAbortException tae) {
				throw tae;
			}
			catch (System.Exception e) {
				if (fFeedback != null) {
					fFeedback.error(kModule, "Error while replying app map " + e.Message);
					fFeedback.debug(kModule, "Error while replying app map", e);
				}
			}
		}


		/// <summary>
		/// For each candidate non-name tracer, this first starts every name tracer on the path via
		/// doAppNamesReplay, then tries replay_startTrace. On success the name-tracer chain is hung
		/// behind the new node; on refusal those name tracers are shut down again.
		/// </summary>
		private static AppMapReplayerTracerCallback searchPreviousTracerAndExecuteOld(IStackType type, IAppMapStack stack, InvocationData data, int tracerIndex) {
			AppMapReplayerTracerCallback ret = null;
			InvocationData cursor = data;

			// On the starting frame only tracers before tracerIndex are tried; a negative
			// tracerIndex means the whole array.
			bool firstRun = tracerIndex >= 0;
			while (cursor != null) {

				ITracer[] tracers = cursor.getTracersByType(typeof(IAppMapReplayerTracer));

				for (int i = 0; i < (firstRun ? tracerIndex : tracers.Length); i++) {
					if (tracers[i] != null) {
						IAppMapReplayerTracer pt = (IAppMapReplayerTracer)tracers[i];
						if (pt.actsOnStack(type) && !pt.isAppMapNameTracer()) {
							AppMapReplayerTracerCallback previousCallback = doAppNamesReplay(data, type, stack);

							if (pt.replay_startTrace(i, cursor, stack)) {
								int j = i;
								InvocationData previousData = cursor;
								IAppMapReplayerTracer pt_ = pt;

								ret = new AnonymousClassAppMapReplayerTracerCallback(pt_, j, previousData, stack);

								ret.nextCallback = previousCallback;
								break;
							}
							else {
								if (previousCallback != null)
									previousCallback.shutdown();
							}
						}
					}
				}
				cursor = getParent(cursor);
				firstRun = false;
			}

			if (ret == null)
				return doAppNamesReplay(data, type, stack);

			return ret;
		}

		/// <summary>
		/// Callback node that shuts down the non-name tracer at index j on its frame.
		/// </summary>
		private class AnonymousClassAppMapReplayerTracerCallback : AppMapReplayerTracerCallback {
			public AnonymousClassAppMapReplayerTracerCallback(IAppMapReplayerTracer pt, int j, InvocationData previousData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				InitBlock(pt, j, previousData, stack);
			}
			private void InitBlock(IAppMapReplayerTracer pt, int j, InvocationData previousData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				this.pt = pt;
				this.j = j;
				this.previousData = previousData;
				this.stack = stack;
			}
			private IAppMapReplayerTracer pt;
			private int j;
			private InvocationData previousData;
			private IAppMapStack stack;
			internal override void doShutdown() {
				pt.replay_shutdown(j, previousData, stack);
			}
		}

		private class AnonymousClassAppMapReplayerTracerCallback1 : AppMapReplayerTracerCallback {
			public AnonymousClassAppMapReplayerTracerCallback1(IAppMapReplayerTracer pt, int j, InvocationData previousData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				InitBlock(pt, j, previousData, stack);
			}
			private void InitBlock(IAppMapReplayerTracer pt, int j, InvocationData previousData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				this.pt = pt;
				this.j = j;
				this.previousData = previousData;
				this.stack = stack;
			}
			private IAppMapReplayerTracer pt;
			private int j;
			private InvocationData previousData;
			private IAppMapStack stack;
			internal override void doShutdown() {
				pt.replay_shutdown(j, previousData, stack);
			}
		}

		/// <summary>
		/// Climbs IStackElement parents until it reaches an InvocationData whose trace factories
		/// include IAppMapReplayerTracer, and returns null at the root. If no such frame has been
		/// found, the (kMaxRecursive + 2)th step throws, so a cyclic or corrupt parent chain ends
		/// in an exception rather than an endless loop.
		/// </summary>
		private static InvocationData getParent(InvocationData data) {
			int i = 0;
			IStackElement cursor = data;
			do {
				cursor = cursor.getParent();
				if (cursor != null && cursor is InvocationData && ((InvocationData)cursor).hasTraceFactoryClass(typeof(IAppMapReplayerTracer)))
					return (InvocationData)cursor;
				if (i++ > StackRecursionHelper.kMaxRecursive) {
					throw new TransactionTransitionException("Exceeded depth of stack, most likely because the stack is corrupted.");
				}

			} while (cursor != null);
			return null;
		}

		/// <summary>
		/// Same search as getParent, but it follows getAppMapParent links and has no step counter;
		/// data must not be null.
		/// </summary>
		private static InvocationData getAppMapParent(InvocationData data) {
			InvocationData cursor = data;
			do {
				cursor = cursor.getAppMapParent();
				if (cursor != null && cursor.hasTraceFactoryClass(typeof(IAppMapReplayerTracer)))
					return cursor;
			} while (cursor != null);
			return null;
		}

		/// <summary>
		/// Searches the starting frame and then each replayer-bearing ancestor for a non-name
		/// tracer acting on type. For each candidate it replays the frames from the outermost down
		/// to data, starting name tracers and, at the candidate's own frame and index, the
		/// candidate itself. The first candidate whose replay_startTrace returns true ends the
		/// search.
		/// </summary>
		private static AppMapReplayerTracerCallback searchPreviousTracerAndExecute(IStackType type, IAppMapStack stack, InvocationData data, int tracerIndex, bool skipParentTracer) {
			// Only name tracers are replayed and no candidate is searched for.
			if (skipParentTracer)
				return doAppNamesReplay(data, type, stack);

			AppMapReplayerTracerCallback ret = null;
			InvocationData cursor = data;

			// Example: with tracerIndex 3, only indices 0, 1 and 2 are tried on the starting
			// frame, and every index is tried on its parents; with tracerIndex -1, every index is
			// tried everywhere.
			bool firstRun = tracerIndex >= 0;
			while (cursor != null) {

				ITracer[] tracers = cursor.getTracersByType(typeof(IAppMapReplayerTracer));

				for (int i = 0; i < (firstRun ? tracerIndex : tracers.Length); i++) {
					if (tracers[i] != null) {
						IAppMapReplayerTracer pt = (IAppMapReplayerTracer)tracers[i];
						if (pt.actsOnStack(type) && !pt.isAppMapNameTracer()) {

							// The frame list is rebuilt for each candidate because name tracers
							// started for a refused candidate are shut down before the next
							// candidate is tried.
							StackGlue reverseStack = getReverseStackOnCursor(data);
							InvocationData pop = null;
							AppMapReplayerTracerCallback previousCallback = null;
							AppMapReplayerTracerCallback lastCallback = null;
							while (!reverseStack.empty()) {
								pop = (InvocationData)reverseStack.pop();

								ITracer[] tracersPop = pop.getTracersByType(typeof(IAppMapReplayerTracer));

								for (int j = 0; j < tracersPop.Length; j++) {
									// The ret == null test starts the candidate only once, at the
									// moment the outward-in walk reaches its frame and index, so
									// it starts between the name tracers above it and those after
									// it.
									if (pop == cursor && j == i && ret == null) {
										if (pt.replay_startTrace(i, cursor, stack)) {
											int j_ = i;
											InvocationData previousData = cursor;
											IAppMapReplayerTracer pt_ = pt;
											ret = new AnonymousClassAppMapReplayerTracerCallback1(pt_, j_, previousData, stack);
											// When name tracers are already started, ret becomes
											// the head and points at them, while lastCallback
											// stays at their tail, so later name tracers still
											// append to a chain reachable from ret.
											if (previousCallback != null)
												ret.nextCallback = previousCallback;
											else
												previousCallback = lastCallback = ret;
										}
									}
									if (tracersPop[j] != null) {
										// Frames other than data contribute every name tracer. On
										// data itself, only tracers before tracerIndex count, or
										// before the candidate index i when tracerIndex is
										// negative. Example: on data holding [N0, N1, P2, N3] with
										// tracerIndex -1 and candidate P2, N0 and N1 start and N3
										// does not.
										if ((pop != data)
										    || (pop == data && tracerIndex >= 0 && j < tracerIndex)
										    || (pop == data && tracerIndex < 0 && j < i)) {
											IAppMapReplayerTracer pt_2 = (IAppMapReplayerTracer)tracersPop[j];
											if (pt_2.actsOnStack(type) && pt_2.isAppMapNameTracer()) {
												// Name tracers are chained whatever
												// replay_startTrace returns, so each of them later
												// gets replay_shutdown.
												pt_2.replay_startTrace(j, pop, stack);
												int j_ = j;
												InvocationData previousData = pop;
												IAppMapReplayerTracer pt_ = pt_2;
												if (previousCallback == null) {
													previousCallback = lastCallback = new AnonymousClassAppMapReplayerTracerCallback2(pt_, j_, previousData, stack);
												}
												else {
													// Each new name tracer is appended at the end of
													// the chain.
													lastCallback.nextCallback = new AnonymousClassAppMapReplayerTracerCallback3(pt_, j_, previousData, stack);
													lastCallback = lastCallback.nextCallback;
												}
											}
										}
									}
								}
							}
							// Success leaves the tracer loop here and the frame loop at the
							// matching check below.
							if (ret != null)
								break;
							// The candidate refused to start, so the name tracers started for it
							// are shut down before the next candidate is tried.
							if (previousCallback != null)
								previousCallback.shutdown();
						}
					}
				}
				if (ret != null)
					break;
				cursor = getParent(cursor);
				firstRun = false;
			}

			// No frame held a candidate that would start, so only name tracers are replayed.
			if (ret == null)
				return doAppNamesReplay(data, type, stack);

			return ret;
		}

		/// <summary>
		/// Callback classes 2 to 5 each call replay_shutdown with the index and frame captured when
		/// their tracer was started.
		/// </summary>
		private class AnonymousClassAppMapReplayerTracerCallback2 : AppMapReplayerTracerCallback {
			public AnonymousClassAppMapReplayerTracerCallback2(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				InitBlock(finalTracer, finalIndex, finalData, stack);
			}
			private void InitBlock(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				this.finalTracer = finalTracer;
				this.finalIndex = finalIndex;
				this.finalData = finalData;
				this.stack = stack;
			}
			private IAppMapReplayerTracer finalTracer;
			private int finalIndex;
			private InvocationData finalData;
			private IAppMapStack stack;
			internal override void doShutdown() {
				finalTracer.replay_shutdown(finalIndex, finalData, stack);
			}
		}

		private class AnonymousClassAppMapReplayerTracerCallback3 : AppMapReplayerTracerCallback {
			public AnonymousClassAppMapReplayerTracerCallback3(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				InitBlock(finalTracer, finalIndex, finalData, stack);
			}
			private void InitBlock(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				this.finalTracer = finalTracer;
				this.finalIndex = finalIndex;
				this.finalData = finalData;
				this.stack = stack;
			}
			private IAppMapReplayerTracer finalTracer;
			private int finalIndex;
			private InvocationData finalData;
			private IAppMapStack stack;
			internal override void doShutdown() {
				finalTracer.replay_shutdown(finalIndex, finalData, stack);
			}
		}

		private class AnonymousClassAppMapReplayerTracerCallback4 : AppMapReplayerTracerCallback {
			public AnonymousClassAppMapReplayerTracerCallback4(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				InitBlock(finalTracer, finalIndex, finalData, stack);
			}
			private void InitBlock(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				this.finalTracer = finalTracer;
				this.finalIndex = finalIndex;
				this.finalData = finalData;
				this.stack = stack;
			}
			private IAppMapReplayerTracer finalTracer;
			private int finalIndex;
			private InvocationData finalData;
			private IAppMapStack stack;
			internal override void doShutdown() {
				finalTracer.replay_shutdown(finalIndex, finalData, stack);
			}
		}

		private class AnonymousClassAppMapReplayerTracerCallback5 : AppMapReplayerTracerCallback {
			public AnonymousClassAppMapReplayerTracerCallback5(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				InitBlock(finalTracer, finalIndex, finalData, stack);
			}
			private void InitBlock(IAppMapReplayerTracer finalTracer, int finalIndex, InvocationData finalData, com.melsabex.introscope.agent.blame.IAppMapStack stack) {
				this.finalTracer = finalTracer;
				this.finalIndex = finalIndex;
				this.finalData = finalData;
				this.stack = stack;
			}
			private IAppMapReplayerTracer finalTracer;
			private int finalIndex;
			private InvocationData finalData;
			private IAppMapStack stack;
			internal override void doShutdown() {
				finalTracer.replay_shutdown(finalIndex, finalData, stack);
			}
		}

		/// <summary>
		/// Starts every name tracer acting on type, frame by frame from the outermost
		/// replayer-bearing ancestor down to cursor, and chains them in start order. Every index on
		/// cursor's own frame is included. Returns null when no name tracer matched.
		/// </summary>
		private static AppMapReplayerTracerCallback doAppNamesReplay(InvocationData cursor, IStackType type, IAppMapStack stack) {
			StackGlue reverseStack = getReverseStackOnCursor(cursor);
			InvocationData pop = null;
			AppMapReplayerTracerCallback ret = null;
			AppMapReplayerTracerCallback last = null;
			while (!reverseStack.empty()) {
				pop = (InvocationData)reverseStack.pop();

				ITracer[] tracers = pop.getTracersByType(typeof(IAppMapReplayerTracer));

				for (int j = 0; j < tracers.Length; j++) {
					if (tracers[j] != null) {
						IAppMapReplayerTracer pt = (IAppMapReplayerTracer)tracers[j];
						if (pt.actsOnStack(type) && pt.isAppMapNameTracer()) {
							pt.replay_startTrace(j, pop, stack);
							int j_ = j;
							InvocationData previousData = pop;
							IAppMapReplayerTracer pt_ = pt;
							if (ret == null) {
								ret = last = new AnonymousClassAppMapReplayerTracerCallback4(pt_, j_, previousData, stack);
							}
							else {
								// As above, each new node is appended at the end of the
								// chain.
								last.nextCallback = new AnonymousClassAppMapReplayerTracerCallback5(pt_, j_, previousData, stack);
								last = last.nextCallback;
							}
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Pushes pivot and then its replayer-bearing ancestors, so pops yield the outermost frame
		/// first; pivot is pushed even if it has no replayer tracer.
		/// </summary>
		private static StackGlue getReverseStackOnCursor(InvocationData pivot) {
			StackGlue reverseStack = new StackGlue();
			while (pivot != null) {
				reverseStack.push(pivot);
				pivot = getParent(pivot);
			}
			return reverseStack;
		}

		/// <summary>
		/// Replay app map data for socket connection.  This is used for CSM socket correlation on the agent.
		/// </summary>
		public static void replayForSockets(System.String ownerType, System.String level, InvocationData data, IntegerGlue tracerIndex, ManagedSocketMapHelper.ManagedSocketHelperReplayer executer) {
			try {
				if (data == null || data.isTransactionAborted()) {
					return;
				}

				// The stack type is looked up from level and ownerType, not passed in.
				IStackType type = AppMapService.getStackType(level, ownerType);
				IAppMapStack stack = AppMapService.getStack(type);
				// The boxed tracerIndex is unboxed here, and ancestor frames are always searched.
				AppMapReplayerTracerCallback callback = searchPreviousTracerAndExecute(type, stack, data, ((NumberGlue)tracerIndex).intValue(), false);

				// The socket helper's work runs while the replayed tracers are started, and
				// shutdown follows it.
				executer.executeOnStack(stack);

				if (callback != null) {
					callback.shutdown();
				}
			}
			catch (System.Threading.ThreadAbortException tae) {
				throw tae;
			}
			catch (System.Exception e) {
				if (fFeedback != null) {
					fFeedback.error(kModule, "Error while replying app map " + e.Message);
					fFeedback.debug(kModule, "Error while replying app map", e);
				}
			}
		}


		/// <summary>
		/// Execute app map naming directly, using data put in thread by child processes who can't alter the current or parent stack.
		/// </summary>
		public static void replayAppNamesCrossProcess(IAgent fAgent, SharedCrossProcessData cache) {
			try {
				// Walks app map parent links from the top of the virtual stack, not the getParent
				// chain used by the other replays.
				InvocationData cursor = VirtualStack.peekAppMap();
				StackGlue reverseStack = new StackGlue();
				while (cursor != null) {
					reverseStack.push(cursor);
					cursor = getAppMapParent(cursor);
				}
				// The agent triplet is pushed only when at least one frame was found, and before
				// any frame is replayed.
				if (!((AbstractCollectionGlue)reverseStack).isEmpty())
					AppMapApplicationNameTracer.pushAgentTriplet(fAgent, cache);
				InvocationData pop = null;
				while (!reverseStack.empty()) {
					pop = (InvocationData)reverseStack.pop();
					// Runs on each frame before its name tracers replay into the cache.
					pop.ensureCrossProcessCache();
					ITracer[] tracers = pop.getTracersByType(typeof(IAppMapReplayerTracer));

					for (int i = 0; i < tracers.Length; i++) {
						if (tracers[i] != null) {
							IAppMapReplayerTracer pt = (IAppMapReplayerTracer)tracers[i];
							// Here name tracers are not filtered by actsOnStack, and neither a
							// stack nor a callback chain is involved.
							if (pt.isAppMapNameTracer()) {
								AppMapApplicationNameTracer at = (AppMapApplicationNameTracer)pt;
								at.replay_crossProcess(pop, cache);
							}
						}
					}
				}
			}
			catch (System.Threading.ThreadAbortException tae) {
				throw tae;
			}
			catch (System.Exception e) {
				if (fFeedback != null) {
					fFeedback.error(kModule, "Error while replying app map " + e.Message);
					fFeedback.debug(kModule, "Error while replying app map", e);
				}
			}
		}
	}

}
