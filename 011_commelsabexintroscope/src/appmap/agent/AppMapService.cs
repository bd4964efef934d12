/*
 * Runs the application-map part of the agent. Once started, it gets a decision-support bean (the
 * "oracle") from a trace-support factory and registers hot configuration properties with the
 * agent's configuration manager. As the enabling property changes, it adds or removes four blame
 * stack allocators on the component tracer. Most state is static, so the allocators, the
 * cross-process callback and the heartbeat runnable can reach the agent, the oracle and the
 * settings without an instance. startService must run before any getter that reads a property
 * object, and evaluateShutdown can turn the map off and schedule a later re-read of the enabling
 * setting.
 */
namespace com.melsabex.introscope.appmap.agent
{
using System;
using System.Collections.Generic;

using com.melsabex.util.properties.hot;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.@extension;
using com.melsabex.util.heartbeat;
using com.melsabex.util.adt;
using com.melsabex.wilyassert;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;

using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.appmap.impl;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.appmap.agent.trace;
using com.melsabex.introscope.appmap.agent.trace.hc2;

/// <summary>
/// All instances share the static agent, oracle and property objects. The instance is needed only
/// as the enclosing instance that the property objects and the cross-process callback hold, and as
/// the owner of fAllAllocators.
/// </summary>
public class AppMapService : IAgentService
{
    /// <summary>
    /// startService compares each "service synch" plugin's entry-point class name with this string.
    /// A match lets cross-process replay stay on even when cross-JVM support is requested.
    /// </summary>
    private const string kDefaulWebServiceDependencyMapServiceEntryPoint = "com.melsabex.introscope.agent.extensions.service.MapTracingService";

    /// <summary>
    /// These strings do two jobs: getStackType matches its arguments against them, and the
    /// allocators pass them to each new AppMapStack as its hierarchy level and owner type.
    /// </summary>
    private const string kClassStackTypeString = "Class";
    private const string kClassMethodStackTypeString = "MethodClass";
    private const string kOwnerTypeBTString = "BusinessTransactionComponent";
    private const string kOwnerTypeAppString = "Application";

    /// <summary>
    /// Set only in startService, and only when the factory instance implements
    /// IAppMapDecisionSupportBean. registerBlameStack and every allocation read it, so it must be
    /// set before the enabling property can fire.
    /// </summary>
    private static volatile IAppMapDecisionSupportBean kOracle;
    /// <summary>
    /// The constructor fills this with the four static allocators. registerBlameStack always adds
    /// or removes all four together.
    /// </summary>
    private IBlameStackAllocator[] fAllAllocators = new IBlameStackAllocator[4];
        
    /// <summary>
    /// Empty marker objects used only by reference identity in getStack, so each singleton acts as
    /// its own key; two new instances of one class would not match.
    /// </summary>
    public static readonly IStackType kStackTypeClassMethodApp = new AnonymousClassIStackType();
    public static readonly IStackType kStackTypeClassApp = new AnonymousClassIStackType1();
    public static readonly IStackType kStackTypeClassMethodBT = new AnonymousClassIStackType2();
    public static readonly IStackType kStackTypeClassBT = new AnonymousClassIStackType3();

    private static readonly Module kAppMapServiceModule = new Module("AppMapService");

    public const int kDefaultConsecutiveErrors = 3;
    /// <summary>
    /// Default for fDelayOnRestartAppMap, the delay evaluateShutdown passes to the heartbeat before
    /// re-reading the enabling setting. The restart-delay property can override it.
    /// </summary>
    private const int kDelayOnRestartAppMap = 1800000;

