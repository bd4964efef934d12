// Stand-in for the native CLR profiler (outside this project), an example for the business-transaction
// extensions: it does by hand only what the rewritten IL of build/BizTrxHttp/BizTrxHttp.pbd would do.
// All matching, naming and reporting is the agent's (BizDef.ext.dll, BizTrxHttp.ext.dll in ext/).
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler.bizdef
{
	/// <summary>
	/// BizDefExample.exe [seconds]: starts the agent (it reads IntroscopeAgent.profile from the working
	/// folder), then for the given time (default 40 s) serves three ASP.NET requests a second through
	/// Mono's System.Web: /shop/cart.aspx?item=42, /shop/browse.aspx with the cookie tier=gold, and
	/// /help/index.aspx?item=7 with the cookie tier=silver, each also with mode=fast in its query. The handler's ProcessRequest is wrapped as
	/// the directive of BizTrxHttp.pbd has it (TraceOneMethodWithParametersIfInherits:
	/// System.Web.IHttpHandler ProcessRequest BizTrxHttpTracer "Business Segment").
	/// </summary>
	public static class BizDefExample
	{
		private const string kHandlerEncoding = ",com.melsabex.introscope.agent.biztrxhttp.trace.BizTrxHttpTracer,name=Business Segment";
		private const string kDescriptor = "[mscorlib]System.Void([System.Web]System.Web.HttpContext)";

		public static int Main(string[] args)
		{
			int seconds = args.Length > 0 ? int.Parse(args[0]) : 40;
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(BizDefExample).FullName);
			for (int i = 0; i < seconds; i++)
			{
				serve("cart.aspx", "/shop", "item=42&mode=fast&round=" + i, null);
				serve("browse.aspx", "/shop", "mode=fast&round=" + i, "tier=gold");
				serve("index.aspx", "/help", "item=7&mode=fast&round=" + i, "tier=silver");
				System.Threading.Thread.Sleep(1000);
			}
			return 0;
		}

		/// <summary>One ASP.NET request through the traced handler, ended as the host ends it.</summary>
		private static void serve(string page, string application, string query, string cookie)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new CookieWorkerRequest(application, page, query, cookie, output));
			IHttpHandler handler = new PageHandler();
			string className = typeof(PageHandler).FullName;
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, "ProcessRequest", kDescriptor, kHandlerEncoding),
				className, "ProcessRequest", kDescriptor, handler, kHandlerEncoding);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) context);
			tracer.IMethodTracer_startTrace();
			try
			{
				handler.ProcessRequest(context);
			}
			catch (Exception e)
			{
				tracer.IParameterizedMethodTracer_setThrownException(e);
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
			context.Response.Flush();
			Console.WriteLine(application + "/" + page + "?" + query + (cookie == null ? "" : " (cookie " + cookie + ")") + ": " + context.Response.StatusCode + " " + output.ToString().Trim());
		}
	}

	/// <summary>The host's request, with the Cookie header a browser sends.</summary>
	internal sealed class CookieWorkerRequest : SimpleWorkerRequest
	{
		private readonly string fCookie;

		public CookieWorkerRequest(string application, string page, string query, string cookie, TextWriter output)
			: base(application, Directory.GetCurrentDirectory(), page, query, output)
		{
			fCookie = cookie;
		}

		public override string GetKnownRequestHeader(int index)
		{
			return index == HeaderCookie ? fCookie : base.GetKnownRequestHeader(index);
		}
	}

	/// <summary>The application's page handler.</summary>
	public sealed class PageHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			context.Response.Write("page " + context.Request.Path);
		}
	}
}
