using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.MVC;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.trace.async.hc2;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.introscope.agent.trace.facade;
using com.melsabex.introscope.agent.tracer.aspnetcore;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.install;
using com.melsabex.util.properties;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using System.Web.Http.Controllers;
using Xunit;
using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;

namespace MVC.Tests
{
	/// <summary>An ASP.NET Core controller whose action returns an action result (an MVC action).</summary>
	public class OrdersController : ControllerBase
	{
		public IActionResult List()
		{
			return null;
		}
	}

	public class MVCTests
	{
		/// <summary>
		/// The controller name formatter fills the controller kind, area, controller, action and
		/// host of a real ASP.NET Core controller call, and turns characters illegal in a metric
		/// name into '_'.
		/// </summary>
		[Fact]
		public async Task ControllerNameFormatterFillsTheRouteOfTheCall()
		{
			IAgent agent = AgentProcess.start();
			OrdersController controller = new OrdersController();
			DefaultHttpContext http = new DefaultHttpContext();
			http.Request.Scheme = "http";
			http.Request.Host = new HostString("127.0.0.1", 5000);
			http.Request.Path = "/shop/orders/list";
			RouteData route = new RouteData();
			route.Values["controller"] = "Orders";
			route.Values["action"] = "List";
			route.DataTokens["area"] = "Sh:op";
			ControllerActionDescriptor action = new ControllerActionDescriptor();
			action.MethodInfo = typeof(OrdersController).GetMethod("List");
			action.ActionName = "List";
			controller.ControllerContext = new ControllerContext { HttpContext = http, RouteData = route, ActionDescriptor = action };

			string name = null;
			// A flow of its own, as a request has: the controller kind is kept for the rest of it.
			await Task.Run(() => name = new ControllerNameFormatter(agent).INameFormatter_format("{controllertype}|{areaname}|{controllername}|{actionname}|{hostname}", new InvocationData(agent, null, controller, false)));

			Assert.Equal("MVC|Sh_op|Orders|List|127.0.0.1", name);
		}

		/// <summary>
		/// The core reaches the request wrapper of this extension by the extension's name, as the
		/// ASP parameter loader does: the agent loaded melsabex.MVC.ext.dll from its ext folder, and
		/// the wrapper reads the ASP.NET Core request it is given.
		/// </summary>
		[Fact]
		public void CoreFindsTheHttpContextWrapperByExtensionName()
		{
			IAgent agent = AgentProcess.start();
			DefaultHttpContext http = new DefaultHttpContext();
			http.Request.Path = "/shop/orders";
			IHttpContextWrapper wrapper = agent.IAgent_getExtensionAdministrator().CreateExtensionInstance<IHttpContextWrapper>(
				"melsabex.MVC", "com.melsabex.introscope.agent.MVC.HttpContextWrapper", new object[] { agent, http });

			Assert.NotNull(wrapper);
			Assert.Equal("/shop/orders", wrapper.Request.Path);
		}

		/// <summary>
		/// The correlation id kept for a request reaches the fragments that run after its awaits,
		/// on other threads, while a request running beside it keeps its own.
		/// </summary>
		[Fact]
		public async Task AsyncFragmentsKeepTheirRequestsCorrelation()
		{
			Func<string, Task<string[]>> request = async id =>
			{
				AsyncTaskMethodTracerHelper.UpdateCorrelationIdInAsyncLocal(id);
				await Task.Delay(20).ConfigureAwait(false);
				string afterAwait = AsyncTaskMethodTracerHelper.GetCorrelationIdFromAsyncLocal();
				string inTask = await Task.Run(() => AsyncTaskMethodTracerHelper.GetCorrelationIdFromAsyncLocal());
				return new string[] { afterAwait, inTask };
			};
			Task<string[]> first = Task.Run(() => request("cor-1"));
			Task<string[]> second = Task.Run(() => request("cor-2"));
			await Task.WhenAll(first, second);

			Assert.Equal(new string[] { "cor-1", "cor-1" }, first.Result);
			Assert.Equal(new string[] { "cor-2", "cor-2" }, second.Result);
		}