    /// <summary>
    /// Keys the property objects register under. The heartbeat runnable also reads
    /// kAppMapEnablingProperty straight from the indexed properties, bypassing its property object.
    /// </summary>
    private const string kAppMapEnablingProperty = "introscope.agent.appmap.enabled";
    private const string kMetricsEnablingProperty = "introscope.agent.appmap.metrics.enabled";
    private const string kCatalystEnablingProperty = "introscope.agent.appmap.catalystIntegration.enabled";
    private const string kIntermediateNodesEnablingProperty = "introscope.agent.appmap.intermediateNodes.enabled";
    private const string kOwnersEnablingProperty = "introscope.agent.appmap.owners.enabled";
    private const string kLevelsEnablingProperty = "introscope.agent.appmap.levels.enabled";
    private const string kNumberOfConsecutiveErrorsProperty = "introscope.agent.appmap.consecutiveerrors.max";
    private const string kShutdownOnMaxErrorsProperty = "introscope.agent.appmap.consecutiveerrors.shutdown";
    private const string kRestartDelayOnMaxErrorsProperty = "introscope.agent.appmap.consecutiveerrors.restart.delay";
    
    /// <summary>
    /// These are null until the first startService that finds the oracle. The static
    /// isEnabled-style getters dereference them with no null check, so calling those earlier throws
    /// NullReferenceException.
    /// </summary>
    private static volatile DependencyMapEnabledConfigurationProperty fIsEnabledProperty;
    private static volatile MetricsEnabledConfigurationProperty fMetricsEnabledProperty;
    private static volatile CatalystIntegrationEnabledConfigurationProperty fCatalystEnabledProperty;
    private static volatile IntermediateNodesEnabledConfigurationProperty fIntermediateNodesEnabledProperty;

    /// <summary>
    /// Static and shared. Each call builds a fresh AppMapStack for one pairing of hierarchy level
    /// (Class or MethodClass) with owner type (Application or BusinessTransactionComponent).
    /// </summary>
    private static IBlameStackAllocator fAllocatorClassMethodLevel = new AnonymousClassIBlameStackAllocator();
    private static IBlameStackAllocator fAllocatorClassLevel = new AnonymousClassIBlameStackAllocator1();
    private static IBlameStackAllocator fAllocatorBTClassMethodLevel = new AnonymousClassIBlameStackAllocator2();
    private static IBlameStackAllocator fAllocatorBTClassLevel = new AnonymousClassIBlameStackAllocator3();

    private static volatile int fDelayOnRestartAppMap = kDelayOnRestartAppMap;
    private static volatile IAgent fAgent;
    /// <summary>
    /// Records whether the allocators are currently added to the tracer, so a repeated set of the
    /// same enabling value neither adds them twice nor removes them twice.
    /// </summary>
    private static volatile bool fIsRegistered = false;
    private static volatile bool fHasStarted = false;
    /// <summary>
    /// NumberOfConsecutiveErrorProperty writes this, and it is also public, so code outside this
    /// class can assign it directly.
    /// </summary>
    public static volatile int fMaxConsecutiveErrors = kDefaultConsecutiveErrors;
    private static volatile bool fShutdownOnMaxErrors;
    /// <summary>
    /// Taken from the agent in startService and only handed out by getConsecutiveProblems; nothing
    /// here increments or resets it.
    /// </summary>
    private static volatile IGuaranteedCounter fConsecutiveProblems;	
    /// <summary>
    /// Null stands for "nothing configured": the setters turn an empty set into null, and
    /// isOwnerTypeEnabled / isLevelEnabled then return false for every value.
    /// </summary>
    private static volatile SetGlue fEnabledOwners;
    private static volatile SetGlue fEnabledLevels;
    /// <summary>
    /// Both are computed once in startService. The second is true only when the agent is not in old
    /// mode and cross-process support is either not needed or backed by the extension plugin.
    /// </summary>
    private static volatile bool fIsCrossProcessSupportRequired;
    private static volatile bool fRequiresReplayedAtCrossProcessExit;

    public AppMapService() {
        fAllAllocators[0] = fAllocatorClassMethodLevel;
        fAllAllocators[1] = fAllocatorClassLevel;
        fAllAllocators[2] = fAllocatorBTClassMethodLevel;
        fAllAllocators[3] = fAllocatorBTClassLevel;
    }

