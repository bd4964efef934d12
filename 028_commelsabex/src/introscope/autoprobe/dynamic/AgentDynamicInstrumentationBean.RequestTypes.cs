/*
 * Nested helper types that carry out dynamic instrumentation requests for
 * AgentDynamicInstrumentationBean. ExecuteWithCallback wraps a caller's notification in a listener
 * and returns a server callback handle; its subclass AnonymousClassExecuteWithCallback34 removes
 * instrumentation for each entry in labels. ExecuteTemporary runs a change and, when the result is
 * not an error, attaches a callback whose closing schedules a heartbeat task that rolls the change
 * back once the bean reports it is not busy. ExportInstrumentationBaseDINotification merges
 * directive results as they arrive and passes the merged result to doWithResult when the last one
 * comes in.
 */
namespace com.melsabex.introscope.autoprobe.dynamic
{
	using System;
	using ClassMethodName = com.melsabex.introscope.agent.transformer.dynamic.ClassMethodName;
	using AAgentRemoteBean = com.melsabex.introscope.agent.beans.AAgentRemoteBean;
	using DynamicInstrumentationListener = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationListener;
	using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
	using IAgentDynamicInstrumentationServiceWithCallbacks = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IAgentDynamicInstrumentationServiceWithCallbacks;
	using IDynamicInstrumentationListener = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener;
	using BaseDINotification = com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace.BaseDINotification;
	using IBaseDINotification = com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace.IBaseDINotification;
	using Callback = com.melsabex.isengard.messageprimitives.callback.Callback;
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	using IMessagePipeData = com.melsabex.isengard.messageprimitives.pipe.IMessagePipeData;
	using ConnectionException = com.melsabex.isengard.messageprimitives.ConnectionException;
	using EndpointNotFoundException = com.melsabex.isengard.messageprimitives.pipe.EndpointNotFoundException;
	using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
	using IntervalHeartbeat = com.melsabex.util.heartbeat.IntervalHeartbeat;
	using WaitAndExecuteBehavior = com.melsabex.util.heartbeat.WaitAndExecuteBehavior;
	using ClassName = com.melsabex.util.classfile.dotnet.ClassName;
	using MethodName = com.melsabex.util.classfile.dotnet.MethodName;
	using IClassName = com.melsabex.util.classfile.IClassName;
	using IMethodName = com.melsabex.util.classfile.IMethodName;
	using InvalidClassNameException = com.melsabex.util.classfile.InvalidClassNameException;
	using InvalidMethodDescriptorException = com.melsabex.util.classfile.InvalidMethodDescriptorException;
	using InvalidMethodNameException = com.melsabex.util.classfile.InvalidMethodNameException;