		/// <summary>
		/// A Web API request takes up the correlation of the CorID header it was sent with, also
		/// when the caller sent the header name in lower case, as HTTP/2 clients do: the action
		/// descriptor's WebApiCorrelationTracer continues the caller's correlation on its own thread.
		/// </summary>
		[Fact]
		public void WebApiRequestTakesUpTheCorrelationOfALowerCaseHeader()
		{
			AgentProcess.start();
			string sent = Task.Run(() =>
			{
				string header = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
				new CorrelationId().decrementCorrelationCount();
				return header;
			}).Result;

			string taken = null;
			Exception failure = null;
			Thread server = new Thread(() =>
			{
				try
				{
					HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:5000/api/stock/get/42");
					request.Headers.Add("corid", sent);
					HttpControllerContext context = new HttpControllerContext { Request = request };
					IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(9201, "System.Web.Http.Controllers.ReflectedHttpActionDescriptor", "ExecuteAsync",
						"[mscorlib]System.Threading.Tasks.Task`1<[mscorlib]System.Object>([System.Web.Http]System.Web.Http.Controllers.HttpControllerContext)", null,
						",com.melsabex.introscope.agent.WebAPI.WebApiCorrelationTracer,name=WebAPI Correlation");
					tracer.IParameterizedMethodTracer_setParameter(0, (object) context);
					tracer.IMethodTracer_startTrace();
					taken = ComponentTracer.staticGetCrossProcessDataCache().getCorrelationID();
					tracer.IMethodTracer_finishTrace();
				}
				catch (Exception e)
				{
					failure = e;
				}
			});
			server.Start();
			server.Join();

			Assert.Null(failure);
			Assert.Equal(sent.Split(',')[0], taken);
		}

		/// <summary>
		/// The ASP.NET Core frontend tracer, on the common tracer path, lets a call whose first
		/// argument is no HttpContext run on, as its own ITracer path does.
		/// </summary>
		[Fact]
		public void AspNetCoreFrontendTracerLetsACallWithoutHttpContextRun()
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, "Apps|Core");
			AspNetCoreHttpFrontendTracer tracer = new AspNetCoreHttpFrontendTracer(AgentProcess.start(), parameters, new ProbeIdentification("Shop.Startup", "Invoke", "", "Shop.Startup"), null);
			NullArgumentsCall call = new NullArgumentsCall();
			tracer.ICommonTracer_startTrace(call, call);
		}
	}

	/// <summary>A traced call whose arguments are all null, and a trace message that keeps nothing.</summary>
	internal sealed class NullArgumentsCall : ICallData, ITraceMessage
	{
		public object InvocationObject { get { return null; } }
		public object GetParam(int index) { return null; }
		public object Result { get { return null; } }
		public Exception Thrown { get { return null; } }
		public void SetParam(string key, object value) { }
		public void SetFacade(IFrameworkFacade facade) { }
	}

	/// <summary>
	/// The agent of this process, started once by the shim, with the test output folder as its
	/// extensions folder (melsabex.MVC.ext.dll is there).
	/// </summary>
	internal static class AgentProcess
	{
		private static readonly object sLock = new object();
		private static IAgent sAgent;

		public static IAgent start()
		{
			lock (sLock)
			{
				if (sAgent == null)
				{
					string home = Path.Combine(Path.GetTempPath(), "mvc-tests-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(home);
					string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
					File.WriteAllText(profile,
						"introscope.agent.agentName=MVCTests\n" +
						"introscope.agent.decorator.userid.cookie.name=uid\n" +
						"introscope.agent.ext.directory=" + Path.GetDirectoryName(typeof(AgentProcess).Assembly.Location) + "\n");
					SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
					AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("MVCTests");
					sAgent = AgentShim.getAgent();
					Assert.NotNull(sAgent);
				}
				return sAgent;
			}
		}
	}
}
