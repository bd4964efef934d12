using System.IO;
using System.Threading.Tasks;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.ba.utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Xunit;

namespace MVC.Tests
{
	public class BAInjectionTests
	{
		private const string kSnippet = "<script type=\"text/javascript\"></script>";

		/// <summary>
		/// With the browser agent on, the startup filter that BACoreMiddlewareInjectionTracer
		/// registers at ConfigureServices puts the injection middleware ahead of the application:
		/// an HTML page written in pieces (its head tag split across two writes, a later piece
		/// holding another script tag) gets the snippet once, and a JSON answer is left as written.
		/// </summary>
		[Fact]
		public async Task MiddlewareInjectsTheSnippetOnceIntoHtmlAndLeavesJsonAlone()
		{
			IAgent agent = AgentProcess.start();
			agent.IAgent_getIndexedProperties().setProperty(BTThreadLocalAdministrator.kBrowserAgentEnabledKey, "true");
			File.WriteAllText(agent.IAgent_getConfigurationResource().IResource_getResourceReader().IResourceReader_getResourceLocation(BTThreadLocalAdministrator.kJSSnippetFileName), kSnippet);
			BAScriptInjectorMiddleware.Initialize(agent, agent.IAgent_getModuleFeedback());

			string[] page = { "<html><he", "ad><title>t</title></head><body><p>one</p>", "<script>var x;</script><p>two</p></body></html>" };
			string json = "{\"markup\":\"<head><body>\"}";
			IWebHostBuilder host = new WebHostBuilder()
				.ConfigureServices(services => services.UseBAScriptInjector())
				.Configure(app => app.Run(async context =>
				{
					if (context.Request.Path == "/data")
					{
						context.Response.ContentType = "application/json";
						await context.Response.WriteAsync(json);
						return;
					}
					context.Response.ContentType = "text/html; charset=utf-8";
					foreach (string piece in page)
					{
						await context.Response.WriteAsync(piece);
					}
				}));
			using (TestServer server = new TestServer(host))
			{
				string html = await server.CreateClient().GetStringAsync("/page");
				string data = await server.CreateClient().GetStringAsync("/data");

				int injected = html.IndexOf("<script x-apm-ba-response-bt=\"");
				Assert.True(injected > 0, html);
				int end = html.IndexOf(" type=\"text/javascript\"></script>", injected) + " type=\"text/javascript\"></script>".Length;
				// the snippet goes before the body tag (the head tag was split), and nowhere else
				Assert.Equal("<body>", html.Substring(end, 6));
				Assert.Equal(string.Concat(page), html.Remove(injected, end - injected));
				Assert.Equal(json, data);
			}
		}
	}
}
