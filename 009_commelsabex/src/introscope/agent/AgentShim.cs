namespace com.melsabex.introscope.agent
{
	using System;
	using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
	using ExceptionProcessor = com.melsabex.introscope.agent.exception.ExceptionProcessor;
	using IMethodTracer = com.melsabex.introscope.agent.trace.IMethodTracer;
	using EmptyMethodTracer = com.melsabex.introscope.agent.trace.EmptyMethodTracer;
	using IParameterizedMethodTracer = com.melsabex.introscope.agent.trace.IParameterizedMethodTracer;
	using IModeledClass = com.melsabex.util.classfile.IModeledClass;
	using IModeledMethod = com.melsabex.util.classfile.IModeledMethod;
	using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
	using ProtectionDomainGlue = com.melsabex.dotnetglue.java.security.ProtectionDomainGlue;
	using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
	using ThreadGlue = com.melsabex.dotnetglue.java.lang.ThreadGlue;
	using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
	using StringGlue = com.melsabex.dotnetglue.java.lang.StringGlue;
	using DateFormatGlue = com.melsabex.dotnetglue.java.text.DateFormatGlue;
	using AInstrumentationHelper = com.melsabex.introscope.agent.transformer.dynamic.AInstrumentationHelper;
	using com.melsabex.util.feedback;
	using com.melsabex.util.classfile;
	using NameUtilities = com.melsabex.util.classfile.NameUtilities;
	using com.melsabex.introscope.spec.metric;

	/// <summary> <p><code>AgentShim</code> provides a means to wrap an agent and protect
	/// the wrapped agent(s) from specific exceptions.  Using an <code>AgentShim</code>
	/// allows for the development of agent either local to a JVM or remotely.
	/// It also allows for the possibility of swapping out agent implementations
	/// at startup or run time.  It is also capable of synchronizing requests
	/// between multiple agents.
	/// </p><p><b>This instance does not actually have an agent imbedded in it, instead
	/// it contains a way of creating the actual agent and call it<b></p><p>
	/// The AgentShim is friend to TraceEngine, it may access non-public methods and
	/// member objects of the Agent.
	/// </p>
	/// </summary>
	public class AgentShim : IAgentShim
	{
        /// <summary><tt>IAgentShim</tt> singleton instance per process</summary>
        private static AgentShim sSingletonAgentShim;

		/// <summary>
		/// Fallback tracer handed back whenever the agent cannot or must not be reached, so
		/// instrumented code always gets a tracer object. It stays null only if the static
		/// constructor failed to create it.
		/// </summary>
		private static IParameterizedMethodTracer sDesperationTracer;

		/// <summary>creates a thread local variable the agent shim can use </summary>
		private static ThreadLocalGlue fThreadLocalData = new AnonymousClassThreadLocal();

		/// <summary>
		/// Fallback feedback channel, used whenever no delegate agent exists. It is also the
		/// channel the delegate agent is built with.
		/// </summary>
		private AgentShimFeedbackChannel fFeedbackChannel;

		private string fMainClassName;

		/// <summary><tt>IAgent</tt> delegate instance if any </summary>
		protected internal IAgent fDelegate;

		/// <summary>true once fDelegate has finished its initialisation; until then only the creating thread gets it</summary>
		private volatile bool fDelegateInitialized;

		/// <summary>if this is true, then we have tried to create the delegate and failed </summary>
		private bool fDelegateCreationHasFailed;

		/// <summary>
		/// This is static even though only instance methods change it, so forcing affects every
		/// shim. The constructor resets it to false.
		/// </summary>
		private static bool fDebug_ForceAgentNotAvailable;

		/// <summary>this is the exception, if any, that was thrown during the static initialization of the agent shim</summary>
		private static System.Exception sExceptionCapturedDuringDesparationTracerCreation;

		/// <summary>
		/// Replays an exception that the static constructor could only store, because no feedback
		/// channel existed yet at that point.
		/// </summary>
		private static void  reportStaticInitializationExceptions(IModuleFeedbackChannel feedback)
		{
			if (sExceptionCapturedDuringDesparationTracerCreation != null)
			{
				feedback.error(sExceptionCapturedDuringDesparationTracerCreation);
			}
		}

		/// <summary>
		/// Used only to prefix error lines that go to the standard error stream. It never throws;
		/// on any failure or null formatter it yields an empty string, so the error line is still
		/// written.
		/// </summary>
		private static System.String safeGetTimestamp()
		{
			try
			{
				// The two numeric arguments pick the date and time styles of the formatter.
				DateFormatGlue format = DateFormatGlue.getDateTimeInstance(3, 1);
				if (format != null)
				{
					return format.format(System.DateTime.Now);
				}
			}
			catch (System.Exception)
			{
			}
			return "";
		}
		
		public static IAgentShim getAgentShim()
		{
			return getAgentShim(null);
		}

		/// <summary>this is just the oldinstance method converted to static </summary>
		public static IAgentShim getAgentShim(System.String mainClassName)
		{
			return internalGetAgentShim(mainClassName);
		}

		/// <summary>work like getAgentShim, but also return the agent </summary>
		public static IAgent getAgent()
		{
			return getAgentShim().IAgentShim_getAgent();
		}

		/// <summary>work like getAgentShim, but also return the agent </summary>
		public static IAgent getAgent(System.String mainClassName)
		{
			return getAgentShim(mainClassName).IAgentShim_getAgent();
		}

		/// <summary>Only this <code>class</code> should get an <code>AgentShim</code>
		/// reference via this method.  Drop-in agents (including <code>Agent</code>),
		/// should not, because to do so would potentially be a circular dependency.
		/// The shim constructs and uses a drop-in agent, and if the agent were
		/// to grab a shim, there would be infinite recursion. </summary>
		/// <returns> the systemwide singleton <tt>IAgentShim</tt> instance </returns>
		private static AgentShim internalGetAgentShim(System.String mainClassName)
		{
			// Unlocked fast path. The null check is repeated under the lock in createAgentShim, so
			// racing callers still build only one shim.
			if (sSingletonAgentShim == null)
			{
				createAgentShim(mainClassName);
			}
			// This can still be null when creation failed, because createAgentShim swallows the
			// failure. The public getters pass that null on.
			return sSingletonAgentShim;
		}

		/// <summary>
		/// Creation failures are reported and swallowed here, so the singleton stays null and a
		/// later call tries again.
		/// </summary>
		private static void createAgentShim(System.String mainClassName)
		{
			// The lock on the type object serialises shim creation across the whole process.
			lock (typeof(AgentShim))
			{
				try
				{
					if (sSingletonAgentShim == null)
					{
						sSingletonAgentShim = doCreateAgentShim(mainClassName);
					}
					return ;
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					// Interrupt and abort pass through every catch in this file, so the host
					// thread's cancellation is never swallowed.
					throw e;
				}
				catch (System.Threading.ThreadAbortException e)
				{
					throw e;
				}
				catch (System.Exception e)
				{
					try
					{
						// Validation mode gets its own report in addition to the standard error
						// output.
						if (AInstrumentationHelper.isValidate())
						{
							AInstrumentationHelper.getValidationFeedbackChannel().error(AgentShim.safeGetTimestamp() + " [ERROR] [IntroscopeAgent] Unable to create AgentShim", e);
						}
						System.Console.Error.WriteLine(AgentShim.safeGetTimestamp() + " [ERROR] [IntroscopeAgent] Unable to create AgentShim");
						SupportClass.WriteStackTrace(e, System.Console.Error);
					}
					catch (System.Threading.ThreadInterruptedException e2)
					{
						throw e2;
					}
					catch (System.Threading.ThreadAbortException e2)
					{
						throw e2;
					}
					catch (System.Exception)
					{
						//Uh Oh
					}
					return ;
				}
			}
		}

		/// <summary>
		/// Retries construction once after an interrupt. A second interrupt gives up with
		/// AgentNotAvailableException.
		/// </summary>
		private static AgentShim doCreateAgentShim(System.String mainClassName)
		{
			bool interrupted = false;
			AgentShim doneResult = null;
			while (doneResult == null)
			{
				try
				{
					doneResult = new AgentShim(mainClassName);
				}
				catch (System.Threading.ThreadInterruptedException)
				{
					if (interrupted)
					{
						throw new AgentNotAvailableException("The thread was interrupted multiple times while creating the AgentShim.  The Agent will not run.");
					}
					interrupted = true;
				}
			}
			// The swallowed interrupt is raised again on the current thread, so the host still
			// sees it.
			if (interrupted)
			{
				//Let the caller know, which may propagate upwards
				ThreadGlue.currentThread().interrupt();
			}
			return doneResult;
		}

		/// <summary>A utility that agent or sys under management code can use to report an error, if
		/// no logging has been initialized yet, this will print to system.err (this should never
		/// happen because Agent (the default real runtime Agent will buffer output and report it
		/// to this method later after logging has been initialized.
		/// This is also called by other tools that report error back to the user
		/// (ex: the AOP tool that instruments classes)
		/// </summary>
		/// <param name="message"></param>
		/// <param name="t"></param>
        public static void handleError(string message, System.Exception t)
		{
			try
			{
				// This may create the delegate agent as a side effect. Until one exists, the
				// shim's own channel receives the report.
				AgentErrorReporter.safeReportError(getAgentShim().IAgentShim_getModuleFeedback(), message, t);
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
				// There's nothing we can do to improve the situation, so rather then
				// exasperating it, we drop this error on the floor
			}
		}

        public static void handleDebug(string message, System.Exception t)
		{
			try
			{
				AgentErrorReporter.safeReportDebug(getAgentShim().IAgentShim_getModuleFeedback(), message, t);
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
				// There's nothing we can do to improve the situation, so rather then
				// exasperating it, we drop this error on the floor
			}
		}

		protected internal AgentShim(System.String mainClassName)
		{
			// Each new shim resets the static force flag.
			fDebug_ForceAgentNotAvailable = false;
			try
			{
				fMainClassName = mainClassName;
				//Should be done by virtue of being default value
				fDelegate = null;
				//Should be done by virtue of being default value
				fDelegateCreationHasFailed = false;
				fFeedbackChannel = new AgentShimFeedbackChannel();
				// Must run after the feedback channel exists. The static constructor had no
				// channel to report to.
				reportStaticInitializationExceptions(fFeedbackChannel);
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
				try
				{
					System.Console.Error.WriteLine(AgentShim.safeGetTimestamp() + " [ERROR] [IntroscopeAgent] A problem occurred while attempting to initialize");
					SupportClass.WriteStackTrace(t, System.Console.Error);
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
				// Uh oh
				}
			}
		}

		/// <summary>
		/// The checks run in this order. The force flag wins. A ready delegate is returned without
		/// locking; while it is still initialising, only the thread building it gets it. A thread
		/// already building the delegate gets null before it exists, so it does not re-enter
		/// creation. After a failure the result is null and creation is never retried.
		/// </summary>
		private IAgent getDelegateAgent()
		{
			if (fDebug_ForceAgentNotAvailable)
			{
				return null;
			}
			if (fDelegate != null && (fDelegateInitialized || isDelegateCreationInProgress()))
			{
				return fDelegate;
			}
			// The flag is per thread, so only the creating thread's re-entrant calls see true.
			// Other threads go on to block on the lock in createDelegate.
			if (isDelegateCreationInProgress())
			{
				return null;
			}
			if (fDelegateCreationHasFailed)
			{
				return fDelegate;
			}
			return createDelegate(fMainClassName);
		}

		private IAgent createDelegate(System.String mainClassName)
		{
			// Double-checked under the instance lock, so only one thread builds the delegate.
			// Threads that were waiting see the result or the failure flag.
			lock (this)
			{
				if (fDelegate != null)
				{
					return fDelegate;
				}
				if (fDelegateCreationHasFailed)
				{
					return fDelegate;
				}
				
				// Marks this thread before construction, so instrumentation hooks fired while the
				// agent loads return early instead of recursing into creation.
				setDelegateCreationInProgress();
				try
				{
					doCreateDelegate(mainClassName);
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					throw e;
				}
                catch (System.Threading.ThreadAbortException e)
                {
                    throw e;
                }
                catch (System.Exception e)
				{
					// When this system property is set, nothing is reported and only the failure
					// flag is recorded.
					if (SystemGlue.getProperty("com.melsabex.probebuilder.wizard") == null)
					{
						if (AInstrumentationHelper.isValidate())
						{
							AInstrumentationHelper.getValidationFeedbackChannel().error("A problem occurred while attempting to create the delegate agent", e);
						}
						
						try
						{
							// These two steps run before handleError, so the report is written
							// directly instead of staying in the buffer.
							fFeedbackChannel.removeAsyncLoggingFromHeartbeat();
							// if this agent was to keep running and shouldn't have problems
							fFeedbackChannel.setShouldBuffer(false);
							handleError("A problem occurred while attempting to create the delegate agent", e);
						}
						catch (System.Threading.ThreadInterruptedException e2)
						{
							throw e2;
						}
						catch (System.Threading.ThreadAbortException e2)
						{
							throw e2;
						}
						catch (System.Exception)
						{
						}
					}
					// The failure is permanent for this shim: getDelegateAgent and createDelegate
					// both stop retrying once this is set, and the agent published early is dropped.
					fDelegate = null;
					fDelegateCreationHasFailed = true;
				}
				finally
				{	
					// This is cleared in finally, so a thrown interrupt or abort cannot leave the
					// thread stuck in creation mode.
					clearDelegateCreationInProgress();
				}

				return fDelegate;
			}
		}

		/// <summary>
		/// Two phases, construction then post-construction initialisation. Each phase is retried
		/// after an interrupt. The pending flag is shared across both phases, so a total of two
		/// interrupts ends creation.
		/// </summary>
		protected internal virtual void  doCreateDelegate(System.String mainClassName)
		{
			bool interruptWasPending = false;
			enterprise.EnterpriseAgent agent = null;
			
			bool keepLooping = false;
			while (!keepLooping)
			{
				try
				{
					agent = runtime.NativeConcreteAgentFactory.newConcreteAgent(fFeedbackChannel, mainClassName);
					// fDelegate is published to the creating thread before initialisation finishes;
					// other threads wait for fDelegateInitialized. It is reset to null if
					// initialisation is given up or fails.
					fDelegate = agent.createAgentWrapper(agent);
					keepLooping = true;
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					if (interruptWasPending)
					{
						fFeedbackChannel.error("The thread was interrupted multiple times while creating the Agent.  The Agent will not run.");
						fFeedbackChannel.debug(e);
						throw new AgentNotAvailableException();
					}
					fFeedbackChannel.info("The thread was interrupted while creating the Agent.  Agent creation will be retried.");
					interruptWasPending = true;
				}
			}
			
			keepLooping = false;
			while (!keepLooping)
			{
				try
				{
					agent.postConstructionInitialize();
					keepLooping = true;
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					if (interruptWasPending)
					{
						fDelegate = null;
						fFeedbackChannel.error("The thread was interrupted multiple times while initializing the Agent.  The Agent will not run.");
						fFeedbackChannel.debug(e);
						throw new AgentNotAvailableException();
					}
					fFeedbackChannel.info("The thread was interrupted while initializing the Agent.  Agent initialization will be retried.");
					interruptWasPending = true;
				}
			}
			fDelegateInitialized = true;
			
			// A swallowed interrupt is restored once the agent is ready, so the host still sees
			// it.
			if (interruptWasPending)
			{
				// Let the rest of the app see this, so they
				// can terminate cleanly if they would otherwise
				// catch this exception and continue working.
				ThreadGlue.currentThread().interrupt();
			}
		}

		/// <summary>obtain a feedback conduit to pass along to users,
		/// even if the agent shim cannot get to a real agent </summary>
		public IModuleFeedbackChannel IAgentShim_getModuleFeedback()
		{
			// When there is no delegate, the shim's own channel is returned, so callers always get
			// a usable channel.
			IAgent result = getDelegateAgent();
			if (result != null)
			{
				return result.IAgent_getModuleFeedback();
			}
			return fFeedbackChannel;
		}
		
		/// <summary>Get the agent, creating it if it has not been created yet. </summary>
		/// <returns> instance of real agent we're wrapping, or
        /// null when the creation of the agent is in progress
        /// on the current thread
        /// @throws com.melsabex.introscope.agent.AgentNotAvailableException
        /// if no agent is available
        /// </returns>
		public IAgent IAgentShim_getAgent()
		{
            IAgent result = getDelegateAgent();
			// A null result during creation on this thread is returned as null. Any other null
			// result, whether failure or forced, throws.
			if (result == null)
			{
				if (isDelegateCreationInProgress())
				{
					return null;
				}
				throw new AgentNotAvailableException();
			}
			return result;
		}
		
		/// <summary>Return value is whether the given metric has been shut off via BCI</summary>
		public virtual bool IAgentShim_isMetricShutOff(AgentMetric metric)
		{
			IAgent result = getDelegateAgent();
			// A missing agent counts as shut off, so no metric is produced without an agent.
			return result == null || result.IAgent_isMetricShutOff(metric);
		}


		/// <summary> Method for controlling the agent shim's markice aspects in order to fully
		/// exercise use cases. Should never be called by the production component. Causes the
		/// getDelegateAgent method to return null.
		/// 
		/// </summary>
		/// <param name="forceAgentNotAvailable">should be <tt>true</tt>. If it is not, then this turns
		/// off this kind of debugging option.
		/// </param>
		public void  debug_forceAgentNotAvailable(bool forceAgentNotAvailable)
		{
			fDebug_ForceAgentNotAvailable = forceAgentNotAvailable;
		}
		
		/// <summary>gets thread local info</summary>
		public static System.Object getAgentShimThreadLocal()
		{
			// The value is created lazily per thread by AnonymousClassThreadLocal.initialValue, so
			// it is never null. The casts below rely on its type.
			return fThreadLocalData.getValue();
		}
		
		/// <summary>infoblob method that checks a flag</summary>
		public static bool isDelegateCreationInProgress()
		{
			return isDelegateCreationInProgress(getAgentShimThreadLocal());
		}
		
		/// <summary>infoblob method that checks a flag</summary>
		/// <param name="tl">The thread data object that should be checked
		/// </param>
		public static bool isDelegateCreationInProgress(System.Object tl)
		{
			return ((AgentShimThreadLocalData) tl).fDelegateCreationInProgress;
		}
		
		/// <summary>sets a thread local infoblob</summary>
		public static void  setDelegateCreationInProgress()
		{
			setDelegateCreationInProgress(getAgentShimThreadLocal());
		}
		
		/// <summary>sets a thread local infoblob</summary>
		/// <param name="tl">The thread data object that should be set
		/// </param>
		public static void  setDelegateCreationInProgress(System.Object tl)
		{
			((AgentShimThreadLocalData) tl).fDelegateCreationInProgress = true;
		}
		
		/// <summary>clears a thread local infoblob (effectively same as set false)</summary>
		public static void  clearDelegateCreationInProgress()
		{
			clearDelegateCreationInProgress(getAgentShimThreadLocal());
		}
		
		/// <summary>clears a thread local infoblob (effectively same as set false)</summary>
		/// <param name="tl">The thread data object that should be cleared
		/// </param>
		public static void  clearDelegateCreationInProgress(System.Object tl)
		{
			((AgentShimThreadLocalData) tl).fDelegateCreationInProgress = false;
		}

		/// <returns>current process's status </returns>
		public static bool isThreadInAgentCode()
		{
			return isThreadInAgentCode(getAgentShimThreadLocal());
		}
		
		/// <returns>current process's status </returns>
		/// <param name="tl">The thread data object that should be checked
		/// </param>
		public static bool isThreadInAgentCode(System.Object tl)
		{
			// This is a counter, not a flag, so nested entries stay "inside" until it returns to
			// zero.
			return ((AgentShimThreadLocalData) tl).fExecutionInsideAgentCode > 0;
		}
		
		/// <summary>sets the current thread to inside agent code state </summary>
		public static void  setThreadInAgentCode()
		{
			setThreadInAgentCode(getAgentShimThreadLocal());
		}
		
		/// <summary>sets the current thread to inside agent code state </summary>
		/// <param name="tl">The thread data object that should be set
		/// </param>
		public static void setThreadInAgentCode(System.Object tl)
		{						
			// counter incremented to protect against recursion
			AgentShimThreadLocalData wtl = (AgentShimThreadLocalData)tl;
			// Re-entry raises the count, for example to 2 for a nested transform. A matching exit
			// brings it back to 1.
			wtl.fExecutionInsideAgentCode++;
		}
		
		/// <summary>sets the current thread to no longer be inside agent code </summary>
		public static void  clearThreadInAgentCode()
		{
			clearThreadInAgentCode(getAgentShimThreadLocal());
		}
		
		/// <summary>sets the current thread to no longer be inside agent code 
		/// Sets the counter to zero so any counter increments from previous 
		/// ProbeBuilder methods are ignored 
		/// </summary>
		/// <param name="tl">The thread data object that should be cleared
		/// </param>
		public static void  clearThreadInAgentCode(System.Object tl)
		{
			((AgentShimThreadLocalData) tl).fExecutionInsideAgentCode = 0;
		}
		
		/// <summary>sets the current thread to no longer be inside agent code 
		/// by setting the counter to zero
		/// </summary>
		public static void  exitThreadInAgentCode()
		{
			// This overload resets the counter to zero; the overload that takes the thread data
			// decrements it by one.
			clearThreadInAgentCode(getAgentShimThreadLocal());
		}
		
		/// <summary>sets the current thread to no longer be inside agent code 
		/// Decrements the counter by one 
		/// </summary>
		/// <param name="tl">The thread data object that should be updated
		/// </param>
		public static void exitThreadInAgentCode(System.Object tl)
		{
			AgentShimThreadLocalData wtl = (AgentShimThreadLocalData)tl;
			// Undoes exactly one setThreadInAgentCode. If there were no matching set, the count
			// would go below zero.
			wtl.fExecutionInsideAgentCode -= 1;
		}
		
		/// <summary> API method to support the ProbeBuilder.
		/// Force AgentShim initialization to happen in a controlled manner,
		/// within the first requesting instrumented method.
		/// </summary>
		/// <param name="mainClassName">The main class the agent is running under. This can be left null if the main class is unmodified.
		/// </param>
		public static void  ProbeBuilderEntryPoint_initializeAgentShim(System.String mainClassName)
		{
			// If this thread is already building the delegate, the request is ignored, so
			// instrumented code hit during agent loading does not recurse.
			if (isDelegateCreationInProgress())
			{
				return ;
			}
			try
			{
				AgentShim agentShim = internalGetAgentShim(mainClassName);
				if (agentShim != null)
				{
					// Called only for its side effect of creating the delegate eagerly. The return
					// value is ignored.
					IAgent unused = agentShim.getDelegateAgent();
				}
				return ;
			}
			catch (System.Threading.ThreadInterruptedException e)
			{
				throw e;
			}
			catch (System.Threading.ThreadAbortException e)
			{
				throw e;
			}
			catch (System.Exception oops)
			{
				try
				{
					handleError("A problem occurred while initializing the Agent shim", oops);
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
				// There's nothing we can do to improve the situation, so rather then
				// exasperating it, we drop this error on the floor
				}
			}
		}
		
		/// <summary> API method to support the ProbeBuilder.
		/// Enable the agent to process thrown exceptions.
		/// </summary>
		/// <param name="exception">the throwable object
		/// </param>
		/// <param name="className">a string concatenation of the package and class name
		/// </param>
		/// <param name="methodName">the name of the method thrown from
		/// </param>
		public static void  ProbeBuilderEntryPoint_traceThrownException(System.Exception  exception, System.String className, System.String methodName)
		{
			// The thread data is fetched once and reused for every check and update in this hook.
			System.Object tl = getAgentShimThreadLocal();
			if (isDelegateCreationInProgress(tl))
			{
				return ;
			}
			// Agent code running on this thread can raise exceptions itself. Skipping them here
			// stops tracing from recursing into itself.
			if (isThreadInAgentCode(tl))
			{
				return ;
			}
			try
			{
				setThreadInAgentCode(tl);
				ExceptionProcessor.traceThrownException(exception, className, methodName);
				return ;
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
				try
				{
					handleError("A problem occurred while tracing a thrown exception", t);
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
				// No action in case of handleError exception
				}
				return ;
			}
			finally
			{
				// Clear resets the counter to zero, not by one.
				clearThreadInAgentCode(tl);
			}
		}
		
		/// <summary> API method to support the ProbeBuilder.
		/// Enable the agent to process caught exceptions.
		/// </summary>
		/// <param name="exception">the throwable object
		/// </param>
		/// <param name="className">a string concatenation of the package and class name 
		/// </param>
		/// <param name="methodName">the name of the method thrown from
		/// </param>
		public static void  ProbeBuilderEntryPoint_traceCaughtException(System.Exception  exception, System.String className, System.String methodName)
		{
			System.Object tl = getAgentShimThreadLocal();
			if (isDelegateCreationInProgress(tl))
			{
				return ;
			}
			if (isThreadInAgentCode(tl))
			{
				return ;
			}
			try
			{
				setThreadInAgentCode(tl);
				ExceptionProcessor.traceCaughtException(exception, className, methodName);
				return ;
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
				try
				{
					handleError("A problem occurred while tracing a caught exception", t);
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
				// No action in case of handleError exception
				}
				return ;
			}
			finally
			{
				clearThreadInAgentCode(tl);
			}
		}
		
		/// <summary> API method to support the ProbeBuilder.
		/// Load the exit metric timing method tracer
		/// </summary>
		/// <param name="probeHashCode">a hashcode computed in ProbeBuilder that allows the agent
		/// to find and load the correct MetricMatch. This is needed because a particular
		/// JavaClass can be instrumented multiple ways for different MetricMatches.
		/// </param>
		/// <param name="probeClassName">the dotted class name of the method.
		/// </param>
		/// <param name="probeMethodName">the dotted method name.
		/// </param>
		/// <param name="probeMethodDescriptor">this method descriptor is in JSL format
		/// </param>
		/// <param name="tracedObject">the object instance, or <tt>null</tt> if the method call was not recorded on an object instance.
		/// </param>
		/// <param name="tracerEncoding">Unique encoding of the tracer.
		/// </param>
		/// <returns> tracer
		/// </returns>
		public static IMethodTracer ProbeBuilderEntryPoint_loadTracer(int probeHashCode, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.Object tracedObject, System.String tracerEncoding)
		{
			System.Object tl = getAgentShimThreadLocal();
			if (isDelegateCreationInProgress(tl))
			{
				// During creation, and on re-entry, the hook gets the fallback tracer instead of
				// touching the agent.
				return sDesperationTracer;
			}
			if (isThreadInAgentCode(tl))
			{
				return sDesperationTracer;
			}
			try
			{
				setThreadInAgentCode(tl);
				// IAgentShim_getAgent can throw AgentNotAvailableException. The catch below turns
				// that into the fallback tracer.
				return getAgentShim().IAgentShim_getAgent().IAgent_loadTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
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
				try
				{
					handleError("A problem occurred while loading the tracers for " + NameUtilities.generateFullMethodName(probeClassName, probeMethodName, probeMethodDescriptor) + ".", t);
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
				// There's nothing we can do to improve the situation, so rather then
				// exasperating it, we drop this error on the floor
				}
			}
			finally
			{
				clearThreadInAgentCode(tl);
			}
			
			// Reached only after the catch path, so every failure still yields a tracer.
			return sDesperationTracer;
		}
		
		/// <summary> API method to support the ProbeBuilder.
		/// Load the parameterized exit metric timing method tracer
		/// </summary>
		/// <param name="probeHashCode">a hashcode computed in ProbeBuilder that allows the agent
		/// to find and load the correct MetricMatch. This is needed because a particular
		/// JavaClass can be instrumented multiple ways for different MetricMatches.
		/// </param>
		/// <param name="probeClassName">the dotted class name of the method.
		/// </param>
		/// <param name="probeMethodName">the dotted method name.
		/// </param>
		/// <param name="probeMethodDescriptor">this method descriptor is in JSL format
		/// </param>
		/// <param name="tracedObject">the object instance, or <tt>null</tt> if the method call was not recorded on an object instance.
		/// </param>
		/// <param name="tracerEncoding">Unique encoding of the tracer.
		/// </param>
		/// <returns> tracer
		/// </returns>
		public static IParameterizedMethodTracer ProbeBuilderEntryPoint_loadParameterizedTracer(int probeHashCode, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.Object tracedObject, System.String tracerEncoding)
		{
			System.Object tl = getAgentShimThreadLocal();
			if (isDelegateCreationInProgress(tl))
			{
				return sDesperationTracer;
			}
			if (isThreadInAgentCode(tl))
			{
				return sDesperationTracer;
			}
			try
			{
				setThreadInAgentCode(tl);
				return getAgentShim().IAgentShim_getAgent().IAgent_loadParameterizedTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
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
				try
				{
					handleError("A problem occurred while loading the tracers for " + NameUtilities.generateFullMethodName(probeClassName, probeMethodName, probeMethodDescriptor) + ".", t);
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
				// There's nothing we can do to improve the situation, so rather then
				// exasperating it, we drop this error on the floor
				}
			}
			finally
			{
				clearThreadInAgentCode(tl);
			}
			
			return sDesperationTracer;
		}
		
		/// <summary> API method to support the ProbeBuilder.
		/// Report an event to the agent.
		/// These events are to have dynamic templates
		/// applied to events through the configuration.
		/// that is, a format is given in the configuration, and the templates are applied
		/// to get a resulting levent to generate.
		/// </summary>
		/// <param name="eventSpecificReference">An object that uniquely identifies an event
		/// to a reader, doesn't need to mean anything in particular, 
		/// may be a reference to a String as a name, or a reference to an object, 
		/// that has some toString that is unique.
		/// </param>
		/// <param name="probeClassName">the dotted class name of the method.
		/// </param>
		/// <param name="probeMethodName">the dotted method name.
		/// </param>
		/// <param name="probeMethodDescriptor">this method descriptor is in JSL format
		/// </param>
		/// <param name="eventNoticingClass">class name that noticed the tracer.  this is a string constant.
		/// </param>
		/// <param name="eventType">A client specified event type
		/// </param>
		/// <param name="eventSpecificData">free form, non-delimted text describining specific event! 
		/// Since information is non-delimited, there can only be one entry.  It may be XML-camel
		/// compliant text value, or a comma-delimited array entry.
		///</param>
		/// <param name="eventSpecificData2">free form, non-delimted text describining specific event! </param>
		public static void  ProbeBuilderEntryPoint_noticeEvent(System.Object eventSpecificReference, System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.String eventNoticingClass, System.String eventType, System.String eventSpecificData, System.String eventSpecificData2)
		{
			System.Object tl = getAgentShimThreadLocal();
			if (isDelegateCreationInProgress(tl))
			{
				return ;
			}
			if (isThreadInAgentCode(tl))
			{
				return ;
			}
			try
			{
				setThreadInAgentCode(tl);
				getAgentShim().IAgentShim_getAgent().IAgent_noticeEvent(probeClassName, probeMethodName, probeMethodDescriptor, eventNoticingClass, eventType, eventSpecificReference, eventSpecificData, eventSpecificData2);
				return ;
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
				try
				{
					handleError("A problem occurred while noticing an " + eventType + " event in " + NameUtilities.generateFullMethodName(probeClassName, probeMethodName, probeMethodDescriptor) + ".", t);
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
				// There's nothing we can do to improve the situation, so rather then
				// exasperating it, we drop this error on the floor
				}
				return ;
			}
			finally
			{
				clearThreadInAgentCode(tl);
			}
		}

		/// <summary> API method to support the ProbeBuilder.
		/// Optionally replace a method's exit value.
		/// 
		/// </summary>
		/// <param name="origResult">The method's original return value
		/// </param>
		/// <param name="tracedObject">the traced object on which the method was invoked. may be <tt>null</tt>
		/// </param>
		/// <param name="substituterName">name of the substituter
		/// </param>
		public static System.Object ProbeBuilderEntryPoint_substituteResult(System.Object origResult, System.Object tracedObject, System.String substituterName)
		{
			// Initialised to the original value, so every early return and failure path passes the
			// method's own result through unchanged.
			System.Object result = origResult;
			System.Object tl = getAgentShimThreadLocal();
			if (isDelegateCreationInProgress(tl))
			{
            	return result;
			}
			if (isThreadInAgentCode(tl))
			{
            	return result;
			}
			try
			{
				setThreadInAgentCode(tl);
				result = getAgentShim().IAgentShim_getAgent().substituteResult(tracedObject, origResult, substituterName);
				return result;
			}
			catch (System.Threading.ThreadInterruptedException e)
			{
				throw e;
			}
			catch (System.Threading.ThreadAbortException e)
			{
				throw e;
			}
			catch (System.Exception oops)
			{
				try
				{
					handleError("A problem occurred while doing result substitution", oops);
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
				// There's nothing we can do to improve the situation, so rather then
				// exasperating it, we drop this error on the floor
				}
				return result;
			}
			finally
			{
				clearThreadInAgentCode(tl);
			}
		}

		/// <summary> API method to support the ProbeBuilder.
		/// Triggers the transformation and precaching of an instrumented assembly
		/// </summary>
        public static void ProbeBuilderEntryPoint_transformAssembly(int assemblyID, string assemblyPath)
		{
			System.Object tl = getAgentShimThreadLocal();
			// Unlike the other hooks, this one has no in-agent-code check, so nested calls still
			// reach the agent.
			if (isDelegateCreationInProgress(tl))
			{
				return ;
			}
			try
			{
				setThreadInAgentCode(tl);
				getAgentShim().IAgentShim_getAgent().IAgent_transformAssembly(assemblyID, assemblyPath);
				return ;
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
				try
				{
					handleError("A problem occurred while transforming " + assemblyPath, t);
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
				// No action in case of handleError exception
				}
				return ;
			}
			finally
			{
				// NOTE use Exit rather than Clear, because there is a high likelyhood of recursion in
				// and out of transformClass.
				exitThreadInAgentCode(tl);
			}
		}
	
		/// <summary> API method to support the ProbeBuilder.
		/// Provide a hook for the agent to transform classes.
		/// 
		/// </summary>
		/// <param name="classLoaderIsAvailable">this is true if the loader is really a classLoader object
		/// </param>
		/// <param name="loader">The loader passed to the transform class
		/// </param>
		/// <param name="className">this is the <b>JVM</b> class name, e.g. <code>java/util/Map</code>
		/// </param>
		public static sbyte[] ProbeBuilderEntryPoint_transformClass(bool classLoaderIsAvailable, ClassLoaderGlue loader, System.String className, System.Type classBeingRedefined, ProtectionDomainGlue protectionDomain, sbyte[] classBytes)
		{
            System.Object tl = getAgentShimThreadLocal();
			// During delegate creation only new class loads are skipped. A redefinition of an
			// existing type still goes on to the agent.
			if (isDelegateCreationInProgress(tl) && classBeingRedefined == null)
			{
				return null;
			}
			try
			{
				setThreadInAgentCode(tl);
				sbyte[] result = getAgentShim().IAgentShim_getAgent().IAgent_transformClass(    classLoaderIsAvailable, loader, className, classBeingRedefined, protectionDomain, classBytes);
                return result;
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
				try
				{
					handleError("A problem occurred while transforming " + className, t);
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
				// No action in case of handleError exception
				}
			}
			finally
			{
				// NOTE use Exit rather than Clear, because there is a high likelyhood of recursion in
				// and out of transformClass.
				exitThreadInAgentCode(tl);
			}
			// Null is the "no transformation" result, used for every failure.
			return null;
		}
		
		/// <summary> API method to support the ProbeBuilder.
		/// Provide a hook for the agent to transform a particular method.
		/// </summary>
		/// <param name="modeledClass">IModeledClass describing the class
		/// </param>
		/// <param name="modeledMethod">IModeledMethod describing the method
		/// </param>
		/// <param name="methodBytes">byte[] containing the ByteCode
		/// </param>
		/// <param name="contextCallback">context callback object
		/// </param>
		public static sbyte[] ProbeBuilderEntryPoint_transformMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes, System.Object contextCallback)
		{
			System.Object tl = getAgentShimThreadLocal();
			if (isDelegateCreationInProgress(tl))
			{
				return null;
			}
			try
			{
				setThreadInAgentCode(tl);
				sbyte[] result = getAgentShim().IAgentShim_getAgent().IAgent_transformMethod(modeledClass, modeledMethod, methodBytes, contextCallback);
				return result;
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
				try
				{
					handleError("A problem occurred while transforming method " + modeledClass.getClassName()?.ToString() + "." + modeledMethod.getMethodName()?.ToString(), t);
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
				// No action in case of handleError exception
				}
			}
			finally
			{
				// NOTE use Exit rather than Clear, because there is a high likelyhood of recursion in
				// and out of transformClass.
				exitThreadInAgentCode(tl);
			}
			
			return null;
		}

		/// <summary>
		/// Only the fallback tracer is built here. Any failure is kept and reported later by the
		/// first shim's constructor, because no feedback channel exists yet.
		/// </summary>
		static AgentShim()
		{
			try
			{
				sDesperationTracer = new EmptyMethodTracer();
			}
			// can't happen
			catch (System.Exception oops)
			{
				try
				{
					sExceptionCapturedDuringDesparationTracerCreation = oops;
				}
				catch (System.Exception)
				{
				}
			}
		}
		
		internal class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			public AnonymousClassThreadLocal()
			{
			}
			/// <summary>
			/// Each thread starts outside agent code, not creating the delegate.
			/// </summary>
			protected override System.Object initialValue()
			{
				AgentShimThreadLocalData res = new AgentShimThreadLocalData();
				res.fDelegateCreationInProgress = false;
				res.fExecutionInsideAgentCode = 0;
				return res;
			}
		}
		
		/// <summary>
		/// Per-thread state. It is reached only through the helpers above, which cast the object
		/// they are given to this type.
		/// </summary>
		private class AgentShimThreadLocalData
		{
			public bool fDelegateCreationInProgress;
			public int fExecutionInsideAgentCode;
		}
	}
}
