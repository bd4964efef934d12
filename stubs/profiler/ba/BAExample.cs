// Stand-in for the native CLR profiler (outside this project), an example for the browser-agent
// injection of the melsabex.MVC extension: it does by hand only what the IL rewritten after the
// browser-agent lines of build/melsabex.MVC/melsabex.MVC.pbd would do (on the startup's
// IStartup.ConfigureServices and on the controller's action), and nothing more. The injection and
// the decoration are the extension's.
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler.ba
{
	/// <summary>
	/// BAExample.exe [rounds]: starts the agent as the profiler's first rewritten method does (the
	/// agent reads IntroscopeAgent.profile from the working folder), starts an ASP.NET Core
	/// application in memory, whose startup's IStartup.ConfigureServices is wrapped in
	/// BACoreMiddlewareInjectionTracer (the service collection its argument), then each second
	/// (default 5 rounds) asks for /shop/page, an HTML page of the controller ShopController (whose
	/// action is wrapped in BACoreFilterInjectionTracer and BACorrelationTracer) written in three
	/// pieces (its head tag split across the first two), and /shop/data, a JSON answer, and prints
	/// both answers and the page's x-apm-ba-response-bt header.
	/// </summary>
	public static class BAExample
	{
		// The encodings: ",<tracer class>,<parameters>" for each tracer the directives put on the method.
		private const string kConfigureServicesEncoding = ",com.melsabex.introscope.agent.trace.ba.hc2.BACoreMiddlewareInjectionTracer,name=Browser Agent";
		private const string kActionEncoding = ",com.melsabex.introscope.agent.trace.ba.hc2.BACoreFilterInjectionTracer,name=Browser Agent"
			+ ",com.melsabex.introscope.agent.trace.ba.hc2.BACorrelationTracer,name=Browser Agent";

		public static int Main(string[] args)
		{
			int rounds = args.Length > 0 ? int.Parse(args[0]) : 5;
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(BAExample).FullName);

			using (TestServer server = new TestServer(new WebHostBuilder().UseStartup<ShopStartup>()))
			{
				HttpClient browser = server.CreateClient();
				for (int i = 0; i < rounds; i++)
				{
					HttpResponseMessage page = browser.GetAsync("/shop/page").Result;
					string header = page.Headers.Contains("x-apm-ba-response-bt") ? string.Join(",", page.Headers.GetValues("x-apm-ba-response-bt")) : "none";
					Console.WriteLine("round " + i + ": /shop/page: " + page.Content.ReadAsStringAsync().Result);
					Console.WriteLine("round " + i + ": /shop/page x-apm-ba-response-bt: " + header);
					Console.WriteLine("round " + i + ": /shop/data: " + browser.GetStringAsync("/shop/data").Result);
					Thread.Sleep(1000);
				}
			}
			return 0;
		}

		/// <summary>
		/// The startup's IStartup.ConfigureServices as rewritten (TraceOneMethodWithParametersIfInherits):
		/// the startup object is the traced object, the service collection its argument.
		/// </summary>
		internal static T traceConfigureServices<T>(object startup, IServiceCollection services, Func<T> body)
		{
			return traced(startup, "ConfigureServices", "[mscorlib]System.IServiceProvider([Microsoft.Extensions.DependencyInjection.Abstractions]Microsoft.Extensions.DependencyInjection.IServiceCollection)", kConfigureServicesEncoding, new object[] { services }, body);
		}

		/// <summary>
		/// A controller's action as rewritten (TraceComplexMethodsWithParametersIfFlagged): the
		/// controller is the traced object.
		/// </summary>
		internal static T traceAction<T>(ControllerBase controller, string action, Func<T> body)
		{
			return traced(controller, action, "[Microsoft.AspNetCore.Mvc.Abstractions]Microsoft.AspNetCore.Mvc.IActionResult()", kActionEncoding, new object[0], body);
		}

		private static T traced<T>(object self, string method, string descriptor, string encoding, object[] arguments, Func<T> body)
		{
			string className = self.GetType().FullName;
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
			tracer.IMethodTracer_setCalledMethod(self.GetType().GetMethod(method));
			for (int i = 0; i < arguments.Length; i++)
			{
				tracer.IParameterizedMethodTracer_setParameter(i, arguments[i]);
			}
			tracer.IMethodTracer_startTrace();
			try
			{
				return body();
			}
			catch (Exception e)
			{
				tracer.IParameterizedMethodTracer_setThrownException(e);
				throw;
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}
	}

	/// <summary>The application's startup class, which the host calls through IStartup.</summary>
	public class ShopStartup : IStartup
	{
		public IServiceProvider ConfigureServices(IServiceCollection services)
		{
			return BAExample.traceConfigureServices(this, services, () =>
			{
				services.AddMvcCore();
				return services.BuildServiceProvider();
			});
		}

		public void Configure(IApplicationBuilder app)
		{
			app.UseMvc(routes => routes.MapRoute("shop", "{controller}/{action}"));
		}
	}

	/// <summary>The application's controller: an HTML page and a JSON answer.</summary>
	public class ShopController : ControllerBase
	{
		private static readonly string[] kPage = { "<html><he", "ad><title>Shop</title></head><body><p>Shop</p>", "<script>var cart = 0;</script></body></html>" };

		public IActionResult Page()
		{
			return BAExample.traceAction(this, "Page", () => (IActionResult) new PiecesResult("text/html; charset=utf-8", kPage));
		}

		public IActionResult Data()
		{
			return BAExample.traceAction(this, "Data", () => (IActionResult) new PiecesResult("application/json", "{\"cart\":0,\"markup\":\"<head><body>\"}"));
		}
	}

	/// <summary>An answer written in the pieces given.</summary>
	public class PiecesResult : IActionResult
	{
		private readonly string fContentType;
		private readonly string[] fPieces;

		public PiecesResult(string contentType, params string[] pieces)
		{
			fContentType = contentType;
			fPieces = pieces;
		}

		public async System.Threading.Tasks.Task ExecuteResultAsync(ActionContext context)
		{
			context.HttpContext.Response.ContentType = fContentType;
			foreach (string piece in fPieces)
			{
				await context.HttpContext.Response.WriteAsync(piece);
			}
		}
	}
}
