using System;
using System.Threading;
using System.Runtime.InteropServices;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.environment;
using com.melsabex.introscope.agent.perfmon;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transformer.dynamic;
using System.Diagnostics;
using com.melsabex.introscope.agent.runtime.dotnet.environment;
using com.melsabex.introscope.api.instrument;
using com.melsabex.introscope.agent.transformer;
using System.Web;
using System.Web.Hosting;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.properties.hot;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.api;
using com.melsabex.util.adt;
using com.melsabex.dotnetglue;
using KHandshakeOpcodes = com.melsabex.isengard.postofficehub.link.KHandshakeOpcodes;

namespace com.melsabex.introscope.agent.runtime.dotnet.enterprise
{
  /// <summary>
  /// Counter handed out through IAgent_getGuaranteedCounter; every method uses Interlocked on one
  /// volatile int, so several threads may share an instance.
  /// </summary>
  public class ASimpleCounter : IGuaranteedCounter
  {
    private volatile int count = 0;

    public ASimpleCounter()
    {
    }

    /// <summary>
    /// Returns the exact value produced by this call's atomic increment.
    /// </summary>
    public int next()
    {
      return Interlocked.Increment(ref this.count);
    }

    /// <summary>
    /// Unlike next(): the returned value is a fresh read after the decrement, not the decrement's
    /// own result.
    /// </summary>
    public int prev()
    {
      Interlocked.Decrement(ref this.count);
      return this.count;
    }

    /// <summary>
    /// Returns the value held before the exchange, as one atomic step.
    /// </summary>
    public int getAndSet(int newValue)
    {
      int prevCount = Interlocked.Exchange(ref this.count, newValue);
      return prevCount;
    }

    public int peek()
    {
      return this.count;
    }

    public void reset()
    {
      Interlocked.Exchange(ref this.count, 0);
    }

    /// <summary>
    /// Returns a separate counter starting at zero; it shares no state with this one.
    /// </summary>
    public IGuaranteedCounter getNewInstance()
    {
      return new ASimpleCounter();
    }
  }

  /// <summary>
  /// Runs once an acceptor takes the instrumentation; only dynamic transformers get a class
  /// redefinition delegate, and every other acceptor is ignored.
  /// </summary>
  public class OnInstrumentationAcceptedCallbackImpl : OnInstrumentationAcceptedCallback
  {
    public void onInstrumentationAccepted(IInstrumentationAcceptor accepter)
    {
      // The type is looked up by name; if it cannot be resolved, GetType returns null and this
      // line throws.
      if (Type.GetType("com.melsabex.introscope.agent.transformer.dynamic.IDynamicInstrumentationTransformer").IsAssignableFrom(accepter.GetType()))
      {
        IAgent iAgent = accepter.getAgent();

        com.melsabex.introscope.agent.transformer.dynamic.IDynamicInstrumentationTransformer idit = (com.melsabex.introscope.agent.transformer.dynamic.IDynamicInstrumentationTransformer)accepter;

        if (idit != null)
        {
          AClassRedefinitionDelegate redefinitionDelegate = new AClassRedefinitionDelegate(new object(), iAgent);
          if(redefinitionDelegate != null)
          {
            idit.setClassRedefinitionDelegate(redefinitionDelegate);
          }
          else
          {
            iAgent.IAgent_getModuleFeedback().warn("The redefinition delegate is not set");
          }
        }
        else
        {
          iAgent.IAgent_getModuleFeedback().warn("The default Dynamic InstrumentationTransformer has not been found");
        }

      }
    }
  }

  /// <summary>
  /// Every policy gets a new VirtualStack bound to the agent; listeners are never called because
  /// the allocator never changes.
  /// </summary>
  public class ABlameStackAllocator : IBlameStackAllocator
  {
    private IAgent fAgent;

    public ABlameStackAllocator(IAgent fAgent)
    {
      this.fAgent = fAgent;
    }

    public void addAllocatorChangeListener(IAllocatorChangeListener listener)
    {
      // no op
    }

    public IBlameStack allocateBlameStack(BlameStackSnapshotPolicy policy)
    {
      return new VirtualStack(fAgent);
    }
  }
  /// <summary>
  /// Agent for ASP.NET and plain processes. It picks the agent name, can stay in restricted mode
  /// without connecting, and adds extra harvesters to each timeslice report.
  /// </summary>
  public sealed class DotNet11EnterpriseAgent : EnterpriseAgent
  {
    private string WebSiteName;
    /**
     * Property key for running the agent in restricted (disabled) mode.
     */
    public static readonly string kRunAgentInRestrictedMode = "introscope.agent.dotnet.runInRestrictedMode";