    public int IAgentService_getServiceVersion()
    {
        return 2;
    }
    
    /// <summary>
    /// The lock covers only this instance; the static fields it writes are shared by all instances.
    /// When the oracle is missing, the method logs a warning and leaves fHasStarted false and every
    /// property object null.
    /// </summary>
    public void IAgentService_startService(IAgent agent, MapGlue parameters)
    {
        lock(this) 
        {
            fAgent = agent;
            // Fetched before the oracle check, so the counter is set even when the service does
            // not start.
            fConsecutiveProblems = fAgent.IAgent_getGuaranteedCounter();
            ITraceSupportFactory factory = null;
            factory = agent.IAgent_getTracerAdministrator().loadTraceSupport("com.melsabex.introscope.spec.server.appmap.impl.AppMapOracleFactory", "");
            Object support = factory.getTraceSupportInstance();
            // Any null or non-matching factory result sends control to the warning branch.
            if (support != null && support is IAppMapDecisionSupportBean 
            ) {
                kOracle = (IAppMapDecisionSupportBean) support;
                
                // Each flag defaults to false. Any one of the three being true marks cross-process
                // support as required.
                bool supportCJVMWebservices = agent.IAgent_getIndexedProperties().getBooleanProperty("introscope.agent.websphere.crossjvm", false);
                 bool supportCJVMWeblogic = agent.IAgent_getIndexedProperties().getBooleanProperty("introscope.agent.weblogic.crossjvm", false);
	              bool supportCJVMGeneric= agent.IAgent_getIndexedProperties().getBooleanProperty("introscope.agent.genericAppMapSupport.crossjvm", false);
	              fIsCrossProcessSupportRequired = supportCJVMGeneric || supportCJVMWeblogic || supportCJVMWebservices;
                 
          
                bool oldMode = agent.IAgent_getComponentTracer().isAgentOldMode();
                bool hasDependencyMapExtensionServiceEnabled = false;
                
                ExtensionAdministrator admin = agent.IAgent_getExtensionAdministrator();
                Assertion.melsabexAssert(admin != null);
                // Searches for the dependency-map extension plugin. Null entries are skipped, and
                // the loop stops at the first match.
                IPlugin[] plugs = admin.getAgentPluginsByType("service synch");
                for (int i = 0; i < plugs.Length; i++) {
                    IPlugin plug = plugs[i];
                    if (plug != null) {
                        if (plug.IPlugin_getEntryPointClassName().Equals(kDefaulWebServiceDependencyMapServiceEntryPoint)) {
                            hasDependencyMapExtensionServiceEnabled = true;
                            break;
                        }
                    }
                }
                
                // Examples: old mode → false whatever else holds; not old mode and no cross-JVM
                // flag → true; not old mode, a cross-JVM flag set and no matching plugin → false;
                // the same with the plugin present → true.
                bool withTailAndCrossJVM = !oldMode && (!fIsCrossProcessSupportRequired || hasDependencyMapExtensionServiceEnabled);
	              fRequiresReplayedAtCrossProcessExit = withTailAndCrossJVM;
                
                    // Because the fields are static, this block runs only on the first successful
                    // start in the process. Later starts reuse the existing properties, which keep
                    // the first instance as their enclosing instance, and do not add the
                    // cross-process callback again.
                    if (fIsEnabledProperty == null) {
                        // fAgent and kOracle are already assigned above. That order matters: this
                        // property's setter calls registerBlameStack, which dereferences both.
                        fIsEnabledProperty = new DependencyMapEnabledConfigurationProperty(this, agent);
                        fMetricsEnabledProperty = new MetricsEnabledConfigurationProperty(this, agent);
                        fCatalystEnabledProperty = new CatalystIntegrationEnabledConfigurationProperty(this, agent);
                        fIntermediateNodesEnabledProperty = new IntermediateNodesEnabledConfigurationProperty(this, agent);
                        
                        ConfigurationManager manager = fAgent.IAgent_getConfigurationManager();
                        manager.add(fIsEnabledProperty, true);
                        manager.add(fMetricsEnabledProperty, true);
                        manager.add(fCatalystEnabledProperty, true);
                        manager.add(fIntermediateNodesEnabledProperty, true);
                        // These four are not kept in fields. Their setters write the static error
                        // limit, restart delay and shutdown flag directly.
                        manager.add(new NumberOfConsecutiveErrorProperty(this, agent), true);
                        manager.add(new DelayOnRestartProperty(this, agent), true);
                        manager.add(new ShutdownOnMaxErrorsProperty(this, agent), true);
                        manager.add(new TraceOwnersConfigurationProperty(kOwnersEnablingProperty, agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer(), agent), true);
                        manager.add(new TraceLevelsConfigurationProperty(kLevelsEnablingProperty, agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer(), agent), true);

                        // Reads the enabling value as it stands after registration. If the map is
                        // off at this moment, the callback is not added here, and enabling it
                        // later through hot configuration does not add it either.
                        if (fRequiresReplayedAtCrossProcessExit && isAppMapEnabled())
                        {
                            addCrossProcessReplayCallback();
                        }
                    }

                agent.IAgent_getModuleFeedback().info(kAppMapServiceModule, "App Map Service has started");
                // Set only on the success path, after the properties are registered.
                fHasStarted = true;
                } else {
                 agent.IAgent_getModuleFeedback().warn(kAppMapServiceModule, "App Map Service has not started");   
                 
            }
        }
    }

