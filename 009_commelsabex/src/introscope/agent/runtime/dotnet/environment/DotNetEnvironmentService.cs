/*
 * Environment service that, on start, publishes constant metrics describing the host and process
 * and starts pollers for GC heap usage and time. It also registers a configuration property that
 * switches system UUID decoration and creates a metric event listener with the configured poll
 * interval. Constants that cannot be read fall back to "Unknown" or 0, or are left out. The
 * logger, the container id and the decoration flag are static and shared with the static
 * accessors.
 */
using System;
using System.IO;
using com.melsabex;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.install;
using com.melsabex.util.feedback;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using com.melsabex.util.version;
using System.Diagnostics;
using System.Security.Cryptography;
using com.melsabex.introscope.agent.pcf;

namespace com.melsabex.introscope.agent.runtime.dotnet.environment
{
	public class DotNetEnvironmentService : ASimpleService
	{
		private static readonly string kEnvironmentServiceName = "Environment";
		private const string kAzureServiceProvider = "Azure";		
		private MetricRecordingPollerHandler fGCHandler;
		private MetricRecordingPollerHandler fTimeHandler;
		private static string System_UUID = "00000000-0000-0000-0000-000000000000";
		/// <summary>
		/// An empty string means no lookup has run yet; after a lookup this holds the 64-character
		/// id or null, and a null is never replaced.
		/// </summary>
		private static string sContainerId = "";
		private static volatile bool IsContainerIdComputed = false;
		private static MetricEventListener sMetricEventListener; 
		private static Module kModule = new Module("DotNetEnvironmentService");
		/// <summary>
		/// Set on start, or lazily by LoadContainerId when the container id is requested before the
		/// service has started.
		/// </summary>
		private static IModuleFeedbackChannel logger = null;

		public DotNetEnvironmentService() : base(kEnvironmentServiceName)
		{
		}

		/// <summary>
		/// Uses NUMBER_OF_PROCESSORS when it parses to a non-zero integer, otherwise
		/// Environment.ProcessorCount, and falls back to 1 when both give 0. A malformed value such
		/// as "four" is ignored.
		/// </summary>
		public static int CoreCount
		{
			get {
				int coreCount = 0;
				if (coreCount == 0)
				{
					try {
						string val = Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS");
						if (val != null)
						{
							coreCount = int.Parse(val);
						}
					} catch (Exception) {
						// Do nothing.
					}
				}
				if (coreCount == 0)
				{
					coreCount = Environment.ProcessorCount;
				}
				if (coreCount == 0)
				{
					coreCount = 1;
				}
				return coreCount;
			}
		}
		
        protected internal override void doStartService(IAgent agent, MapGlue parameters)
		{
			logger = agent.IAgent_getModuleFeedback();
		    DataAccumulatorFactory factory = agent.IAgent_getDataAccumulatorFactory();
			initBuiltInConstantCollectors(agent, factory);
			fGCHandler = new MetricRecordingPollerHandler(agent, new GCHeapUsagePoller(factory));
			fTimeHandler = new MetricRecordingPollerHandler(agent, new TimePoller(factory));
			agent.IAgent_getConfigurationManager().add(new ShouldPropagateSystemUUIDProperty(this, agent));
			
			LoadSystemUUID();
			string pollInterval = agent.IAgent_getIndexedProperties().getProperty("introscope.agent.perfmon.metric.pollIntervalInSeconds", "15");
			sMetricEventListener = new MetricEventListener(agent, pollInterval);
		}

		private static void LoadSystemUUID()
		{
		}

		public static bool ShouldDecorateWithSystemUUID(){
			return IsSystemUUIDDecorationEnabled;
		}

		public static string GetSystemUUID(bool shouldReload)
		{
			if (shouldReload)
			{
				LoadSystemUUID();
			}
			return System_UUID;
		}

		//Container ID should only be computed once.
		public static string GetContainerId(IAgent agent = null)
		{
			// Only the first call that supplies an agent performs the lookup; a call without an
			// agent before that returns "".
			if(sContainerId == "" && agent != null)
			{
				LoadContainerId(agent);
			}
			return sContainerId;
		}
		private static void LoadContainerId(IAgent agent)
		{
			string containerId = null;
	
			var dockerPrefix = "docker-";
			var scopeSuffix = ".scope";
			var crioPrefix = "crio-";

			if(logger == null)
			{
				logger = agent.IAgent_getModuleFeedback();
			}
			bool debugging = logger.isDebugEnabled();

			try
			{
				// Each line of the cgroup file is tried in turn. The text after its last '/' is
				// stripped of "docker-", ".scope" and "crio-", and the first result exactly 64
				// characters long is taken.
				var cgroupPath = "/proc/self/cgroup";
				if (File.Exists(cgroupPath)) {
					using (StreamReader sr = new StreamReader(new FileStream(cgroupPath , FileMode.Open, FileAccess.Read)))
					{
						string line;
						while ((line = sr.ReadLine()) != null) { 
							if(debugging)
							{
								logger.debug(kModule, "GetContainerId :: line input ==> " + line);
							}
							if (!string.IsNullOrEmpty(line))
							{
								int index = line.LastIndexOf("/") + 1; 
								// Skips lines that end in '/'. For
								// "0::/system.slice/docker-<id>.scope" the tail is
								// "docker-<id>.scope", which reduces to <id>.
								if (index != -1 && index != line.Length)
								{
									containerId = line.Substring(index);
									containerId = containerId.Replace(dockerPrefix, "").Replace(scopeSuffix, "").Replace(crioPrefix, "");

									if (containerId.Length == 64)
									{
										logger.info(kModule, "Found container id = " + containerId);
										break;
									}
									logger.debug(kModule, "Failed length check for container id value: " + containerId);
									containerId = null;
								}
							}
						}
					}
				}
			}catch (System.Exception e)
			{
				logger.error(kModule, "Failed to get the container id " + e.Message);
				logger.debug(kModule, "Failed to get the container id Stack Trace: " + e.StackTrace);
			}
			
			if (containerId != null)
			{
				containerId = containerId.Trim();
			}

			// Empty or whitespace-only results become null, so a finished lookup leaves either a
			// non-empty id or null.
			if (string.IsNullOrEmpty(containerId))
			{
				containerId = null;
			}

			sContainerId = containerId;
		}