    /**
     * Property key to whether to use the SiteName as the agent name
     */
    public static readonly string kNamingSiteNamePolicyKey = "introscope.agent.dotnet.naming.sitename.enabled";

    /**
     * Property key to whether to use the SiteName as the app name
     */
    public static readonly string kAppNamingSiteNamePolicyKey = "introscope.agent.dotnet.appnaming.sitename.enabled";

    /**
     * Name of the AppDomain that runs the ASPNET agent for DefaultDomain
     */
    public static readonly string kDefaultDomainAgentName = "DefaultDomain";

    /**
     * Property key to change the agent name of the DefaultDomain agent so that it can report configuration and be discovered. 
     */
    public static readonly string kDefaultDomainAgentNameKey = "introscope.agent.dotnet.defaultDomainNameKey";

    /**
     * Property key to enable the DefaultDomain agent.
     */
    public static readonly string kEnableDefaultDomain = "introscope.agent.dotnet.enableDefaultDomain";

    private bool shouldUseSiteNameAsAgentName;
    private bool shouldUseSiteNameAsAppName;

    private static readonly AgentMetric[] kEmptyInitialMetrics = new AgentMetric[0];

    /// <summary>
    /// Shared prototype only; callers get new instances from getNewInstance, so this counter's own
    /// value is never advanced here.
    /// </summary>
    public static readonly IGuaranteedCounter fCounterFactory = new ASimpleCounter();




    /// <summary>
    /// Read once when the class loads; a later change to the environment variables is not seen.
    /// </summary>
    public static string SiteName = Environment.GetEnvironmentVariable("WEBSITE_SITE_NAME");
    public static string IisSiteName = Environment.GetEnvironmentVariable("WEBSITE_IIS_SITE_NAME");

    public DotNet11EnterpriseAgent(AApplicationFeedbackChannel feedback,
      string mainClassName)
      : base(feedback,
             mainClassName,
             new ShallowAssemblyPolicy())
    {
      // Site name as agent name is off by default, but as app name it is on by default.
      shouldUseSiteNameAsAgentName = this.IAgent_getIndexedProperties().safeGetBooleanProperty(kNamingSiteNamePolicyKey, false, this.getModuleFeedback(), this.IAgent_getStringLocalizer());
      shouldUseSiteNameAsAppName = this.IAgent_getIndexedProperties().safeGetBooleanProperty(kAppNamingSiteNamePolicyKey, true, this.getModuleFeedback(), this.IAgent_getStringLocalizer());
    }

    private class ShallowAssemblyPolicy : IExtensionLocatorPolicy
    {
      public com.melsabex.util.@extension.IExtensionLocator createExtensionLocator(
        IModuleFeedbackChannel feedback,
        com.melsabex.util.text.IStringLocalizer localizer,
        com.melsabex.util.io.ExtendedFile extensionDirectory)
      {
        return new com.melsabex.util.@extension.ShallowAssemblyExtensionLocator(feedback,
                                                   localizer,
                                                   extensionDirectory);
      }
    }

    /// <summary>
    /// Order matters: the dynamic-instrumentation callback must be set up before instrumentation is
    /// applied, and both come before base initialization. The naming callback and the services are
    /// registered afterwards.
    /// </summary>
    protected internal override void doPostConstructionInitialize()
    {
      DIInitializationHelper();
      AInstrumentationHelper.applyInstrumentation((IInstrumentationAcceptor)this.getTransformerAdministrator().getDynamicInstrumentationTransformer());
      base.doPostConstructionInitialize();
      this.IAgent_getEnvironmentAdministrator().setAppserverEnvironmentInfoCallback(new DotNetNamingCallback(this));
      ASimpleService environmentService = (ASimpleService)new DotNetEnvironmentService();
      environmentService.registerAsync(this, this.getServiceAdministrator());
      ASimpleService threadCorrelatorService = (ASimpleService)new ThreadMonService();
      threadCorrelatorService.registerAsync(this, this.getServiceAdministrator());
      com.melsabex.introscope.agent.feature.ErrorFeature.startErrorFeature(this);
      new com.melsabex.introscope.agent.stalls.StallService().registerAsync(this, this.getServiceAdministrator());
      bool perfMonEnabled = IAgent_getIndexedProperties().getBooleanProperty(KPerfMonConstants.kPerfMonEnableKey, true);
      if (perfMonEnabled)
      {
        // The non-IIS perfmon agent starts the PerfMonService to collect counters.
        String appName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        // The perfmon service starts only inside the dedicated perfmon agent process, even when
        // perfmon is enabled.
        if (appName.Equals(KPerfMonConstants.kPerfMonAgentApplicationName))
        {
          ASimpleService perfMonService = (ASimpleService)new PerfMonService(this.IAgent_getAgentThreadFactory());
          perfMonService.registerAsync(this, this.getServiceAdministrator());
        }
      }
      // The transaction structure and the blame stack allocator are wired only when the old blame
      // configuration property is false.
      if (!((com.melsabex.dotnetglue.java.lang.BooleanGlue)fAgentBlameConfigurationOldProperty.getValue()).booleanValue())
      {
        var structure = MelsabexTransactionStructure.getInstance();
        structure.setAgent(this);
        this.IAgent_getComponentTracer().addBlameStackAllocator(new ABlameStackAllocator(this));
        CrossProcessCorrelationAdmin.registerEventListenerToTxnStructure(structure);
      }
    }   