    /// <summary>
    /// Brings tracer registration in line with the current enabling value. Example: enabled and not
    /// registered → add all four allocators, mark registered, report to the oracle; disabled and
    /// registered → remove them if a tracer exists. When the value already matches, nothing
    /// happens.
    /// </summary>
    private void registerBlameStack() {
        if (fIsEnabledProperty.isEnabled()) {
            if (!fIsRegistered) {
                fAgent.IAgent_getModuleFeedback().info(kAppMapServiceModule, "App Map Stack has been enabled");
                for (int i = 0; i < fAllAllocators.Length; i++) {
                    fAgent.IAgent_getComponentTracer().addBlameStackAllocator(fAllAllocators[i]);
                }
                fIsRegistered = true;
                // The oracle gets an environment report on both transitions, on and off.
                kOracle.reportEnvironmentInformation(true);
            }
        } else {
            if (fIsRegistered) {
                fAgent.IAgent_getModuleFeedback().info(kAppMapServiceModule, "App Map Stack has been disabled");
                ComponentTracer tracer = fAgent.IAgent_getComponentTracer();
                // Can be null when shutting-down
                if (tracer != null) {
                    try {
                        for (int i = 0; i < fAllAllocators.Length; i++) {
                            fAgent.IAgent_getComponentTracer().removeBlameStackAllocator(fAllAllocators[i]);
                        }
                        // An exception part way through the loop is swallowed and leaves
                        // fIsRegistered true, even though some allocators may already be removed.
                        fIsRegistered = false;
                    } catch (Exception) {
                    }
                }
                // Runs even when the tracer was null or removal failed.
                kOracle.reportEnvironmentInformation(true);
            }
        }
    }

    /// <summary>
    /// Registers a callback that the shared cross-process data invokes to add replayed application
    /// names to outgoing data.
    /// </summary>
    private void addCrossProcessReplayCallback() {
        getAgent().IAgent_getModuleFeedback().info(kAppMapServiceModule,"App Map Service is adding the callback for replying in cross process");
    
      SharedCrossProcessData.addCrossProcessDataCallback(new AnonymousClassICrossProcessDataCallBack(this));
        
    }
    
