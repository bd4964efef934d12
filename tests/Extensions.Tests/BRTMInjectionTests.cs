using System.IO;
using System.Web;
using System.Web.Hosting;
using agent.dotnet.introscope.com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.util.properties;
using Xunit;

namespace Extensions.Tests
{
	/// <summary>
	/// The browser agent on System.Web, as default.pbd puts it on a handler's ProcessRequest: with
	/// the key on, BRTMFilterInjectionTracer sets its filter on the response of the HttpContext it
	/// is given, and the page, flushed in two pieces that each hold a tag, gets the snippet once;
	/// a handler that then answers JSON has its body left as written.
	/// </summary>
	public class BRTMInjectionTests
	{
		private const string kSnippet = "<script type=\"text/javascript\"></script>";

		private static string serve(string contentType, params string[] pieces)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "page.aspx", "", output));
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, "Browser Agent");
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(7601, "Shop.Page", "ProcessRequest", "[mscorlib]System.Void([System.Web]System.Web.HttpContext)", null, typeof(BRTMFilterInjectionTracer).FullName + "," + parameters.save());
			tracer.IParameterizedMethodTracer_setParameter(0, (object) context);
			tracer.IMethodTracer_startTrace();
			Assert.IsType<BrtmJSInjectionFilter>(context.Response.Filter);
			context.Response.ContentType = contentType;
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
				string html = serve("text/html", "<html><head><title>t</title></head>", "<body><script>var x;</script></body></html>");
				int injected = html.IndexOf("<script x-apm-ba-response-bt=\"");
				Assert.True(injected > 0, html);
				int end = html.IndexOf(" type=\"text/javascript\"></script>", injected) + " type=\"text/javascript\"></script>".Length;
				// after the head tag, in the first piece, and nowhere else
				Assert.Equal("<html><head>", html.Substring(0, injected));
				Assert.Equal("<html><head><title>t</title></head><body><script>var x;</script></body></html>", html.Remove(injected, end - injected));

				string json = "{\"markup\":\"<head><body>\"}";
				Assert.Equal(json, serve("application/json", json));
			}
			finally
			{
				agent.IAgent_getIndexedProperties().setProperty(BTThreadLocalAdministrator.kBrowserAgentEnabledKey, "false");
			}
		}
	}
}
