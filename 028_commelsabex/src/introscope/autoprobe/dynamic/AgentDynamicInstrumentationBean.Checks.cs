using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.introscope.autoprobe.@dynamic
{

	/// <summary> Agent-side bean that handles remote dynamic instrumentation requests.
	/// </summary>
	public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService
	{
		/// <summary>
		/// This prefix is used for temporary instrumentation names so they can be told apart from
		/// permanent ones.
		/// </summary>
		private const string kTemporaryInstrumentationPrefix = "Temporary Instrumentation|";
        private const string TRACER_TYPE_PARAMETER_IS_NOT_VALID = "Tracer Type parameter is not valid";
        /// <summary>
        /// The {method} and {classname} placeholders are filled in per request. The four variants
        /// cover whether a method, a class, both or neither are known.
        /// </summary>
        private const string ADDED_BY_DI = " called {method} in {classname} (DI)";
        private const string METHOD_CALLED_ADDED_BY_DI = " called {method} (DI)";
        private const string CALLED_IN_CLASSNAME_ADDED_BY_DI = " called in {classname} (DI)";
        private const string CALLED_ADDED_BY_DI = " called (DI)";
        private static readonly string DYNAMIC_BLAME_POINT_TRACER = com.melsabex.introscope.agent.transformer.@dynamic.IDynamicInstrumentationService_Fields.kDynamicBlamePointTracer;
        private const string CANNOT_ACCESS_CLASS_REPOSITORY = "Cannot access class repository";
        private const string AGENT_INSTRUMENTATION_TRANSFORMER_OR_ITS_SERVICER_ARE_NOT_SET = "Agent Instrumentation Transformer or its servicer are not set";
        private const string INVALID_METHOD_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST = "Invalid method name in dynamic intrumentation request: ";
        private const string INVALID_CLASS_NAME_IN_DYNAMIC_INTRUMENTATION_REQUEST = "Invalid class name in dynamic intrumentation request: ";
        private const string AGENT_DYNAMIC_INSTRUMENTATION_PROPERTY_IS_NOT_SET_OR_IS_SET_TO_FALSE = "Agent dynamic instrumentation property is not set or is set to false";
        private const string AGENT_IS_BUSY = "Agent is busy";
        private const string NOT_IMPLEMENTED = "Not implemented";
		
		private InstrumentationInfoResult getScaffolding(string verboseCause) {
				InstrumentationInfoResult result = new InstrumentationInfoResult();

				// Scaffolded results carry status 0 plus a verbose cause naming the stub, and no
				// instrumentation data.
				result.setStatus(0);
				result.setVerboseCause(verboseCause);

				return result;
			}

		private const string DYNAMIC_INSTRUMENTATION_NOT_AVAIILABLE_JAVA_14 = "Agent is running in a Java environment that does not support DynamicInstrumentation";
		
		/// <summary>
		/// This is static and starts false, so every instance reports unavailable until something
		/// sets it, and each request then returns 112.
		/// </summary>
		private static bool fIsInstrumentationAvailable = false;

		private bool isInstrumentationAvailable() {
			return fIsInstrumentationAvailable;
		}

		/// <summary>
		/// Dynamic instrumentation is available on every runtime this agent runs on, and each thread's
		/// busy re-entrancy count starts at zero (the static block of 027's copy of this class).
		/// </summary>
		static AgentDynamicInstrumentationBean()
		{
			fIsInstrumentationAvailable = true;
			kBusyReentrancy = new AnonymousClassThreadLocal();
		}

		private const string kRemoteAgentDynamicInstrumentationEnabledKey = "introscope.agent.remoteagentdynamicinstrumentation.enabled";
		private const string kRemoteAgentDynamicInstrumentationStrictMethodCallsKey = "introscope.agent.remoteagentdynamicinstrumentation.strictMethodCalls";
		private const string kRemoteAgentDynamicInstrumentationStrictMethodKey = "introscope.agent.remoteagentdynamicinstrumentation.strictMethod";

		private const bool kDefaultRemoteAgentDynamicInstrumentationEnabled = true;

		protected internal virtual bool getDefaultRemoteAgentDynamicIntrumentationEnabled() {
			return kDefaultRemoteAgentDynamicInstrumentationEnabled;
		}

		protected internal virtual string getRemoteAgentDynamicIntrumentationEnabledKey() {
			return kRemoteAgentDynamicInstrumentationEnabledKey;
		}

		protected internal override System.Type getServiceClass() {
			return typeof(IAgentDynamicInstrumentationServiceWithCallbacks);
		}

		private DynamicDirectivesResult getDatabaseDirectivesResult(DynamicInstrumentationResult input) {
				// A result that is already the requested subtype is returned as is. Any other
				// result, such as a plain 112/114/115 refusal, is copied with importAll so that
				// callers always get the subtype. Null stays null.
				if (input != null) {
					if (input is DynamicDirectivesResult) {
						return (DynamicDirectivesResult) input;
					}
					
					DynamicDirectivesResult result = new DynamicDirectivesResult();
					result.importAll(input);
					return result;
				}
				return null;
			}
			
		private InstrumentationInfoResult getInstrumentationInfoResult(DynamicInstrumentationResult input) {
				if (input != null) {
					if (input is InstrumentationInfoResult) {
						return (InstrumentationInfoResult) input;
					}
					
					InstrumentationInfoResult result = new InstrumentationInfoResult();
					result.importAll(input);
					return result;
				}
				return null;
			}
			
		private GroupInstrumentationInfoResult getGroupInstrumentationInfoResult(DynamicInstrumentationResult input) {
				if (input != null) {
					if (input is GroupInstrumentationInfoResult) {
						return (GroupInstrumentationInfoResult) input;
					}
					
					GroupInstrumentationInfoResult result = new GroupInstrumentationInfoResult();
					result.importAll(input);
					return result;
				}
				return null;
			}
			
		private MethodCallsResult getMethodCallsResult(DynamicInstrumentationResult input) {
				if (input != null) {
					if (input is MethodCallsResult) {
						return (MethodCallsResult) input;
					}
					
					MethodCallsResult result = new MethodCallsResult();
					result.importAll(input);
					return result;
				}
				return null;
			}
			
		private InstrumentationInfoResult synchronizePermanentResult(InstrumentationInfoResult input) {
				// An input that is already an error is returned unchanged and nothing is
				// persisted. Only an IOException from persisting replaces the result with a new
				// 100 result that carries the exception.
				InstrumentationInfoResult result = input;
				if (!input.isError()) {
					try {
						synchronizePermanent(input);
					} catch (System.IO.IOException e) {
						result = new InstrumentationInfoResult(DynamicInstrumentationResult.kGenericErrorStatus);
						result.setException(e);
					}
				}
				return result;
			}
			
		private GroupInstrumentationInfoResult synchronizePermanentResult(GroupInstrumentationInfoResult input) {
				// This follows the same rule as the InstrumentationInfoResult overload: errors
				// pass through, and a persist IOException becomes a 100 group result.
				GroupInstrumentationInfoResult result = input;
				if (!input.isError()) {
					try {
						synchronizePermanent(input);
					} catch (System.IO.IOException e) {
						result = new GroupInstrumentationInfoResult(DynamicInstrumentationResult.kGenericErrorStatus);
						result.setException(e);
					}
				}
				return result;
			}

		
		private DynamicInstrumentationResult checkAndExecute(ExecuteInstrumentation execute)
			{
				return checkAndExecute(execute, false, false);
			}
			
		/// <summary>
		/// Every request goes through the same gate in this order: availability, the enabled
		/// property, then the busy check. Disabled and unavailable both return 112 and differ only
		/// in the verbose cause.
		/// </summary>
		private DynamicInstrumentationResult checkAndExecute(ExecuteInstrumentation execute, bool acceptUnknownStatus, bool acceptBusyStatus)
			{
				if ( this.isInstrumentationAvailable() )
				{
                    if (this.isEnabled())
                    {
                // isNotBusy is called first so it runs even when acceptBusyStatus is true.
                // Swapping the operands would skip that call, but decreaseBusy in the finally
                // block would still run.
                bool notBusy = isNotBusy(acceptUnknownStatus) || acceptBusyStatus;
                try
                {
                    if (notBusy)
                    {
                        return execute.execute();
                    }
                    else
                    {
                        return new DynamicInstrumentationResult(DynamicInstrumentationResult.kAgentBusy)
                            .setVerboseCause(AGENT_IS_BUSY);
                    }
                }
                finally
                {
                    // decreaseBusy runs on every path after isNotBusy, including the busy refusal
                    // and any exception from execute, so each isNotBusy call is paired with
                    // exactly one decreaseBusy.
                    decreaseBusy();
                }
                    } 
                    else 
                    {
                        return new DynamicInstrumentationResult(DynamicInstrumentationResult.kServiceDisabled).setVerboseCause(AGENT_DYNAMIC_INSTRUMENTATION_PROPERTY_IS_NOT_SET_OR_IS_SET_TO_FALSE);
                    }
                } 
                else 
                {
                    return new DynamicInstrumentationResult(DynamicInstrumentationResult.kServiceDisabled).setVerboseCause(DYNAMIC_INSTRUMENTATION_NOT_AVAIILABLE_JAVA_14);
            	}
			}
			
		private DynamicInstrumentationResult checkLabelAndExecute(string label, ExecuteInstrumentation execute)
			{
				return checkLabelAndExecute(label, execute, false);
			}
			
		private DynamicInstrumentationResult checkLabelAndExecute(string label, ExecuteInstrumentation execute, bool acceptBusyStatus)
			{
				// A null label and an empty label are both rejected with 114 and get different
				// verbose causes. These checks run before availability, enabled or busy, so a bad
				// label never touches the busy counter.
				if (label == null)
				{
					DynamicInstrumentationResult result = new DynamicInstrumentationResult(DynamicInstrumentationResult.kInvalidArgument);
					result.setVerboseCause("Label is null");
					return result;
				}
				else if (label.Equals(""))
				{
					DynamicInstrumentationResult result = new DynamicInstrumentationResult(DynamicInstrumentationResult.kInvalidArgument);
					result.setVerboseCause("Label is empty");
					return result;
				}
				else
				{
					return checkAndExecute(execute, false, acceptBusyStatus);
				}
			}
		private DynamicInstrumentationResult checkClassNameAndExecute(string classPattern, string methodPattern, string callingClassPattern, string callingMethodPattern, string tracerType, ExecuteInstrumentationWithClassNames execute)
			{
				if ( this.isInstrumentationAvailable() )
				{
					if (this.isEnabled())
					{
					// This check follows the same pairing rule as checkAndExecute. decreaseBusy in
					// the finally block covers the tracer, class lookup and execute paths as well
					// as the refusal.
					bool notBusy = isNotBusy(false);
					try
					{
						if (notBusy)
						{
							// The tracer type is validated only after the busy check, so an
							// invalid tracer still passes through the isNotBusy/decreaseBusy pair.
							bool checkTracerType = this.checkTracerType(tracerType);
							if (checkTracerType) {
								IRedefinedClassRepository classRepo = getDynamicInstrumentationTransformer().getClasses();

								// The target and calling patterns are resolved against the same
								// repository snapshot. A lookup error on either one returns 108
								// with that lookup's exception and verbose text, and execute is
								// not run.
								ClassMethodName classMethods = getCodeIntrospectionService().getClassMethodName(classRepo, classPattern, methodPattern);
								if (classMethods.isError()) {
									DynamicInstrumentationResult result = new DynamicInstrumentationResult(DynamicInstrumentationResult.kInvalidName);
									result.setException(classMethods.getException()).setVerboseCause(classMethods.getVerbose());
									return result;
								} 

								ClassMethodName callingClassMethods = getCodeIntrospectionService().getClassMethodName(classRepo, callingClassPattern, callingMethodPattern);
								if (callingClassMethods.isError()) {
									DynamicInstrumentationResult result = new DynamicInstrumentationResult(DynamicInstrumentationResult.kInvalidName);
									result.setException(callingClassMethods.getException()).setVerboseCause(callingClassMethods.getVerbose());
									return result;
								}

								// execute receives both resolved names, even when the calling
								// patterns were null.
								return execute.execute(classMethods, callingClassMethods);
							} else {
								return new DynamicInstrumentationResult(DynamicInstrumentationResult.kInvalidArgument)
										.setVerboseCause(TRACER_TYPE_PARAMETER_IS_NOT_VALID);
							}
						}
						else
						{
							return new DynamicInstrumentationResult(DynamicInstrumentationResult.kAgentBusy)
									.setVerboseCause(AGENT_IS_BUSY);
						}
					}
					finally
					{
						decreaseBusy();
					}
				}
				else
				{
					return new DynamicInstrumentationResult(DynamicInstrumentationResult.kServiceDisabled)
							.setVerboseCause(AGENT_DYNAMIC_INSTRUMENTATION_PROPERTY_IS_NOT_SET_OR_IS_SET_TO_FALSE);
				}
				} else {
					return new DynamicInstrumentationResult(DynamicInstrumentationResult.kServiceDisabled)
							.setVerboseCause(DYNAMIC_INSTRUMENTATION_NOT_AVAIILABLE_JAVA_14);
				}
			}
			
		private bool checkTracerType(string tracerType) {
			// A null tracer type is accepted as "use the default". Any non-null value other than
			// the dynamic blame point tracer is rejected with 114.
			return (tracerType == null) || ((tracerType != null) && (tracerType.Equals(DYNAMIC_BLAME_POINT_TRACER)));
		}
		private DynamicInstrumentationResult checkClassNameAndLabelAndExecute(string label, string classPattern, string methodPattern, string callingClassPattern, string callingMethodPattern, string tracerType, ExecuteInstrumentationWithClassNames execute)
			{
				// This applies the same label rule as checkLabelAndExecute before the class,
				// tracer and busy checks.
				if (label == null)
				{
					DynamicInstrumentationResult result = new DynamicInstrumentationResult(DynamicInstrumentationResult.kInvalidArgument);
					result.setVerboseCause("Label is null");
					return result;
				}
				else if (label.Equals(""))
				{
					DynamicInstrumentationResult result = new DynamicInstrumentationResult(DynamicInstrumentationResult.kInvalidArgument);
					result.setVerboseCause("Label is empty");
					return result;
				}
				else
				{
					return checkClassNameAndExecute(classPattern, methodPattern, callingClassPattern, callingMethodPattern, tracerType, execute);
				}
			}
			
		private IDynamicInstrumentationService getDynamicInstrumentationService()
			{
				IDynamicInstrumentationTransformer dynamicInstrumentationTransformer = getDynamicInstrumentationTransformer(); 
				if (dynamicInstrumentationTransformer != null)
				{
					IDynamicInstrumentationService result = dynamicInstrumentationTransformer.getDynamicInstrumentationService();
					if (result != null)
					{
						return result;
					}
				}
				
				// When no transformer or service is available, a proxy is returned instead of
				// null, so callers can invoke the interface without a null check.
				return (IDynamicInstrumentationService) ProxyGlue.newProxyInstance(ClassGlue.getClassLoader(typeof(AgentDynamicInstrumentationBean)), new System.Type[]{typeof(IDynamicInstrumentationService)}, new AnonymousClassInvocationHandler(this));
			}
			
		private IDynamicInstrumentationTransformer getDynamicInstrumentationTransformer()
			{
				TransformerAdministrator transformerAdministrator = getAgent().IAgent_getTransformerAdministrator(); 
				IDynamicInstrumentationTransformer result = transformerAdministrator.getDynamicInstrumentationTransformer();
				return result;
			}
			
		private IGroupInstrumentationService getGroupInstrumentationService()
			{
				IDynamicInstrumentationTransformer dynamicInstrumentationTransformer = getDynamicInstrumentationTransformer(); 
				if ((dynamicInstrumentationTransformer != null) && (dynamicInstrumentationTransformer is IGroupInstrumentationService))
				{
					return (IGroupInstrumentationService) dynamicInstrumentationTransformer;
				}	
					
				// The same fallback applies here: a transformer that is missing or does not
				// implement IGroupInstrumentationService yields a proxy rather than null.
				return (IGroupInstrumentationService) ProxyGlue.newProxyInstance(ClassGlue.getClassLoader(typeof(AgentDynamicInstrumentationBean)), new System.Type[]{typeof(IGroupInstrumentationService)}, new AnonymousClassInvocationHandler1(this));
			}
			
		internal virtual IModuleFeedbackChannel getLog() {
			return getAgent().IAgent_getModuleFeedback();
		}
		
		internal static bool fIsPerformanceDebugEnabled = false;
		internal static readonly Module kModule = new Module("dynamicinstrumentation");
		private static readonly Module kPerformanceModule = new Module("instrumentationperformance");
		
		private bool isEnabled() {
				IAgent agent = getAgent();
				// The property is read on every call, so changing it takes effect on the next
				// request. An unset property reads as false.
				bool result = agent.IAgent_getIndexedProperties().safeGetBooleanProperty(kRemoteAgentDynamicInstrumentationEnabledKey, false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
				return result;	
			}
			
		/// <summary>
		/// This is volatile because the heartbeat is static and may be set and read on different
		/// threads.
		/// </summary>
		private static volatile IntervalHeartbeat kTempInstrumentationHeartbeat;
		/// <summary>
		/// This is per-thread state, so busy re-entrancy is tracked separately for each calling
		/// thread.
		/// </summary>
		private static ThreadLocalGlue kBusyReentrancy = new ThreadLocalGlue();
		
		/// <summary> Add a temporary instrumentation
		/// </summary>
		/// <returns> InstrumentationInfoResult instrumentation information result</returns>
		/// <param name="methodPattern">method name (or pattern) that will be instrumented
		/// </param>
		/// <param name="classPattern">class name (or pattern) that will be selected to be instrumented</param>
		/// <param name="resourceName">resource name parameter value of the CallGraph metrics see agent probe
		/// documentation for the details on how this parameter is used
		/// </param>
		public virtual InstrumentationInfoResult addTemporaryInstrumentation(string methodPattern, string classPattern, string resourceName)
			{
				// Temporary requests go through executeTemporary instead of the direct check path
				// used by the permanent overloads.
				return getInstrumentationInfoResult(new AnonymousClassExecuteTemporary(methodPattern, classPattern, resourceName, this).executeTemporary(this));
			}
		
		/// <summary> Add a new instrumentation (default behavior)</summary>
		/// <returns> InstrumentationInfoResult instrumentation information result</returns>
		/// <param name="methodPattern">method name (or pattern) that will be instrumented
		/// </param>
		/// <param name="classPattern">class name (or pattern) that will be selected to be instrumented</param>
		/// <param name="resourceName">
		/// </param>
		public virtual InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string resourceName)
			{
				// The default overload records permanent instrumentation through the preserved
				// flag, and it uses no tracer type, which checkTracerType accepts.
				return addInstrumentation(methodPattern, classPattern, resourceName, IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
			}
			
		private InstrumentationInfoResult addInstrumentation(string methodPattern, string classPatterns, string resourceName, int status)
		{		
			// The class pattern is first narrowed to the class that actually declares the method.
			// That narrowed name is checked and instrumented, and the original patterns are passed
			// to the executor as well.
			string actualClassName = getActualClassWithMethod(classPatterns, methodPattern);
			return getInstrumentationInfoResult(checkClassNameAndExecute(actualClassName, methodPattern, null, null, null, new AnonymousClassExecuteInstrumentationWithClassNames(methodPattern, actualClassName, resourceName, status, classPatterns, this)));
		}

		/// <summary> Add a temporary instrumentation
		/// </summary>
		/// <returns> InstrumentationInfoResult instrumentation information result</returns>
		/// <param name="methodPattern">method name (or pattern) that will be instrumented
		/// </param>
		/// <param name="classPattern">class name (or pattern) that will be selected to be instrumented</param>
		/// <param name="resourceName">
		/// </param>
		public virtual InstrumentationInfoResult addTemporaryInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
		{
			// The temporary result is converted to InstrumentationInfoResult, so plain refusals
			// are copied into that type.
			return getInstrumentationInfoResult(
			    new AnonymousClassExecuteTemporary1(methodPattern, classPattern, resourceName, tracerType, groupName, this).executeTemporary(this));
		}

		/// <summary> Add a new instrumentation (default behavior)
		/// </summary>
		/// <returns> InstrumentationInfoResult instrumentation information result</returns>
		/// <param name="methodPattern">method name (or pattern) that will be instrumented
		/// </param>
		/// <param name="classPattern">class name (or pattern) that will be selected to be instrumented</param>
		/// <param name="resourceName">
		/// </param>
		public virtual InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
			{
				return addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
		}
			
		private InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string callingMethodPattern, string callingClassPattern, string resourceName, string tracerType, string groupName, int status)
		{		
			// Only the calling class pattern is narrowed here. The target classPattern goes to the
			// check unchanged.
			string actualClassName = getActualClassWithMethod(callingClassPattern, callingMethodPattern);
			return getInstrumentationInfoResult(checkClassNameAndExecute(classPattern, methodPattern, actualClassName, callingMethodPattern, tracerType, new AnonymousClassExecuteInstrumentationWithClassNames1(resourceName, tracerType, groupName, status, this)));
			}

		/// <summary> Add a new instrumentation (default behavior)
		/// </summary>
		/// <returns> InstrumentationInfoResult instrumentation information result
		/// </returns>
		/// <param name="methodPattern">method name (or pattern) that will be instrumented
		/// </param>
		/// <param name="classPattern">class name (or pattern) that will be selected to be instrumented
		/// </param>
		/// <param name="resourceName">
		/// </param>
		public virtual InstrumentationInfoResult addInstrumentation(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
			{
				// The public parameter order puts the calling patterns first, while the private
				// overload takes the target patterns first. The arguments are reordered here.
				return addInstrumentation(methodPattern, classPattern, callingMethodPattern, callingClassPattern, resourceName, tracerType, groupName, IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
		}

		/// <summary> Add a temporary instrumentation</summary>
		/// <returns> InstrumentationInfoResult instrumentation information result</returns>
		/// <param name="callingMethodPattern">calling method name (or pattern)
		/// </param>
		/// <param name="callingClassPattern">calling class name (or pattern)
		/// </param>
		/// <param name="resourceName">
		/// </param>
		public virtual InstrumentationInfoResult addTemporaryInstrumentation(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName)
		{
			return getInstrumentationInfoResult(
			    new AnonymousClassExecuteTemporary2(methodPattern, classPattern, callingMethodPattern, callingClassPattern, resourceName, tracerType, groupName, this).executeTemporary(this));
		}

		/// <summary> Export instrumentation program</summary>
		/// <returns> void
		/// </returns>
		/// <param name="listener">
		/// </param>
		public virtual void exportInstrumentation(IDynamicInstrumentationListener listener)
		{
			// The returned result is discarded. Refusals such as busy or disabled are not reported
			// back, and the listener is expected to receive the output.
			checkAndExecute(new AnonymousClassExecuteInstrumentationWithCallback(listener, this));
		}

		/// <summary> This is implementation of the Callback mechanism on the agent side with the getAvailableTracerTypes 
		/// 
		/// </summary>
		public virtual Callback getAvailableTracerTypes(DynamicInstrumentationNotification callback, string methodPattern, string classPattern) {
			// The description names the operation and its patterns for performance reporting. It
			// is built before the request runs, so it is produced even for refused requests.
			string description = getPerformanceDescription("getAvailableTracerTypes", methodPattern, classPattern);
			
			return new AnonymousClassExecuteWithCallback(this, this, description).execute((BaseDINotification) callback);
		}

		 /// <summary> This is implementation of the Callback mechanism on the agent side with the getClasses 
		 /// 
		 /// </summary>
		 public virtual Callback getClasses(DynamicInstrumentationNotification callback, string packagePattern) {
			 string description = getPerformanceDescription("getClasses", packagePattern);
	
			 return new AnonymousClassExecuteWithCallback1(packagePattern, this, this, description).execute((BaseDINotification) callback);
		 }
	
			
		/// <summary> Get instrumentation information for ALL instrumentation</summary>
		/// <returns> DynamicInstrumentationResult instrumentation information result
		/// </returns>
		public virtual DynamicInstrumentationResult getDynamicInstrumentationStatus()
			{
				return checkAndExecute(new AnonymousClassExecuteInstrumentation(this));
			}
			
		/// <summary> Get group instrumentation information</summary>
		/// <returns> GroupInstrumentationInfoResult instrumentation information for ALL groups
		/// </returns>
		public virtual GroupInstrumentationInfoResult getGroups()
			{
				GroupInstrumentationInfoResult result = getGroupInstrumentationInfoResult(checkAndExecute(new AnonymousClassExecuteInstrumentation1(this)));
				
				// Static group information is merged only into a successful result, so refusals
				// and errors are returned as produced.
				if (!result.isError())
				{
					updateWithStaticInformation(result, true);
				}
				return result;
			}
			
		private void updateWithStaticInformation(GroupInstrumentationInfoResult databaseResult, bool addAllStaticInfo)
			{
				MapGlue instrInfoMap = databaseResult.getIntrumentationInfo(); 
				MapGlue groupMap = getGroupInstrumentationService().getStaticGroups();
				IteratorGlue iterator = groupMap.entrySet().iterator();
				while (iterator.hasNext())
				{
					MapEntryGlue entry = (MapEntryGlue) iterator.next(); 
					TracerGroup tracerGroup = (TracerGroup) entry.getKey();
					string groupName = tracerGroup.getName().getName();
					bool groupEnabled = tracerGroup.isEnabled();
					// A static group is mutable only if it may be toggled and is currently
					// disabled. A toggleable group that is already enabled reports isMutable
					// false.
					bool isMutable = ((BooleanGlue) entry.getValue()).booleanValue() && (!groupEnabled);
					GroupInstrumentationInfo groupInfo = (GroupInstrumentationInfo) instrInfoMap.getValue(groupName);
					bool groupDisabled = tracerGroup.isLockedDisabled();
					// A static group with no database entry is added only when addAllStaticInfo is
					// set. Entries that already exist are always updated.
					if ((groupInfo == null) && addAllStaticInfo)
					{
						databaseResult.addGroupIntrumentationInfo(0, groupName, groupEnabled, groupEnabled, true, "Static", isMutable, true);
					}
					else if (groupInfo != null)
					{
						// A locked-disabled group is forced inactive in both its static and active
						// state, whatever permanent settings it has.
						if (groupDisabled) {
								// disabled groups trump anything
							groupInfo.setStaticActive(false);
							groupInfo.setActive(false);
						}
						else if (!groupInfo.hasPermanentInstrumentation() && !groupInfo.isPermanent() && !groupInfo.hasPermanentGroupInstrumentation())
						{
							groupInfo.setStaticActive(groupEnabled);
						}
						// Every group found in the static map is marked permanent, not temporary,
						// and labelled "Static", whatever the database held.
						groupInfo.setPermanent(true);
						groupInfo.setTemporary(false);
						// canBeToggled uses the raw map value, while isMutable above also requires
						// the group to be disabled.
						groupInfo.setCanBeToggled(((BooleanGlue) entry.getValue()).booleanValue());
						groupInfo.setLabelName("Static");
					}
				}
			}
			
		/// <summary> Save instrumentation result</summary>
		/// <returns> GroupInstrumentationInfoResult saving information result
		/// </returns>
		public virtual GroupInstrumentationInfoResult saveGroups()
			{
				// The groups are persisted only when the save itself succeeded, following
				// synchronizePermanentResult.
				return synchronizePermanentResult(getGroupInstrumentationInfoResult(checkAndExecute(new AnonymousClassExecuteInstrumentation2(this))));
			}
			
		/// <summary> Set group status (VERY IMPORTANT).
		/// <p>This will affect ALL instrumentation (both TEMPORARY and ) belonging to this group.
		/// </summary>
		/// <returns> GroupInstrumentationInfoResult instrumentation information result
		/// </returns>
		internal virtual GroupInstrumentationInfoResult setGroupEnabledStatus(string groupName, BooleanGlue isEnabled)
			{
			// The group toggle is persisted right after it is applied. A persist failure turns the
			// result into a 100 error even though the toggle already ran.
			return synchronizePermanentResult(getGroupInstrumentationInfoResult(checkAndExecute(new AnonymousClassExecuteInstrumentation3(groupName, isEnabled, this))));
		}
			
		/// <summary> Get instrumentation information for a single method (regardless of the number of groups)</summary>
		/// <returns> InstrumentationInfoResult snapshot of the current method instrumentation status
		/// </returns>
		public virtual InstrumentationInfoResult getInstrumentationInfo(string methodPattern, string classPattern)
			{
				return getInstrumentationInfoResult(checkClassNameAndExecute(classPattern, methodPattern, null, null, null, new AnonymousClassExecuteInstrumentationWithClassNames2(this)));
			}
			
		
		/// <summary> Get information about a group (scaffolded).
		/// 
		/// </summary>
		/// <returns> InstrumentationInfoResult
		/// </returns>
		/// <param name="groupName">- the actual group name
		/// </param>
		public virtual InstrumentationInfoResult getInstrumentationInfo(string groupName)
		{
			// This does not consult groupName and always returns the scaffolding result.
			InstrumentationInfoResult result = getScaffolding("Scaffolded getInstrumentationInfo(final String groupName)");
			return result;
		}
		
		/// <summary> Get status of the entire instrumentation engine (scaffolded).
		/// </summary>
		public virtual InstrumentationInfoResult getInstrumentationInfo()
			{
				InstrumentationInfoResult result = getScaffolding("Scaffolded getInstrumentationInfo()");
				return result;
			}
		
		/// <summary> Get all method calls made by the method with this name inside the first class found with this method
		/// Method calls will result from a call stack walk, so abstract class methods do not need to be recorded,
		/// if the results are displayed in the workstation this method calls will be filtered including only methods
		/// available for instrumentation
		/// </summary>
		public virtual MethodCallsResult getMethodCalls(string resourceName)
			{
				return getMethodCallsResult(checkAndExecute(new AnonymousClassExecuteInstrumentation4(resourceName, this)));
			}
			
		/// <summary> Get all method calls made by the method with this name inside the first class found with this method
		/// Method calls will result from a call stack walk, so abstract class methods do not need to be recorded,
		/// if the results are displayed in the workstation this method calls will be filtered including only methods
		/// available for instrumentation
		/// </summary>
		public virtual MethodCallsResult getMethodCalls(string methodPattern, string classPattern)
			{
				// The implementing class is resolved before the checks and then used for both the
				// check and the reported result, while filtering uses the requested pattern.
				string actualClassWithMethod = getCodeIntrospectionService().findClassWithMethod(classPattern, methodPattern);
				MethodCallsResult result = getMethodCallsResult(checkClassNameAndExecute(actualClassWithMethod, methodPattern, null, null, null, new AnonymousClassExecuteInstrumentationWithClassNames3(this)));
				if (!result.isError())
				{
					CollectionGlue methodCalls = result.getMethodCalls(); 
					// Filtering and the class-name fields apply only when calls were returned. A
					// successful result with null calls is returned without them.
					if (methodCalls != null)
					{
						getCodeIntrospectionService().filterMethodCallsForInstrumentation(classPattern, methodCalls);
						result.setActualClassImplementingMethod(actualClassWithMethod);
						result.setRequestedClassName(classPattern);
					}
				}
				
				return result;
			}
			
		/// <summary> Get all methods for the specified class pattern.
		/// </summary>
		/// <param name="classPattern">The pattern for the class name.
		/// </param>
		public virtual DynamicInstrumentationResult getMethods(string classPattern)
			{
				return checkAndExecute(new AnonymousClassExecuteInstrumentation5(classPattern, this));
			}
	}
}
