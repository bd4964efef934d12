using System.IO;
using System.Web;
using System.Web.Hosting;
using agent.dotnet.introscope.com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.utils;
using Xunit;

namespace Extensions.Tests
{
	/// <summary>
	/// The browser agent on System.Web, as default.pbd puts it on a handler's ProcessRequest: with
	/// the key on, BAInfoTracer keeps the agent's identity, BRTMFilterInjectionTracer sets its filter
	/// on the response of the HttpContext it is given, and BRTMCorrelationTracer puts the
	/// x-apm-ba-response-bt header on it: the page, flushed in two pieces that each hold a tag, gets
	/// the snippet once, with the agent's identity; a handler that then answers JSON has its body
	/// left as written.
	/// </summary>
	public class BRTMInjectionTests
	{
		private const string kSnippet = "<script type=\"text/javascript\"></script>";

		private const string kHC2 = ",com.melsabex.introscope.agent.trace.asp.hc2.";
		private const string kHandlerEncoding = kHC2 + "BAInfoTracer,name=Browser Agent" + kHC2 + "BRTMFilterInjectionTracer,name=Browser Agent" + kHC2 + "BRTMCorrelationTracer,name=Browser Agent";

		private static string serve(out string header, string contentType, params string[] pieces)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "page.aspx", "", output));
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(7601, "Shop.Page", "ProcessRequest", "[mscorlib]System.Void([System.Web]System.Web.HttpContext)", null, kHandlerEncoding);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) context);
			tracer.IMethodTracer_startTrace();
			Assert.IsType<BrtmJSInjectionFilter>(context.Response.Filter);
			context.Response.ContentType = contentType;
			header = context.Response.Headers[CookieUtils.kBAResponseHeaderKey];
			foreach (string piece in pieces)
			{
				context.Response.Write(piece);
				context.Response.Flush();
			}
			tracer.IMethodTracer_finishTrace();
			return output.ToString();
		}

		[Fact]
		public void HandlerPageGetsTheSnippetOnceAndJsonIsLeftAlone()
		{
			IAgent agent = AgentProcess.start();
			File.WriteAllText(agent.IAgent_getConfigurationResource().IResource_getResourceReader().IResourceReader_getResourceLocation(BTThreadLocalAdministrator.kJSSnippetFileName), kSnippet);
			agent.IAgent_getIndexedProperties().setProperty(BTThreadLocalAdministrator.kBrowserAgentEnabledKey, "true");
			try
			{
				string header;
				string html = serve(out header, "text/html", "<html><head><title>t</title></head>", "<body><script>var x;</script></body></html>");
				int injected = html.IndexOf("<script x-apm-ba-response-bt=\"");
				Assert.True(injected > 0, html);
				int end = html.IndexOf(" type=\"text/javascript\"></script>", injected) + " type=\"text/javascript\"></script>".Length;
				// with the agent's identity, after the head tag, in the first piece, and nowhere else
				Assert.Contains("apmAgentName%3D", html.Substring(injected, end - injected));
				Assert.Contains("apmAgentName%3D", header);
				Assert.Equal("<html><head>", html.Substring(0, injected));
				Assert.Equal("<html><head><title>t</title></head><body><script>var x;</script></body></html>", html.Remove(injected, end - injected));

				string json = "{\"markup\":\"<head><body>\"}";
				Assert.Equal(json, serve(out header, "application/json", json));
			}
			finally
			{
				agent.IAgent_getIndexedProperties().setProperty(BTThreadLocalAdministrator.kBrowserAgentEnabledKey, "false");
			}
		}
	}
}
