/*
 * Abstract base for an app map decision component. Once an agent is bound, it decides whether a
 * candidate (cross-process edge, dependency, node metric or parent-child relation) is new by
 * checking it against one of four aged sets that subclasses supply and adding it if absent; revert
 * methods take it back out. setAgent binds the agent only once, under a lock, and then startAging
 * builds the sets, registers the aging-time property, starts a fetch behavior and wires up
 * environment reporting. A shared volatile flag drives environment reporting: name, environment,
 * connection and aging-time changes set it, disconnects clear it, and a periodic behavior then
 * sends one synthetic edge.
 */
using System;
using System.Threading;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.environment;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.appmap.agent;
using com.melsabex.introscope.appmap.agent.trace;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.isengard.container.beans;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;

namespace com.melsabex.introscope.spec.server.appmap.impl
{
  public abstract class AppMapOracle : AIsengardBean, IAppMapDecisionSupportBean, IMessageService, ITraceSupport
  {
    /// <summary>
    /// Interval, in milliseconds, of the behavior that calls reportEnvironmentInformation: 30000 ms
    /// is 30 seconds.
    /// </summary>
    private const int kSendEnvironmentCycleTime = 30000;
    /// <summary>
    /// Name of the configuration property that holds the edge aging time in milliseconds.
    /// </summary>
    private const string kAppMapEdgeAgingProperty = "introscope.agent.appmap.aging.agingTime";
    /// <summary>
    /// 2592000000 ms is 30 days (2,592,000,000 / 86,400,000). This is the default aging time, which
    /// the EdgeAgingConfigurationProperty constructor also gives as the property's default.
    /// </summary>
    private const long kDefaultAgingTime = 2592000000;
    /// <summary>
    /// Null until setAgent binds an agent; shouldNotRun tests this field. It is volatile so other
    /// threads see the binding.
    /// </summary>
    private volatile IAgent fAgent;
    /// <summary>
    /// Stays null until startAging creates it; getEdgeAging reads it only after shouldNotRun has
    /// returned false.
    /// </summary>
    public AppMapOracle.EdgeAgingConfigurationProperty fEdgeAgingProperty;
    /// <summary>
    /// Tells reportEnvironmentInformation whether to send. Listener callbacks, the aging property
    /// and heartbeat behaviors all write it from their own threads, so it is volatile.
    /// </summary>
    private volatile bool fShouldSendEnvironmentVariables;

    /// <summary>
    /// startAging calls this first, before anything reads the aged sets; startAging ignores its
    /// return value.
    /// </summary>
    protected internal abstract bool initializeAgingStructures(IAgent agent);

    /// <summary>
    /// The four aged sets below back the matching evaluate and revert methods, one set per kind of
    /// candidate.
    /// </summary>
    protected internal abstract IAgedSet getCrossProcessEdgeMap();

    protected internal abstract IAgedSet getNoticedDependenciesMap();

    protected internal abstract IAgedSet getNoticedMetrics();

    protected internal abstract IAgedSet getNoticedParentChildDependency();

    /// <summary>
    /// reportEnvironmentInformation calls this as (owner, head node, tail node, tail owner, head
    /// owner).
    /// </summary>
    public abstract IAppMapStackCollectDataStructure getEdge(IAppMapOwner param1, IAppMapStackCollectDataStructure param2, IAppMapStackCollectDataStructure param3, IAppMapOwner param4, IAppMapOwner param5);

    /// <summary>
    /// reportEnvironmentInformation passes nulls for the first three strings, then a name, an owner
    /// name, a type, a flag, a property map and an owner.
    /// </summary>
    public abstract IAppMapStackCollectDataStructure getNode(string param1, string param2, string param3, string param4, string param5, string param6, bool param7, com.melsabex.dotnetglue.java.util.MapGlue param8, IAppMapOwner param9);

    public abstract bool reportParentChildRelation(ICallBackOnSent param1, IAppMapStackCollectDataStructure param2, IAppMapStackCollectDataStructure param3);

    /// <summary>
    /// Sends a list of edges; the callback learns whether sending succeeded.
    /// </summary>
    public abstract bool reportEdge(ICallBackOnSent param1, com.melsabex.dotnetglue.java.util.ListGlue param2);

    public abstract bool reportMetrics(ICallBackOnSent param1, com.melsabex.dotnetglue.java.util.MapGlue param2);

    public abstract bool isNodeTypeValid(string param1);

    public abstract bool isParentLevel(string param1);