	  /// <summary>
	  /// Throws before a successful startService, because fIsEnabledProperty is still null.
	  /// </summary>
	  public static bool isAppMapEnabled() {
	    return fIsEnabledProperty.isEnabled();
	  }
	  
	  /// <summary>
	  /// May return null when startService never found the oracle.
	  /// </summary>
	  public static IAppMapDecisionSupportBean getOracleInstance() {
	    return kOracle;
	  }
	   
	  public static IAgent getAgent() {
	    return fAgent;
	  }
	  
	  /// <summary>
	  /// Equals is called on the constants, so null arguments are allowed. Examples: ("Class",
	  /// "BusinessTransactionComponent") → kStackTypeClassBT; ("MethodClass", null) →
	  /// kStackTypeClassMethodApp; any other level → null.
	  /// </summary>
	  public static IStackType getStackType(String hierarchyLevelString, String ownerTypeString) {
	    if (kClassStackTypeString.Equals(hierarchyLevelString)) {
	      if (kOwnerTypeBTString.Equals(ownerTypeString)) {
	        return kStackTypeClassBT;
	      } else {
	    	  return kStackTypeClassApp;
	      }
	    } else if (kClassMethodStackTypeString.Equals(hierarchyLevelString)) {
	      if (kOwnerTypeBTString.Equals(ownerTypeString)) {
	        return kStackTypeClassMethodBT;
	      } else {
	        return kStackTypeClassMethodApp;
	      }
	    }
	    return null;
	  }
	  
	  /// <summary>
	  /// Matches by reference against the four singletons, and returns null for null or any other
	  /// type. It allocates a fresh stack with a null policy, whether or not the allocators are
	  /// registered with the tracer.
	  /// </summary>
	  public static IAppMapStack getStack(IStackType type) {
	    if (type == kStackTypeClassMethodApp) {
	      return (IAppMapStack)fAllocatorClassMethodLevel.allocateBlameStack(null);
	    } else if (type == kStackTypeClassMethodBT) {
	      return (IAppMapStack)fAllocatorBTClassMethodLevel.allocateBlameStack(null);
	    } else if (type == kStackTypeClassApp) {
	      return (IAppMapStack)fAllocatorClassLevel.allocateBlameStack(null);
	    } else if (type == kStackTypeClassBT) {
	      return (IAppMapStack)fAllocatorBTClassLevel.allocateBlameStack(null);
	    }
	    
	    return null;
	  }
	  
	  public static bool hasStarted() {
	    return fHasStarted;
	  }
	  
	  /// <summary>
	  /// This getter and the next two throw before a successful startService, because their
	  /// property objects are still null.
	  /// </summary>
	  public static bool areMetricsEnabled() {
	      return fMetricsEnabledProperty.isEnabled();
	  }

	  public static bool isCatalystIntegrationEnabled() {
	      return fCatalystEnabledProperty.isEnabled();
	  }

	  public static bool isIntermediateNodesEnabled() {
	     return fIntermediateNodesEnabledProperty.isEnabled();
	  }

	  /// <summary>
	  /// Exact set membership. When the configured set was empty or never set, the answer is false.
	  /// </summary>
	  public static bool isOwnerTypeEnabled(String owner) {
	      return fEnabledOwners != null && fEnabledOwners.contains(owner);
	  }

	  public static bool isLevelEnabled(String level) {
	      return fEnabledLevels != null && fEnabledLevels.contains(level);
	  }

	  public static bool isCrossProcessSupportRequired() {
	     return fIsCrossProcessSupportRequired;
	  } 
	  
	  public static int getMaxConsecutiveErrors() {
	    return fMaxConsecutiveErrors;
	  }
	  
