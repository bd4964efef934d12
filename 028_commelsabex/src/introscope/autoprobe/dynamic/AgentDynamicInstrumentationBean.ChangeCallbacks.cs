/*
 * Each nested class captures the arguments of one dynamic instrumentation request and later
 * replays them against the enclosing AgentDynamicInstrumentationBean. The ExecuteWithCallback
 * subclasses keep their patterns, names and bean reference in fields set by InitBlock. Their
 * execute(listener) calls one overload of addPermanentInstrumentation, addInstrumentation,
 * addTemporaryInstrumentation or assignLabel and hands the resulting InstrumentationInfoResult to
 * listener.deliverResult. The label removal class instead returns a merged result from execute()
 * after removing every entry tied to a label. The two export classes do not export inline: they
 * put an IExecutableItem on the agent's shared async queue, and that item runs
 * exportInstrumentation and closes the DynamicDirectivesNotification if the export throws or is
 * aborted.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace ;
using com.melsabex.util.task;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.postofficehub.link.net;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.messageprimitives.callback;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
    public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService
    {
        private partial class AnonymousClassExecuteInstrumentation11 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
        {
            /// <summary>
            /// The constructor only forwards to InitBlock, so the label is captured now and is not
            /// resolved against the bean's instrumentation until execute runs.
            /// </summary>
            public AnonymousClassExecuteInstrumentation11(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(labelName, enclosingInstance);
            }
            private void InitBlock(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.labelName = labelName;
                this.enclosingInstance = enclosingInstance;
            }
            /// <summary>
            /// Returns the bean reference captured at construction; the object never checks it, so
            /// a null bean passed in would surface only when execute first dereferences it.
            /// </summary>
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Removes every instrumentation currently assigned to labelName, one entry at a time,
            /// and returns a single result that merges the infos of each successful removal. For
            /// example, a label with three entries where the second removal fails yields a result
            /// holding the infos from the first and third removals, plus one warning in the log.
            /// </summary>
            public virtual DynamicInstrumentationResult execute()
            {
                // The accumulator starts as a fresh result built with 0, and only successful
                // removals add to it. A label that resolves to an empty list therefore returns
                // this result untouched.
                InstrumentationInfoResult result = new InstrumentationInfoResult(0);
                // The label is resolved once, before any removal, so the loop works on the list as
                // it stood at lookup time rather than re-reading it after each removal.
                InstrumentationInfoResult labelInfo = Enclosing_Instance.getLabelInstrumentationInfo(labelName);
                // A failed lookup skips the loop entirely; no removal is attempted in that case.
                if (!labelInfo.isError())
                {
                    ListGlue labelInfos = labelInfo.getInstrumentationInfos();
                    IteratorGlue it = labelInfos.iterator();
                    while (it.hasNext())
                    {
                        // Entries are cast to InstrumentationInfo, so the list returned by
                        // getInstrumentationInfos must hold only that type or the cast throws and
                        // ends the loop.
                        InstrumentationInfo info = (InstrumentationInfo)it.next();
                        // The debug line is written before the removal call, so the attempt is
                        // still logged if removeInstrumentation throws.
                        Enclosing_Instance.getLog().debug(kModule, "Instrumentation " + info.getResourceName() + " for class " + info.getClassName() + " and method " + info.getMethodName() + " is being removed");
                        // Removal is keyed on the entry's method, class, resource, tracer type and
                        // group; the label itself is not passed, so whatever removeInstrumentation
                        // matches on those five values decides what goes.
                        InstrumentationInfoResult individualResult = Enclosing_Instance.removeInstrumentation(info.getMethodName(), info.getClassName(), info.getResourceName(), info.getTracerType(), info.getGroupName());
                        if (!individualResult.isError())
                        {
                            // Only the infos of the successful removal are merged; the individual
                            // result's status is not copied into the accumulator.
                            result.addIntrumentationInfo(individualResult.getInstrumentationInfos());
                        }
                        else
                        {
                            // A failed removal is only logged with its status code. The
                            // accumulated result is not marked as an error and the loop moves on,
                            // so a caller sees partial failure only as entries missing from the
                            // returned infos.
                            Enclosing_Instance.getLog().warn(kModule, "Instrumentation " + info.getResourceName() + " for class " + info.getClassName() + " and method " + info.getMethodName() + " has not been removed: errot code is " + individualResult.getStatus().ToString());
                        }

                    }
                }
                else
                {
                    // When the label lookup itself fails, its contents, including the error state,
                    // are copied into the returned result so the caller gets the lookup's failure.
                    result.importAll(labelInfo);
                }
                // The return value is the accumulator in both branches, which is why the error
                // case imports into it rather than returning labelInfo directly.
                return result;
            }
        }

        /// <summary>
        /// Deferred request that makes permanent instrumentation from a method pattern, class
        /// pattern, resource name, tracer type and group, using the five-argument overload of
        /// addPermanentInstrumentation.
        /// </summary>
        private class AnonymousClassExecuteWithCallback2 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            /// <summary>
            /// These fields hold the request arguments from construction until execute runs; they
            /// are set once in InitBlock and not changed afterwards.
            /// </summary>
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Param1 and Param2 go to the ExecuteWithCallback base constructor unchanged, while
            /// enclosingInstance is stored separately and is what execute uses to reach the bean.
            /// </summary>
            internal AnonymousClassExecuteWithCallback2(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
            }
            /// <summary>
            /// Runs the add with the captured arguments and delivers whatever result comes back,
            /// error or not; this class does no error handling or cleanup of its own.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addPermanentInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName));
            }
        }

        /// <summary>
        /// Deferred permanent add that also carries calling method and class patterns and a label,
        /// matching the eight-argument addPermanentInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback3 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            /// <summary>
            /// The calling patterns are kept apart from methodPattern and classPattern and are
            /// passed ahead of them, in the order the overload expects.
            /// </summary>
            private string callingMethodPattern;
            private string callingClassPattern;
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private string labelName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.callingMethodPattern = callingMethodPattern;
                this.callingClassPattern = callingClassPattern;
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.labelName = labelName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Same construction pattern as the other callbacks: base arguments go up unchanged and
            /// the request values are stored by InitBlock.
            /// </summary>
            internal AnonymousClassExecuteWithCallback3(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
            }
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                // Argument order here must match the overload exactly; every parameter is a
                // string, so swapping two of them would still compile but send the wrong value.
                listener.deliverResult(Enclosing_Instance.addPermanentInstrumentation(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, labelName));
            }
        }

        /// <summary>
        /// Deferred permanent add with a label that builds on the general addInstrumentation call
        /// and repairs the outcome itself rather than delegating to addPermanentInstrumentation.
        /// </summary>
        private class AnonymousClassExecuteWithCallback4 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private string labelName;
            /// <summary>
            /// The bean reference is needed three times in execute: for the add, for the removal on
            /// failure and for the final synchronization.
            /// </summary>
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.labelName = labelName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Param1 and Param2 are passed to the base constructor unchanged, the same as in the
            /// other callback classes.
            /// </summary>
            internal AnonymousClassExecuteWithCallback4(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
            }
            /// <summary>
            /// A two-step permanent add. If the add fails, any partial instrumentation for the same
            /// five values is removed and the original failure is delivered. If it succeeds, the
            /// result is passed through synchronizePermanentResult and that result is delivered
            /// instead.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                // Calling method and calling class are passed as null and the permanent flag
                // constant is given explicitly, so this call differs from the plain
                // addInstrumentation overloads used by the other callbacks.
                InstrumentationInfoResult result = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, labelName, IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag);
                if (result.isError())
                {
                    // The removal uses the same method, class, resource, tracer type and group as
                    // the failed add. Its own result is discarded, so a failed cleanup is neither
                    // reported nor logged here.
                    Enclosing_Instance.removeInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName);
                    // The listener receives the original add failure, not the removal outcome, and
                    // the early return skips synchronization.
                    listener.deliverResult(result);
                    return;
                }
                // Only a successful add reaches this point. The listener gets the value
                // synchronizePermanentResult returns, which replaces the add result.
                result = Enclosing_Instance.synchronizePermanentResult(result);
                listener.deliverResult(result);
            }
        }

        /// <summary>
        /// Deferred request that calls the three-argument addInstrumentation with only method
        /// pattern, class pattern and resource name, leaving tracer type, group and label to that
        /// overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback5 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Same construction pattern as the other callbacks; only three request values are
            /// captured besides the bean reference.
            /// </summary>
            internal AnonymousClassExecuteWithCallback5(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, enclosingInstance);
            }
            /// <summary>
            /// Delivers the add result directly to the listener, whether it succeeds or fails.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName));
            }
        }

        /// <summary>
        /// Deferred add that also fixes tracer type and group, calling the five-argument
        /// addInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback6 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback6(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
            }
            /// <summary>
            /// The result goes straight to the listener; this class adds no checks or cleanup.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName));
            }
        }

        /// <summary>
        /// Deferred add like the previous class, plus a label name, calling the six-argument
        /// addInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback7 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private string labelName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.labelName = labelName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback7(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
            }
            /// <summary>
            /// The label is the last argument, matching the overload's parameter order; the outcome
            /// is delivered unchanged.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName, labelName));
            }
        }

        /// <summary>
        /// Deferred add restricted by calling method and calling class patterns, calling the
        /// seven-argument addInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback8 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string callingMethodPattern;
            private string callingClassPattern;
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.callingMethodPattern = callingMethodPattern;
                this.callingClassPattern = callingClassPattern;
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback8(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
            }
            /// <summary>
            /// The calling patterns come first in the call, ahead of the target method and class
            /// patterns; the result is delivered as returned.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addInstrumentation(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName));
            }
        }

        /// <summary>
        /// Deferred request for temporary instrumentation with only method pattern, class pattern
        /// and resource name, the three-argument addTemporaryInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback9 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback9(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, enclosingInstance);
            }
            /// <summary>
            /// Forwards to addTemporaryInstrumentation and delivers its result with no handling of
            /// its own.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addTemporaryInstrumentation(methodPattern, classPattern, resourceName));
            }
        }

        /// <summary>
        /// Deferred temporary add that also sets tracer type and group, the five-argument
        /// addTemporaryInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback10 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback10(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
            }
            /// <summary>
            /// The result of the temporary add is passed to the listener as returned.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addTemporaryInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName));
            }
        }

        /// <summary>
        /// Deferred temporary add with tracer type, group and label, the six-argument
        /// addTemporaryInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback11 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private string labelName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.labelName = labelName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback11(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
            }
            /// <summary>
            /// The label goes last, as the overload expects; no error handling happens here.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addTemporaryInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName, labelName));
            }
        }

        /// <summary>
        /// Deferred temporary add restricted by calling method and calling class patterns, the
        /// seven-argument addTemporaryInstrumentation overload.
        /// </summary>
        private class AnonymousClassExecuteWithCallback12 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string callingMethodPattern;
            private string callingClassPattern;
            private string methodPattern;
            private string classPattern;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.callingMethodPattern = callingMethodPattern;
                this.callingClassPattern = callingClassPattern;
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback12(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
            }
            /// <summary>
            /// The calling patterns are passed first, then the target patterns, resource, tracer
            /// type and group; the result is delivered unchanged.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.addTemporaryInstrumentation(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName));
            }
        }

        /// <summary>
        /// Deferred request that assigns a label to the instrumentation matching the given
        /// patterns, resource, tracer type and group, through assignLabel.
        /// </summary>
        private class AnonymousClassExecuteWithCallback13 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            private string methodPattern;
            private string classPattern;
            private string labelName;
            private string resourceName;
            private string tracerType;
            private string groupName;
            private AgentDynamicInstrumentationBean enclosingInstance;
            /// <summary>
            /// Unlike the add callbacks, labelName comes third here, right after the patterns,
            /// matching the parameter order of assignLabel.
            /// </summary>
            private void InitBlock(string methodPattern, string classPattern, string labelName, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.methodPattern = methodPattern;
                this.classPattern = classPattern;
                this.labelName = labelName;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            internal AnonymousClassExecuteWithCallback13(string methodPattern, string classPattern, string labelName, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(methodPattern, classPattern, labelName, resourceName, tracerType, groupName, enclosingInstance);
            }
            /// <summary>
            /// Delivers the assignLabel result straight to the listener.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                listener.deliverResult(Enclosing_Instance.assignLabel(methodPattern, classPattern, labelName, resourceName, tracerType, groupName));
            }
        }

        /// <summary>
        /// Deferred export of all instrumentation. Instead of exporting on the calling thread,
        /// execute queues the work on the agent's shared async queue so it can be skipped or
        /// aborted once the notification callback is closed.
        /// </summary>
        private class AnonymousClassExecuteWithCallback14 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            /// <summary>
            /// The notification callback is kept so the queued item can close it on failure or
            /// abort and can ask whether it was already closed.
            /// </summary>
            private DynamicDirectivesNotification callback;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(DynamicDirectivesNotification callback, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.callback = callback;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Param1 and Param2 go to the base constructor; callback and bean are stored for the
            /// queued item.
            /// </summary>
            internal AnonymousClassExecuteWithCallback14(DynamicDirectivesNotification callback, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(callback, enclosingInstance);
            }
            /// <summary>
            /// Returns as soon as the item is queued, so the export happens later on the queue and
            /// the listener is fed from there, not from this call.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                // Since exportInstrumentation builds an array containing all PBD's, we need to do this check
                // to avoid potentially OutOfMemory issues when the User decides to cancel an export before it
                // completes.  The Adapter will THEN call close on the callback, but only after
                // completing this code.
                Enclosing_Instance.getAgent().IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new AnonymousClassIExecutableItem(listener, callback, this));
            }

            /// <summary>
            /// Queue item that performs the full export for the listener and ties its life to the
            /// DynamicDirectivesNotification: it closes the callback when the export throws or the
            /// queue aborts it, and reports it should not run once the callback is closed.
            /// </summary>
            private class AnonymousClassIExecutableItem : IExecutableItem
            {
                private IDynamicInstrumentationListener listener;
                private DynamicDirectivesNotification callback;
                private AnonymousClassExecuteWithCallback14 enclosingInstance;
                /// <summary>
                /// Keeps the listener, the callback and the outer callback object; the bean is
                /// reached through that outer object's Enclosing_Instance.
                /// </summary>
                public AnonymousClassIExecutableItem(IDynamicInstrumentationListener listener, DynamicDirectivesNotification callback, AnonymousClassExecuteWithCallback14 enclosingInstance)
                {
                    InitBlock(listener, callback, enclosingInstance);
                }
                private void InitBlock(IDynamicInstrumentationListener listener, DynamicDirectivesNotification callback, AnonymousClassExecuteWithCallback14 enclosingInstance)
                {
                    this.listener = listener;
                    this.callback = callback;
                    this.enclosingInstance = enclosingInstance;
                }
                public AnonymousClassExecuteWithCallback14 Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                /// <summary>
                /// Runs the export on the queue's thread. Any exception is caught here so the item
                /// does not leave the callback open.
                /// </summary>
                public virtual void IExecutableItem_execute()
                {
                    try
                    {
                        // Two hops are needed: the first Enclosing_Instance is the outer callback
                        // object, the second is the bean that owns exportInstrumentation.
                        Enclosing_Instance.Enclosing_Instance.exportInstrumentation(listener);
                    }
                    catch (Exception e)
                    {
                        // The error level line carries only a message; the exception itself is
                        // logged at debug level on the next line.
                        Enclosing_Instance.Enclosing_Instance.getLog().error(kModule, "Unexpecte error when executing export instrumentation");
                        Enclosing_Instance.Enclosing_Instance.getLog().debug(kModule, "Unexpecte error when executing export instrumentation", e);
                        // Closing the callback on failure marks the export as finished for whoever
                        // waits on the notification.
                        callback.close();
                    }
                }
                /// <summary>
                /// When the queue aborts the item, the callback is closed so the notification does
                /// not stay open.
                /// </summary>
                public virtual void IExecutableItem_executionAborted()
                {
                    callback.close();
                }
                /// <summary>
                /// Returns false once the callback has been closed, for example by a cancel, so a
                /// closed export reports that it should not run.
                /// </summary>
                public virtual bool IExecutableItem_shouldStillExecute()
                {
                    return !callback.isClosed();
                }
            }
        }

        private partial class AnonymousClassExecuteWithCallback15 : AgentDynamicInstrumentationBean.ExecuteWithCallback
        {
            /// <summary>
            /// Holds the label whose instrumentation is to be exported, along with the notification
            /// callback and the bean reference.
            /// </summary>
            private string labelName;
            private DynamicDirectivesNotification callback;
            private AgentDynamicInstrumentationBean enclosingInstance;
            private void InitBlock(string labelName, DynamicDirectivesNotification callback, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.labelName = labelName;
                this.callback = callback;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Same construction pattern as the unlabelled export: base arguments go up unchanged
            /// and the label, callback and bean are stored by InitBlock.
            /// </summary>
            internal AnonymousClassExecuteWithCallback15(string labelName, DynamicDirectivesNotification callback, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1,Param2)
            {
                InitBlock(labelName, callback, enclosingInstance);
            }
            /// <summary>
            /// Queues the labelled export on the agent's shared async queue and returns at once;
            /// the label is copied into the queued item.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                // Since exportInstrumentation builds an array containing all PBD's, we need to do this check
                // to avoid potentially OutOfMemory issues when the User decides to cancel an export before it
                // completes.  The Adapter will THEN call close on the callback, but only after
                // completing this code.
                Enclosing_Instance.getAgent().IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new AnonymousClassIExecutableItem(listener, labelName, callback, this));
            }

            private partial class AnonymousClassIExecutableItem : IExecutableItem
            {
                /// <summary>
                /// The item keeps its own copy of the label reference, so it does not read the
                /// outer object's field when it runs.
                /// </summary>
                private IDynamicInstrumentationListener listener;
                private string labelName;
                private DynamicDirectivesNotification callback;
                private AnonymousClassExecuteWithCallback15 enclosingInstance;
                /// <summary>
                /// Constructor arguments match InitBlock's parameter order: listener, label,
                /// callback, then the outer callback object.
                /// </summary>
                public AnonymousClassIExecutableItem(IDynamicInstrumentationListener listener, string labelName, DynamicDirectivesNotification callback, AnonymousClassExecuteWithCallback15 enclosingInstance)
                {
                    InitBlock(listener, labelName, callback, enclosingInstance);
                }
                private void InitBlock(IDynamicInstrumentationListener listener, string labelName, DynamicDirectivesNotification callback, AnonymousClassExecuteWithCallback15 enclosingInstance)
                {
                    this.listener = listener;
                    this.labelName = labelName;
                    this.callback = callback;
                    this.enclosingInstance = enclosingInstance;
                }
                public AnonymousClassExecuteWithCallback15 Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                /// <summary>
                /// Exports only the instrumentation for labelName, using the two-argument
                /// exportInstrumentation overload, on the queue's thread.
                /// </summary>
                public virtual void IExecutableItem_execute()
                {
                    try
                    {
                        // As in the unlabelled export, the bean is reached through two
                        // Enclosing_Instance hops.
                        Enclosing_Instance.Enclosing_Instance.exportInstrumentation(listener, labelName);
                    }
                    catch (Exception e)
                    {
                        // Error level gets the message only; the exception is passed at debug
                        // level on the following line.
                        Enclosing_Instance.Enclosing_Instance.getLog().error(kModule, "Unexpecte error when executing export instrumentation");
                        Enclosing_Instance.Enclosing_Instance.getLog().debug(kModule, "Unexpecte error when executing export instrumentation", e);
                        // The callback is closed after any exception so a failed export still ends
                        // the notification.
                        callback.close();
                    }
                }
                /// <summary>
                /// An aborted item closes the callback, the same as in the unlabelled export.
                /// </summary>
                public virtual void IExecutableItem_executionAborted()
                {
                    callback.close();
                }
            }
        }
    }
}