    public abstract void startDataStructureAging(long edgeAgingValue);

    /// <summary>
    /// setAgent writes this value into kHasBeenSet[0]; zero there means no agent is bound yet.
    /// </summary>
    private static int kSetValue = 1;
    /// <summary>
    /// A one-element array that is both the lock for setAgent and the once-only flag it guards.
    /// </summary>
    private int[] kHasBeenSet = new int[1];
    /// <summary>
    /// Module under which trace and error messages from this class are reported.
    /// </summary>
    protected internal static readonly Module kModule = new Module("AppMapOracle");

    protected internal AppMapOracle()
    {
    }

    public override void activate()
    {
    }

    /// <summary>
    /// Binds the agent on the first call and returns true. Any later call returns false and keeps
    /// the first agent. startAging runs while the lock is held, so a concurrent caller waits until
    /// setup has finished before it gets false.
    /// </summary>
    internal virtual bool setAgent(IAgent agent)
    {
      int[] numArray;
      Monitor.Enter((object) (numArray = this.kHasBeenSet));
      try
      {
        if (this.kHasBeenSet[0] == 0)
        {
          // The flag is set before the agent and aging start, and the lock makes the test and the
          // set a single step.
          this.kHasBeenSet[0] = AppMapOracle.kSetValue;
          this.fAgent = agent;
          this.startAging(this.fAgent);
          return true;
        }
        return false;
      }
      finally
      {
        Monitor.Exit((object) numArray);
      }
    }

    /// <summary>
    /// Sets up in a fixed order: aged sets first, then the aging-time property (created and then
    /// added to the agent's configuration manager), then the fetch behavior, then environment
    /// reporting. getEdgeAging relies on fEdgeAgingProperty being assigned here.
    /// </summary>
    private void startAging(IAgent agent)
    {
      this.initializeAgingStructures(agent);
      this.fEdgeAgingProperty = new AppMapOracle.EdgeAgingConfigurationProperty(this, agent);
      this.getAgent().IAgent_getConfigurationManager().add((ConfigurationProperty) this.fEdgeAgingProperty, true);
      IntervalHeartbeat configHeartbeat = this.getAgent().IAgent_getConfigHeartbeat();

      if (configHeartbeat != null)
      {
        // The behavior object is constructed with the config heartbeat and is not kept in a field.
        new AppMapAgingFetchBehavior(this, configHeartbeat, 1000, "Fetch behavior for app map");
      }
      else
      {
        // With no config heartbeat, no fetch behavior is created; environment reporting is still
        // set up below.
        this.getAgent().IAgent_getModuleFeedback().debug("No heartbeat available. This should happen in tests only");
      }

      this.initializeEnvironmentPropertiesListenersAndBehavior();
    }

    protected internal virtual IAgent getAgent()
    {
      return this.fAgent;
    }

    /// <summary>
    /// True until setAgent has bound an agent. The evaluate, revert and query methods use it to
    /// return neutral results before binding.
    /// </summary>
    protected internal virtual bool shouldNotRun()
    {
      return this.fAgent == null;
    }

    /// <summary>
    /// Returns null while unbound. Otherwise it picks a name helper for the owner type and applies
    /// it to the shared cross-process data cache.
    /// </summary>
    public virtual IOwnerRepository getCurrentOwnerList(string ownerType)
    {
      if (this.shouldNotRun())
      {
        return (IOwnerRepository) null;
      }
      else
      {
        IAppMapNameHelper nameHelper = AppMapNameHelperFactory.getNameHelper(this.getAgent(), ownerType);
        IOwnerRepository currentOwnerList = nameHelper.getCurrentOwnerList(AppMapOracle.getSharedProcessDataCache());
        return currentOwnerList;
      }
    }

    /// <summary>
    /// Returns true only when the candidate was not in the cross-process set and addAged accepted
    /// it. While an equal candidate stays in the set, later calls return false. The check and the
    /// add are separate calls with no lock here.
    /// </summary>
    public virtual bool evaluateCrossProcessUniqueness(IUniqueCandidate component)
    {
      if (shouldNotRun())
      {
        return false;
      }
      else
      {
        IAgedSet agedSet = this.getCrossProcessEdgeMap();

        if (agedSet.containsAged(component))
        {
          return false;
        }

        // The result of addAged decides the answer, so a rejected add also counts as not unique.
        return agedSet.addAged(component);

      }
    }