    public IGuaranteedCounter IAgent_getGuaranteedCounter()
    {
      return fCounterFactory.getNewInstance();
    }

    private void DIInitializationHelper()
    {
      OnInstrumentationAcceptedCallback acb = null;
      acb = new OnInstrumentationAcceptedCallbackImpl();
      AInstrumentationHelper.initialize(new object(), acb);
    }

    /// <summary>
    /// In restricted mode the base naming step is skipped, so the agent never connects to the
    /// Enterprise Manager.
    /// </summary>
    protected internal override void doPostAgentNamingInitialization(string agentName)
    {
      if (isAgentRunningInRestrictedMode(agentName))
      {
        getModuleFeedback().info("Agent [" + agentName + "] Will not connect to the Enterprise Manager, as it is running in a restricted mode.");
        //We stop the agent from connecting. Mostly because DefaultDomain will most probably have the same name as one of the other AppDomain agent and EM will get confused. 
        return;
      }
      getModuleFeedback().debug("Start isengard for Agent Name " + agentName);
      base.doPostAgentNamingInitialization(agentName);
    }

    /// <summary>
    /// Precedence: the restricted flag always wins, then enableDefaultDomain. Otherwise the agent
    /// is restricted only when its name equals the configured DefaultDomain name, which defaults to
    /// "DefaultDomain".
    /// </summary>
    private bool isAgentRunningInRestrictedMode(string agentName)
    {
      bool restrictedMode = IAgent_getIndexedProperties().getBooleanProperty(kRunAgentInRestrictedMode, false);

      if (restrictedMode)
      {
        return true;
      }
      
      bool enableDefaultDomain = IAgent_getIndexedProperties().getBooleanProperty(kEnableDefaultDomain, false);

      if (enableDefaultDomain)
      {
        return false;
      }

      // Disable the Default Domain agent only if we are unable to report config info 
      string defaultDomainSensitiveName = this.IAgent_getIndexedProperties().getProperty(kDefaultDomainAgentNameKey, kDefaultDomainAgentName);
      if (agentName.Equals(defaultDomainSensitiveName))
      {        
        return true;
      }
      return false;
    }

    /// <summary>
    /// Nothing is reported, not even the core metrics, when there is no reporter. Each extra
    /// harvester is reported as a separate timeslice.
    /// </summary>
    protected internal override void doReportTimeslice(AgentMetric[] newMetrics,
                                                        AgentMetricData[] timeslicedBindings,
                                                        AgentMetric[] deadMetrics,
                                                        int timesliceType)
    {
      IAgentMetricReporter metricReporter = this.getAgentMetricReporter();
      if (metricReporter != null)
      {
        metricReporter.reportTimeslice(newMetrics, timeslicedBindings, deadMetrics,
            timesliceType);
        com.melsabex.dotnetglue.java.util.IteratorGlue it = kAdditionalHarvesters.iterator();
        // size is never read; the loop is driven only by the iterator.
        int size = kAdditionalHarvesters.size();
        while (it.hasNext())
        {
          IHarvester harvester = (IHarvester)it.next();
          AgentMetricData[] metricData = harvester.harvest();
          // Metric definitions are sent only in the first timeslice; later timeslices send data
          // alone, with an empty new-metric array.
          AgentMetric[] metricArray = kEmptyInitialMetrics;
          if (timesliceType ==
            IAgentHarvester_Fields.kFirstTimeslice)
          {
            metricArray = new AgentMetric[metricData.Length];
            for (int i = 0; i < metricData.Length; i++)
            {
              AgentMetric metric = metricData[i].getAgentMetric();
              metricArray[i] = metric;
            }
          }
          metricReporter.reportTimeslice(metricArray, metricData,
              new AgentMetric[0], timesliceType);
        }
      }
    }