	  /// <summary>
	  /// Does nothing unless the shutdown flag is true; its property defaults to true. Otherwise it
	  /// turns the map off, which unregisters the allocators, then queues a heartbeat behaviour
	  /// that restores the configured value after fDelayOnRestartAppMap.
	  /// </summary>
	  public static void evaluateShutdown() {
      if(fShutdownOnMaxErrors==true)
      {
          // Goes through the setter rather than a field write, so registerBlameStack runs and the
          // allocators are removed.
          fIsEnabledProperty.set_Renamed(BooleanGlue.kFalse);
          getAgent().IAgent_getCommonHeartbeat().addBehavior(new AnonymousClassITimestampedRunnable(), "wait for app map resolution", true,fDelayOnRestartAppMap, false);
      }
	  }
	  
	  public static IGuaranteedCounter getConsecutiveProblems() {
	    return fConsecutiveProblems;
	  }
	  
	  public static bool isRequiresReplayedAtCrossProcessExit() {
	    return fRequiresReplayedAtCrossProcessExit;
	  }

    /// <summary>
    /// Marker type for the class-method / application stack. It has no members and is used only as
    /// an identity key.
    /// </summary>
    internal class AnonymousClassIStackType:IStackType
    {
        public AnonymousClassIStackType()
        {
        }
    }

    internal class AnonymousClassIStackType1:IStackType
    {
        public AnonymousClassIStackType1()
        {
        }
    }

    internal class AnonymousClassIStackType2:IStackType
    {
        public AnonymousClassIStackType2()
        {
        }
    }

    internal class AnonymousClassIStackType3:IStackType
    {
        public AnonymousClassIStackType3()
        {
        }
    }

    /// <summary>
    /// Listener registration is ignored, and so is the snapshot policy. Each call reads fAgent and
    /// the oracle as they are at that moment.
    /// </summary>
    private class AnonymousClassIBlameStackAllocator:IBlameStackAllocator
    {
        public virtual void  addAllocatorChangeListener(IAllocatorChangeListener listener)
        {
        }
        
        public virtual IBlameStack allocateBlameStack(com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy policy)
        {
            return new AppMapStack(fAgent, AppMapService.kStackTypeClassMethodApp, kClassMethodStackTypeString, kOwnerTypeAppString, AppMapService.getOracleInstance());
        }
    }

    private class AnonymousClassIBlameStackAllocator1:IBlameStackAllocator
    {
        public virtual void  addAllocatorChangeListener(IAllocatorChangeListener listener)
        {
        }
        
        public virtual IBlameStack allocateBlameStack(com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy policy)
        {
            return new AppMapStack(fAgent, AppMapService.kStackTypeClassApp, kClassStackTypeString, kOwnerTypeAppString, AppMapService.getOracleInstance());
        }
    }

    private class AnonymousClassIBlameStackAllocator2:IBlameStackAllocator
    {
        public virtual void  addAllocatorChangeListener(IAllocatorChangeListener listener)
        {
        }
        
        public virtual IBlameStack allocateBlameStack(com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy policy)
        {
            return new AppMapStack(fAgent, AppMapService.kStackTypeClassMethodBT, kClassMethodStackTypeString, kOwnerTypeBTString, AppMapService.getOracleInstance());
        }
    }

    private class AnonymousClassIBlameStackAllocator3:IBlameStackAllocator
    {
        public virtual void  addAllocatorChangeListener(IAllocatorChangeListener listener)
        {
        }
        
        public virtual IBlameStack allocateBlameStack(com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy policy)
        {
            return new AppMapStack(fAgent, AppMapService.kStackTypeClassBT, kClassStackTypeString, kOwnerTypeBTString, AppMapService.getOracleInstance());
        }
    }

    /// <summary>
    /// Holds the enclosing instance but never uses it. The replay reads the static fAgent.
    /// </summary>
    private class AnonymousClassICrossProcessDataCallBack : SharedCrossProcessData.ICrossProcessDataCallBack
    {
      
        public AnonymousClassICrossProcessDataCallBack(AppMapService enclosingInstance)
        {
            InitBlock(enclosingInstance);
        }
        