    /// <summary>
    /// Same check-then-add rule as evaluateCrossProcessUniqueness, applied to the
    /// noticed-dependencies set; false while unbound.
    /// </summary>
    public virtual bool evaluateDependencyUniqueness(IUniqueCandidate component)
    {
      if (shouldNotRun())
      {
        return false;
      }
      else
      {
        IAgedSet agedSet = this.getNoticedDependenciesMap();

        if (agedSet.containsAged(component))
        {
          return false;
        }

        return agedSet.addAged(component);
      }
    }

    /// <summary>
    /// Same check-then-add rule, applied to the noticed-metrics set; false while unbound.
    /// </summary>
    public virtual bool evaluateNodeMetricUniquenes(IUniqueCandidate component)
    {
      if (shouldNotRun())
      {
        return false;
      }
      else
      {
        IAgedSet agedSet = this.getNoticedMetrics();

        if (agedSet.containsAged(component))
        {
          return false;
        }

        return agedSet.addAged(component);
      }
    }

    /// <summary>
    /// Same check-then-add rule, applied to the parent-child set; false while unbound.
    /// </summary>
    public virtual bool evaluateParentChildUniqueness(IUniqueCandidate component)
    {
      if (shouldNotRun())
      {
        return false;
      }
      else
      {
        IAgedSet agedSet = this.getNoticedParentChildDependency();

        if (agedSet.containsAged(component))
        {
          return false;
        }

        return agedSet.addAged(component);
      }
    }

    /// <summary>
    /// Removes the candidate from the cross-process set so a later evaluate can return true for it
    /// again. A null result from remove means it was not there, which is only traced.
    /// </summary>
    public virtual void revertCrossProcessUniqueness(IUniqueCandidate component)
    {
      if (this.shouldNotRun())
      {
        return;
      }

      object o = this.getCrossProcessEdgeMap().remove(component);
      // Trace is checked first so the message string is built only when it will be written.
      if (o == null && this.getAgent().IAgent_getModuleFeedback().isTraceEnabled(AppMapOracle.kModule))
      {
        this.getAgent().IAgent_getModuleFeedback().trace(AppMapOracle.kModule, "Could not find object to be removed in revertCrossProcessUniqueness" + (object)component);
      }
    }

    /// <summary>
    /// Undoes evaluateDependencyUniqueness by removing the candidate from the noticed-dependencies
    /// set; a missing entry is only traced.
    /// </summary>
    public virtual void revertDependencyUniqueness(IUniqueCandidate component)
    {
      if (this.shouldNotRun())
      {
        return;
      }

      object o = this.getNoticedDependenciesMap().remove(component);
      if (o == null && this.getAgent().IAgent_getModuleFeedback().isTraceEnabled(AppMapOracle.kModule))
      {
        this.getAgent().IAgent_getModuleFeedback().trace(AppMapOracle.kModule, "Could not find obejct to be removed in revertDependencyUniqueness" + (object)component);
      }
    }

    /// <summary>
    /// Undoes evaluateNodeMetricUniquenes by removing the candidate from the noticed-metrics set; a
    /// missing entry is only traced.
    /// </summary>
    public virtual void revertNodeMetricUniquenes(IUniqueCandidate component)
    {
      if (this.shouldNotRun())
      {
        return;
      }

      object o = this.getNoticedMetrics().remove(component);
      if (o == null && this.getAgent().IAgent_getModuleFeedback().isTraceEnabled(AppMapOracle.kModule))
      {
        this.getAgent().IAgent_getModuleFeedback().trace(AppMapOracle.kModule, "Could not find obejct to be removed in revertNodeMetricUniquenes" + (object)component);
      }
    }

    public virtual void revertParentChildUniqueness(IUniqueCandidate component)
    {
      // Tests fAgent directly rather than calling the virtual shouldNotRun, so a subclass override
      // of shouldNotRun does not change this guard.
      if (this.fAgent == null)
      {
        return;
      }

      object o = this.getNoticedParentChildDependency().remove(component);
      if (o == null && this.getAgent().IAgent_getModuleFeedback().isTraceEnabled(AppMapOracle.kModule))
      {
        this.getAgent().IAgent_getModuleFeedback().trace(AppMapOracle.kModule, "Could not find obejct to be removed in revertParentChildUniqueness" + (object)component);
      }
    }

    /// <summary>
    /// Returns long.MaxValue while unbound; otherwise it returns the value last stored by the aging
    /// property's set_Renamed.
    /// </summary>
    public virtual long getEdgeAging()
    {
      if (this.shouldNotRun())
      {
        return long.MaxValue;
      }
      else
      {
        return this.fEdgeAgingProperty.getAgingValue();
      }
    }