    /// <summary>
    /// WEBSITE_SITE_NAME wins over WEBSITE_IIS_SITE_NAME. An empty value counts as absent; if both
    /// are absent the result is null.
    /// </summary>
    public static string getAzureWebSiteName()
    {
      if (!string.IsNullOrEmpty(SiteName))
      {
        return SiteName;
      }
      if (!string.IsNullOrEmpty(IisSiteName))
      {
        return IisSiteName;
      }
      return null;
    }

    /// <summary>
    /// Rejects null, empty, and names containing "wwwroot" or "Unknown" (case-sensitive), which are
    /// treated as too generic to identify an application.
    /// </summary>
    public static bool IsGoodAgentName(String name)
    {
      if (string.IsNullOrEmpty(name) || name.Contains("wwwroot") || name.Contains("Unknown"))
      {
        return false;
      }
      return true;
    }

    private class DotNetNamingCallback : IAppserverEnvironmentInfoCallback
    {
      private readonly IAgent fAgent;

      public DotNetNamingCallback(IAgent agent)
      {
        this.fAgent = agent;
      }

      /// <summary>
      /// If the agent is not a DotNet11EnterpriseAgent, the cast gives null and the name lookup
      /// returns null.
      /// </summary>
      public String IAppserverEnvironmentInfoCallback_getAgentName()
      {
        DotNet11EnterpriseAgent a = fAgent as DotNet11EnterpriseAgent;
        return DotnetEnvironment_getAgentName(a);
      }
    }

    public bool ShouldUseSiteNameAsAgentName()
    {
      return this.shouldUseSiteNameAsAgentName;
    }

    public bool ShouldUseSiteNameAsAppName()
    {
      return this.shouldUseSiteNameAsAppName;
    }

    /// <summary>
    /// The name is cached only once a non-null value has been read; after a failure or a null
    /// result, the next call tries again.
    /// </summary>
    public String GetWebSiteName()
    {
      // HostingEnvironment.SiteName is just a cheap accessor that returns
      // dotnet_pool.wwwrootInstance_6.Site_Name. The first, slower call
      // to HostingEnvironmentgot SiteName is to grab this value from System.Web.WebConfigurationManager.
      // if we fail to get WebSiteName we should not kill the agent
      try
      {
        if (WebSiteName == null)
        {
          WebSiteName = HostingEnvironment.SiteName;
        }
      }
      catch (Exception e)
      {
        getModuleFeedback().debug("Could not get the WebSite Name " + e.Message);
      }

      return WebSiteName;
    }

    // CorApi ProfileInfo don't exist in .NET Core 1.0 and 1.1

    private String getCOMPlusApplicationName()
    {
      return null;
    }

