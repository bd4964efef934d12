using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.ba.utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using HttpContext = System.Web.HttpContext;
using IHttpAsyncHandler = System.Web.IHttpAsyncHandler;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.TestHost;
using PiecesResult = com.melsabex.stubs.profiler.ba.PiecesResult;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MVC.Tests
{
	public class BAInjectionTests
	{
		private const string kSnippet = "<script type=\"text/javascript\"></script>";
		private const string kBA = ",com.melsabex.introscope.agent.trace.ba.hc2.";

		// the encodings of melsabex.MVC.pbd's browser-agent lines
		internal const string kConfigureServicesEncoding = kBA + "BACoreMiddlewareInjectionTracer,name=Browser Agent";
		internal const string kActionEncoding = kBA + "BACoreFilterInjectionTracer,name=Browser Agent" + kBA + "BACorrelationTracer,name=Browser Agent";
		// the encoding of default.pbd's browser-agent lines on IHttpAsyncHandler.BeginProcessRequest
		private const string kHC2 = ",com.melsabex.introscope.agent.trace.asp.hc2.";
		private const string kAsyncHandlerEncoding = kHC2 + "BAInfoTracer,name=Browser Agent" + kHC2 + "BRTMFilterInjectionTracer,name=Browser Agent" + kHC2 + "BRTMCorrelationTracer,name=Browser Agent";

		internal static readonly string[] kPage = { "<html><he", "ad><title>t</title></head><body><p>one</p>", "<script>var x;</script><p>two</p></body></html>" };

		/// <summary>A method as its rewritten IL runs it: the probe of the encoding around the body.</summary>
		internal static T traced<T>(int probe, object self, string method, string descriptor, string encoding, object[] arguments, Func<T> body)
		{
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(probe, self.GetType().FullName, method, descriptor, self, encoding);
			for (int i = 0; i < arguments.Length; i++)
			{
				tracer.IParameterizedMethodTracer_setParameter(i, arguments[i]);
			}
			tracer.IMethodTracer_startTrace();
			try
			{
				return body();
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}

		/// <summary>Starts the agent with the browser agent on and the snippet file beside its profile.</summary>
		private static void startWithBrowserAgent()
		{
			IAgent agent = AgentProcess.start();
			agent.IAgent_getIndexedProperties().setProperty(BTThreadLocalAdministrator.kBrowserAgentEnabledKey, "true");
			File.WriteAllText(agent.IAgent_getConfigurationResource().IResource_getResourceReader().IResourceReader_getResourceLocation(BTThreadLocalAdministrator.kJSSnippetFileName), kSnippet);
		}

		/// <summary>
		/// With the browser agent on, the lines melsabex.MVC.pbd ships: BACoreMiddlewareInjectionTracer
		/// on the startup's IStartup.ConfigureServices registers the injection middleware, so a page
		/// outside MVC written in pieces (its head tag split across two writes, a later piece holding
		/// another script tag) gets the snippet once, with the agent's identity; a controller action
		/// (BACoreFilterInjectionTracer, BACorrelationTracer) answers with the snippet once and the
		/// x-apm-ba-response-bt header; a JSON answer is left as written.
		/// </summary>
		[Fact]
		public async Task ShippedLinesInjectTheSnippetOnceWithTheAgentsIdentityAndDecorateActions()
		{
			startWithBrowserAgent();

			using (TestServer server = new TestServer(new WebHostBuilder().UseStartup<ShopStartup>()))
			{
				HttpClient browser = server.CreateClient();
				string plain = await browser.GetStringAsync("/plain");
				HttpResponseMessage action = await browser.GetAsync("/shop/page");
				string html = await action.Content.ReadAsStringAsync();
				string data = await browser.GetStringAsync("/shop/data");

				foreach (string page in new string[] { plain, html })
				{
					int injected = page.IndexOf("<script x-apm-ba-response-bt=\"");
					Assert.True(injected > 0, page);
					int end = page.IndexOf(" type=\"text/javascript\"></script>", injected) + " type=\"text/javascript\"></script>".Length;
					// the agent's identity, before the body tag (the head tag was split), and nowhere else
					Assert.Contains("apmAgentName%3D", page.Substring(injected, end - injected));
					Assert.Equal("<body>", page.Substring(end, 6));
					Assert.Equal(string.Concat(kPage), page.Remove(injected, end - injected));
				}
				Assert.False(browser.GetAsync("/plain").Result.Headers.Contains("x-apm-ba-response-bt"));
				Assert.Contains("apmAgentName%3D", action.Headers.GetValues("x-apm-ba-response-bt").Single());
				Assert.Equal("{\"markup\":\"<head><body>\"}", data);
			}
		}

		/// <summary>
		/// With the browser agent on and the user-id cookie named (uid, in the profile), requests served
		/// on one thread through the startup filter's injection middleware: a controller action's page
		/// of a request with the cookie uid=bob carries an apmUserId in its snippet; the pages of the
		/// next requests, without the cookie, carry none: one outside MVC, then a controller action's;
		/// nor does a page outside MVC after a controller action that threw with the cookie.
		/// </summary>
		[Fact]
		public void AUserIdIsNotCarriedToTheNextRequestOfItsThread()
		{
			startWithBrowserAgent();
			// the middleware as BACoreMiddlewareInjectionTracer readies it
			BAScriptInjectorMiddleware.Initialize(AgentShim.getAgent(), AgentShim.getAgent().IAgent_getModuleFeedback());
			RequestDelegate action = context => new ShopController { ControllerContext = new ControllerContext { HttpContext = context } }.Page().ExecuteResultAsync(new ActionContext { HttpContext = context });
			RequestDelegate failing = context => traced<Task>(7704, new ShopController { ControllerContext = new ControllerContext { HttpContext = context } }, "Fail", ShopController.kDescriptor, kActionEncoding, new object[0], () => throw new InvalidOperationException("declined"));
			RequestDelegate plain = context => new PiecesResult("text/html; charset=utf-8", kPage).ExecuteResultAsync(new ActionContext { HttpContext = context });

			Func<RequestDelegate, string, string> page = (application, cookie) =>
			{
				DefaultHttpContext context = new DefaultHttpContext();
				context.Request.Path = "/shop/page";
				if (cookie != null)
				{
					context.Request.Headers["Cookie"] = cookie;
				}
				MemoryStream body = new MemoryStream();
				context.Response.Body = body;
				// waited for here: the next request runs on this thread
				new BAScriptInjectorMiddleware(application).Invoke(context).Wait();
				return Encoding.UTF8.GetString(body.ToArray());
			};

			Assert.Contains("apmUserId%3D", page(action, "uid=bob"));
			foreach (RequestDelegate application in new RequestDelegate[] { plain, action })
			{
				string anonymous = page(application, null);
				Assert.Contains("apmAgentName%3D", anonymous);
				Assert.DoesNotContain("apmUserId", anonymous);
			}
			Assert.Throws<AggregateException>(() => page(failing, "uid=mallory"));
			Assert.DoesNotContain("apmUserId", page(plain, null));
		}

		/// <summary>
		/// With the browser agent on, a controller action's page of a cross-origin request (its
		/// Origin header) echoes that origin in Access-Control-Allow-Origin beside the
		/// x-apm-ba-response-bt header, so the other origin's script can read it; the page of the
		/// next request of the thread, from its own origin (no Origin header), echoes none.
		/// </summary>
		[Fact]
		public void ACrossOriginRequestGetsItsOriginEchoedAndTheNextRequestOfItsThreadDoesNot()
		{
			startWithBrowserAgent();
			Func<string, IHeaderDictionary> page = origin =>
			{
				DefaultHttpContext context = new DefaultHttpContext();
				context.Request.Path = "/shop/page";
				if (origin != null)
				{
					context.Request.Headers["Origin"] = origin;
				}
				context.Response.Body = new MemoryStream();
				new ShopController { ControllerContext = new ControllerContext { HttpContext = context } }.Page().ExecuteResultAsync(new ActionContext { HttpContext = context }).Wait();
				return context.Response.Headers;
			};

			IHeaderDictionary crossOrigin = page("http://shop.example");
			IHeaderDictionary sameOrigin = page(null);

			Assert.True(crossOrigin.ContainsKey("x-apm-ba-response-bt"));
			Assert.Equal("http://shop.example", (string) crossOrigin["Access-Control-Allow-Origin"]);
			Assert.True(sameOrigin.ContainsKey("x-apm-ba-response-bt"));
			Assert.False(sameOrigin.ContainsKey("Access-Control-Allow-Origin"));
		}

		/// <summary>
		/// With the browser agent on, default.pbd's lines on IHttpAsyncHandler.BeginProcessRequest, the
		/// method the host calls on Web API's HttpControllerHandler (Mono's System.Web.Http.WebHost):
		/// the handler's Web API branch sets the injection filter on the response of its HttpContext
		/// (argument 0), so the HTML page of an API action gets the snippet once, with the agent's
		/// identity, and the x-apm-ba-response-bt header.
		/// </summary>
		[Fact]
		public void ShippedLinesInjectAndDecorateAWebApiPageOfTheAsyncHandler()
		{
			startWithBrowserAgent();
			GlobalConfiguration.Configuration.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new TestAssemblies());
			GlobalConfiguration.Configuration.Routes.MapHttpRoute("api", "api/{controller}/{action}/{id}");
			RouteData route = new RouteData(RouteTable.Routes[0], new StopRoutingHandler());
			route.Values["controller"] = "page";
			route.Values["action"] = "show";
			route.Values["id"] = "42";
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/", Path.GetTempPath(), "api/page/show/42", "", output));
			IHttpAsyncHandler handler = new HttpControllerHandler(route);

			IAsyncResult pending = traced(7704, handler, "System.Web.IHttpAsyncHandler.BeginProcessRequest", "[mscorlib]System.IAsyncResult([System.Web]System.Web.HttpContext,[mscorlib]System.AsyncCallback,[mscorlib]System.Object)",
				kAsyncHandlerEncoding, new object[] { context, null, null }, () => handler.BeginProcessRequest(context, null, null));
			pending.AsyncWaitHandle.WaitOne(10000);
			handler.EndProcessRequest(pending);
			string header = context.Response.Headers["x-apm-ba-response-bt"];
			context.Response.Flush();
			string html = output.ToString();

			int injected = html.IndexOf("<script x-apm-ba-response-bt=\"");
			Assert.True(injected > 0, html);
			int end = html.IndexOf(" type=\"text/javascript\"></script>", injected) + " type=\"text/javascript\"></script>".Length;
			Assert.Contains("apmAgentName%3D", html.Substring(injected, end - injected));
			Assert.Equal(PageController.kPage, html.Remove(injected, end - injected));
			Assert.Equal("<html><head>", html.Substring(0, injected));
			Assert.Contains("apmAgentName%3D", header);
		}
	}

	/// <summary>The Web API controllers are this assembly's.</summary>
	public class TestAssemblies : System.Web.Http.Dispatcher.IAssembliesResolver
	{
		public ICollection<Assembly> GetAssemblies()
		{
			return new Assembly[] { typeof(TestAssemblies).Assembly };
		}
	}

	/// <summary>A Web API controller answering an HTML page.</summary>
	public class PageController : ApiController
	{
		internal const string kPage = "<html><head><title>t</title></head><body><script>var x;</script></body></html>";

		[System.Web.Http.HttpGet]
		public HttpResponseMessage Show(int id)
		{
			HttpResponseMessage page = new HttpResponseMessage();
			page.Content = new StringContent(kPage, Encoding.UTF8, "text/html");
			return page;
		}
	}

	/// <summary>The application's startup, which the host calls through IStartup.</summary>
	public class ShopStartup : IStartup
	{
		public IServiceProvider ConfigureServices(IServiceCollection services)
		{
			return BAInjectionTests.traced(7701, this, "ConfigureServices", "[mscorlib]System.IServiceProvider([Microsoft.Extensions.DependencyInjection.Abstractions]Microsoft.Extensions.DependencyInjection.IServiceCollection)",
				BAInjectionTests.kConfigureServicesEncoding, new object[] { services }, () =>
			{
				services.AddMvcCore().ConfigureApplicationPartManager(parts =>
				{
					parts.ApplicationParts.Clear();
					parts.ApplicationParts.Add(new AssemblyPart(typeof(ShopController).Assembly));
				});
				return services.BuildServiceProvider();
			});
		}

		public void Configure(IApplicationBuilder app)
		{
			app.UseMvc(routes => routes.MapRoute("shop", "{controller}/{action}"));
			app.Run((Microsoft.AspNetCore.Http.HttpContext context) => new PiecesResult("text/html; charset=utf-8", BAInjectionTests.kPage).ExecuteResultAsync(new ActionContext { HttpContext = context }));
		}
	}

	/// <summary>The application's controller, whose actions melsabex.MVC.pbd flags.</summary>
	public class ShopController : ControllerBase
	{
		internal const string kDescriptor = "[Microsoft.AspNetCore.Mvc.Abstractions]Microsoft.AspNetCore.Mvc.IActionResult()";

		public IActionResult Page()
		{
			return BAInjectionTests.traced(7702, this, "Page", kDescriptor, BAInjectionTests.kActionEncoding, new object[0], () => (IActionResult) new PiecesResult("text/html; charset=utf-8", BAInjectionTests.kPage));
		}

		public IActionResult Data()
		{
			return BAInjectionTests.traced(7703, this, "Data", kDescriptor, BAInjectionTests.kActionEncoding, new object[0], () => (IActionResult) new PiecesResult("application/json", "{\"markup\":\"<head><body>\"}"));
		}
	}
}