    /// <summary>
    /// One thirtieth of the aging time, using integer division, with a 60000 ms floor. For example,
    /// 2,592,000,000 / 30 = 86,400,000, which is one day, while 600,000 / 30 = 20,000 is raised to
    /// 60,000. Returns long.MaxValue while unbound.
    /// </summary>
    public virtual long getCheckAging(long edgeAgingValue)
    {
      if (this.shouldNotRun())
      {
        return long.MaxValue;
      }
      else
      {
        return Math.Max(edgeAgingValue / 30L, 60000L);
      }
    }

    /// <summary>
    /// A static cache taken from ComponentTracer and shared by every instance; getCurrentOwnerList
    /// passes it to the name helpers.
    /// </summary>
    protected internal static SharedCrossProcessData getSharedProcessDataCache()
    {
      return ComponentTracer.staticGetCrossProcessDataCache();
    }

    /// <summary>
    /// Creates the four listeners without registering them. The first behavior registers them once
    /// a server connection exists. The second behavior then calls reportEnvironmentInformation
    /// every 30 seconds, and the flag those listeners set decides whether anything is sent.
    /// </summary>
    private void initializeEnvironmentPropertiesListenersAndBehavior()
    {
      INameChangeListener listener1 = new AnonymousClassINameChangeListener(this);

      EnvironmentAdministrator.IEnvironmentChangeListener listener2 = new AnonymousClassIEnvironmentChangeListener(this);

      IServerConnectionObserver observer = new AnonymousClassIServerConnectionObserver(this);

      IServerConnectionNotification notification = new AnonymousClassIServerConnectionNotification(this);


      // Waits for a server connection on the common heartbeat, checking every 30000 ms, before
      // wiring up the listeners.
      new AnonymousClassWaitAndExecuteBehavior(listener1, listener2, observer, notification, this,
        this.fAgent.IAgent_getCommonHeartbeat(), 30000L, "Check Connection for Send Environment App Map Edge");

      // Periodic sender. Its execute always calls reportEnvironmentInformation without force.
      new AnonymousClassWaitAndExecuteBehavior1(this, this.fAgent.IAgent_getCommonHeartbeat(), kSendEnvironmentCycleTime, "Send Environment App Map Edge");

    }

    /// <summary>
    /// Sends when the flag is set or force is true. It builds head and tail nodes that carry the
    /// network-interface properties, joins them with one edge under a shared owner and reports a
    /// one-edge list. force sends no matter what the flag says.
    /// </summary>
    public virtual void reportEnvironmentInformation(bool force)
    {
      if (this.fShouldSendEnvironmentVariables || force)
      {
        // The flag is cleared before the edge is built, so a change that arrives during the send
        // sets it again and is sent on the next cycle.
        this.fShouldSendEnvironmentVariables = false;
        EnvironmentAdministrator environmentAdministrator = this.fAgent.IAgent_getEnvironmentAdministrator();
        com.melsabex.dotnetglue.java.util.MapGlue properties = environmentAdministrator.calculateNetInterfaceProperties();
        AppDef appDef = AppDef.getInstance("<ENVIRONMENT_IDENTIFIERS_OWNER>");
        IAppMapStackCollectDataStructure head = this.getNode(null, null, null, "ENVIRONMENT_IDENTIFIERS_HEAD", "<ENVIRONMENT_IDENTIFIERS_OWNER>", "MethodClass", false, properties, appDef);

        IAppMapStackCollectDataStructure tail = this.getNode(null, null, null, "ENVIRONMENT_IDENTIFIERS_TAIL", "<ENVIRONMENT_IDENTIFIERS_OWNER>", "MethodClass", false, properties, appDef);

        // The owners are passed tail first, then head, matching the getEdge parameter order.
        IAppMapStackCollectDataStructure edge = this.getEdge(appDef, head, tail, tail.getOwner(), head.getOwner());
        com.melsabex.dotnetglue.java.util.ListGlue edges = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
        ((com.melsabex.dotnetglue.java.util.CollectionGlue)edges).add(edge);

        // The callback receives force so that it can decide whether a failed send is logged.
        this.reportEdge(
          new AnonymousClassICallBackOnSent(force, this),
        edges);
      }
    }


    /// <summary>
    /// On any name change of the agent, marks the environment for resending.
    /// </summary>
    private class AnonymousClassINameChangeListener : INameChangeListener
    {
      private AppMapOracle enclosingInstance;