	public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService
	{
        private partial class AnonymousClassExecuteWithCallback34 : ExecuteWithCallback
        {
            /// <summary>
            /// Treats each entry of labels as a class name and removes its instrumentation,
            /// delivering one result per entry through the listener. Only the final entry's result
            /// is marked as last. For labels [A, B], A is delivered with last = false and B with
            /// last = true. With no labels, nothing is delivered and the listener never sees a last
            /// result.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                IteratorGlue iter = labels.iterator();
                while (iter.hasNext())
                {
                    string className = (string) iter.next();
                    InstrumentationInfoResult result = Enclosing_Instance.removeInstrumentation(className, true);
                    // hasNext is checked after next() has taken the current entry, so it tells
                    // whether this entry is the final one.
                    if (iter.hasNext())
                    {
                        result.setLastResult(com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse);
                    }
                    else
                    {
                        result.setLastResult(com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                    }
                    listener.deliverResult(result);
                }
            }
        }

		/// <summary>
		/// Subclasses supply execute and rollback. executeTemporary runs execute and ties the
		/// rollback to the closing of a callback that is handed back with the result.
		/// </summary>
		private abstract class ExecuteTemporary
		{
			/// <summary>
			/// Set only by executeTemporary and read by removeInstrumentationByLineNumber and the
			/// closing path, so executeTemporary must run before either of them.
			/// </summary>
			private AgentDynamicInstrumentationBean parent;

			internal abstract DynamicInstrumentationResult execute();

			internal abstract void rollback();

			internal virtual DynamicInstrumentationResult executeTemporary(AgentDynamicInstrumentationBean parent)
			{
				this.parent = parent;
				DynamicInstrumentationResult result = execute();
				// An error result gets no callback, so no rollback is ever scheduled for a change
				// that failed.
				if (!result.isError())
				{
					ICallback callback = new AnonymousClassICallback(parent, this);
					// The local ICallback is wrapped in a Callback bound to the parent's post
					// office and stored on the result. The rollback starts from that callback's
					// closing.
					Callback realCallback = new Callback(parent.getMyPostOffice(), typeof(ICallback), callback);
					result.setCallback(realCallback);
				}
				return result;
			}

            private class AnonymousClassICallback : ICallback, IMessagePipeData
            {
                private AgentDynamicInstrumentationBean parent;

                public AnonymousClassICallback(AgentDynamicInstrumentationBean parent, ExecuteTemporary enclosingInstance)
                {
                    InitBlock(parent, enclosingInstance);
                }

                private void InitBlock(AgentDynamicInstrumentationBean parent, ExecuteTemporary enclosingInstance)
                {
                    this.parent = parent;
                    Enclosing_Instance = enclosingInstance;
                }

                public ExecuteTemporary Enclosing_Instance { get; private set; }


                /// <summary>
                /// Uses kTempInstrumentationHeartbeat when it is set and otherwise the agent's
                /// config heartbeat. The task name gets the current milliseconds appended so each
                /// closing produces a distinct name. The behavior object is not stored here; it is
                /// only constructed with the heartbeat, the value 100 and the name.
                /// </summary>
                public virtual void closing()
                {
                    IntervalHeartbeat realHeart = kTempInstrumentationHeartbeat;
                    if (realHeart == null)
                    {
                        realHeart = Enclosing_Instance.parent.getAgent().IAgent_getConfigHeartbeat();
                    }
                    new AnonymousClassWaitAndExecuteBehavior(parent, this, realHeart, 100, "Rolling Back Temporary Intrumentation" + SystemGlue.currentTimeMillis());
                }

                private class AnonymousClassWaitAndExecuteBehavior : WaitAndExecuteBehavior
                {
                    private AgentDynamicInstrumentationBean parent;

                    private void InitBlock(AgentDynamicInstrumentationBean parent, AnonymousClassICallback enclosingInstance)
                    {
                        this.parent = parent;
                        Enclosing_Instance = enclosingInstance;
                    }

                    public AnonymousClassICallback Enclosing_Instance { get; private set; }

                    internal AnonymousClassWaitAndExecuteBehavior(AgentDynamicInstrumentationBean parent, AnonymousClassICallback enclosingInstance, IntervalHeartbeat Param1, long Param2, string Param3) : base(Param1, Param2, Param3, null)
                    {
                        InitBlock(parent, enclosingInstance);
                    }

                    /// <summary>
                    /// Rolls back only when the bean's isNotBusy(false) returns true, and then
                    /// returns true. While the bean is busy it returns false. Any exception is
                    /// logged and also returns true. decreaseBusy runs in finally on every path,
                    /// including the busy path that returns false.
                    /// </summary>
                    protected internal override bool execute()
                    {
                        try
                        {
                            if (Enclosing_Instance.Enclosing_Instance.parent.isNotBusy(false))
                            {
                                Enclosing_Instance.Enclosing_Instance.rollback();
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        catch (Exception t)
                        {
                            // The error level gets only the message, and the exception itself goes
                            // to the debug level.
                            Enclosing_Instance.Enclosing_Instance.parent.getLog().error(AgentDynamicInstrumentationBean.kModule, "Unable to remove Temporary instrumentation on callback closing");
                            Enclosing_Instance.Enclosing_Instance.parent.getLog().debug(AgentDynamicInstrumentationBean.kModule, "Unable to remove Temporary instrumentation on callback closing", t);
                            return true;
                        }
                        finally
                        {
                            Enclosing_Instance.Enclosing_Instance.parent.decreaseBusy();
                        }
                    }
                }
            }

			/// <summary>
			/// Reads the line number by casting info to AbstractInstrumentationInfo, so other
			/// InstrumentationInfo types throw an uncaught cast exception. It then parses the class
			/// and method names and asks the parent to remove the temporary instrumentation at that
			/// line. If a name or descriptor is invalid, the exception is swallowed, so nothing is
			/// removed and nothing is logged.
			/// </summary>
			protected internal virtual void removeInstrumentationByLineNumber(InstrumentationInfo info)
			{
				try
				{
					int lineNumber = ((AbstractInstrumentationInfo) info).getLineNumber();
					IClassName className = ClassName.getClassName(info.getClassName());
					IMethodName methodName = MethodName.getMethodName(info.getMethodName());

					parent.getLog().verbose(kModule, "Temporary instrumentation for class " + className + " is being removed");
					InstrumentationInfoResult result = parent.removeTemporaryInstrumentation(lineNumber, className, methodName);
					parent.getLog().verbose(kModule, "Temporary instrumentation for class " + className + " has been removed: " + result.getStatus());
				}
				catch (InvalidClassNameException)
				{
				}
				catch (InvalidMethodDescriptorException)
				{
				}
				catch (InvalidMethodNameException)
				{
				}
			}
		}

		/// <summary>
		/// Accumulates the DynamicDirectivesResult parts of a multi-part reply and hands one merged
		/// result to doWithResult when the part marked last arrives.
		/// </summary>
		public abstract class ExportInstrumentationBaseDINotification : IBaseDINotification, ICallback, IMessagePipeData
		{
            /// <summary>
            /// The dynamicDirectiveResult that is the result that contains all the directives that should be exported. </summary>
            private DynamicDirectivesResult firstResult;

            /// <summary>
            /// The label which identifies the type of instrumentation that is exported by this callback. </summary>
            private string fLabel;


            public ExportInstrumentationBaseDINotification(string label)
            {
                fLabel = label;
            }

            /// <summary>
            /// Simply collect the dynamicDirectivesResults in the firstResult.
            /// If the result is the last result the doWithResult() method is called </summary>
            /// <param name="result"> a dynamic instrumentation result </param>
            public virtual void executeOnResult(DynamicInstrumentationResult result)
            {
                // The first directive result is copied through the copy constructor, and later
                // ones only add their PBD lines to that copy. Example: R1 carries line a and R2
                // carries line b and is marked last; doWithResult then receives a copy of R1 that
                // holds both a and b. Results of other types add nothing, but their last flag
                // still counts below.
                if (result != null && result is DynamicDirectivesResult)
                {
                    if (firstResult == null)
                    {
                        firstResult = new DynamicDirectivesResult((DynamicDirectivesResult) result);
                    }
                    else if (firstResult != null)
                    {
                        firstResult.addPbdLines(((DynamicDirectivesResult) result).getPbdLines());
                    }
                }
                // If no directive result was collected before the last result, doWithResult is not
                // called. firstResult is not cleared afterwards, so any later result would merge
                // into the same object.
                if (result != null && result.isLastResult().booleanValue() && firstResult != null)
                {
                    doWithResult(firstResult);
                }
            }

            /// <summary>
            /// This abstract method needs to be implemented by subclasses. In this method the subclass should
            /// send the directive to a consumer of the directives. </summary>
            /// <param name="result"> the dynamic directive result </param>
            public abstract void doWithResult(DynamicDirectivesResult result);

            /// <summary>
            /// Method to return the label. </summary>
            /// <returns> a label </returns>
            protected internal virtual string getLabel()
            {
                return fLabel;
            }

            /// <summary>
            /// Returns the IBaseDINotification as characterizing class. </summary>
            /// <returns> the <seealso cref="IBaseDINotification"/> </returns>
            public virtual Type getCharacterizingClass()
            {
                return typeof(IBaseDINotification);
            }

            /// <summary>
            /// Nothing needs to be freed so do nothing on closing. </summary>
            public virtual void closing()
            {
            }
		}

		/// <summary>
		/// execute(BaseDINotification) builds a listener around the caller's notification, creates
		/// a server callback handle, runs the subclass's execute(listener) synchronously and then
		/// returns the handle. Every failure reaches the caller as a ConnectionException.
		/// </summary>
		internal abstract class ExecuteWithCallback
		{
			private AgentDynamicInstrumentationBean parent;
            /// <summary>
            /// Written only when performance debugging is enabled. It is an instance field, so the
            /// same instance must not be used for two executions at once.
            /// </summary>
            private long start;

			protected internal abstract void execute(IDynamicInstrumentationListener listener);

			protected internal ExecuteWithCallback()
			{
			}

			private string fPerformanceLogIdentifier;
			protected internal ExecuteWithCallback(AgentDynamicInstrumentationBean parent, string logIdentifier)
			{
				this.parent = parent;
				this.fPerformanceLogIdentifier = logIdentifier;
			}

			public virtual Callback execute(BaseDINotification callback)
			{
				if (fIsPerformanceDebugEnabled)
				{
					start = com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis();
				}
				try
				{
					// The subclass sends every result to the caller through this listener, which
					// targets the caller's notification via the parent's post office.
					IDynamicInstrumentationListener listener = new DynamicInstrumentationListener(parent.getLog(), kModule, parent.getMyPostOffice(), callback);

					ICallback serverCallback = new AnonymousClassICallback(this);
					// The handle is created before the work runs but returned only after
					// execute(listener) has finished.
					Callback serverCallbackHandle = new Callback(parent.getMyPostOffice(), typeof(ICallback), serverCallback);
					execute(listener);
					return serverCallbackHandle;
				}
				catch (EndpointNotFoundException e)
				{
                    // Both catch blocks wrap the exception in a ConnectionException, so callers
                    // see no other exception type from this method.
                    parent.getLog().error(kModule, "Cannot connect callback");
					throw new ConnectionException((Exception) e);
				}
				catch (Exception e)
				{
					parent.getLog().error(kModule, "Unexpected error in Dynamic Instrumentation Invocation");
					parent.getLog().debug(kModule, "Unexpected error in Dynamic Instrumentation Invocation", e);
					throw new ConnectionException(e);
				}
				finally
				{
					// Runs in finally, so the timing is logged for both success and failure.
					// Example: start 1000 and end 1042 logs "Execute in 42 ms" followed by the
					// identifier.
					if (fIsPerformanceDebugEnabled)
					{
						  long end = com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis();
						  parent.getAgent().IAgent_getModuleFeedback().debug(kPerformanceModule, "Execute in " + (end - start) + " ms " + fPerformanceLogIdentifier);
					}
				}
			}
            private class AnonymousClassICallback : ICallback, IMessagePipeData
            {
                public AnonymousClassICallback(ExecuteWithCallback enclosingInstance)
                {
                    InitBlock(enclosingInstance);
                }

                private void InitBlock(ExecuteWithCallback enclosingInstance)
                {
                    Enclosing_Instance = enclosingInstance;
                }

                public ExecuteWithCallback Enclosing_Instance { get; private set; }

                /// <summary>
                /// Closing the server callback releases nothing and triggers no rollback, unlike
                /// the callback used by ExecuteTemporary.
                /// </summary>
                public virtual void closing()
                {
                }
            }
		}

		/// <summary>
		/// The three CommonExecute variants differ in their entry point: one returns a result, one
		/// also runs with callbacks, and one takes the class and method names of both the target
		/// and the caller.
		/// </summary>
		private interface ExecuteInstrumentation : CommonExecute
		{
			DynamicInstrumentationResult execute();
		}



		private interface ExecuteInstrumentationWithCallback : ExecuteInstrumentation, CommonExecute
		{
			void executeWithCallbacks();
		}

		private interface ExecuteInstrumentationWithClassNames : CommonExecute
		{
			DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames);
		}
	}
}