        private void  InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        
        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
            
        }
        /// <summary>
        /// Invoked through SharedCrossProcessData. AppMapReplayer writes the application names into
        /// the given data.
        /// </summary>
        public virtual void  prepareOptionalParameters(SharedCrossProcessData data)
        {
            AppMapReplayer.replayAppNamesCrossProcess(AppMapService.fAgent, data);
        }
    }

    /// <summary>
    /// Runs once after the restart delay. It re-reads the enabling key from the indexed properties
    /// and pushes the result through the property setter, so registerBlameStack adds the allocators
    /// back if the key is true.
    /// </summary>
    private class AnonymousClassITimestampedRunnable : ITimestampedRunnable
    {
        public virtual void ITimestampedRunnable_execute(long nowInMillis)
        {
            bool currentProperty = getAgent().IAgent_getIndexedProperties().getBooleanProperty(kAppMapEnablingProperty);
            fIsEnabledProperty.set_Renamed(currentProperty? BooleanGlue.kTrue:BooleanGlue.kFalse);
        }
    }

    /// <summary>
    /// Defaults to false. Unlike the sibling properties, its setter has a side effect: after
    /// storing the new value it calls registerBlameStack on the enclosing instance, which adds or
    /// removes the tracer allocators.
    /// </summary>
    private sealed class DependencyMapEnabledConfigurationProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
    {
        private void  InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
            
        }
        internal bool value_Renamed;
        
        internal DependencyMapEnabledConfigurationProperty(AppMapService enclosingInstance, IAgent agent) : base(kAppMapEnablingProperty, BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        
        public bool isEnabled()
        {
            return value_Renamed;
        }
        
        /// <summary>
        /// Casts without a type check; anything other than a BooleanGlue throws
        /// InvalidCastException.
        /// </summary>
        public override void  set_Renamed(System.Object newValue)
        {
            value_Renamed = ((BooleanGlue) newValue).booleanValue();
            Enclosing_Instance.registerBlameStack();
        }
    }

    /// <summary>
    /// Defaults to false and only stores the value, which areMetricsEnabled reads.
    /// </summary>
    private sealed class MetricsEnabledConfigurationProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
    {
        private void  InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
            
        }
        internal volatile bool value_Renamed;
        
        internal MetricsEnabledConfigurationProperty(AppMapService enclosingInstance, IAgent agent) : base(kMetricsEnablingProperty, BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        
        public bool isEnabled()
        {
            return value_Renamed;
        }

        public override void  set_Renamed(System.Object newValue)
        {
            value_Renamed = ((BooleanGlue) newValue).booleanValue();
        }
    }

    /// <summary>
    /// Defaults to false and only stores the value, which isCatalystIntegrationEnabled reads.
    /// </summary>
    private sealed class CatalystIntegrationEnabledConfigurationProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
    {
        private void InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }
        internal volatile bool value_Renamed;
        
        internal CatalystIntegrationEnabledConfigurationProperty(AppMapService enclosingInstance, IAgent agent) : base(kCatalystEnablingProperty, BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        
        public bool isEnabled()
        {
            return value_Renamed;
        }

        public override void  set_Renamed(System.Object newValue)
        {
            value_Renamed = ((BooleanGlue) newValue).booleanValue();
        }
    }