      public AnonymousClassINameChangeListener(AppMapOracle enclosingInstance)
      {
        InitBlock(enclosingInstance);
      }

      private void InitBlock(AppMapOracle enclosingInstance)
      {
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      public virtual void INameChangeListener_nameChanged(string newName)
      {
        Enclosing_Instance.fShouldSendEnvironmentVariables = true;
      }


    }

    /// <summary>
    /// On any environment change, marks the environment for resending.
    /// </summary>
    private class AnonymousClassIEnvironmentChangeListener : EnvironmentAdministrator.IEnvironmentChangeListener
    {
      private AppMapOracle enclosingInstance;

      public AnonymousClassIEnvironmentChangeListener(AppMapOracle enclosingInstance)
      {
        InitBlock(enclosingInstance);
      }

      private void InitBlock(AppMapOracle enclosingInstance)
      {
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      public virtual void environmentChanged()
      {
        Enclosing_Instance.fShouldSendEnvironmentVariables = true;
      }


    }

    /// <summary>
    /// A connection marks the environment for resending; a disconnect or a failed connection cycle
    /// clears the mark so nothing is sent while offline. The agent-control callbacks are ignored.
    /// </summary>
    private class AnonymousClassIServerConnectionObserver : IServerConnectionObserver
    {
      private AppMapOracle enclosingInstance;

      public AnonymousClassIServerConnectionObserver(AppMapOracle enclosingInstance)
      {
        InitBlock(enclosingInstance);
      }

      private void InitBlock(AppMapOracle enclosingInstance)
      {
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      public virtual void serverConnected()
      {
        Enclosing_Instance.fShouldSendEnvironmentVariables = true;
      }

      public virtual void serverDisconnected()
      {
        Enclosing_Instance.fShouldSendEnvironmentVariables = false;
      }

      public virtual void serverConnectionCycleFailed(int cycleCount)
      {
        Enclosing_Instance.fShouldSendEnvironmentVariables = false;
      }

      public virtual void agentControlSetReportingState(bool report)
      {
      }

      public virtual void agentControlStopReportingMetric(AgentMetric metric)
      {
      }

      public virtual void agentControlStartReportingMetric(AgentMetric metric)
      {
      }

      public virtual void agentControlAddTTFilter(ITransactionTraceFilter filter)
      {
      }

      public virtual void agentControlRemoveTTFilter(ITransactionTraceFilter filter)
      {
      }


    }

    /// <summary>
    /// A connection going up marks the environment for resending; a connection going down clears
    /// the mark.
    /// </summary>
    private class AnonymousClassIServerConnectionNotification : IServerConnectionNotification
    {
      private AppMapOracle enclosingInstance;

      public AnonymousClassIServerConnectionNotification(AppMapOracle enclosingInstance)
      {
        InitBlock(enclosingInstance);
      }

      private void InitBlock(AppMapOracle enclosingInstance)
      {
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      public virtual void connectionUp()
      {
        Enclosing_Instance.fShouldSendEnvironmentVariables = true;
      }

      public virtual void connectionDown()
      {
        Enclosing_Instance.fShouldSendEnvironmentVariables = false;
      }


    }

    /// <summary>
    /// Behavior that holds the four listeners until the agent has a connected server, then
    /// registers them with the agent.
    /// </summary>
    private class AnonymousClassWaitAndExecuteBehavior : WaitAndExecuteBehavior
    {
      internal AnonymousClassWaitAndExecuteBehavior(INameChangeListener listener1, EnvironmentAdministrator.IEnvironmentChangeListener listener2, IServerConnectionObserver observer, IServerConnectionNotification notification, AppMapOracle enclosingInstance, IntervalHeartbeat Param1, long Param2, string Param3)
        : base(Param1, Param2, Param3, null)
      {
        InitBlock(listener1, listener2, observer, notification, enclosingInstance);
      }
      private INameChangeListener listener1;
      private EnvironmentAdministrator.IEnvironmentChangeListener listener2;
      private IServerConnectionObserver observer;
      private IServerConnectionNotification notification;
      private AppMapOracle enclosingInstance;
      private void InitBlock(INameChangeListener listener1, EnvironmentAdministrator.IEnvironmentChangeListener listener2, IServerConnectionObserver observer, IServerConnectionNotification notification, AppMapOracle enclosingInstance)
      {
        this.listener1 = listener1;
        this.listener2 = listener2;
        this.observer = observer;
        this.notification = notification;
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      protected override bool execute()
      {
        IsengardServerConnectionManager connectionManager = Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection();

        // Each step of the chain is checked for null, so a missing manager or server simply means
        // not yet connected, and false is returned.
        if (connectionManager != null && connectionManager.getConnectedServer() != null && connectionManager.getConnectedServer().isConnected())
        {
          Enclosing_Instance.fAgent.IAgent_addNameChangeListener(listener1);
          // The same listener is registered for both ordinary and negotiated name changes.
          Enclosing_Instance.fAgent.IAgent_addNegotiatedNameChangeListener(listener1);
          Enclosing_Instance.fAgent.IAgent_getEnvironmentAdministrator().addEnvironmentChangeListener(listener2);
          Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection().addConnectionObserver(observer);
          Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection().addConnectionObserver(notification);
          // Sets the flag at once so the periodic sender reports the environment on its next
          // cycle.
          Enclosing_Instance.fShouldSendEnvironmentVariables = true;
          return true;
        }
        else
        {
          return false;
        }
      }


    }