		/// <summary>
		/// Calculates the core count and total memory and displays it in the custom metric host
		/// </summary>
		private void initBuiltInConstantCollectors(IAgent agent, DataAccumulatorFactory factory)
		{
			string ipAddress = "Unknown";
			string clrVersion = "Unknown";
			string osVersion = "Unknown";
			string pid = "Unknown";
			string agentVersion = "Unknown";
			string serviceProvider = null;
			string servicePlan = null;
			long memory = 0;
			// Each value is read in its own try block, so one failure leaves only that value at
			// "Unknown" and the rest are still published.
			try {
				osVersion = CoreCompat.GetOSVersion();
			} catch (Exception) {
			}
			try {
				clrVersion = CoreCompat.GetCLRVersion().ToString();
			} catch (Exception) {
			}
			try {
				ipAddress = agent.IAgent_getEnvironmentAdministrator().getIPAddress();
			} catch (Exception) {
			}
			try {
				pid = Process.GetCurrentProcess().Id.ToString();
			} catch (Exception) {
			}
			int coreCount = CoreCount;
			try {
				IStringLocalizer localizer = agent.IAgent_getStringLocalizer();

				if (localizer != null)
				{
					IVersion version = new IntroscopeVersion(localizer);
					// Produces "Release <release> (Build <build>) ", including the trailing space;
					// without a localizer the version stays "Unknown".
					string built = "Release " + version.IVersion_getReleaseString() + " (Build " + version.IVersion_getBuildNumberString() + ") ";
					if (built != null)
					{
						agentVersion = built;
					}
				}
			}
			catch (Exception) {
			}
			try {
				// The presence of WEBSITE_SKU marks the hosting cloud provider, and its value
				// becomes the reported service plan.
				string serviceSku = Environment.GetEnvironmentVariable("WEBSITE_SKU");
				if (serviceSku != null)
				{
					serviceProvider = kAzureServiceProvider;
					servicePlan = serviceSku;
				}
			} catch (Exception) {
			}
			if (serviceProvider == kAzureServiceProvider)
			{
				// With 4 cores: 4*2*1024 = 8192, then *1024L*1024 = 8589934592 bytes. The long
				// cast keeps the product from overflowing int from 2 cores upward.
				if (memory == 0)
				{
					// Azure: 2x cores GB per card
					memory = coreCount * 2 * 1024 * (long)1024 * 1024;
				}
			}
			factory.safeGetStringConstantDataAccumulator(KMetricNameConstants.kOperatingSystem, osVersion);
			factory.safeGetStringConstantDataAccumulator(KMetricNameConstants.kIPAddress, ipAddress);
			factory.safeGetStringConstantDataAccumulator(".NET Version", clrVersion);
			factory.safeGetStringConstantDataAccumulator("ProcessID", pid);
			factory.safeGetStringConstantDataAccumulator("Agent Type", "dotnet");
			factory.safeGetStringConstantDataAccumulator("Agent Stats:Build and Release", agentVersion);
			factory.safeGetIntegerConstantDataAccumulator("Agent Stats|Sustainability|Compute Unit Metrics:Cores", coreCount);
			factory.safeGetLongConstantDataAccumulator("Agent Stats|Sustainability|Compute Unit Metrics:Memory", memory);
			
			// May trigger the one-time cgroup lookup; the container id metric is added only when
			// an id was found.
			string containerId = GetContainerId(agent);
			if(containerId != null)
			{
				containerId = containerId.Trim();
			}
			if(!string.IsNullOrEmpty(containerId))
			{
				factory.safeGetStringConstantDataAccumulator(PCFConstants.kContainerIdMetricName, containerId);
			}
			// Both values are set together only when WEBSITE_SKU was present, so the cloud metrics
			// appear as a pair or not at all.
			if (servicePlan != null && serviceProvider != null)
			{
				factory.safeGetStringConstantDataAccumulator("Agent Stats|Cloud:Service Provider", serviceProvider);
				factory.safeGetStringConstantDataAccumulator("Agent Stats|Cloud:Service Plan", servicePlan);
			}
		}

		public const string kSystemUUIDDecorationEnabled = "introscope.agent.system.uuid.decoration.enabled";
		/// <summary>
		/// Starts true and changes only through the configuration property below; it is volatile so
		/// ShouldDecorateWithSystemUUID callers on other threads see a new value.
		/// </summary>
		private static volatile bool IsSystemUUIDDecorationEnabled = true;

		/// <summary>
		/// Bound to kSystemUUIDDecorationEnabled with a default of true; each new value is copied
		/// into the static flag, so the setting applies process-wide.
		/// </summary>
		private class ShouldPropagateSystemUUIDProperty : BooleanConfigurationProperty
		{
			private DotNetEnvironmentService enclosing;
			public ShouldPropagateSystemUUIDProperty(DotNetEnvironmentService parent, IAgent agent) : base(kSystemUUIDDecorationEnabled, new BooleanGlue(true), "Enables/Disables Decorating the Frontend with system_uuid", true, false, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
				enclosing = parent;
			}
			public override void set_Renamed(object newValue)
			{
				IsSystemUUIDDecorationEnabled = ((BooleanGlue)newValue).booleanValue();
			}
		}
	}
}
