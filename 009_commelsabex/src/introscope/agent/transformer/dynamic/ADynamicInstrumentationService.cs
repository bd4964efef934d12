/*
 * Dynamic instrumentation is exposed through a front service that forwards most requests to a
 * pluggable delegate, but only after lazily initializing it against the transformer. When the
 * delegate is missing, initialization fails, or the service has been shut down, each gated call
 * returns a "service not available" result instead. Adding, removing, relabelling or promoting
 * directives ends in a class or class-tree redefinition through the transformer, with callback
 * objects reporting the rewritten bytes back to the delegate. Shared flags for busy, forced
 * broadcast and a cached status code are kept here, and a few of them are read or changed under a
 * lock on the instance.
 */
using System;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.autoprobe.dotnet.metadata;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using System.IO;
using System.Reflection;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
    /// <summary>
    /// Gated calls go through checkInitialized, so the delegate must be supplied with
    /// addServiceDelegate before any of them can do more than report that the service is not
    /// available.
    /// </summary>
    public class ADynamicInstrumentationService : IDynamicInstrumentationService {
        
        /// <summary>
        /// This text is the verbose cause on every "not available" result this class builds.
        /// </summary>
        private const String kDefaultVerboseCause = "Dynamic instrumentation extension is not loaded in agent";
        private const String kModulename = "ADynamicInstrumentationService";
        /// <summary>
        /// This feedback module tags every log line this class and its nested callbacks write
        /// through fLog.
        /// </summary>
        private readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("ADynamicInstrumentationService");
        private const String kRemoteAgentDynamicInstrumentationEnabledKey = "introscope.agent.remoteagentdynamicinstrumentation.enabled";
            
        /// <summary>
        /// The delegate stays null until addServiceDelegate is called; while it is null, every
        /// gated call returns a "not available" result.
        /// </summary>
        private IDynamicInstrumentationDelegate fServiceDelegate;
        /// <summary>
        /// The transformer performs the actual class, class-tree and group redefinitions, and it
        /// also supplies the code introspection service used to resolve MethodInfo objects.
        /// </summary>
        private IDynamicInstrumentationTransformer fTransformer;
        private IAgent fAgent;
        
        private com.melsabex.util.feedback.IModuleFeedbackChannel fLog;
        
        /// <summary>
        /// This flag becomes true only after fServiceDelegate.initialize succeeds, and nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// setNotInitialized clears this flag, and nothing here sets it back, so from then on
        /// checkInitialized always returns false.
        /// </summary>
        private bool fCanRun = true;
        /// <summary>
        /// This flag is set and cleared under the instance lock by checkBusy and unBusy, and it
        /// guards group redefinitions started by setGroupDirective.
        /// </summary>
        private bool fIsBusy = false;
        /// <summary>
        /// This is a one-shot flag: isForcedBroadcast returns true once and clears it.
        /// </summary>
        private bool fForceBroadcast = false;
        /// <summary>
        /// This caches the status code; getDynamicInstrumentationStatusCode returns it as stored
        /// unless a refresh is requested, and resetStatus, setNotInitialized and a refresh
        /// overwrite it.
        /// </summary>
        private int fDIStatus = IDynamicInstrumentConstants_Fields.kValueDIUndefined;
        private String fDatabaseName = null;

        /// <summary>
        /// This helper is only stored and returned here; it stays null until
        /// setDeepInheritanceHelper is called.
        /// </summary>
        private IDeepInheritanceHelper fDeepInheritanceHelper = null;

        /// <summary>
        /// The constructor only stores its collaborators, so the service cannot do anything until a
        /// delegate is added and initialization succeeds on the first gated call.
        /// </summary>
        public ADynamicInstrumentationService(IAgent agent, IDynamicInstrumentationTransformer transformer, 
            com.melsabex.util.feedback.IModuleFeedbackChannel log) {
            fAgent = agent;
            fTransformer = transformer;
            fLog = log;
        }
        
        /// <summary>
        /// The gate for most public calls works under the instance lock. It fails when there is no
        /// delegate or the service has been stopped. Otherwise it calls the delegate's initialize
        /// with the transformer until one attempt succeeds, so a failed attempt is simply retried
        /// on the next call. After the first success it resets the cached status.
        /// </summary>
        private bool checkInitialized() {
            lock (this) {
                if (fServiceDelegate == null) {
                    return false;
                }
                if (!fCanRun) {
                    return false;
                }
                // Initialization runs lazily here rather than in addServiceDelegate, so the
                // delegate sees the transformer only when the first real request arrives.
                if (!isInitialized) {
                    isInitialized = fServiceDelegate.initialize(fTransformer);
                    if (isInitialized) {
                        resetStatus();
                    }
                }
                return isInitialized;
            }
        }
        
        /// <summary>
        /// This is a test-and-set under the lock. It returns the busy value from before the call
        /// and, when toggleBusy is true, marks the service busy, requests a broadcast and resets
        /// the status. For example, the first caller gets false and becomes the owner, while a
        /// second caller gets true; that second call still re-sets the busy and broadcast flags.
        /// </summary>
        private bool checkBusy(bool toggleBusy) {
            lock (this) {
                bool currentBusy = fIsBusy;
                if (toggleBusy) {
                    fLog.trace(kModule, "Setting status busy");
                    fIsBusy = true;
                    fForceBroadcast = true;
                    resetStatus();
                }
                return currentBusy;
            }
        }
        
        /// <summary>
        /// Busy is cleared with a forced broadcast so status listeners pick up the change on their
        /// next isForcedBroadcast poll.
        /// </summary>
        private void unBusy() {
            lock (this) {
                fLog.info(kModule, "Setting status unbusy");
                fIsBusy = false;
                fForceBroadcast = true;
                resetStatus();
            }
        }
        
        /// <summary>
        /// Like the other gated getters, this forwards to the delegate when checkInitialized passes
        /// and otherwise returns a fresh "not available" result without touching the delegate.
        /// </summary>
        public virtual DynamicInstrumentationResult getMethodCalls(String metric) {
            if (checkInitialized()) {
                return ((IDynamicInstrumentationService)fServiceDelegate).getMethodCalls(metric);
            }
	        return getNotAvailableDynamicInstrumentationResult();
	    }

	    /// <summary>
	    /// The method returns the service itself, not the delegate, so callers keep going through
	    /// the initialization gate.
	    /// </summary>
	    public virtual IDynamicInstrumentationService getDynamicInstrumentationService() {
	        return this;
	    }

	    public virtual DynamicDirectivesResult getDynamicDirectiveCollection() {
            if (checkInitialized()) {
                return fServiceDelegate.getDynamicDirectiveCollection();
            }
            return getNotAvailableDynamicDirectivesResult();
	    }

	    public virtual DynamicDirectivesResult getDynamicDirectiveCollectionByLabel(String label) {
            if (checkInitialized()) {
		        return fServiceDelegate.getDynamicDirectiveCollectionByLabel(label);
            }
            return getNotAvailableDynamicDirectivesResult();
        }

	    public virtual DynamicDirectivesResult getDynamicDirectiveById(int id) {
            if (checkInitialized()) {
                return fServiceDelegate.getDynamicDirectiveById(id);
            }
            return getNotAvailableDynamicDirectivesResult();
	    }

	    /// <summary>
	    /// Each call builds a new result object, so a caller that changes it does not affect later
	    /// "not available" replies.
	    /// </summary>
	    private DynamicDirectivesResult getNotAvailableDynamicDirectivesResult() {
		    DynamicDirectivesResult result = new DynamicDirectivesResult();
		    result.setStatus(DynamicInstrumentationResult.kServiceNotAvailable);
		    result.setVerboseCause(kDefaultVerboseCause);
		    return result;
	    }

	    public virtual DynamicDirectivesResult setDynamicDirectiveStatus(int id, int status) {
            if (checkInitialized()) {
                return fServiceDelegate.setDynamicDirectiveStatus(id, status);
            }
            return getNotAvailableDynamicDirectivesResult();
	    }

	    public virtual InstrumentationInfoResult getInstrumentationInfo(IClassName classPattern, IMethodName methodPattern, bool alsoInactive) {
            if (checkInitialized()) {
                return ((IDynamicInstrumentationService)fServiceDelegate).getInstrumentationInfo(classPattern, methodPattern, alsoInactive);
            }
            return getNotAvailableInstrumentationInfoResult();
	    }

	    public virtual InstrumentationInfoResult getInstrumentationInfo(bool alsoInactive) {
            if (checkInitialized()) {
                return ((IDynamicInstrumentationService)fServiceDelegate).getInstrumentationInfo(alsoInactive);
            }
            return getNotAvailableInstrumentationInfoResult();
	    }

	    public virtual InstrumentationInfoResult getInstrumentationInfoByGroup(String group, bool alsoInactive) {
            if (checkInitialized()) {
                return fServiceDelegate.getInstrumentationInfoByGroup(group, alsoInactive);
            }
            return getNotAvailableInstrumentationInfoResult();
	    }

	    public virtual InstrumentationInfoResult getInstrumentationInfoByLabel(String label, bool alsoInactive) {
            if (checkInitialized()) {
                return fServiceDelegate.getInstrumentationInfoByLabel(label, alsoInactive);
            }
            return getNotAvailableInstrumentationInfoResult();
	    }

	    /// <summary>
	    /// When redefineTree is true the transformer redefines the class together with its subclass
	    /// tree; otherwise it redefines only the single class. The boolean it returns is logged and
	    /// passed back to redefine, which treats false as a failed redefinition.
	    /// </summary>
	    private bool redefineClass(IClassName className, IClassRedefinitionCallback callback, bool redefineTree) {
            bool retVal;
            if (redefineTree) {
		         retVal = fTransformer.redefineClassTree(className, callback);
                 fLog.info(kModule, "Dynamic instrumentation of class tree rooted on "+className+" done successfully: "+retVal);
            }
            else {
                 retVal = fTransformer.redefineClass(className, callback);
                 fLog.info(kModule, "Dynamic instrumentation of class "+className+" done successfully: "+retVal);
            }
        	return retVal;
	    }

	    /// <summary>
	    /// The group callback created here clears the busy flag in executeOnComplete, whether or
	    /// not the group redefinition succeeded.
	    /// </summary>
	    private bool redefineGroup(String groupName) {
            bool retVal = fTransformer.redefineGroup(new AnonymousClassIRedefinitionCallback(groupName, this), 
                groupName, fServiceDelegate);
		    return retVal;
	    }
        
	    /// <summary>
	    /// Assigning a delegate does not reset isInitialized, so a replacement delegate is not
	    /// initialized again once a previous one has already succeeded.
	    /// </summary>
	    public virtual void addServiceDelegate(IDynamicInstrumentationDelegate service) {
		    fServiceDelegate = service;
	    }

	    /// <summary>
	    /// The redefine helper also calls this same delegate method on the delegate directly,
	    /// before every class redefinition.
	    /// </summary>
	    public virtual DynamicInstrumentationResult cleanTransientData(IClassName className, IMethodName methodName) {
            if (checkInitialized()) {
                return fServiceDelegate.cleanTransientData(className, methodName);
            }
            return getNotAvailableDynamicInstrumentationResult();
	    }

	    public virtual DynamicInstrumentationResult cleanTransientClassData(IClassName className) {
            if (checkInitialized()) {
                return fServiceDelegate.cleanTransientClassData(className);
            }
            return getNotAvailableDynamicInstrumentationResult();
	    }

	    private DynamicInstrumentationResult getNotAvailableDynamicInstrumentationResult() {
		    return new DynamicInstrumentationResult(DynamicInstrumentationResult.kServiceNotAvailable).setVerboseCause(kDefaultVerboseCause);
        }

	    private MethodCallsResult getNotAvailableMethodCallsResult() {
		    MethodCallsResult result = new MethodCallsResult(DynamicInstrumentationResult.kServiceNotAvailable);
		    result.setVerboseCause(kDefaultVerboseCause);
		    return result;
	    }

	    /// <summary>
	    /// The method returns a result with a fixed status code; it neither checks initialization
	    /// nor consults the delegate.
	    /// </summary>
	    public virtual DynamicInstrumentationResult getAvailableTracers(IClassName className, IMethodName methodName) {
		    return new DynamicInstrumentationResult(105);
	    }

	    public virtual DynamicInstrumentationResult isActive() {
            if (checkInitialized()) {
                return fServiceDelegate.isActive();
            }
            return getNotAvailableDynamicInstrumentationResult();
	    }

        public virtual MethodCallsResult getMethodCalls(IClassName className, IMethodName methodName) {
            if (checkInitialized()) {
                return ((IDynamicInstrumentationService)fServiceDelegate).getMethodCalls(className, methodName);
            }
            return getNotAvailableMethodCallsResult();
        }
        /// <summary>
        /// The overload without a label name fills the label with the temporary label prefix and
        /// then runs the full addInstrumentation path.
        /// </summary>
        public virtual InstrumentationInfoResult addInstrumentation(IClassName className, IMethodName methodName, String resourceName, String tracerType, String groupName, 
            int status, int type, IClassName callingClassName, IMethodName callingMethodName) {
            return addInstrumentation(className, methodName, getTemporaryLabel(), resourceName, tracerType, groupName, status, type, callingClassName, callingMethodName);
        }

        /// <summary>
        /// The label returned is the prefix constant exactly as defined, with nothing appended.
        /// </summary>
        private String getTemporaryLabel(){
            return IDynamicInstrumentationService_Fields.kTemporaryLabelPrefix;
        }

        /// <summary>
        /// The delegate records the directive first. Unless the directive is permanent, the target
        /// class, or its whole subclass tree, is then redefined so that the new tracer is woven in.
        /// The thread-local helper carries the target and calling method for the current thread
        /// during that redefinition. The cached status is reset on every path that reaches the
        /// delegate.
        /// </summary>
        public virtual InstrumentationInfoResult addInstrumentation(IClassName className, IMethodName methodName, String labelName, String resourceName, String tracerType, String groupName, int status, int type, IClassName callingClassName, IMethodName callingMethodName) {
            if (checkInitialized()) {
                InstrumentationInfoResult result = ((IDynamicInstrumentationService)fServiceDelegate).addInstrumentation(className, methodName, labelName, resourceName, tracerType, groupName, status, type, callingClassName, callingMethodName);
                // Permanent directives are only recorded by the delegate; no redefinition happens
                // and the result is returned at once, even if it reports an error.
                if (status == IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag) {
                    resetStatus();
                    return result;
                }
                fLog.debug(kModule, "Adding dynamic instrumentation "+resourceName+" in class "+className+" and method "+methodName);
                // An error reported by the delegate skips all redefinition work, and the error
                // result is returned after a status reset.
                if (!result.isError()) {
                    // Inherit and conditional-inherit directive types force a class-tree
                    // redefinition, so overriding methods in subclasses are instrumented as well.
                    bool isSystemInherit = (type == IDynamicInstrumentationImplementationConstants_Fields.kTracerInheritDirectiveType) || (type == IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType);
                    // The calling method is resolved from callingClassName and callingMethodName,
                    // and the target method from className and methodName, through the
                    // transformer's code introspection service.
                    MethodInfo enclosingMethodInfo = ((ACodeIntrospectionService)(object)fTransformer.getCodeIntrospectionService()).getMethodInfo(callingClassName, callingMethodName);
                    MethodInfo methodInfo = ((ACodeIntrospectionService)(object)fTransformer.getCodeIntrospectionService()).getMethodInfo(className, methodName);
                    // An unresolvable className or methodName gives a null methodInfo, which is
                    // treated as neither virtual nor abstract.
                    isSystemInherit = isSystemInherit || (methodInfo != null && (methodInfo.IsVirtual || methodInfo.IsAbstract));
                    // The helper is filled before redefine runs, because the redefinition happens
                    // on this thread and carries this target and caller context along with it.
                    ThreadLocalDynamicInstrumentationHelper dynamicHelper = PreAgentShim.getDIThreadLocalHelper();
                    dynamicHelper.setDIInfo(className, methodName, callingClassName, callingMethodName);
                    dynamicHelper.callingMethodInfo = enclosingMethodInfo;
                    dynamicHelper.callingClass = CoreCompat.GetReflectedType(enclosingMethodInfo);
                    dynamicHelper.targetMethodInfo = methodInfo;
                    // The enclosing method's tracer is enabled before the target's redefinition
                    // starts.
                    PreAgentShim.enableEnclosingTracerForDynamicInstrumentation(enclosingMethodInfo);
		            // This callback forwards the rewritten bytes to the delegate and, when a
		            // subclass is redefined, adds an implicit directive for that subclass. If the
		            // operation is unsupported, it marks the shared result with
		            // kUnsupportedClassRedefinition.
		            IClassRedefinitionCallback callback = new AnonymousClassIClassRedefinitionCallback1(className, methodName, labelName, resourceName, tracerType, groupName, status, callingClassName, callingMethodName, result, this);
                    // The isSystemInherit value becomes the redefineTree flag, so a virtual or
                    // abstract target causes the whole class tree to be redefined.
                    redefine(className, methodName, result, callback, isSystemInherit);
                }
                resetStatus();
                return result;
            }
            return getNotAvailableInstrumentationInfoResult();
        }

	    private InstrumentationInfoResult getNotAvailableInstrumentationInfoResult() {
            InstrumentationInfoResult result = new InstrumentationInfoResult(DynamicInstrumentationResult.kServiceNotAvailable);
            result.setVerboseCause(kDefaultVerboseCause);
            return result;
        }

        /// <summary>
        /// The status is set one below kValueDIUndefined only when the service can run, has been
        /// initialized and is enabled by agent property; in every other case it is set to
        /// kValueDIUndefined itself. Either value is replaced by a real code the next time
        /// getDynamicInstrumentationStatusCode runs with refresh set to true.
        /// </summary>
        private void resetStatus() {
            if (fCanRun && isInitialized && isEnabled()) {
                fLog.trace(kModule, "resetting status to -2");
                fDIStatus = IDynamicInstrumentConstants_Fields.kValueDIUndefined-1;
                return;
            }
            fLog.trace(kModule, "resetting status to -1");
            fDIStatus = IDynamicInstrumentConstants_Fields.kValueDIUndefined;
        }

        /// <summary>
        /// Removal builds its own result describing a single inactive, temporary, non-permanent
        /// directive instead of asking the delegate first. It redefines only when PreAgentShim
        /// still knows the target method as dynamically instrumented, and the enclosing method
        /// recorded for it becomes the caller context.
        /// </summary>
        public virtual InstrumentationInfoResult removeInstrumentation(IClassName className, IMethodName methodName, String resourceName, String tracerType, String groupName, bool redefineTree) {
            if (checkInitialized()) {
            	InstrumentationInfoResult result = new InstrumentationInfoResult();
            	
            	// The result starts with status 0; if nothing needs removing, it is returned
            	// unchanged.
            	result.setStatus(0);
            	
            	InstrumentationInfo info = new InstrumentationInfo();
            	info.setActive(false);
            	info.setPermanent(false);
            	info.setTemporary(true);
            	info.setClassName(className.getContainerAndPackageAndNameString());
            	info.setMethodName(methodName.getNameAndSignatureString());
            	// The tracer type recorded in this info is fixed, whatever tracerType the caller
            	// passed in.
            	info.setTracerType("BlamepointTracer");
            	
            	ListGlue list = (ListGlue) new ArrayListGlue();
            	((CollectionGlue)list).add(info);
        	
            	result.addIntrumentationInfo(list);
            	
            	// The removal callback runs the same cleanup whether the redefinition succeeds or
            	// is unsupported.
            	IClassRedefinitionCallback callback = new AnonymousClassIClassRedefinitionCallback2(className, methodName, resourceName, tracerType, groupName, redefineTree, result, this);
                
                // redefine
                MethodInfo methodInfo = ((ACodeIntrospectionService)(object)fTransformer.getCodeIntrospectionService()).getMethodInfo(className, methodName);
                // A null value here means no dynamic instrumentation is recorded for this method,
                // so the else branch only logs and returns the prepared result.
                DynamicallyInstrumentedMethodInfo dynaInfo = PreAgentShim.getDynamicallyInstrumentedMethodInfo(methodInfo);
                if (dynaInfo != null) {
                    MethodInfo enclosingMethodInfo = dynaInfo.enclosingMethodInfo;
                    IClassName enclosingClassName = ReflectedModeledClass.getClassName(enclosingMethodInfo.DeclaringType);
                    IMethodName enclosingMethodName = ReflectedModeledMethod.getMethodName(enclosingMethodInfo);
                    ThreadLocalDynamicInstrumentationHelper dynamicHelper = PreAgentShim.getDIThreadLocalHelper();
                    dynamicHelper.setDIInfo(className, methodName, enclosingClassName, enclosingMethodName);
                    dynamicHelper.callingMethodInfo = enclosingMethodInfo;
                    dynamicHelper.callingClass = CoreCompat.GetReflectedType(enclosingMethodInfo);
                    dynamicHelper.targetMethodInfo = methodInfo;
                    // This flag tells the redefinition on this thread to strip the instrumentation
                    // instead of adding it.
                    dynamicHelper.shouldRemoveInstrumentation = true;
                    redefine(className, methodName, result, callback, redefineTree);
                    resetStatus();
                    fLog.debug(kModule, "Removed dynamic instrumentation "+resourceName+" in class "+className+" and method "+methodName);
                }
                else {
                    fLog.debug(kModule, "Dynamic instrumentation was previouly removed for "+resourceName+" in class "+className+" and method "+methodName);
                }
                return result;
            }
            return getNotAvailableInstrumentationInfoResult();
        }

        /// <summary>
        /// This overload takes the first InstrumentationInfo from the result as the directive to
        /// deactivate if redefinition fails. A missing or unreadable entry throws inside the try
        /// block, leaves info null, and skips that deactivation.
        /// </summary>
        private void redefine(IClassName className, IMethodName methodName, InstrumentationInfoResult result, IClassRedefinitionCallback callback, bool redefineTree) {
            InstrumentationInfo info = null;
            try {
                info = (InstrumentationInfo) result.getInstrumentationInfos().getValue(0);
            } catch (Exception) {}
            redefine(className, methodName, result, info, callback, redefineTree);
        }
        
        /// <summary>
        /// The method does nothing when the result already reports an error. Otherwise it clears
        /// transient delegate data and then redefines. If the clearing fails, its status is
        /// imported into the result and no redefinition happens. If the redefinition fails, the
        /// result is marked, and the directive at info's line number is set inactive.
        /// </summary>
        private void redefine(IClassName className, IMethodName methodName, InstrumentationInfoResult result, 
                InstrumentationInfo info, IClassRedefinitionCallback callback, bool redefineTree) {
            DynamicInstrumentationResult addResult = null;
            if (!result.isError()) {
                // The transient data kept by the delegate for this method is cleared before the
                // class is rewritten.
                addResult = fServiceDelegate.cleanTransientData(className, methodName);
                if (!addResult.isError()) {
                    if (!redefineClass(className, callback, redefineTree)) {
                        int status = result.getStatus();
                        // The unsupported-redefinition status is kept, so a status set by a
                        // callback's executeOnUnsupportedOperation is not overwritten by the
                        // generic "unable to redefine" code.
                        if (status != DynamicInstrumentationResult.kUnsupportedClassRedefinition) {
                            result.setStatus(DynamicInstrumentationResult.kUnableToRedefineClassStatus);
                        }
                        // The line number stored in the info identifies which directive the
                        // delegate deactivates; any exception during this step is swallowed, and
                        // the result status stays as already set.
                        if (info != null) {
                            try {
                                int lineNumber = info.getLineNumber();
                                fServiceDelegate.setDynamicDirectiveInactive(lineNumber);
                            } catch (Exception) {}
                        }
                    }
                }
                else {
                    ((DynamicInstrumentationResult)result).importAll(addResult);
                }
            }
        }

        /// <summary>
        /// This stops the service for good. The delegate is told it is not initialized, fCanRun is
        /// cleared so that every later checkInitialized call fails, the cached status becomes
        /// kValueDINotActive, and a broadcast is requested.
        /// </summary>
        public virtual void setNotInitialized() {
            if (fServiceDelegate != null) {
                fServiceDelegate.setNotInitialized();
            }
            fCanRun = false;
            fDIStatus = IDynamicInstrumentConstants_Fields.kValueDINotActive;
            forceBroadcast();
        }

        /// <summary>
        /// When refresh is false, the cached value is returned as it is. With refresh set to true,
        /// a runnable, initialized and enabled service asks the delegate. A stopped or disabled
        /// service reports not-active. A runnable, enabled service that has not initialized yet
        /// reports undefined. The busy flag is then OR-ed in. For example, with the service
        /// runnable, enabled, not yet initialized and busy, the result is kValueDIUndefined |
        /// kFlagDIBusy, and that combined value is also cached.
        /// </summary>
        public virtual int getDynamicInstrumentationStatusCode(bool refresh) {
            if (!refresh) {
                return fDIStatus;
            }
            if (fCanRun && isInitialized && isEnabled()) {
                fDIStatus = fServiceDelegate.getDynamicInstrumentationStatusCode(refresh);
            }
            else if (!fCanRun || !isEnabled()){
                fDIStatus = IDynamicInstrumentConstants_Fields.kValueDINotActive;
            }
            else {
                fDIStatus = IDynamicInstrumentConstants_Fields.kValueDIUndefined;
            }
            // Passing false only reads the busy flag under the lock and does not change it.
            if (checkBusy(false)) {
                fDIStatus |= IDynamicInstrumentConstants_Fields.kFlagDIBusy;
            }
            return fDIStatus;
        }

        /// <summary>
        /// The name is only stored; getRepositoryName returns it through safeName, which returns
        /// the stored field.
        /// </summary>
        public virtual void setRepositoryName(String name) {
            fDatabaseName = name;
        }

        public virtual String getRepositoryName() {
            return safeName(fDatabaseName);
        }

        /// <summary>
        /// Results are delivered to the listener instead of being returned. After a successful
        /// initialization the transformer delivers them; otherwise the listener immediately
        /// receives a "not available" directives result.
        /// </summary>
        public virtual void getDynamicInstrumentationPBD(IDynamicInstrumentationListener listener, String label, bool permanentOnly) {
            if (checkInitialized()) {
                fTransformer.getDynamicInstrumentationPBD(listener, label, permanentOnly);
                return;
            }
            listener.deliverResult(getNotAvailableDynamicDirectivesResult());
        }

        /// <summary>
        /// The delegate marks the labelled directives permanent, and then each listed class and
        /// method is redefined, with the delegate itself as the redefinition callback and the tree
        /// flag taken from each info. The loop stops at the first info that leaves the result in
        /// error.
        /// </summary>
        public virtual InstrumentationInfoResult makePermanent(String labelName) {
            if (checkInitialized()) {
                InstrumentationInfoResult result = fServiceDelegate.makePermanent(labelName);
                IteratorGlue iterator = result.getInstrumentationInfos().iterator();
                while (iterator.hasNext()) {
                    InstrumentationInfo currentInfo = (InstrumentationInfo) iterator.next();
                    IClassName className = fServiceDelegate.getClassName(currentInfo.getClassName());
                    IMethodName methodName = fServiceDelegate.getMethodName(currentInfo.getMethodName());
                    // A class or method name the delegate cannot resolve sets kInvalidName, with
                    // the raw class name as the cause, and this ends the loop.
                    if (className != null && methodName != null) {
                        redefine(className, methodName, result, (IClassRedefinitionCallback)fServiceDelegate, currentInfo.isAffectingClassTree());
                    }
                    else {
                        result.setStatus(DynamicInstrumentationResult.kInvalidName);
                        result.setVerboseCause(currentInfo.getClassName());
                    }
                    // Because redefine skips its work once the result is in error, breaking here
                    // also avoids calling it for the remaining entries.
                    if (result.isError()) {
                        break;
                    }
                }
                return result;
            }
            return getNotAvailableInstrumentationInfoResult();
        }

        /// <summary>
        /// The delegate assigns the label, and then only the active directives it reports are
        /// redefined, since inactive ones have no woven code to update. The same rules apply as in
        /// makePermanent: the delegate acts as callback, the tree flag is taken from each info, and
        /// the loop stops at the first error.
        /// </summary>
        public virtual InstrumentationInfoResult assignLabel(IClassName className, IMethodName methodName, String labelName, String resourceName, String tracerType, String groupName) {
            if (checkInitialized()) {
                InstrumentationInfoResult result = fServiceDelegate.assignLabel(className, methodName, labelName, resourceName, tracerType, groupName);
                if (!result.isError()) {
                    IteratorGlue iterator = result.getInstrumentationInfos().iterator();
                    while (iterator.hasNext()) {
                        InstrumentationInfo currentInfo = (InstrumentationInfo) iterator.next();
                        if (currentInfo.isActive()) {
                            IClassName name = fServiceDelegate.getClassName(currentInfo.getClassName());
                            IMethodName method = fServiceDelegate.getMethodName(currentInfo.getMethodName());
                            if (name != null && method != null) {
                                redefine(name, method, result, (IClassRedefinitionCallback)fServiceDelegate, currentInfo.isAffectingClassTree());
                            }
                            else {
                                result.setStatus(DynamicInstrumentationResult.kInvalidName);
                                result.setVerboseCause(currentInfo.getClassName());
                            }
                            if (result.isError()) {
                                break;
                            }
                        }
                    }
                }
                return result;
            }
            return getNotAvailableInstrumentationInfoResult();
        }
        
        /// <summary>
        /// Unlike the gated calls, this one requires only a delegate to be present, so it reaches
        /// the delegate before initialization and after setNotInitialized.
        /// </summary>
        public virtual DynamicInstrumentationResult createPermanentDirective(IClassName className, IMethodName methodName, String labelName, String resourceName, String tracerType, String groupName, IClassName callingClassName, IMethodName callingMethodName) {
	        if (fServiceDelegate != null) {
	            return fServiceDelegate.createPermanentDirective(className, methodName, labelName, resourceName, tracerType, groupName, callingClassName, callingMethodName);
		    }
		    return getNotAvailableDynamicInstrumentationResult();
	    }

        /// <summary>
        /// The call forwards to removeInstrumentation with fixed resource, tracer and group values
        /// and with tree redefinition turned on; only className and methodName are passed through.
        /// </summary>
        public virtual InstrumentationInfoResult removeTemporaryInstrumentation(int lineNumber, IClassName className, IMethodName methodName) {
            return removeInstrumentation(className, methodName, "dynamicInstrument", "BlamepointTracer", "@TemporaryGroup", true);
        }

        /// <summary>
        /// Dynamic instrumentation counts as enabled only when the agent property is true; a
        /// missing or unreadable value counts as false.
        /// </summary>
        public virtual bool isEnabled() {
            return fAgent.IAgent_getIndexedProperties().safeGetBooleanProperty(kRemoteAgentDynamicInstrumentationEnabledKey, false, fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer());
        }
        
        public virtual GroupInstrumentationInfoResult getGroupsDirectives() {
            if (checkInitialized()) {
                return fServiceDelegate.getGroupsDirectives();
            }
            return getNotAvailableGroupInstrumentationInfoResult();
        }

        public virtual GroupInstrumentationInfoResult makePermanentGroupDirectives() {
            if (checkInitialized()) {
                return fServiceDelegate.makePermanentGroupDirectives();
            }
            return getNotAvailableGroupInstrumentationInfoResult();
        }

        /// <summary>
        /// Like createPermanentDirective, this bypasses the initialization gate and calls the
        /// delegate's setGroupDirective with the permanent flag, without any redefinition.
        /// </summary>
        public virtual GroupInstrumentationInfoResult createPermanentGroupDirective(String groupName, bool isActive) {
            if (fServiceDelegate != null) {
                return fServiceDelegate.setGroupDirective(groupName, isActive, IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag);
            }
            return getNotAvailableGroupInstrumentationInfoResult();
        }

        private GroupInstrumentationInfoResult getNotAvailableGroupInstrumentationInfoResult() {
	        GroupInstrumentationInfoResult result = new GroupInstrumentationInfoResult();
            result.setStatus(DynamicInstrumentationResult.kServiceNotAvailable);
            result.setVerboseCause(kDefaultVerboseCause);
            return result;
        }

        /// <summary>
        /// Only one group change may run at a time. A caller that finds the service already busy
        /// gets a result with status 115 and nothing else is done.
        /// </summary>
        public virtual GroupInstrumentationInfoResult setGroupDirective(String groupName, bool turnOn, int status) {
            if (checkBusy(true)) {
                GroupInstrumentationInfoResult result = new GroupInstrumentationInfoResult();
                result.setStatus(115);
                return result;
            }
            // On success the busy flag stays set after this method returns, and it is cleared when
            // the group callback reaches executeOnComplete.
            GroupInstrumentationInfoResult retVal = executeSetGroupDirective(groupName, turnOn, status);
            // An error result means no callback will complete this request, so busy is cleared
            // here.
            if (retVal.isError()) {
                unBusy();
            }
            return retVal;
        }

        /// <summary>
        /// This variant skips the busy test and set, but the group callback still calls unBusy when
        /// it completes.
        /// </summary>
        public virtual GroupInstrumentationInfoResult setGroupDirectiveWithoutBusy(String groupName, bool turnOn, int status) {
            GroupInstrumentationInfoResult retVal = executeSetGroupDirective(groupName, turnOn, status);
            return retVal;
        }

        /// <summary>
        /// The delegate updates the group directive first, and the transformer then redefines the
        /// group. A false return from redefineGroup turns an otherwise successful result into
        /// kUnableToRedefineClassStatus with an attached exception.
        /// </summary>
        private GroupInstrumentationInfoResult executeSetGroupDirective(String groupName, bool turnOn, int status) {
            GroupInstrumentationInfoResult result = null;
            if (checkInitialized()) {
                result = fServiceDelegate.setGroupDirective(groupName, turnOn, status);
                if (!result.isError()) {
                    if (!redefineGroup(groupName)) {
                        result.setException(new Exception("Could not reinstrument group"));
                        result.setStatus(DynamicInstrumentationResult.kUnableToRedefineClassStatus);
                    }
                }
            }
            else {
                result = getNotAvailableGroupInstrumentationInfoResult();
            }
            return result;
        }

        /// <summary>
        /// The flag is read and cleared under the lock, so each forced broadcast is reported as
        /// true to exactly one caller.
        /// </summary>
        public virtual bool isForcedBroadcast() {
            lock (this) {
                fLog.trace(kModule, "Reading forceBroadcast");
                if (fForceBroadcast) {
                    fForceBroadcast = false;
                    fLog.trace(kModule, "Reading forceBroadcast: true; setting forceBroadcast to false");
                    return true;
                }
                fLog.trace(kModule, "Reading forceBroadcast: false");
                return false;
            }
        }

        /// <summary>
        /// The flag is set without taking the instance lock, unlike its read-and-clear in
        /// isForcedBroadcast.
        /// </summary>
        public virtual void forceBroadcast() {
            fLog.trace(kModule, "setting forceBroadcast to true");
            fForceBroadcast = true;
        }
	
	    /// <summary>
	    /// The method returns the stored fDatabaseName whatever argument it is given.
	    /// </summary>
	    private String safeName(String databaseName) {
		    return fDatabaseName;
	    }

        /// <summary>
        /// The value is null until setDeepInheritanceHelper is called; this class does not use it
        /// otherwise.
        /// </summary>
        public virtual IDeepInheritanceHelper getDeepInheritanceHelper() {
            return fDeepInheritanceHelper;
        }

        public virtual void setDeepInheritanceHelper(IDeepInheritanceHelper helper) {
            fDeepInheritanceHelper = helper;
        }
	    
	    /// <summary>
	    /// The completion callback for group redefinitions logs the outcome and always clears the
	    /// busy flag set by setGroupDirective.
	    /// </summary>
	    private class AnonymousClassIRedefinitionCallback : IRedefinitionCallback {
		    public AnonymousClassIRedefinitionCallback(String groupName, ADynamicInstrumentationService enclosingInstance) {
			    InitBlock(groupName, enclosingInstance);
		    }
		    private void InitBlock(String groupName, ADynamicInstrumentationService enclosingInstance) {
                this.groupName = groupName;
			    this.enclosingInstance = enclosingInstance;
		    }
            private String groupName;
		    private ADynamicInstrumentationService enclosingInstance;
		    public ADynamicInstrumentationService Enclosing_Instance {
			    get {
				    return enclosingInstance;
			    }
			
		    }
		    public virtual void  executeOnComplete(bool success) {
                if (success) {
                    Enclosing_Instance.fLog.debug(Enclosing_Instance.kModule, "Dynamic instrumentation of group "+groupName+" done successfully");
                }
                else {
                    Enclosing_Instance.fLog.warn(Enclosing_Instance.kModule, "Could not dynamically instrumentat group "+groupName);
                }
                // unBusy runs on both the success and failure paths, so a group request releases
                // busy however it ends.
                Enclosing_Instance.unBusy();
            }
	    }
        
	    /// <summary>
	    /// This callback forwards rewritten bytes to the delegate and logs the calling class and
	    /// method. On an unsupported operation it stores the kUnsupportedClassRedefinition status
	    /// and the exception on the shared result, which redefine then keeps instead of overwriting
	    /// it.
	    /// </summary>
	    private class AnonymousClassIClassRedefinitionCallback : IClassRedefinitionCallback {
		    public AnonymousClassIClassRedefinitionCallback(IClassName callingClassName, IMethodName callingMethodName, InstrumentationInfoResult result, ADynamicInstrumentationService enclosingInstance) {
			    InitBlock(callingClassName, callingMethodName, result, enclosingInstance);
		    }
		    private void InitBlock(IClassName callingClassName, IMethodName callingMethodName, InstrumentationInfoResult result, ADynamicInstrumentationService enclosingInstance) {
			    this.callingClassName = callingClassName;
			    this.callingMethodName = callingMethodName;
			    this.result = result;
			    this.enclosingInstance = enclosingInstance;
		    }
		    private IClassName callingClassName;
		    private IMethodName callingMethodName;
		    private InstrumentationInfoResult result;
		    private ADynamicInstrumentationService enclosingInstance;
		    public ADynamicInstrumentationService Enclosing_Instance {
			    get {
				    return enclosingInstance;
			    }
			
		    }
		    public virtual void executeOnRedefinition(Type redefinedClass, MemoryStream stream) {
			    Enclosing_Instance.fServiceDelegate.executeOnRedefinition(redefinedClass, stream);
                Enclosing_Instance.fLog.debug(this.enclosingInstance.kModule, "Added conditional anchor in class "+callingClassName+" and method "+callingMethodName);
		    }
		    
		    public virtual void executeOnUnsupportedOperation(UnsupportedDIOperationException exception, Type candidate, MemoryStream stream) {

                this.enclosingInstance.fLog.debug(this.enclosingInstance.kModule, "Unable to added conditional anchor in class "+callingClassName+" and method "+callingMethodName);
		        // This status is the one redefine checks before writing
		        // kUnableToRedefineClassStatus.
		        result.setStatus(DynamicInstrumentationResult.kUnsupportedClassRedefinition);
                result.setException(exception);
		    }
	    }
	    
	    /// <summary>
	    /// The callback used by addInstrumentation keeps every directive argument, so the same
	    /// directive can be recreated for subclasses reached during a tree redefinition.
	    /// </summary>
	    private class AnonymousClassIClassRedefinitionCallback1 : IClassRedefinitionCallback {
		    public AnonymousClassIClassRedefinitionCallback1(IClassName className, IMethodName methodName, String labelName, 
                String resourceName, String tracerType, String groupName, int status, IClassName callingClassName, 
                IMethodName callingMethodName, InstrumentationInfoResult result, ADynamicInstrumentationService enclosingInstance) {
			    InitBlock(className, methodName, labelName, resourceName, tracerType, groupName, status, callingClassName, callingMethodName, result, enclosingInstance);
		    }
		    private void InitBlock(IClassName className, IMethodName methodName, String labelName, 
                String resourceName, String tracerType, String groupName, int status, IClassName callingClassName, 
                IMethodName callingMethodName, InstrumentationInfoResult result, ADynamicInstrumentationService enclosingInstance) {
			    this.className = className;
			    this.methodName = methodName;
			    this.labelName = labelName;
			    this.resourceName = resourceName;
			    this.tracerType = tracerType;
			    this.groupName = groupName;
			    this.status = status;
			    this.callingClassName = callingClassName;
			    this.callingMethodName = callingMethodName;
			    this.result = result;
			    this.enclosingInstance = enclosingInstance;
		    }
		    private IClassName className;
		    private IMethodName methodName;
		    private String labelName;
		    private String resourceName;
		    private String tracerType;
		    private String groupName;
		    private int status;
		    private IClassName callingClassName;
		    private IMethodName callingMethodName;
		    private InstrumentationInfoResult result;
		    private ADynamicInstrumentationService enclosingInstance;
		    public ADynamicInstrumentationService Enclosing_Instance {
			    get {
				    return enclosingInstance;
			    }
			
		    }
		    /// <summary>
		    /// The delegate always receives the rewritten bytes first. When the redefined type's
		    /// FullName differs from the target's reflection-friendly name, the type is a subclass
		    /// reached through tree redefinition. In that case the same directive is added for it
		    /// as an implicit directive, and an unparseable class name is ignored.
		    /// </summary>
		    public virtual void  executeOnRedefinition(Type redefinedClass, MemoryStream stream) {
			    Enclosing_Instance.fServiceDelegate.executeOnRedefinition(redefinedClass, stream);

			    // add implicit directive for overridden methods
                if (!redefinedClass.FullName.Equals(className.getReflectionFriendlyQualifiedNameString())) {
                    try {
                        // The subclass name is built from the runtime type's FullName, so it
                        // matches how the runtime names the redefined class.
                        IClassName overridingClassName = com.melsabex.util.classfile.dotnet.ClassName.getClassName(redefinedClass.FullName);
                        InstrumentationInfoResult addResult = ((IDynamicInstrumentationService)Enclosing_Instance.fServiceDelegate).addInstrumentation(overridingClassName, methodName, labelName, resourceName, tracerType, groupName, status, IDynamicInstrumentationImplementationConstants_Fields.kTracerImplicitDirectiveType, callingClassName, callingMethodName);
                        Enclosing_Instance.fLog.debug(Enclosing_Instance.kModule, "Added implicit dynamic instrumentation "+resourceName+" in class "+this.className+" and method "+methodName);
                    } catch (InvalidClassNameException) {}
                }
		    }
		    
		    public virtual void executeOnUnsupportedOperation(UnsupportedDIOperationException exception, Type candidate, MemoryStream stream) {
		        result.setStatus(DynamicInstrumentationResult.kUnsupportedClassRedefinition);
                result.setException(exception);
		    }
	    }
	    
	    /// <summary>
	    /// The callback used by removeInstrumentation runs the same cleanup for a successful
	    /// redefinition and for an unsupported one, so the delegate sees the bytes and the
	    /// directive bookkeeping is undone either way.
	    /// </summary>
	    private class AnonymousClassIClassRedefinitionCallback2 : IClassRedefinitionCallback {
		    public AnonymousClassIClassRedefinitionCallback2(IClassName className, IMethodName methodName, String resourceName, 
                String tracerType, String groupName, bool redefineTree, InstrumentationInfoResult result, ADynamicInstrumentationService enclosingInstance) {
			    InitBlock(className, methodName, resourceName, tracerType, groupName, redefineTree, result, enclosingInstance);
		    }
		    private void InitBlock(IClassName className, IMethodName methodName, String resourceName, 
                String tracerType, String groupName, bool redefineTree, InstrumentationInfoResult result, ADynamicInstrumentationService enclosingInstance) {
			    this.className = className;
			    this.methodName = methodName;
			    this.resourceName = resourceName;
			    this.tracerType = tracerType;
			    this.groupName = groupName;
			    this.redefineTree = redefineTree;
			    this.result = result;
			    this.enclosingInstance = enclosingInstance;
		    }
		    private IClassName className;
		    private IMethodName methodName;
		    private String resourceName;
		    private String tracerType;
		    private String groupName;
		    private bool redefineTree;
		    private InstrumentationInfoResult result;
		    private ADynamicInstrumentationService enclosingInstance;
		    public ADynamicInstrumentationService Enclosing_Instance {
			    get {
				    return enclosingInstance;
			    }
			
		    }
		    public virtual void executeOnRedefinition(Type redefinedClass, MemoryStream stream) {
                redefineAndCleanup(className, methodName, resourceName, tracerType, groupName, redefineTree, result, redefinedClass, stream);
		    }
		    
		    /// <summary>
		    /// The candidate type stands in for the redefined class, so the cleanup runs even
		    /// though no redefinition took place.
		    /// </summary>
		    public virtual void executeOnUnsupportedOperation(UnsupportedDIOperationException exception, Type candidate, MemoryStream stream) {
                redefineAndCleanup(className, methodName, resourceName, tracerType, groupName, redefineTree, result, candidate, stream);
		    }
            
            /// <summary>
            /// The delegate first receives the bytes. When the type is a subclass of the original
            /// target, the implicit directive stored for it is removed. Then every matching
            /// permanent entry under groupName in the result's map is marked non-permanent. An
            /// InvalidClassNameException from any of these steps ends the cleanup silently.
            /// </summary>
            private void redefineAndCleanup(IClassName className, IMethodName methodName, String resourceName, String tracerType, String groupName, bool redefineTree, InstrumentationInfoResult result, Type redefinedClass, MemoryStream stream) {
                Enclosing_Instance.fServiceDelegate.executeOnRedefinition(redefinedClass, stream);

                // remove implicit directives for overridden methods
                try {
                    IClassName tmpClassName = com.melsabex.util.classfile.dotnet.ClassName.getClassName(redefinedClass.FullName);
                    // Only subclasses get their implicit directive removed here; the original
                    // target's directive is covered by the removal that started this redefinition.
                    if (!redefinedClass.FullName.Equals(className.getReflectionFriendlyQualifiedNameString())) {
                        InstrumentationInfoResult removeResult = Enclosing_Instance.fServiceDelegate.removeInstrumentation(tmpClassName, methodName, resourceName, tracerType, groupName, redefineTree);
                        Enclosing_Instance.fLog.debug(Enclosing_Instance.kModule, "Removed dynamic instrumentation "+resourceName+" in class "+className+" and method "+methodName);
                    }
                    
                    // mark permanent directives as not permanent
                    MapGlue map = result.getIntrumentationInfo();
                    // A group with no list in the map skips the permanence update.
                    ListGlue list = (ListGlue)map.getValue(groupName);
                    if (list != null) {
                        IteratorGlue i = list.iterator();
                        while (i.hasNext()) {
                            InstrumentationInfo info = (InstrumentationInfo)i.next();
                            // An entry is changed only when the class name, method signature,
                            // resource and tracer type all match and it is currently permanent;
                            // every other entry in the group keeps its flag.
                            if (info.getClassName().Equals(tmpClassName.getContainerAndPackageAndNameString()) && 
                                info.getMethodName().Equals(methodName.getNameAndSignatureString()) &&
                                info.getResourceName().Equals(resourceName) &&
                                info.getTracerType().Equals(tracerType) &&
                                info.isPermanent()) {
                                
                                Enclosing_Instance.fLog.debug("Marking instrumentation for class "+info.getClassName()+" and method "+info.getMethodName()+" and resource "+info.getResourceName()+" not permanent");
                                info.setPermanent(false);
                            }
                        }
                    }
                } catch (InvalidClassNameException) {}
            }
	    }
    }
}
