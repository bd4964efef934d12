// Stand-in for the native CLR profiler (outside this project), an example for the melsabex.MVC
// extension: it does by hand only what the rewritten IL of build/melsabex.MVC/melsabex.MVC.pbd would
// do, and nothing more. All timing, naming, correlating and reporting is the agent's and the extension's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.WebHost;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.EntityFrameworkCore;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler.mvc
{
	/// <summary>
	/// MvcExample.exe [ef] [rounds [listener-port]]: starts the agent as the profiler's first rewritten method
	/// does (the agent reads IntroscopeAgent.profile from the working folder), serves a backend on
	/// http://127.0.0.1:listener-port/ (default 5151; /stock/ok answers 200, /stock/fail 500, each
	/// printing the CorID header it got), then each second (default 30 rounds) serves, each request in a
	/// flow of its own as a web server does:
	/// the MVC action Shop/Index (Mono's System.Web.Mvc, in process), which calls the backend once
	/// through HttpClient and once through HttpWebRequest (that one answers 500); the Web API action
	/// api/stock/get/42; and the async Web API action api/stock/refill/42, which awaits a delay and then
	/// calls the backend through HttpClient on the thread the delay completed on (Mono's System.Web.Http,
	/// through an in-memory HttpServer); and the Web API HTML page api/stock/page/42 through the System.Web
	/// host's async handler (Mono's System.Web.Http.WebHost), whose BeginProcessRequest carries
	/// default.pbd's browser-agent tracers (with introscope.agent.browseragent.enabled=true the page
	/// gets the snippet and the x-apm-ba-response-bt header). With ef, each second only the async Web API
	/// action api/stock/orders/42, which awaits two queries of an Entity Framework Core context (on
	/// SQLite): each MoveNextAsync of the query's enumerator as EFAsync.pbd has it rewritten.
	/// Each probe of melsabex.MVC.pbd is applied where the code reaches the method it names: in the
	/// controller's actions, around the framework's action descriptor (an action selector hands out one
	/// whose ExecuteAsync is rewritten), in the resumed part of the async action's MoveNext, and around
	/// the HttpClient.SendAsync and HttpWebRequest.GetResponse calls.
	/// </summary>
	public static class MvcExample
	{
		// The encodings: ",<tracer class>,<parameters>" for each tracer the directives put on the method.
		private const string kControllerFormatter = "&nameformatter=com.melsabex.introscope.agent.MVC.ControllerNameFormatter";
		private const string kHttpFormatter = "&nameformatter=com.melsabex.introscope.agent.GenericHttpClient.GenericHttpClientNameFormatter";
		internal const string kActionEncoding = ",com.melsabex.introscope.agent.MVC.ControllerFrontendTracer,name={controllertype}|{controllername}|{actionname}" + kControllerFormatter
			+ ",com.melsabex.introscope.agent.MVC.ControllerBlamePointTracer,name={controllertype}|{areaname}|{controllername}|{actionname}" + kControllerFormatter;
		internal const string kExecuteAsyncEncoding = ",com.melsabex.introscope.agent.WebAPI.WebApiCorrelationTracer,name=WebAPI Correlation"
			+ ",com.melsabex.introscope.agent.trace.async.hc2.AsyncTaskFrontendTracer,name=WebAPI|{controllername}|{actionname}&nameformatter=com.melsabex.introscope.agent.WebAPI.WebApiNameFormatter"
			+ ",com.melsabex.introscope.agent.MVC.ControllerFrontendTracer,name=WebAPI|{controllername}|{actionname}" + kControllerFormatter;
		internal const string kMoveNextEncoding = ",com.melsabex.introscope.agent.trace.async.hc2.AsyncCorrelationTracer,name=Async Correlation";
		internal const string kSendAsyncEncoding = ",com.melsabex.introscope.agent.GenericHttpClient.AsyncHttpClientCorrelationTracer,name=HttpClient"
			+ ",com.melsabex.introscope.agent.trace.async.hc2.AsyncTaskBackendTracer,name=HTTP|{host}|{port}&nameformatter=com.melsabex.introscope.agent.GenericHttpClient.GenericAsyncHttpClientNameFormatter";
		internal const string kGetResponseEncoding = ",com.melsabex.introscope.agent.GenericHttpClient.GenericHttpClientCorrelationTracer,name=HttpWebRequest"
			+ ",com.melsabex.introscope.agent.trace.hc2.BackendTracer,name=HTTP|{host}|{port}" + kHttpFormatter
			+ ",com.melsabex.introscope.agent.GenericHttpClient.GenericHttpClientErrorCodeTracer,name=Backends|HTTP|{host}|{port}" + kHttpFormatter
			+ ",com.melsabex.introscope.agent.trace.hc2.MethodThrewErrorReportingTracer,name=Backends|HTTP|{host}|{port}:Errors Per Interval" + kHttpFormatter;
		// default.pbd's browser-agent lines on IHttpAsyncHandler.BeginProcessRequest
		internal const string kBeginProcessRequestEncoding = ",com.melsabex.introscope.agent.trace.asp.hc2.BAInfoTracer,name=Browser Agent"
			+ ",com.melsabex.introscope.agent.trace.asp.hc2.BRTMFilterInjectionTracer,name=Browser Agent"
			+ ",com.melsabex.introscope.agent.trace.asp.hc2.BRTMCorrelationTracer,name=Browser Agent";
		// EFAsync.pbd's line on IAsyncEnumerator`1 MoveNextAsync
		internal const string kMoveNextAsyncEncoding = ",com.melsabex.introscope.agent.tracing.ef.AsyncEntityAccessBlamePointTracer,name=EntityFramework|{context}|{entity}&nameformatter=com.melsabex.introscope.agent.tracing.ef.EntityAccessNameFormatter";

		internal const string kCorIdHeader = "CorID";

		/// <summary>The backend's base URL.</summary>
		internal static string sBackend;

		/// <summary>The application's client of the backend.</summary>
		internal static readonly HttpClient sClient = new HttpClient();

		public static int Main(string[] args)
		{
			bool ef = args.Length > 0 && args[0] == "ef";
			if (ef)
			{
				args = args.Skip(1).ToArray();
			}
			int rounds = args.Length > 0 ? int.Parse(args[0]) : 30;
			int port = args.Length > 1 ? int.Parse(args[1]) : 5151;
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(MvcExample).FullName);

			sBackend = "http://127.0.0.1:" + port + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(sBackend);
			listener.Start();
			new Thread(() => serveBackend(listener)) { IsBackground = true }.Start();
			Console.WriteLine("backend on " + sBackend);

			HttpConfiguration configuration = new HttpConfiguration();
			configure(configuration);
			// the System.Web host's configuration, for the page served through its handler
			configure(GlobalConfiguration.Configuration);
			HttpClient browser = new HttpClient(new HttpServer(configuration));

			if (ef)
			{
				ShopContext.fill();
			}
			for (int i = 0; ef && i < rounds; i++)
			{
				Console.WriteLine("round " + i + ": WebAPI stock/orders: " + Task.Run(() => call(browser, "http://127.0.0.1/api/stock/orders/42")).Result);
				Thread.Sleep(1000);
			}
			for (int i = 0; !ef && i < rounds; i++)
			{
				// each request in a flow of its own, as a web server runs it
				Console.WriteLine("round " + i + ": MVC Shop/Index: " + Task.Run(() => serveMvc("Shop", "Index")).Result);
				Console.WriteLine("round " + i + ": WebAPI stock/get: " + Task.Run(() => call(browser, "http://127.0.0.1/api/stock/get/42")).Result);
				Console.WriteLine("round " + i + ": WebAPI stock/refill: " + Task.Run(() => call(browser, "http://127.0.0.1/api/stock/refill/42")).Result);
				Console.WriteLine("round " + i + ": WebAPI stock/page: " + Task.Run(() => serveWebApiPage("stock", "page", "42")).Result);
				Thread.Sleep(1000);
			}
			listener.Stop();
			return 0;
		}

		/// <summary>The application's Web API configuration: its route, its controllers, the probed action selector.</summary>
		private static void configure(HttpConfiguration configuration)
		{
			configuration.Routes.MapHttpRoute("api", "api/{controller}/{action}/{id}");
			configuration.Services.Replace(typeof(IHttpActionSelector), new ProbedActionSelector());
			// the application's controllers are in this assembly (the framework would look through every
			// loaded one, the agent's extensions too, whose ASP.NET Core references do not load here)
			configuration.Services.Replace(typeof(System.Web.Http.Dispatcher.IAssembliesResolver), new ApplicationAssemblies());
		}

		/// <summary>
		/// One Web API request as the System.Web host runs it: the route's HttpControllerHandler, whose
		/// System.Web.IHttpAsyncHandler.BeginProcessRequest is rewritten (TraceOneMethodWithParametersOfClass),
		/// the HttpContext its first argument. Gives the page and its x-apm-ba-response-bt header.
		/// </summary>
		private static string serveWebApiPage(string controller, string action, string id)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/", Directory.GetCurrentDirectory(), "api/" + controller + "/" + action + "/" + id, "", output));
			RouteData route = new RouteData(RouteTable.Routes["api"], new StopRoutingHandler());
			route.Values["controller"] = controller;
			route.Values["action"] = action;
			route.Values["id"] = id;
			IHttpAsyncHandler handler = new HttpControllerHandler(route);
			IParameterizedMethodTracer tracer = start(typeof(HttpControllerHandler), "System.Web.IHttpAsyncHandler.BeginProcessRequest",
				"[mscorlib]System.IAsyncResult([System.Web]System.Web.HttpContext,[mscorlib]System.AsyncCallback,[mscorlib]System.Object)",
				handler, kBeginProcessRequestEncoding, typeof(IHttpAsyncHandler).GetMethod("BeginProcessRequest"), context, null, null);
			IAsyncResult pending = traced(tracer, () => handler.BeginProcessRequest(context, null, null));
			pending.AsyncWaitHandle.WaitOne();
			handler.EndProcessRequest(pending);
			string header = context.Response.Headers["x-apm-ba-response-bt"];
			context.Response.Flush();
			return output.ToString().Trim() + "; x-apm-ba-response-bt: " + (header ?? "none");
		}

		/// <summary>One Web API request: the answer's status and body.</summary>
		private static string call(HttpClient browser, string url)
		{
			HttpResponseMessage response = browser.GetAsync(url).Result;
			return (int) response.StatusCode + " " + response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>The backend: each request's path and CorID header are printed; /stock/fail answers 500.</summary>
		private static void serveBackend(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string corId = context.Request.Headers[kCorIdHeader];
				Console.WriteLine("  backend: " + context.Request.Url.PathAndQuery + " CorID " + (corId == null ? "none" : corId.Split(',')[0]));
				bool fail = context.Request.Url.AbsolutePath.EndsWith("/fail");
				context.Response.StatusCode = fail ? 500 : 200;
				byte[] body = System.Text.Encoding.UTF8.GetBytes(fail ? "out of stock" : "ok");
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		/// <summary>One MVC request, as the MVC handler runs it: route data, request context, the controller's Execute.</summary>
		private static string serveMvc(string controller, string action)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/shop", Directory.GetCurrentDirectory(), controller + "/" + action, "", output));
			RouteData route = new RouteData();
			route.Values["controller"] = controller;
			route.Values["action"] = action;
			ShopController shop = new ShopController();
			// the in-process request has no hosting environment to validate against
			shop.ValidateRequest = false;
			((System.Web.Mvc.IController) shop).Execute(new RequestContext(new HttpContextWrapper(context), route));
			context.Response.Flush();
			return output.ToString().Trim();
		}

		/// <summary>The correlation id of the transaction running on this thread.</summary>
		internal static string currentCorrelation()
		{
			return ComponentTracer.staticGetCrossProcessDataCache().getCorrelationID();
		}

		/// <summary>
		/// Loads the tracers of a probe with parameters: the called method and the arguments are set,
		/// then it starts (as the rewritten IL of a ...WithParameters... directive does).
		/// </summary>
		internal static IParameterizedMethodTracer start(Type type, string method, string descriptor, object self, string encoding, MethodBase called, params object[] arguments)
		{
			string className = type.FullName;
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
			tracer.IMethodTracer_setCalledMethod(called);
			for (int i = 0; i < arguments.Length; i++)
			{
				tracer.IParameterizedMethodTracer_setParameter(i, arguments[i]);
			}
			tracer.IMethodTracer_startTrace();
			return tracer;
		}

		/// <summary>The original body between a started probe and its finish, with its result or exception.</summary>
		internal static T traced<T>(IParameterizedMethodTracer tracer, Func<T> body)
		{
			try
			{
				T result = body();
				tracer.IParameterizedMethodTracer_setReturnValue((object) result);
				return result;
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

		/// <summary>The query's rows, enumerated as ToListAsync does, each MoveNextAsync as rewritten (TraceOneMethodWithParametersIfInherits).</summary>
		internal static async Task<List<T>> query<T>(IQueryable<T> query)
		{
			List<T> rows = new List<T>();
			IAsyncEnumerator<T> enumerator = query.AsAsyncEnumerable().GetAsyncEnumerator();
			try
			{
				while (await moveNextAsync(enumerator))
				{
					rows.Add(enumerator.Current);
				}
			}
			finally
			{
				await enumerator.DisposeAsync();
			}
			return rows;
		}

		/// <summary>The enumerator's MoveNextAsync in its probe: the enumerator is the traced object, the ValueTask its result.</summary>
		private static ValueTask<bool> moveNextAsync<T>(IAsyncEnumerator<T> enumerator)
		{
			// the probe builder names the open class (EF's QueryingEnumerable`1+AsyncEnumerator) and the open return type
			Type type = enumerator.GetType();
			IParameterizedMethodTracer tracer = start(type.GetGenericTypeDefinition(), "MoveNextAsync", "[System.Threading.Tasks.Extensions]System.Threading.Tasks.ValueTask`1()",
				enumerator, kMoveNextAsyncEncoding, type.GetMethod("MoveNextAsync"));
			return traced(tracer, () => enumerator.MoveNextAsync());
		}

		/// <summary>
		/// HttpClient.SendAsync as rewritten (TraceOneMethodWithParametersOfClass): the client is the
		/// traced object, the request message its first argument, the returned task its result. Gives
		/// the CorID header the request was sent with.
		/// </summary>
		internal static string send(string path)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, sBackend + path);
			MethodInfo sendAsync = typeof(HttpClient).GetMethod("SendAsync", new Type[] { typeof(HttpRequestMessage) });
			IParameterizedMethodTracer tracer = start(typeof(HttpClient), "SendAsync",
				"[mscorlib]System.Threading.Tasks.Task`1<[System.Net.Http]System.Net.Http.HttpResponseMessage>([System.Net.Http]System.Net.Http.HttpRequestMessage)", sClient, kSendAsyncEncoding, sendAsync, request);
			HttpResponseMessage response = traced(tracer, () => sClient.SendAsync(request)).Result;
			IEnumerable<string> sent;
			string corId = request.Headers.TryGetValues(kCorIdHeader, out sent) ? new List<string>(sent)[0].Split(',')[0] : "none";
			return (int) response.StatusCode + ", CorID " + corId;
		}

		/// <summary>HttpWebRequest.GetResponse as rewritten (TraceOneMethodOfClass): the request is the traced object.</summary>
		internal static string getResponse(string path)
		{
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(sBackend + path);
			string className = typeof(HttpWebRequest).FullName;
			string descriptor = "[System]System.Net.WebResponse()";
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(className, "GetResponse", descriptor, kGetResponseEncoding), className, "GetResponse", descriptor, request, kGetResponseEncoding);
			try
			{
				using (WebResponse response = request.GetResponse())
				{
					tracer.IMethodTracer_setReturnValue(response);
					return (int) ((HttpWebResponse) response).StatusCode + ", CorID " + request.Headers[kCorIdHeader].Split(',')[0];
				}
			}
			catch (WebException e)
			{
				tracer.IMethodTracer_setThrownException(e);
				HttpWebResponse answer = e.Response as HttpWebResponse;
				return (answer == null ? e.Status.ToString() : ((int) answer.StatusCode).ToString()) + ", CorID " + request.Headers[kCorIdHeader].Split(',')[0];
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}
	}

	/// <summary>The application's MVC controller; its action as rewritten (TraceComplexMethodsWithParametersIfFlagged).</summary>
	public class ShopController : Controller
	{
		public ActionResult Index()
		{
			Func<ActionResult> body = () =>
			{
				// the original body
				string corId = MvcExample.currentCorrelation();
				return (ActionResult) Content("request CorID " + corId + "; HttpClient /stock/ok: " + MvcExample.send("stock/ok")
					+ "; HttpWebRequest /stock/fail: " + MvcExample.getResponse("stock/fail"));
			};
			// A copy the probe builder wrote (it carries the agent's marker) calls the agent itself.
			if (typeof(ShopController).IsDefined(typeof(com.melsabex.introscope.agent.runtime.dotnet.MelsabexAttribute), false))
			{
				return body();
			}
			IParameterizedMethodTracer tracer = MvcExample.start(typeof(ShopController), "Index",
				"[System.Web.Mvc]System.Web.Mvc.ActionResult()", this, MvcExample.kActionEncoding, MethodBase.GetCurrentMethod());
			return MvcExample.traced(tracer, body);
		}
	}

	/// <summary>The application's Web API controller (its actions are traced through the action descriptor).</summary>
	public class StockController : ApiController
	{
		[System.Web.Http.HttpGet]
		public HttpResponseMessage Page(int id)
		{
			HttpResponseMessage page = new HttpResponseMessage();
			page.Content = new StringContent("<html><head><title>Stock</title></head><body>item " + id + "</body></html>", System.Text.Encoding.UTF8, "text/html");
			return page;
		}

		[System.Web.Http.HttpGet]
		public string Get(int id)
		{
			return "item " + id + " in stock (request CorID " + MvcExample.currentCorrelation() + ")";
		}

		[System.Web.Http.HttpGet]
		public async Task<string> Orders(int id)
		{
			using (ShopContext shop = new ShopContext())
			{
				// opened here, so EF leaves it open after each query and the context's Dispose closes it: under
				// Mono, EF Core 3.1's async close (DbConnectionExtensions) fails, its ValueTask (package
				// System.Threading.Tasks.Extensions) not Mono's (mscorlib)
				shop.Database.OpenConnection();
				List<Order> orders = await MvcExample.query(shop.Orders.Where(order => order.CustomerId == id));
				List<Customer> customers = await MvcExample.query(shop.Customers.Where(customer => customer.Id == id));
				return "customer " + id + " (" + customers[0].Name + "): " + orders.Count + " orders";
			}
		}

		[System.Web.Http.HttpGet]
		public async Task<string> Refill(int id)
		{
			string requestCorId = MvcExample.currentCorrelation();
			int requestThread = Thread.CurrentThread.ManagedThreadId;
			await Task.Delay(300).ConfigureAwait(false);
			// the state machine's MoveNext as rewritten (TraceOneMethodIfInherits IAsyncStateMachine): its
			// resumed part runs in the probe, on the thread the delay completed on
			Type stateMachine = typeof(StockController).GetMethod("Refill").GetCustomAttribute<AsyncStateMachineAttribute>().StateMachineType;
			string className = stateMachine.FullName;
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(className, "MoveNext", "[mscorlib]System.Void()", MvcExample.kMoveNextEncoding),
				className, "MoveNext", "[mscorlib]System.Void()", null, MvcExample.kMoveNextEncoding);
			try
			{
				return "refilled " + id + " (request thread " + requestThread + ", CorID " + requestCorId + "; after the await thread "
					+ Thread.CurrentThread.ManagedThreadId + ", HttpClient /stock/ok: " + MvcExample.send("stock/ok?refill=" + id) + ")";
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}
	}

	/// <summary>The application's Entity Framework Core context, on SQLite (a database file in the temp folder).</summary>
	public class ShopContext : DbContext
	{
		public DbSet<Order> Orders { get; set; }

		public DbSet<Customer> Customers { get; set; }

		protected override void OnConfiguring(DbContextOptionsBuilder options)
		{
			options.UseSqlite("Data Source=" + Path.Combine(Path.GetTempPath(), "MvcExample-shop.db"));
		}

		/// <summary>The shop, made anew: customer 42 and its three orders.</summary>
		internal static void fill()
		{
			using (ShopContext shop = new ShopContext())
			{
				shop.Database.EnsureDeleted();
				shop.Database.EnsureCreated();
				shop.Customers.Add(new Customer { Id = 42, Name = "Ada" });
				for (int i = 1; i <= 3; i++)
				{
					shop.Orders.Add(new Order { Id = i, CustomerId = 42, Item = "item " + i });
				}
				shop.SaveChanges();
			}
		}
	}

	public class Customer
	{
		public int Id { get; set; }

		public string Name { get; set; }
	}

	public class Order
	{
		public int Id { get; set; }

		public int CustomerId { get; set; }

		public string Item { get; set; }
	}

	/// <summary>The assemblies the Web API looks for controllers in: the application's.</summary>
	public class ApplicationAssemblies : System.Web.Http.Dispatcher.IAssembliesResolver
	{
		public ICollection<Assembly> GetAssemblies()
		{
			return new Assembly[] { typeof(StockController).Assembly };
		}
	}

	/// <summary>The framework's action selector, handing out action descriptors whose ExecuteAsync is rewritten.</summary>
	public class ProbedActionSelector : ApiControllerActionSelector
	{
		public override HttpActionDescriptor SelectAction(HttpControllerContext controllerContext)
		{
			ReflectedHttpActionDescriptor selected = (ReflectedHttpActionDescriptor) base.SelectAction(controllerContext);
			return new ProbedActionDescriptor(selected.ControllerDescriptor, selected.MethodInfo);
		}
	}

	/// <summary>
	/// ReflectedHttpActionDescriptor with its ExecuteAsync as rewritten (TraceOneMethodWithParametersOfClass):
	/// the descriptor is the traced object, the controller context its first argument, the task its result.
	/// </summary>
	public class ProbedActionDescriptor : ReflectedHttpActionDescriptor
	{
		public ProbedActionDescriptor(HttpControllerDescriptor controllerDescriptor, MethodInfo methodInfo) : base(controllerDescriptor, methodInfo)
		{
		}

		public override Task<object> ExecuteAsync(HttpControllerContext controllerContext, IDictionary<string, object> arguments)
		{
			MethodInfo executeAsync = typeof(ReflectedHttpActionDescriptor).GetMethod("ExecuteAsync");
			IParameterizedMethodTracer tracer = MvcExample.start(typeof(ReflectedHttpActionDescriptor), "ExecuteAsync",
				"[mscorlib]System.Threading.Tasks.Task`1<[mscorlib]System.Object>([System.Web.Http]System.Web.Http.Controllers.HttpControllerContext,[mscorlib]System.Collections.Generic.IDictionary`2<[mscorlib]System.String,[mscorlib]System.Object>)",
				this, MvcExample.kExecuteAsyncEncoding, executeAsync, controllerContext, arguments);
			return MvcExample.traced(tracer, () => base.ExecuteAsync(controllerContext, arguments));
		}
	}
}