    private class AnonymousClassWaitAndExecuteBehavior1 : WaitAndExecuteBehavior
    {
      internal AnonymousClassWaitAndExecuteBehavior1(AppMapOracle enclosingInstance, IntervalHeartbeat Param1, long Param2, string Param3)
        : base(Param1, Param2, Param3, null)
      {
        InitBlock(enclosingInstance);
      }
      private AppMapOracle enclosingInstance;
      private void InitBlock(AppMapOracle enclosingInstance)
      {
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      /// <summary>
      /// Returns false on every cycle; the flag inside reportEnvironmentInformation decides whether
      /// anything is sent.
      /// </summary>
      protected override bool execute()
      {
        Enclosing_Instance.reportEnvironmentInformation(false);
        return false;
      }


    }

    /// <summary>
    /// Callback for the environment edge send. It logs an error only when a send that was not
    /// forced fails.
    /// </summary>
    private class AnonymousClassICallBackOnSent : ICallBackOnSent
    {
      private bool force;
      private AppMapOracle enclosingInstance;

      public AnonymousClassICallBackOnSent(bool force, AppMapOracle enclosingInstance)
      {
        InitBlock(force, enclosingInstance);
      }

      private void InitBlock(bool force, AppMapOracle enclosingInstance)
      {
        this.force = force;
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      public virtual void onSent(bool sucess)
      {
        if (!sucess && !force)
        {
          Enclosing_Instance.fAgent.IAgent_getModuleFeedback().error(AppMapOracle.kModule, "Unable to send environment variables to app map");
        }
      }


    }

    /// <summary>
    /// Configuration property for the edge aging time. set_Renamed stores the new value for
    /// getAgingValue and marks the environment for resending.
    /// </summary>
    public sealed class EdgeAgingConfigurationProperty : LongConfigurationProperty
    {
      private AppMapOracle enclosingInstance;
      internal long value_Renamed;

      private void InitBlock(AppMapOracle enclosingInstance)
      {
        this.enclosingInstance = enclosingInstance;
      }

      public AppMapOracle Enclosing_Instance
      {
        get
        {
          return enclosingInstance;
        }

      }

      /// <summary>
      /// Registers under the aging-time property name, with a default of 2592000000 ms (30 days)
      /// wrapped as a LongGlue, using the agent's feedback and localizer.
      /// </summary>
      internal EdgeAgingConfigurationProperty(AppMapOracle enclosingInstance, IAgent agent)
        : base("introscope.agent.appmap.aging.agingTime", new com.melsabex.dotnetglue.java.lang.LongGlue(AppMapOracle.kDefaultAgingTime), agent.IAgent_getModuleFeedback(), AppMapOracle.kModule, agent.IAgent_getStringLocalizer())
      {
        InitBlock(enclosingInstance);
      }

      public long getAgingValue()
      {
        return this.value_Renamed;
      }

      public override void set_Renamed(object newValue)
      {
        // newValue is cast to LongGlue, so any other type throws InvalidCastException before the
        // flag is set.
        this.value_Renamed = ((com.melsabex.dotnetglue.java.lang.NumberGlue)(com.melsabex.dotnetglue.java.lang.LongGlue)newValue).longValue();
        // Any change to the aging time marks the environment for resending.
        Enclosing_Instance.fShouldSendEnvironmentVariables = true;
      }


    }
  }
}