    /// <summary>
    /// Defaults to false and only stores the value, which isIntermediateNodesEnabled reads.
    /// </summary>
    private sealed class IntermediateNodesEnabledConfigurationProperty : BooleanConfigurationProperty
    {
        private void  InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }

        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
            
        }
        
        internal volatile bool value_Renamed;
        
        internal IntermediateNodesEnabledConfigurationProperty(AppMapService enclosingInstance, IAgent agent):base(kIntermediateNodesEnablingProperty, BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }

        public bool isEnabled()
        {
            return value_Renamed;
        }
        
        public override void set_Renamed(Object newValue)
        {
            value_Renamed = ((BooleanGlue)newValue).booleanValue();
        }
    }

    /// <summary>
    /// Defaults to true. It writes the static flag that evaluateShutdown checks; there is no
    /// isEnabled accessor.
    /// </summary>
    private sealed class ShutdownOnMaxErrorsProperty : BooleanConfigurationProperty
    {
        private void InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }
       
        internal ShutdownOnMaxErrorsProperty(AppMapService enclosingInstance, IAgent agent):base(kShutdownOnMaxErrorsProperty, BooleanGlue.kTrue, agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        
        public override void  set_Renamed(System.Object newValue)
        {
            fShutdownOnMaxErrors = ((BooleanGlue) newValue).booleanValue();
        }
     }

    /// <summary>
    /// Defaults to kDefaultConsecutiveErrors (3) and writes the static limit that
    /// getMaxConsecutiveErrors returns.
    /// </summary>
    private sealed class NumberOfConsecutiveErrorProperty : PositiveIntegerConfigurationProperty
    {
        private void InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }

        internal NumberOfConsecutiveErrorProperty(AppMapService enclosingInstance, IAgent agent):base(kNumberOfConsecutiveErrorsProperty, new IntegerGlue(kDefaultConsecutiveErrors), agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        public override void  set_Renamed(System.Object newValue)
        {
            fMaxConsecutiveErrors = ((IntegerGlue) newValue).intValue();
        }
    }

    /// <summary>
    /// Defaults to kDelayOnRestartAppMap. The new value affects only behaviours that
    /// evaluateShutdown schedules afterwards.
    /// </summary>
    private sealed class DelayOnRestartProperty : PositiveIntegerConfigurationProperty
    {
        private void InitBlock(AppMapService enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        private AppMapService enclosingInstance;
        public AppMapService Enclosing_Instance
        {
            get 
            {
                return enclosingInstance;
            }
        }

        internal DelayOnRestartProperty(AppMapService enclosingInstance, IAgent agent):base(kRestartDelayOnMaxErrorsProperty, new IntegerGlue(kDelayOnRestartAppMap), agent.IAgent_getModuleFeedback(), kAppMapServiceModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
       
        public override void  set_Renamed(System.Object newValue)
        {
            fDelayOnRestartAppMap = ((IntegerGlue) newValue).intValue();
        }
    }

    /// <summary>
    /// The agent reference is stored but unused. The setter replaces the whole owner set rather
    /// than merging into it.
    /// </summary>
    internal sealed class TraceOwnersConfigurationProperty : StringSetConfigurationProperty
    {
        private IAgent agent;

        internal TraceOwnersConfigurationProperty(string name, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer, IAgent agent) : 
                base(name, feedback, module, localizer) 
        {
            this.agent = agent;
        }
        
        public override void set_Renamed(object value_Renamed)
        {
            SetGlue input = (SetGlue)value_Renamed;
            // Example: an empty set becomes null, so isOwnerTypeEnabled("Application") returns
            // false; a set holding "Application" makes that same call return true.
            SetGlue replacement = (input == null || input.size() == 0) ? null : input;
            fEnabledOwners = replacement;
        }
    }   

    /// <summary>
    /// Same shape as the owners property, but it feeds fEnabledLevels, which isLevelEnabled reads.
    /// </summary>
    internal sealed class TraceLevelsConfigurationProperty : StringSetConfigurationProperty
    {
        private IAgent agent;
        
        internal TraceLevelsConfigurationProperty(string name, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer, IAgent agent) : 
                base(name, feedback, module, localizer) 
        {
            this.agent = agent;
        }
        
        public override void set_Renamed(object value_Renamed)
        {
            SetGlue input = (SetGlue)value_Renamed;
            // Null and empty input both clear the levels, so every isLevelEnabled call returns
            // false until a non-empty set arrives.
            SetGlue replacement = (input == null || input.size() == 0) ? null : input;
            fEnabledLevels = replacement;
        }
    }  
}

}
