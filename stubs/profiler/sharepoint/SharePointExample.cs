// Stand-in for the native CLR profiler (outside this project), an example for the SharePoint extension:
// it does by hand only what the IL rewritten after build/SharePoint/SharePoint.pbd does (its tracers on
// the page's ProcessRequest, and on each web part's OnInit, OnLoad and Render), and nothing
// more. The page and web parts are classes of a site, built on the SharePoint object-model stand-in
// (stubs/sharepoint); the request goes through Mono's System.Web. All measuring, naming and reporting is
// the agent's and its SharePoint extension's.
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler.sharepoint
{
	/// <summary>
	/// SharePointExample.exe [seconds]: starts the agent as the profiler's first rewritten method does (the
	/// agent reads IntroscopeAgent.profile from the working folder, or the one the environment variable
	/// com.melsabex.introscope.agentProfile names), then for the given time (default 20 s) serves one
	/// request a second for the page /sites/Team/Projects/Default.aspx, a web-part page (its OnInit takes
	/// 20 ms) with the web parts "News" and "Calendar" (30 and 60 ms), through Mono's System.Web.
	/// </summary>
	public static class SharePointExample
	{
		// The encodings: ",<tracer class>,<parameters>" for each tracer SharePoint.pbd puts on the method.
		private const string kTracers = "com.melsabex.powerpack.SharePoint.agent.extensions.tracer.hc2.";
		private const string kFormatter = "&nameformatter=com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace.ANameFormatter";
		private const string kPageName = "name=SharePoint|{webapplication}|{sitecollection}|{sitename}|{pagename}" + kFormatter;
		private const string kWebPartName = "name=SharePoint|{webapplication}|{sitecollection}|{sitename}|{pagename}|Web Parts|{webpartname}" + kFormatter;
		internal const string kProcessRequestEncoding = "," + kTracers + "SPPageTransactionTracer," + kPageName
			+ "," + kTracers + "SPReportARTTracer," + kPageName
			+ "," + kTracers + "SPReportRPITracer," + kPageName;
		internal const string kWebPartEncoding = "," + kTracers + "SPWebPartARTTracer," + kWebPartName;
		internal const string kRenderEncoding = kWebPartEncoding + "," + kTracers + "SPWebPartTransactionTracer," + kWebPartName;

		internal const string kVoid = "[mscorlib]System.Void";
		internal const string kEventArgs = kVoid + "([mscorlib]System.EventArgs)";

		public static int Main(string[] args)
		{
			int seconds = args.Length > 0 ? int.Parse(args[0]) : 20;
			// the site's ASP.NET application domain, as a web server creates it (System.Web.Hosting.ApplicationHost
			// would look for this program in a bin/ folder): the application is at / in this program's folder
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = folder;
			AppDomain domain = AppDomain.CreateDomain("/", null, setup);
			domain.SetData(".appDomain", "*");
			domain.SetData(".appPath", folder);
			domain.SetData(".appVPath", "/");
			domain.SetData(".appId", "/");
			domain.SetData(".domainId", "/");
			domain.SetData(".hostingVirtualPath", "/");
			domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
			Site host = (Site) domain.CreateInstanceAndUnwrap(typeof(Site).Assembly.FullName, typeof(Site).FullName);
			host.serve(seconds);
			return 0;
		}

		/// <summary>The site's application, in its ASP.NET application domain.</summary>
		public sealed class Site : MarshalByRefObject
		{
			public void serve(int seconds)
			{
				// InstrumentPoint: AgentInitialization
				AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(SharePointExample).FullName);

				// the site: web application http://127.0.0.1:8080, site collection /sites/Team, site Projects
				SPSite site = new SPSite("http://127.0.0.1:8080", "/sites/Team");
				SPWeb web = new SPWeb(site, "/sites/Team/Projects", "http://127.0.0.1:8080/sites/Team/Projects/Default.aspx");
				for (int i = 0; i < seconds; i++)
				{
					StringWriter output = new StringWriter();
					HttpContext context = new HttpContext(new SimpleWorkerRequest("sites/Team/Projects/Default.aspx", "round=" + i, output));
					HttpContext.Current = context;
					IHttpHandler page = new ProjectsPage(web);
					page.ProcessRequest(context);
					context.Response.Flush();
					Console.WriteLine("request " + i + " /sites/Team/Projects/Default.aspx: " + context.Response.StatusCode + " " + output.ToString().Trim());
					HttpContext.Current = null;
					Thread.Sleep(1000);
				}
			}
		}

		/// <summary>Loads the tracers of a rewritten method, as its first instructions do.</summary>
		internal static IMethodTracer load(object self, string method, string descriptor, string encoding)
		{
			string className = self.GetType().FullName;
			return AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
		}

		/// <summary>Start, the original body, its exception, finish.</summary>
		internal static void run(IMethodTracer tracer, Action body)
		{
			tracer.IMethodTracer_startTrace();
			try
			{
				body();
			}
			catch (Exception e)
			{
				tracer.IMethodTracer_setThrownException(e);
				throw;
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}
	}

	/// <summary>The site's page Default.aspx: a web-part page holding two web parts.</summary>
	public class ProjectsPage : WebPartPage
	{
		private SPWeb fWeb;

		public ProjectsPage(SPWeb web) : base(new SPWebPartManager(web))
		{
			fWeb = web;
		}

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			Controls.Add(new TeamWebPart(fWeb, "News", 30));
			Controls.Add(new TeamWebPart(fWeb, "Calendar", 60));
		}

		// no tracer of its own: the page's time is its whole request (ProcessRequest)
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Thread.Sleep(20);
		}

		// TraceOneMethodIfInherits: Microsoft.SharePoint.WebPartPages.WebPartPage ProcessRequest SPPageTracer, SPPageResponseTimeTracer, SPPageRequestsTracer ...
		public override void ProcessRequest(HttpContext context)
		{
			IMethodTracer tracer = SharePointExample.load(this, "ProcessRequest", SharePointExample.kVoid + "([System.Web]System.Web.HttpContext)", SharePointExample.kProcessRequestEncoding);
			SharePointExample.run(tracer, () => base.ProcessRequest(context));
		}
	}

	/// <summary>A web part of the site that takes its time to load its content.</summary>
	public class TeamWebPart : Microsoft.SharePoint.WebPartPages.WebPart
	{
		private int fLoadMillis;

		public TeamWebPart(SPWeb web, string title, int loadMillis) : base(web, title)
		{
			fLoadMillis = loadMillis;
		}

		// TraceOneMethodIfInherits: System.Web.UI.WebControls.WebParts.WebPart OnInit SPWebPartResponseTimeTracer ...
		protected override void OnInit(EventArgs e)
		{
			IMethodTracer tracer = SharePointExample.load(this, "OnInit", SharePointExample.kEventArgs, SharePointExample.kWebPartEncoding);
			SharePointExample.run(tracer, () => base.OnInit(e));
		}

		// TraceOneMethodIfInherits: System.Web.UI.WebControls.WebParts.WebPart OnLoad SPWebPartResponseTimeTracer ...
		protected override void OnLoad(EventArgs e)
		{
			IMethodTracer tracer = SharePointExample.load(this, "OnLoad", SharePointExample.kEventArgs, SharePointExample.kWebPartEncoding);
			SharePointExample.run(tracer, () => { base.OnLoad(e); Thread.Sleep(fLoadMillis); });
		}

		// TraceOneMethodIfInherits: System.Web.UI.WebControls.WebParts.WebPart Render SPWebPartResponseTimeTracer, SPWebPartTracer ...
		protected override void Render(HtmlTextWriter writer)
		{
			IMethodTracer tracer = SharePointExample.load(this, "Render", SharePointExample.kVoid + "([System.Web]System.Web.UI.HtmlTextWriter)", SharePointExample.kRenderEncoding);
			SharePointExample.run(tracer, () => { writer.Write("[" + Title + "]"); });
		}
	}
}
