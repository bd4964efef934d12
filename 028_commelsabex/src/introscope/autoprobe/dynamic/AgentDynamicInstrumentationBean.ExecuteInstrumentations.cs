/*
 * Defines the request objects that the agent's dynamic instrumentation bean hands to its execution
 * helpers. Each object captures the arguments of one request and a reference to the enclosing
 * bean, fixed by its constructor through InitBlock. Its execute method later forwards those
 * arguments to the bean's dynamic instrumentation service or code introspection service and
 * returns a DynamicInstrumentationResult. Variants taking ClassMethodName pairs receive class and
 * method names already resolved by the caller. Callback variants push results to an
 * IDynamicInstrumentationListener instead of returning them, and the temporary variant keeps its
 * add result so a later rollback can undo it. A name-change listener and an export notification
 * route repository renames and generated pbd lines back into the same bean.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.dynamic
{
    /// <summary>
    /// Provides support for Introscope Dynamic Instrumentation with CLM-AutoProbe Agent.
    /// </summary>
    public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService
    {
        private partial class AnonymousClassExecuteWithCallback : ExecuteWithCallback
        {
            private partial class AnonymousClassExecuteInstrumentation : ExecuteInstrumentation, CommonExecute
            {
                /// <summary>
                /// Builds a fresh result on every call, advertising exactly one available tracer,
                /// DYNAMIC_BLAME_POINT_TRACER. The result is constructed with 0, the same argument
                /// every result-building execute in this file passes.
                /// </summary>
                public virtual DynamicInstrumentationResult execute()
                {
                    DynamicInstrumentationResult dynamicInstrumentationResult = new DynamicInstrumentationResult(0);
                    // A new list is allocated per call, so a caller that changes the returned
                    // tracer list never affects later results.
                    ListGlue listGlue = new ArrayListGlue();
                    listGlue.add(AgentDynamicInstrumentationBean.DYNAMIC_BLAME_POINT_TRACER);
                    dynamicInstrumentationResult.setAvailableTracers(listGlue);
                    return dynamicInstrumentationResult;
                }
            }
        }

        /// <summary>
        /// Callback-style request for the classes matching a package pattern. Instead of returning
        /// a value, execute runs the lookup through the enclosing bean's checkAndExecute and hands
        /// the outcome to the listener it is given.
        /// </summary>
        private class AnonymousClassExecuteWithCallback1 : ExecuteWithCallback
        {
            /// <summary>
            /// Pattern captured at construction and passed unchanged to the inner
            /// AnonymousClassExecuteInstrumentation each time execute runs.
            /// </summary>
            private string packagePattern;

            /// <summary>
            /// Bean whose checkAndExecute and code introspection service this request uses; it is
            /// distinct from the Param1 bean handed to the base constructor.
            /// </summary>
            private AgentDynamicInstrumentationBean enclosingInstance;

            /// <summary>
            /// Runs from the constructor body, after the base constructor has returned, so neither
            /// field is set while base construction is in progress.
            /// </summary>
            private void InitBlock(string packagePattern, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.packagePattern = packagePattern;
                this.enclosingInstance = enclosingInstance;
            }

            /// <summary>
            /// Read-only access to the captured bean; the inner class reaches the bean through this
            /// property, two hops away.
            /// </summary>
            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            /// <summary>
            /// Param1 and Param2 go straight to the ExecuteWithCallback base constructor; the
            /// package pattern and enclosing bean are stored only by InitBlock.
            /// </summary>
            internal AnonymousClassExecuteWithCallback1(string packagePattern, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2)
                : base(Param1, Param2)
            {
                InitBlock(packagePattern, enclosingInstance);
            }

            /// <summary>
            /// Delivery happens only after checkAndExecute returns; a null listener makes
            /// deliverResult throw a NullReferenceException once the lookup has already run.
            /// </summary>
            protected internal override void execute(IDynamicInstrumentationListener listener)
            {
                // Passes this, not the bean, so the inner object can reach the bean through
                // Enclosing_Instance.Enclosing_Instance.
                DynamicInstrumentationResult result = Enclosing_Instance.checkAndExecute(new AnonymousClassExecuteInstrumentation(packagePattern, this));
                listener.deliverResult(result);
            }

            /// <summary>
            /// Inner request that performs the actual class lookup for
            /// AnonymousClassExecuteWithCallback1; it holds its own copy of the pattern and a link
            /// to its outer request.
            /// </summary>
            private class AnonymousClassExecuteInstrumentation : ExecuteInstrumentation, CommonExecute
            {
                private string packagePattern;

                private AnonymousClassExecuteWithCallback1 enclosingInstance;

                public AnonymousClassExecuteInstrumentation(string packagePattern, AnonymousClassExecuteWithCallback1 enclosingInstance)
                {
                    InitBlock(packagePattern, enclosingInstance);
                }

                private void InitBlock(string packagePattern, AnonymousClassExecuteWithCallback1 enclosingInstance)
                {
                    this.packagePattern = packagePattern;
                    this.enclosingInstance = enclosingInstance;
                }

                public AnonymousClassExecuteWithCallback1 Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }
                }

                /// <summary>
                /// The TreeSetGlue created here is filled in place by getClasses and then attached
                /// to the result, so whatever the introspection service adds is exactly what the
                /// caller receives.
                /// </summary>
                public virtual DynamicInstrumentationResult execute()
                {
                    SortedSetGlue resultCollection = new TreeSetGlue();
                    // First hop reaches AnonymousClassExecuteWithCallback1, second reaches the
                    // AgentDynamicInstrumentationBean that owns the code introspection service.
                    Enclosing_Instance.Enclosing_Instance.getCodeIntrospectionService().getClasses(packagePattern, resultCollection);
                    // Built after the lookup returns; if getClasses throws, no result object is
                    // created and the exception propagates to checkAndExecute.
                    DynamicInstrumentationResult result = new DynamicInstrumentationResult(0);
                    result.setCodeCollection(resultCollection);
                    return result;
                }
            }
        }

        /// <summary>
        /// Request that asks the dynamic instrumentation service for its isActive result and
        /// returns it unchanged.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation : ExecuteInstrumentation, CommonExecute
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            /// <summary>
            /// Each constructor in this file only forwards to InitBlock, which records the captured
            /// values.
            /// </summary>
            public AnonymousClassExecuteInstrumentation(AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public virtual DynamicInstrumentationResult execute()
            {
                // The service produces the whole result object; nothing is wrapped or copied here.
                DynamicInstrumentationResult result = Enclosing_Instance.getDynamicInstrumentationService().isActive();
                return result;
            }
        }

        /// <summary>
        /// Request returning the service's group directives result as produced.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation1 : ExecuteInstrumentation, CommonExecute
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            /// <summary>
            /// Stores only the bean; this request carries no per-call arguments.
            /// </summary>
            public AnonymousClassExecuteInstrumentation1(AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public virtual DynamicInstrumentationResult execute()
            {
                // Returned directly, so a null from the service reaches the caller as null.
                return Enclosing_Instance.getDynamicInstrumentationService().getGroupsDirectives();
            }
        }

        /// <summary>
        /// Request that forwards to the service's makePermanentGroupDirectives and returns its
        /// result unchanged.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation2 : ExecuteInstrumentation, CommonExecute
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation2(AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public virtual DynamicInstrumentationResult execute()
            {
                // No arguments are passed; the service alone decides which group directives the
                // call covers.
                return Enclosing_Instance.getDynamicInstrumentationService().makePermanentGroupDirectives();
            }
        }

        /// <summary>
        /// Request that enables or disables a named group through the bean's own
        /// executeSetGroupDirective rather than calling the service directly.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation3 : ExecuteInstrumentation, CommonExecute
        {
            private string groupName;

            /// <summary>
            /// Kept boxed until execute runs; it is unwrapped only then, so a null value throws at
            /// execution time, not at construction.
            /// </summary>
            private BooleanGlue isEnabled;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation3(string groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(groupName, isEnabled, enclosingInstance);
            }

            private void InitBlock(string groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.groupName = groupName;
                this.isEnabled = isEnabled;
                this.enclosingInstance = enclosingInstance;
            }

            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public virtual DynamicInstrumentationResult execute()
            {
                // Always passes kPreservedInstrumentationFlag as the third argument, whatever the
                // group or enabled state.
                return Enclosing_Instance.executeSetGroupDirective(groupName, isEnabled.booleanValue(), IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
            }
        }

        /// <summary>
        /// Per-method request: the caller supplies resolved names and this object asks the service
        /// for the instrumentation info of that class and method.
        /// </summary>
        private class AnonymousClassExecuteInstrumentationWithClassNames2 : ExecuteInstrumentationWithClassNames, CommonExecute
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentationWithClassNames2(AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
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
            /// callingNames is accepted to satisfy ExecuteInstrumentationWithClassNames but is not
            /// read here.
            /// </summary>
            public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
            {
                // The third argument is fixed at false; only the class and method names vary
                // between calls.
                return Enclosing_Instance.getDynamicInstrumentationService().getInstrumentationInfo(names.getClassName(), names.getMethodName(), false);
            }
        }

        /// <summary>
        /// Request for method calls keyed by a resource name captured at construction.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation4 : ExecuteInstrumentation, CommonExecute
        {
            private string resourceName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation4(string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(resourceName, enclosingInstance);
            }

            private void InitBlock(string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
            {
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

            public virtual DynamicInstrumentationResult execute()
            {
                // The resource name is forwarded unchanged; this is the resource-name form of
                // getMethodCalls, while AnonymousClassExecuteInstrumentationWithClassNames3 uses
                // the class and method form.
                return Enclosing_Instance.getDynamicInstrumentationService().getMethodCalls(resourceName);
            }
        }

        /// <summary>
        /// Per-method request for method calls, using the class and method names resolved by the
        /// caller.
        /// </summary>
        private class AnonymousClassExecuteInstrumentationWithClassNames3 : ExecuteInstrumentationWithClassNames, CommonExecute
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentationWithClassNames3(AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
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
            /// As with the other lookup-only variants, callingNames is ignored.
            /// </summary>
            public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
            {
                return Enclosing_Instance.getDynamicInstrumentationService().getMethodCalls(names.getClassName(), names.getMethodName());
            }
        }

        /// <summary>
        /// Request listing the methods matched by a class pattern, returned as newly built
        /// SimpleClassMethodPair objects in the code collection.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation5 : ExecuteInstrumentation, CommonExecute
        {
            private string classPattern;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation5(string classPattern, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(classPattern, enclosingInstance);
            }

            private void InitBlock(string classPattern, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.classPattern = classPattern;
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
            /// Works in two passes: first it gathers the introspection service's matches, then it
            /// rebuilds each match into a second set that becomes the result.
            /// </summary>
            public virtual DynamicInstrumentationResult execute()
            {
                // Scratch set owned by this call; it is filled by getMethods and only read
                // afterwards, never returned.
                SortedSetGlue resultOfCodeIntrospectionCollection = new TreeSetGlue();
                Enclosing_Instance.getCodeIntrospectionService().getMethods(classPattern, resultOfCodeIntrospectionCollection);
                SortedSetGlue resultCollection = new TreeSetGlue();
                IteratorGlue iter = resultOfCodeIntrospectionCollection.iterator();
                // An empty match set leaves the loop unentered and yields a result whose code
                // collection is empty, not null.
                while (iter.hasNext())
                {
                    // Each element is cast to ClassMethodPair and then to SimpleClassMethodPair;
                    // any element of another type throws InvalidCastException and aborts the whole
                    // request.
                    DynamicInstrumentationResult.ClassMethodPair pair = (DynamicInstrumentationResult.ClassMethodPair)iter.next();
                    // Only the class name and method signature are carried over; for example a
                    // match for class A with signature run() becomes a new
                    // SimpleClassMethodPair(A, run()) and any other state of the original is
                    // dropped.
                    resultCollection.add(new DynamicInstrumentationResult.SimpleClassMethodPair(((DynamicInstrumentationResult.SimpleClassMethodPair)pair).getClassName(), ((DynamicInstrumentationResult.SimpleClassMethodPair)pair).getMethodSignature()));
                }

                DynamicInstrumentationResult result;
                // Result is constructed with 0, like the other introspection-based requests.
                result = new DynamicInstrumentationResult(0);
                result.setCodeCollection(resultCollection);
                return result;
            }
        }

        /// <summary>
        /// Request listing the packages or assemblies known to the code introspection service.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation6 : ExecuteInstrumentation, CommonExecute
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation6(AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public virtual DynamicInstrumentationResult execute()
            {
                // The set is filled in place by getPackagesOrAssemblies and attached to the result
                // as is.
                SortedSetGlue resultCollection = new TreeSetGlue();
                Enclosing_Instance.getCodeIntrospectionService().getPackagesOrAssemblies(resultCollection);
                DynamicInstrumentationResult result;
                result = new DynamicInstrumentationResult(0);
                result.setCodeCollection(resultCollection);
                return result;
            }
        }

        /// <summary>
        /// Per-method request that removes instrumentation identified by class, method, resource
        /// name, tracer type and group name.
        /// </summary>
        private class AnonymousClassExecuteInstrumentationWithClassNames4 : ExecuteInstrumentationWithClassNames, CommonExecute
        {
            private string resourceName;

            private string tracerType;

            private string groupName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentationWithClassNames4(string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(resourceName, tracerType, groupName, enclosingInstance);
            }

            private void InitBlock(string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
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
            /// Class and method names come from the caller's resolution step; callingNames is not
            /// used.
            /// </summary>
            public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
            {
                // Removal is always reported to the service with fromAuto set to true; this
                // request has no path that passes false.
                bool fromAuto = true;
                return Enclosing_Instance.getDynamicInstrumentationService().removeInstrumentation(names.getClassName(), names.getMethodName(), resourceName, tracerType, groupName, fromAuto);
            }
        }

        /// <summary>
        /// Request that removes temporary instrumentation identified by line number, class name and
        /// method name.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation7 : ExecuteInstrumentation, CommonExecute
        {
            /// <summary>
            /// Line number as given by the caller; no range check happens here, and the value goes
            /// to the service unchanged.
            /// </summary>
            private int lineNumber;

            private IClassName className;

            private IMethodName methodName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation7(int lineNumber, IClassName className, IMethodName methodName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(lineNumber, className, methodName, enclosingInstance);
            }

            private void InitBlock(int lineNumber, IClassName className, IMethodName methodName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.lineNumber = lineNumber;
                this.className = className;
                this.methodName = methodName;
                this.enclosingInstance = enclosingInstance;
            }

            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public virtual DynamicInstrumentationResult execute()
            {
                // Returns the service's result as is, whether the removal succeeded or not.
                return Enclosing_Instance.getDynamicInstrumentationService().removeTemporaryInstrumentation(lineNumber, className, methodName);
            }
        }

        /// <summary>
        /// Listener for bean name changes that runs the base name-change handling and then renames
        /// the service repository.
        /// </summary>
        private class AnonymousClassAAgentBeanNameListener : AAgentBeanNameListener
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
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
            /// Param1 and Param2 are handed to AAgentBeanNameListener; the enclosing bean is stored
            /// separately for the repository update.
            /// </summary>
            internal AnonymousClassAAgentBeanNameListener(AgentDynamicInstrumentationBean enclosingInstance, AAgentRemoteBean Param1, Type Param2)
                : base(Param1, Param2)
            {
                InitBlock(enclosingInstance);
            }

            /// <summary>
            /// Order matters: executeOnNameChanged runs first, and setRepositoryName is reached
            /// only if it returns without throwing.
            /// </summary>
            public override void INameChangeListener_nameChanged(string newName)
            {
                executeOnNameChanged(newName);
                Enclosing_Instance.getDynamicInstrumentationService().setRepositoryName(newName);
            }
        }

        /// <summary>
        /// Temporary add that can be undone: execute adds temporary instrumentation and keeps the
        /// result, and rollback removes what was added.
        /// </summary>
        private class AnonymousClassExecuteTemporary3 : ExecuteTemporary
        {
            private string methodPattern;

            private string classPattern;

            private string resourceName;

            private string tracerType;

            private string groupName;

            private string labelName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            /// <summary>
            /// Written only by execute and read by rollback, so rollback must follow execute;
            /// called first, it finds null and throws a NullReferenceException at isError.
            /// </summary>
            internal InstrumentationInfoResult resultOfInstrumentation;

            public AnonymousClassExecuteTemporary3(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
            }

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
            /// Goes through the bean's addInstrumentation with kTemporaryInstrumentationFlag, so
            /// each add made this way is marked temporary.
            /// </summary>
            internal override DynamicInstrumentationResult execute()
            {
                // The third and fourth arguments are always null for this request; everything else
                // comes from the captured fields.
                resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, labelName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
                return resultOfInstrumentation;
            }

            /// <summary>
            /// Undoes the add only when it did not report an error; an error result leaves nothing
            /// to remove and rollback does nothing.
            /// </summary>
            internal override void rollback()
            {
                if (!((DynamicInstrumentationResult)resultOfInstrumentation).isError())
                {
                    // Reads just the first InstrumentationInfo, at index 0, and removes
                    // instrumentation through that info's line-number identity.
                    InstrumentationInfo info = (InstrumentationInfo)((AbstractInstrumentationInfoResult)resultOfInstrumentation).getInstrumentationInfos().getValue(0);
                    removeInstrumentationByLineNumber(info);
                }
            }
        }

        /// <summary>
        /// Per-method add: works out the directive type from the method's shape and whether a
        /// calling method is given, then asks the service to add instrumentation.
        /// </summary>
        private class AnonymousClassExecuteInstrumentationWithClassNames5 : ExecuteInstrumentationWithClassNames, CommonExecute
        {
            private string labelName;

            private string resourceName;

            private string tracerType;

            private string groupName;

            private int status;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentationWithClassNames5(string labelName, string resourceName, string tracerType, string groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(labelName, resourceName, tracerType, groupName, status, enclosingInstance);
            }

            private void InitBlock(string labelName, string resourceName, string tracerType, string groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.labelName = labelName;
                this.resourceName = resourceName;
                this.tracerType = tracerType;
                this.groupName = groupName;
                this.status = status;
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
            /// The same labelName, resourceName, tracerType, groupName and status are reused for
            /// every class and method pair this object is run for.
            /// </summary>
            public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
            {
                // Scoped only when callingNames carries a class name; the object cast compares the
                // reference to null directly.
                bool isScopedMethodCall = (object)callingNames.getClassName() != null;
                // True for a method declared on an interface or an abstract method; for example an
                // interface method with no calling class gives getDirectiveType(false, true).
                bool isAbstractOrInterfaceMethod = names.isInterface() || names.isAbstractMethod();
                int directiveType = Enclosing_Instance.getDirectiveType(isScopedMethodCall, isAbstractOrInterfaceMethod);
                // The calling class and method names are forwarded as well, and they may be null
                // when the call is not scoped.
                return Enclosing_Instance.getDynamicInstrumentationService().addInstrumentation(names.getClassName(), names.getMethodName(), labelName, resourceName, tracerType, groupName, status, directiveType, callingNames.getClassName(), callingNames.getMethodName());
            }
        }

        /// <summary>
        /// Per-method request that assigns a label to the instrumentation of one class and method.
        /// </summary>
        private class AnonymousClassExecuteInstrumentationWithClassNames6 : ExecuteInstrumentationWithClassNames, CommonExecute
        {
            private string labelName;

            private string resourceName;

            private string tracerType;

            private string groupName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentationWithClassNames6(string labelName, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(labelName, resourceName, tracerType, groupName, enclosingInstance);
            }

            private void InitBlock(string labelName, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
            {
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

            public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
            {
                // The label, resource name, tracer type and group name are captured once and
                // applied to each pair this object is run for.
                return Enclosing_Instance.getDynamicInstrumentationService().assignLabel(names.getClassName(), names.getMethodName(), labelName, resourceName, tracerType, groupName);
            }
        }

        /// <summary>
        /// Notification wrapper that stores the enclosing bean and otherwise relies entirely on
        /// SimpleBaseDINotification, built from the wrapped IBaseDINotification.
        /// </summary>
        private class AnonymousClassSimpleBaseDINotification : SimpleBaseDINotification
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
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
            /// Param1 is passed to the base constructor before InitBlock records the bean.
            /// </summary>
            internal AnonymousClassSimpleBaseDINotification(AgentDynamicInstrumentationBean enclosingInstance, IBaseDINotification Param1)
                : base(Param1)
            {
                InitBlock(enclosingInstance);
            }
        }

        /// <summary>
        /// Export notification: when a directives result arrives, its pbd lines are written to the
        /// file for this notification's label through the bean.
        /// </summary>
        private class AnonymousClassExportInstrumentationBaseDINotification : ExportInstrumentationBaseDINotification
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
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
            /// Param1 is passed to the base constructor; getLabel in doWithResult reads the value
            /// held by the base class.
            /// </summary>
            internal AnonymousClassExportInstrumentationBaseDINotification(AgentDynamicInstrumentationBean enclosingInstance, string Param1)
                : base(Param1)
            {
                InitBlock(enclosingInstance);
            }

            /// <summary>
            /// Only IOException is handled; any other exception from synchronizeToFile or
            /// getPbdLines propagates to the caller of doWithResult.
            /// </summary>
            public override void doWithResult(DynamicDirectivesResult result)
            {
                try
                {
                    Enclosing_Instance.synchronizeToFile(getLabel(), result.getPbdLines());
                }
                catch (IOException)
                {
                    // The failure is logged at error and debug level with the same text and then
                    // swallowed, so the notification completes without the file being updated.
                    Enclosing_Instance.getLog().error(AgentDynamicInstrumentationBean.kModule, "Unexpected input/output error when updating pbd files for dynamic instrumentation");
                    Enclosing_Instance.getLog().debug(AgentDynamicInstrumentationBean.kModule, "Unexpected input/output error when updating pbd files for dynamic instrumentation");
                }
            }
        }

        /// <summary>
        /// Callback variant of a PBD request: results reach the listener through the service, and
        /// the synchronous execute returns null.
        /// </summary>
        private class AnonymousClassExecuteInstrumentationWithCallback1 : ExecuteInstrumentationWithCallback, ExecuteInstrumentation, CommonExecute
        {
            /// <summary>
            /// Listener handed straight to getDynamicInstrumentationPBD, which is where the results
            /// for this request are delivered.
            /// </summary>
            private IDynamicInstrumentationListener listener;

            private string labelName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentationWithCallback1(IDynamicInstrumentationListener listener, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(listener, labelName, enclosingInstance);
            }

            private void InitBlock(IDynamicInstrumentationListener listener, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.listener = listener;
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

            public virtual void executeWithCallbacks()
            {
                // The third argument is fixed at false; the label may be whatever the caller
                // supplied.
                Enclosing_Instance.getDynamicInstrumentationService().getDynamicInstrumentationPBD(listener, labelName, false);
            }

            /// <summary>
            /// Callers of this execute must accept null, because the real result travels through
            /// the listener.
            /// </summary>
            public virtual DynamicInstrumentationResult execute()
            {
                executeWithCallbacks();
                return null;
            }
        }

        /// <summary>
        /// Request for instrumentation info by label that always passes a null label, unlike
        /// AnonymousClassExecuteInstrumentation9, which passes a captured label.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation8 : ExecuteInstrumentation, CommonExecute
        {
            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation8(AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AgentDynamicInstrumentationBean Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            public virtual DynamicInstrumentationResult execute()
            {
                // The second argument is false here, as in the labelled form.
                return Enclosing_Instance.getDynamicInstrumentationService().getInstrumentationInfoByLabel(null, false);
            }
        }

        /// <summary>
        /// Request for instrumentation info for one captured label name.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation9 : ExecuteInstrumentation, CommonExecute
        {
            private string labelName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation9(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(labelName, enclosingInstance);
            }

            private void InitBlock(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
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

            public virtual DynamicInstrumentationResult execute()
            {
                // The label is forwarded as captured; a null label would make this identical to
                // AnonymousClassExecuteInstrumentation8.
                return Enclosing_Instance.getDynamicInstrumentationService().getInstrumentationInfoByLabel(labelName, false);
            }
        }

        /// <summary>
        /// Request that asks the service to make the instrumentation for one label permanent.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation10 : ExecuteInstrumentation, CommonExecute
        {
            private string labelName;

            private AgentDynamicInstrumentationBean enclosingInstance;

            public AnonymousClassExecuteInstrumentation10(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
                InitBlock(labelName, enclosingInstance);
            }

            private void InitBlock(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
            {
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

            public virtual DynamicInstrumentationResult execute()
            {
                // The service's result is returned unchanged, whether it reports success or an
                // error.
                return Enclosing_Instance.getDynamicInstrumentationService().makePermanent(labelName);
            }
        }

        private partial class AnonymousClassExecuteInstrumentation11 : ExecuteInstrumentation, CommonExecute
        {
            /// <summary>
            /// Label name captured for this request when it is constructed.
            /// </summary>
            private string labelName;

            /// <summary>
            /// Bean whose service this request works through.
            /// </summary>
            private AgentDynamicInstrumentationBean enclosingInstance;
        }
    }
}
