// Stand-in for the native CLR profiler (outside this project), an example for the browser-agent
// injection of the melsabex.MVC extension: it does by hand only what the rewritten IL of the
// application's Startup.ConfigureServices would do, and nothing more. The injection is the extension's.
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler.ba
{
	/// <summary>
	/// BAExample.exe [rounds]: starts the agent as the profiler's first rewritten method does (the
	/// agent reads IntroscopeAgent.profile from the working folder), starts an ASP.NET Core
	/// application in memory, whose Startup.ConfigureServices is wrapped in BACoreMiddlewareInjectionTracer
	/// (the service collection its argument), then each second (default 5 rounds) asks for /shop/page,
	/// an HTML page written in three pieces (its head tag split across the first two), and /shop/data,
	/// a JSON answer, and prints both answers.
	/// </summary>
	public static class BAExample
	{
		// The encoding: ",<tracer class>,<parameters>" for the tracer on ConfigureServices.
		private const string kConfigureServicesEncoding = ",com.melsabex.introscope.agent.trace.ba.hc2.BACoreMiddlewareInjectionTracer,name=BrowserAgent";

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
					Console.WriteLine("round " + i + ": /shop/page: " + browser.GetStringAsync("/shop/page").Result);
					Console.WriteLine("round " + i + ": /shop/data: " + browser.GetStringAsync("/shop/data").Result);
					Thread.Sleep(1000);
				}
			}
			return 0;
		}

		/// <summary>
		/// The application's ConfigureServices as rewritten (TraceOneMethodWithParametersOfClass): the
		/// startup object is the traced object, the service collection its argument.
		/// </summary>
		internal static void traceConfigureServices(object startup, IServiceCollection services, Action body)
		{
			string className = startup.GetType().FullName;
			string descriptor = "[mscorlib]System.Void([Microsoft.Extensions.DependencyInjection.Abstractions]Microsoft.Extensions.DependencyInjection.IServiceCollection)";
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, "ConfigureServices", descriptor, kConfigureServicesEncoding), className, "ConfigureServices", descriptor, startup, kConfigureServicesEncoding);
			tracer.IMethodTracer_setCalledMethod(startup.GetType().GetMethod("ConfigureServices"));
			tracer.IParameterizedMethodTracer_setParameter(0, services);
			tracer.IMethodTracer_startTrace();
			try
			{
				body();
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

	/// <summary>The application's startup class.</summary>
	public class ShopStartup
	{
		private static readonly string[] kPage = { "<html><he", "ad><title>Shop</title></head><body><p>Shop</p>", "<script>var cart = 0;</script></body></html>" };

		public void ConfigureServices(IServiceCollection services)
		{
			BAExample.traceConfigureServices(this, services, () => services.AddOptions());
		}

		public void Configure(IApplicationBuilder app)
		{
			app.Run(async context =>
			{
				if (context.Request.Path == "/shop/data")
				{
					context.Response.ContentType = "application/json";
					await context.Response.WriteAsync("{\"cart\":0,\"markup\":\"<head><body>\"}");
					return;
				}
				context.Response.ContentType = "text/html; charset=utf-8";
				foreach (string piece in kPage)
				{
					await context.Response.WriteAsync(piece);
				}
			});
		}
	}
}