    /// <summary>
    /// Fallback order under IIS: site name (if enabled), Azure site name, virtual path, physical
    /// path folder, COM+ name on CLR below 4, AppDomain friendly name, then site name again if the
    /// result looks generic. Any failure here becomes CallbackFailedPermanentlyException.
    /// </summary>
    public static String DotnetEnvironment_getAgentName(IAgent agent)
    {
      DotNet11EnterpriseAgent enterpriseAgent = agent as DotNet11EnterpriseAgent;
      if (enterpriseAgent == null)
      {
        return null;
      }

      try
      {
        String agentName = null;

        String processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        // Only the bare process name is known, so ".exe" is appended to compare it against
        // executable names.
        String mainModule = processName + ".exe";

        if (mainModule.Equals("w3wp.exe") || mainModule.Equals("aspnet_wp.exe"))
        {
          if (enterpriseAgent.ShouldUseSiteNameAsAgentName())
          {
            agentName = enterpriseAgent.GetWebSiteName();
            if (!string.IsNullOrEmpty(agentName))
            {
              return agentName;
            }
          }
          agentName = DotNet11EnterpriseAgent.getAzureWebSiteName();
          if (agentName != null)
          {
            return agentName;
          }
          agentName = HttpRuntime.AppDomainAppVirtualPath;

          if (agentName != null && agentName.StartsWith("/"))
          {
            agentName = agentName.Substring(1); // Strip off leading slash
          }

          if (agentName == null || agentName.Length == 0)
          {
            // I've heard that this approach breaks for the sandboxed environment.
            // So, it throws a permission exception. We just log the error then
            // continue on.
            try
            {
              agentName = HttpRuntime.AppDomainAppPath;
            }
            catch (Exception permException)
            {
              agent.IAgent_getModuleFeedback().trace(new Module("Agent"), "Unable to determine the physical app domain path", permException);
            }

            if (agentName != null)
            {
              // Takes the last folder of the physical path, with or without a trailing backslash.
              // Example: "C:\sites\shop\" gives idx2=13, idx1=8, which yields "shop". A path with
              // no backslash gives idx1=-1 and keeps the whole string.
              int idx2 = agentName.Length - 1;
              if (agentName[idx2] == '\\')
              {
                idx2 -= 1;
              }

              int idx1 = agentName.LastIndexOf('\\', idx2); // lastIndexOf takes the index of the last char it should search to

              agentName = agentName.Substring(idx1 + 1, idx2 - idx1);
            }
          }

          int version = CoreCompat.GetCLRVersion();
          if (version < 4)
          {
            if (agentName == null || agentName.Length == 0)
            {
              // getCOMPlusApplicationName always returns null here, so this branch cannot supply a
              // name.
              agentName = enterpriseAgent.getCOMPlusApplicationName();
            }
          }

          if (agentName == null || agentName.Length == 0)
          {
            // Something went wrong, just name it based on the appdomain
            // friendly name.
            agentName = CoreCompat.GetAppDomainFriendlyName();
          }

          if (!IsGoodAgentName(agentName))
          {
            string siteName = enterpriseAgent.GetWebSiteName();
            if (!string.IsNullOrEmpty(siteName))
            {
              agentName = siteName;
            }
          }
        }
        else
        {
          // getCOMPlusApplicationName always returns null, so dllhost.exe falls through to the
          // naming below.
          if (mainModule.Equals("dllhost.exe"))
          {
            agentName = enterpriseAgent.getCOMPlusApplicationName();
          }

          // COM+ may run "dotnet.exe" as mainmodule even if is is the mainmodule..
          // So we strip away the .exe, we'd rather not have it anyways. 
          if (mainModule.Equals("dotnet.exe"))
          {
            mainModule = "dotnet";
          }

          if (agentName == null || agentName.Length == 0)
          {
            String appDomainName = CoreCompat.GetAppDomainFriendlyName();
            // Not in ASP.NET mode
            // This module isn't aspnet_isapi.dll or aspnet_wp.exe, so create an agent
            // name that combines the main module and the appdomain friendly
            // name.

            if (mainModule.Equals(appDomainName))
            {
              // They're already the same - just use one of them.
              agentName = mainModule;
            }
            else if (mainModule == "dotnet")
            {
              // Workaround to MS bug that leaves dotnet.exe as the MainModule
              // For runtime hosts.  We just use the default domain since
              // we can't tell anything from the MainModule.
              agentName = appDomainName;
            }
            else if (processName.Equals(appDomainName))
            {
              // Reached when the friendly name matches the process name without ".exe", e.g.
              // process "app" and domain "app".
              agentName = processName;
            }
            else
            {
              // Example: "tool.exe" with domain "Worker" gives "tool.exe_Worker".
              agentName = mainModule + "_" + appDomainName;
            }
          }
        }

        return agentName;
      }
      catch (Exception ex)
      {
        agent.IAgent_getModuleFeedback().debug(ex);
        throw new CallbackFailedPermanentlyException(ex);
      }
    }

    public readonly string kAgentExternalLogConfigPathKey = "introscope.agent.log.config.path";
    private IConfigurationListener fLog4NetListener;

    /// <summary>
    /// The external log4net file is used only when the path property is set and the resource reader
    /// resolves it; otherwise the base class path is used, after a warning.
    /// </summary>
    protected internal override string doGetLogFilePath()
    {
      // check for external log config file first
      // config file must contain a log4net section
      string logPath = null;

      string extLogPath = getProperties().getProperty(kAgentExternalLogConfigPathKey);
      if (extLogPath != null)
      {
        logPath = getProfileResource().IResource_getResourceReader().IResourceReader_getResourceLocation(extLogPath);
      }
      if (logPath == null)
      {
        this.getModuleFeedback().warn("missing log4net config file path, using defaults");
      }
      else
      {
        this.getModuleFeedback().info("loading log4net config file from: " + logPath);
      }
      if (logPath == null)
      {
        logPath = base.doGetLogFilePath();
      }
      return logPath;
    }

    protected internal override void setAgentFeedbackConfiguration()
    {
      // Configure the agent feedback channel.
      var profileResource = this.getProfileResource();

      // Watches for any file modifications in the background and initiates
      // configuration.
      this.fLog4NetListener = new MelsabexLog4NetConfigureAndWatchHelper(profileResource);

      getAgentShimFeedback().setConfiguration(getConfigurationWatcher(), profileResource, fLog4NetListener);
    }

    protected internal override int getPreferredSerializationMode()
    {
      // Serialization mode code passed on as-is to the base agent.
      return KHandshakeOpcodes.kOp_ExplicitSerializeMode;
    }
  }

}
