using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.install;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.metric;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils;
using com.melsabex.powerpack.sharepoint.common.ext.tracefilter;
using com.melsabex.stubs.profiler.sharepoint;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace SharePoint.Tests
{
	/// <summary>
	/// The SharePoint name formatter names a page or web part by web application, site collection,
	/// site, page and web part, reading the stand-in objects by reflection as it reads the real ones;
	/// the farm monitor reports each farm service's status from the farm file of the stand-in.
	/// </summary>
	public class SharePointTests
	{
		private const string kPageTemplate = "SharePoint|{webapplication}|{sitecollection}|{sitename}|{pagename}";
		private const string kWebPartTemplate = kPageTemplate + "|Web Parts|{webpartname}";

		private static readonly object sLock = new object();
		private static IAgent sAgent;

		[Fact]
		public void PagesAndWebPartsAreNamedByWebApplicationSiteCollectionSitePageAndWebPart()
		{
			IAgent agent = start();
			SPSite site = new SPSite("http://127.0.0.1:8080", "/sites/Team");
			SPWeb web = new SPWeb(site, "/sites/Team/Projects", "http://127.0.0.1:8080/sites/Team/Projects/Default.aspx?x=1");
			ANameFormatter formatter = new ANameFormatter(agent);

			// a web-part page finds its site through its web-part manager (no site in the request's items)
			WebPartPage page = new WebPartPage(new SPWebPartManager(web));
			HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1:8080/", ""), new HttpResponse(TextWriter.Null));
			Assert.Equal("SharePoint|http_//127.0.0.1_8080|/sites/team|/projects|/default.aspx",
				formatter.INameFormatter_format(kPageTemplate, data(page, "ProcessRequest")));

			// a web part is named by its title, a list web part by its list
			Assert.Equal("SharePoint|http_//127.0.0.1_8080|/sites/team|/projects|/default.aspx|Web Parts|News",
				formatter.INameFormatter_format(kWebPartTemplate, data(new WebPart(web, "News"), "Render")));
			Assert.Equal("SharePoint|http_//127.0.0.1_8080|/sites/team|/projects|/default.aspx|Lists|Tasks|Tasks view",
				formatter.INameFormatter_format(kWebPartTemplate, data(new ListViewWebPart(web, "Tasks view", new SPList("Tasks")), "Render")));

			// the root site of a collection is "/"; pages under _layouts/ are not named one by one
			SPWeb root = new SPWeb(site, "/sites/Team", "http://127.0.0.1:8080/sites/Team/_layouts/settings.aspx");
			Assert.Equal("SharePoint|Application _layout Pages",
				formatter.INameFormatter_format(kWebPartTemplate, data(new WebPart(root, "Settings"), "Render")));
			SPWeb rootPage = new SPWeb(site, "/sites/Team", "http://127.0.0.1:8080/sites/Team/Home.aspx");
			Assert.Equal("SharePoint|http_//127.0.0.1_8080|/sites/team|/|/home.aspx",
				formatter.INameFormatter_format(kPageTemplate, data(new WebPart(rootPage, "Home"), "Render")));
		}

		[Fact]
		public void APlaceholderThatATemplateRepeatsIsFilledInEveryPlace()
		{
			SPWeb web = new SPWeb(new SPSite("http://127.0.0.1:8080", "/sites/Team"), "/sites/Team/Projects", "http://127.0.0.1:8080/sites/Team/Projects/Default.aspx");
			Assert.Equal("SharePoint|/projects|/default.aspx|Site /projects",
				new ANameFormatter(start()).INameFormatter_format("SharePoint|{sitename}|{pagename}|Site {sitename}", data(new WebPart(web, "News"), "Render")));
		}

		[Fact]
		public void PageMetricsAreThoseOfItsWholeRequest()
		{
			start();
			SPSite site = new SPSite("http://127.0.0.1:8080", "/sites/Team");
			SPWeb web = new SPWeb(site, "/sites/Team/Projects", "http://127.0.0.1:8080/sites/Team/Projects/Default.aspx");
			// the site's application at / in this folder, as a web server sets up its application domain
			AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
			AppDomain.CurrentDomain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			AppDomain.CurrentDomain.SetData(".appId", "/");
			MelsabexTransactionStructure.getInstance().harvestForTimeslice();

			// three requests of the example's page, traced as SharePoint.pbd has it: its OnInit takes
			// 20 ms, its web parts 30 and 60 ms
			for (int i = 0; i < 3; i++)
			{
				HttpContext.Current = null;
				ProjectsPage projects = new ProjectsPage(web);
				HttpContext context = new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1:8080/sites/Team/Projects/Default.aspx", ""), new HttpResponse(TextWriter.Null));
				HttpContext.Current = context;
				projects.ProcessRequest(context);
				HttpContext.Current = null;
			}

			AgentMetricData[] harvested = MelsabexTransactionStructure.getInstance().harvestForTimeslice();
			string page = "SharePoint|http_//127.0.0.1_8080|/sites/team|/projects|/default.aspx:";
			Assert.Equal(3L, (long) Assert.Single(harvested, d => d.getAgentMetric().ToString(null) == page + "Responses Per Interval").getTimeslicedValue().getValueAsDouble(-1));
			Assert.InRange(Assert.Single(harvested, d => d.getAgentMetric().ToString(null) == page + "Average Response Time (ms)").getTimeslicedValue().getValueAsDouble(-1), 110, 1000);
		}

		[Fact]
		public void AFieldOrPropertyThatTheObjectLacksReadsAsNull()
		{
			// the name formatter reads SharePoint's own members by name, and falls back where a version lacks one
			SPWeb web = new SPWeb(new SPSite("http://127.0.0.1:8080", "/sites/Team"), "/sites/Team/Projects", "http://127.0.0.1:8080/sites/Team/Projects/Default.aspx");
			Assert.Null(SPPUtils.getFieldValue(web, "m_strNoSuchField", false));
			Assert.Null(SPPUtils.getPropertyValue(web, "NoSuchProperty", true));
		}

		[Fact]
		public void GreaterAndLessThanFiltersPassNoFieldThatIsNoIntNumber()
		{
			// a trace filter of the server: "Response Size" greater than 100, then less than 100
			foreach (string operation in new[] { "8", "9" })
			{
				HashMapGlue settings = new HashMapGlue();
				settings.put(SharePointTransactionTraceFilter.kFieldName, "Response Size");
				settings.put(SharePointTransactionTraceFilter.kOperation, operation);
				settings.put(SharePointTransactionTraceFilter.kValue, "100");
				settings.put(SharePointTransactionTraceFilter.kCaseSensitive, "1");
				SharePointTransactionTraceFilter filter = new SharePointTransactionTraceFilter(settings);

				// an empty value and one too large for an int match neither way, and leave the head undecided
				foreach (string value in new[] { "", "99999999999" })
				{
					HashMapGlue component = new HashMapGlue();
					component.put("Response Size", value);
					Assert.False(filter.shouldCollect(component));
					Assert.Null(filter.shouldCollectHead(component));
				}
			}
		}

		[Fact]
		public void FarmServicesReportOnlineAsOneAndDisabledAsZero()
		{
			IAgent agent = start();
			string dir = Path.Combine(Path.GetTempPath(), "sharepoint-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string farm = Path.Combine(dir, "SPFarm.txt");
			File.WriteAllText(farm,
				"farm|Farm01\n" +
				"version|14.0.0.0\n" +
				"server|web1|127.0.0.1\n" +
				"server|app1|127.0.0.1\n" +
				"service|Microsoft SharePoint Foundation Web Application|web1|Online\n" +
				"service|Excel Calculation Services|app1|Disabled\n");
			Environment.SetEnvironmentVariable("SPFARM_FILE", farm);
			Assembly monitor = typeof(SPWindowsService.SPMonitor).Assembly;
			string home = Path.Combine(Path.GetDirectoryName(typeof(SharePointTests).Assembly.Location), "spmonitor-home");
			monitor.GetType("com.melsabex.powerpack.SharePoint.agent.monitor.SPProperties").GetMethod("SetSPMonitorHomeFolder").Invoke(null, new object[] {home});

			// one poll of the farm service thread (FarmService.ThreadFunction without its loop)
			Type type = monitor.GetType("com.melsabex.powerpack.SharePoint.agent.monitor.farmservices.FarmService");
			object service = Activator.CreateInstance(type, true);
			object snapshot = call(service, "AddDefaultServices");
			snapshot = call(service, "GetFarmServicesSnapshot", snapshot);
			call(service, "ProcessOnFarmSnapshot", snapshot);
			call(service, "Update");

			Assert.Equal("Online", harvest(agent, "SharePoint Monitor|Farm01|web1|Services|Web Application:Status", true).getValueAsString());
			Assert.Equal(1L, (long) harvest(agent, "SharePoint Monitor|Farm01|web1|Services|Web Application:Status Value", false).getValueAsDouble(-1));
			Assert.Equal("Disabled", harvest(agent, "SharePoint Monitor|Farm01|app1|Services|Excel:Status", true).getValueAsString());
			Assert.Equal(0L, (long) harvest(agent, "SharePoint Monitor|Farm01|app1|Services|Excel:Status Value", false).getValueAsDouble(-1));
		}

		[Fact]
		public void MonitorPropertiesAreNotHandedOutBeforeTheyAreRead()
		{
			start();
			Type type = typeof(SPWindowsService.SPMonitor).Assembly.GetType("com.melsabex.powerpack.SharePoint.agent.monitor.SPProperties");
			FieldInfo instance = type.GetField("spProperties", BindingFlags.Static | BindingFlags.NonPublic);
			FieldInfo root = type.GetField("LOCATION_ROOT");
			object shippedRoot = root.GetValue(null), shipped = instance.GetValue(null);
			// the properties file is a pipe, so the first caller stays inside GetInstance until the test writes it
			string home = Path.Combine(Path.GetTempPath(), "sharepoint-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(home, "properties"));
			string properties = Path.Combine(home, "properties", "SPMonitor.properties");
			Process.Start("mkfifo", properties).WaitForExit();
			root.SetValue(null, home);
			instance.SetValue(null, null);
			try
			{
				Func<int> pollInterval = () => (int) type.GetField("PERFMON_POLL_INTERVAL_VALUE").GetValue(type.GetMethod("GetInstance").Invoke(null, null));
				Task<int> first = Task.Run(pollInterval);
				Assert.True(SpinWait.SpinUntil(() => Environment.GetEnvironmentVariable("com.melsabex.introscope.agentProfile") == Path.Combine(home, "IntroscopeAgent.profile"), 10000));
				Task<int> second = Task.Run(pollInterval);
				second.Wait(1000);
				// written by another process: Mono's own file-sharing check would refuse this one
				Process.Start("sh", "-c 'echo sharepoint.perfmon.metric.pollIntervalInSeconds=60 > " + properties + "'").WaitForExit();
				Assert.True(Task.WaitAll(new Task[] { first, second }, 10000));
				// both callers get the interval of the file (in ms), not the default taken before it was read
				Assert.Equal(60000, first.Result);
				Assert.Equal(60000, second.Result);
			}
			finally
			{
				root.SetValue(null, shippedRoot);
				instance.SetValue(null, shipped);
			}
		}

		private static object call(object target, string method, params object[] arguments)
		{
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
		}

		/// <summary>The call of a probed method on the object, as the agent hands it to the name formatter.</summary>
		private static InvocationData data(object traced, string method)
		{
			string type = traced.GetType().FullName;
			ProbeIdentification probe = new ProbeIdentification(type, method, "[mscorlib]System.Void()", type);
			return new InvocationData(null, new ProbeInformation(null, probe, new ITracerFactory[0]), traced, false);
		}

		private static ATimeslicedValue harvest(IAgent agent, string metricName, bool text)
		{
			IDataAccumulator accumulator = text
				? (IDataAccumulator) agent.IAgent_getDataAccumulatorFactory().getStringEveryEventDataAccumulator(metricName)
				: agent.IAgent_getDataAccumulatorFactory().getLongFluctuatingCounterDataAccumulator(metricName);
			return Assert.Single(accumulator.IDataAccumulator_getGatherer().IGatherer_harvest(SystemGlue.currentTimeMillis()));
		}

		/// <summary>The agent of this process; the tracers and the monitor log and record through it.</summary>
		private static IAgent start()
		{
			lock (sLock)
			{
				if (sAgent == null)
				{
					string home = Path.Combine(Path.GetTempPath(), "sharepoint-tests-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(home);
					string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
					File.WriteAllText(profile, "introscope.agent.agentName=SharePointTests\n"
						+ "introscope.agent.ext.directory=" + Path.GetDirectoryName(typeof(ANameFormatter).Assembly.Location) + "\n");
					SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
					AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("SharePointTests");
					sAgent = AgentShim.getAgent();
					Assert.NotNull(sAgent);
				}
				return sAgent;
			}
		}
	}
}
