// Stand-in for the native CLR profiler (outside this project), an example for the LeakHunter, HTTP header
// decorator, correlation and map tracing extensions: it does by hand only what the IL rewritten after their
// .pbd files (LeakHunter.pbd, HttpHeaderDecorator.pbd, Correlation.pbd, MapTracing.pbd, with default.pbd's
// tracers on the same methods) does, and nothing more. All measuring, naming and reporting is the agent's and its extensions'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler.extensions
{
	/// <summary>
	/// ExtensionsExample.exe leak|decorator|correlation|map [rounds]: starts the agent as the profiler's first
	/// rewritten method does (the agent reads IntroscopeAgent.profile from the working folder, or the one
	/// the environment variable com.melsabex.introscope.agentProfile names), then runs one case:
	/// leak: for the given seconds (default 25) an order book keeps adding to the list held in its field,
	/// while a cart's list stays at 3 or 4 entries; each creation and field assignment is handed to the
	/// LeakHunter noticers. decorator: the given number (default 3) of ASP.NET requests through Mono's
	/// System.Web, printing the response headers sent. correlation: the given number (default 2) of
	/// ASP.NET requests whose handler calls a local HttpListener with HttpWebRequest; the listener serves
	/// the call as an ASP.NET request of its own. map: after 16 seconds (the agent's first timeslices), the given
	/// number (default 10) of ASP.NET requests whose handler MapTracing.pbd's MapEnablingTracer also traces.
	/// </summary>
	public static class ExtensionsExample
	{
		// The encodings: ",<tracer class>,<parameters>" for each tracer the directives put on the method.
		private const string kHandlerEncoding = ",com.melsabex.introscope.agent.trace.asp.PageInfoTracer,name=ASP.NET"
			+ ",com.melsabex.introscope.agent.errors.HTTPErrorCodeReporter,name=ASP.NET:Errors Per Interval";
		private const string kDecoratorEncoding = kHandlerEncoding
			+ ",com.melsabex.introscope.agent.servletheaderdecorator.HTTPHeaderDecorator,name=HTTPHeaderDecorator";
		private const string kServerCorrelationEncoding = kHandlerEncoding
			+ ",com.melsabex.introscope.agent.extensions.webservices.trace.DotnetHttpServerCorrelationTracer,name=Correlation";
		private const string kMapEncoding = kHandlerEncoding
			+ ",com.melsabex.introscope.agent.extensions.trace.MapEnablingTracer,name=ASP.NET|{classname}&nodetype=1";
		private const string kGetResponseEncoding = ",com.melsabex.introscope.agent.trace.BackendTracer,name={classname}"
			+ ",com.melsabex.introscope.agent.errors.MethodThrewErrorReportingTracer,name=Backends|{classname}:Errors Per Interval"
			+ ",com.melsabex.introscope.agent.extensions.webservices.trace.DotnetHttpClientCorrelationTracer,name=Correlation";

		// NoticeObjectCreationIfFlagged / NoticeFieldAssignmentIfFlagged: the noticing classes and event types
		private const string kCreationNoticer = "com.melsabex.introscope.agent.leakhunter.ObjectCreationEventNoticer";
		private const string kFieldNoticer = "com.melsabex.introscope.agent.leakhunter.FieldAssignmentEventNoticer";
		private const string kObjectCreated = "Object_Created";
		private const string kInstanceFieldAssignment = "Instance_Field_Assignment";

		internal const string kVoid = "[mscorlib]System.Void";
		private const string kProcessRequest = kVoid + "([System.Web]System.Web.HttpContext)";

		internal static int sHttpPort;

		public static int Main(string[] args)
		{
			string example = args.Length > 0 ? args[0] : "";
			if (example != "leak" && example != "decorator" && example != "correlation" && example != "map")
			{
				Console.WriteLine("usage: ExtensionsExample.exe leak|decorator|correlation|map [rounds]");
				return 1;
			}
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(ExtensionsExample).FullName);
			if (example == "leak")
			{
				leak(args.Length > 1 ? int.Parse(args[1]) : 25);
			}
			else if (example == "decorator")
			{
				decorator(args.Length > 1 ? int.Parse(args[1]) : 3);
			}
			else if (example == "map")
			{
				map(args.Length > 1 ? int.Parse(args[1]) : 10);
			}
			else
			{
				correlation(args.Length > 1 ? int.Parse(args[1]) : 2);
			}
			return 0;
		}

		/// <summary>One round a second: the order book grows by half, the cart swaps one item.</summary>
		private static void leak(int seconds)
		{
			Shop.OrderBook book = new Shop.OrderBook();
			Shop.Cart cart = new Shop.Cart();
			for (int i = 0; i < seconds; i++)
			{
				book.take(book.getSize() / 2 + 1);
				cart.swap(i);
				Console.WriteLine("second " + i + ": Shop.OrderBook.fOrders " + book.getSize() + " entries, Shop.Cart.fItems " + cart.getSize() + " entries");
				Thread.Sleep(1000);
			}
			GC.KeepAlive(book);
			GC.KeepAlive(cart);
		}

		/// <summary>A newobj whose result the rewritten method hands to the creation noticer.</summary>
		internal static void noticeCreation(object created, Type probeClass, string probeMethod, string probeDescriptor)
		{
			AgentShim.ProbeBuilderEntryPoint_noticeEvent(created, probeClass.FullName, probeMethod, probeDescriptor, kCreationNoticer, kObjectCreated, "", "");
		}

		/// <summary>A stfld whose value the rewritten method hands to the field noticer, with the field and its class.</summary>
		internal static void noticeFieldAssignment(object assigned, Type probeClass, string probeMethod, string probeDescriptor, string field)
		{
			AgentShim.ProbeBuilderEntryPoint_noticeEvent(assigned, probeClass.FullName, probeMethod, probeDescriptor, kFieldNoticer, kInstanceFieldAssignment, field, probeClass.FullName);
		}

		/// <summary>ASP.NET requests whose handler the decorator (and default.pbd's tracers) trace.</summary>
		private static void decorator(int rounds)
		{
			for (int i = 0; i < rounds; i++)
			{
				HeaderWorkerRequest request = new HeaderWorkerRequest("/shop", "hello.aspx", "round=" + i, new string[0][]);
				HttpContext context = new HttpContext(request);
				serve(context, new Shop.PageHandler(), kDecoratorEncoding);
				Console.WriteLine("request " + i + " /shop/hello.aspx: " + context.Response.StatusCode + " " + request.getOutput());
				foreach (string header in request.getSentHeaders())
				{
					Console.WriteLine("  " + header);
				}
				Thread.Sleep(1000);
			}
		}

		/// <summary>ASP.NET requests whose handler the map enabling tracer (and default.pbd's tracers) trace.</summary>
		private static void map(int rounds)
		{
			// an edge is sent once per process: the first request waits for the agent's first timeslices
			Thread.Sleep(16000);
			for (int i = 0; i < rounds; i++)
			{
				HeaderWorkerRequest request = new HeaderWorkerRequest("/shop", "hello.aspx", "round=" + i, new string[0][]);
				serve(new HttpContext(request), new Shop.PageHandler(), kMapEncoding);
				Console.WriteLine("request " + i + " /shop/hello.aspx: " + request.getOutput());
				Thread.Sleep(1000);
			}
		}

		/// <summary>ASP.NET requests whose handler asks the local listener, which serves each call as an ASP.NET request.</summary>
		private static void correlation(int rounds)
		{
			HttpListener listener = startHttpListener();
			for (int i = 0; i < rounds; i++)
			{
				HeaderWorkerRequest request = new HeaderWorkerRequest("/front", "order.aspx", "round=" + i, new string[0][]);
				HttpContext context = new HttpContext(request);
				serve(context, new Shop.OrderHandler(), kServerCorrelationEncoding);
				Console.WriteLine("request " + i + " /front/order.aspx: " + context.Response.StatusCode + " " + request.getOutput());
				Thread.Sleep(1000);
			}
			listener.Stop();
		}

		/// <summary>
		/// A handler's ProcessRequest, as rewritten: load the tracers with the arguments, start, the
		/// original body, the exception, finish; then the end of the request, as the host ends it.
		/// </summary>
		private static void serve(HttpContext context, IHttpHandler handler, string encoding)
		{
			IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(handler.GetType().FullName, "ProcessRequest", kProcessRequest, encoding),
				handler.GetType().FullName, "ProcessRequest", kProcessRequest, handler, encoding);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) context);
			tracer.IMethodTracer_startTrace();
			if (encoding == kServerCorrelationEncoding)
			{
				// not the profiler's: the agent's correlation for this thread's transaction, shown
				Console.WriteLine("  " + context.Request.Path + ": transaction correlation " + currentCorrelation());
			}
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
		}

		/// <summary>A call of HttpWebRequest.GetResponse, as rewritten (the tracers start as they load).</summary>
		internal static HttpWebResponse getResponse(HttpWebRequest request)
		{
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(typeof(HttpWebRequest).FullName, "GetResponse", "[System]System.Net.WebResponse()", kGetResponseEncoding),
				typeof(HttpWebRequest).FullName, "GetResponse", "[System]System.Net.WebResponse()", request, kGetResponseEncoding);
			Console.WriteLine("  client: request carries CorID " + request.Headers.Get("CorID") + "; transaction correlation " + currentCorrelation());
			try
			{
				HttpWebResponse response = (HttpWebResponse) request.GetResponse();
				tracer.IMethodTracer_setReturnValue(response);
				return response;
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

		/// <summary>The correlation the agent keeps for this thread's transaction (read only to show it).</summary>
		private static string currentCorrelation()
		{
			return CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache().getCorrelationID();
		}

		/// <summary>
		/// The local HTTP server (not traced itself): each call is handed, with its headers, to an ASP.NET
		/// handler through Mono's System.Web, as a web server hands it; the handler's output is the answer.
		/// </summary>
		private static HttpListener startHttpListener()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			sHttpPort = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + sHttpPort + "/");
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext call;
					try { call = listener.GetContext(); } catch (Exception) { return; }
					List<string[]> headers = new List<string[]>();
					foreach (string name in call.Request.Headers.AllKeys)
					{
						headers.Add(new string[] { name, call.Request.Headers[name] });
					}
					Console.WriteLine("  listener: " + call.Request.Url.AbsolutePath + " arrives with CorID " + call.Request.Headers["CorID"]);
					HeaderWorkerRequest request = new HeaderWorkerRequest("/stock", Path.GetFileName(call.Request.Url.AbsolutePath), "", headers.ToArray());
					serve(new HttpContext(request), new Shop.StockHandler(), kServerCorrelationEncoding);
					byte[] body = Encoding.ASCII.GetBytes(request.getOutput());
					call.Response.OutputStream.Write(body, 0, body.Length);
					call.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

	}

	/// <summary>A request of ASP.NET's own worker-request kind, with the request headers given; it keeps the response headers it sends.</summary>
	internal sealed class HeaderWorkerRequest : SimpleWorkerRequest
	{
		private readonly string[][] fHeaders;
		private readonly StringWriter fOutput;
		private readonly List<string> fSentHeaders = new List<string>();

		public HeaderWorkerRequest(string application, string page, string query, string[][] headers)
			: this(application, page, query, headers, new StringWriter())
		{
		}

		private HeaderWorkerRequest(string application, string page, string query, string[][] headers, StringWriter output)
			: base(application, Directory.GetCurrentDirectory(), page, query, output)
		{
			fHeaders = headers;
			fOutput = output;
		}

		public string getOutput()
		{
			return fOutput.ToString().Trim();
		}

		public List<string> getSentHeaders()
		{
			return fSentHeaders;
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			return fHeaders;
		}

		public override string GetUnknownRequestHeader(string name)
		{
			foreach (string[] header in fHeaders)
			{
				if (string.Equals(header[0], name, StringComparison.OrdinalIgnoreCase))
				{
					return header[1];
				}
			}
			return null;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			fSentHeaders.Add(GetKnownResponseHeaderName(index) + ": " + value);
			base.SendKnownResponseHeader(index, value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			fSentHeaders.Add(name + ": " + value);
			base.SendUnknownResponseHeader(name, value);
		}
	}
}

// The application's own classes (outside the namespaces LeakHunter.pbd skips).
namespace Shop
{
	using com.melsabex.stubs.profiler.extensions;

	/// <summary>Keeps every order it takes, in a list held in a field.</summary>
	public sealed class OrderBook
	{
		private List<string> fOrders;

		public OrderBook()
		{
			// NoticeObjectCreationIfFlagged, NoticeFieldAssignmentIfFlagged: newobj and stfld, each reported
			List<string> orders = new List<string>();
			ExtensionsExample.noticeCreation(orders, typeof(OrderBook), ".ctor", ExtensionsExample.kVoid + "()");
			fOrders = orders;
			ExtensionsExample.noticeFieldAssignment(orders, typeof(OrderBook), ".ctor", ExtensionsExample.kVoid + "()", "fOrders");
		}

		public void take(int count)
		{
			for (int i = 0; i < count; i++)
			{
				fOrders.Add("order " + fOrders.Count);
			}
		}

		public int getSize()
		{
			return fOrders.Count;
		}
	}

	/// <summary>Holds the few items of a cart, in a list held in a field.</summary>
	public sealed class Cart
	{
		private List<string> fItems;

		public Cart()
		{
			List<string> items = new List<string>();
			ExtensionsExample.noticeCreation(items, typeof(Cart), ".ctor", ExtensionsExample.kVoid + "()");
			fItems = items;
			ExtensionsExample.noticeFieldAssignment(items, typeof(Cart), ".ctor", ExtensionsExample.kVoid + "()", "fItems");
			fItems.Add("book");
			fItems.Add("pen");
			fItems.Add("lamp");
		}

		/// <summary>Adds an item on even rounds and takes it out again on odd ones.</summary>
		public void swap(int round)
		{
			if (round % 2 == 0)
			{
				fItems.Add("item " + round);
			}
			else
			{
				fItems.RemoveAt(fItems.Count - 1);
			}
		}

		public int getSize()
		{
			return fItems.Count;
		}
	}

	/// <summary>A page.</summary>
	public sealed class PageHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			context.Response.ContentType = "text/plain";
			context.Response.Write("hello " + context.Request.QueryString["round"]);
		}
	}

	/// <summary>The order page: it asks the stock service over HTTP.</summary>
	public sealed class OrderHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://127.0.0.1:" + ExtensionsExample.sHttpPort + "/stock/lamp.aspx");
			using (HttpWebResponse response = ExtensionsExample.getResponse(request))
			{
				context.Response.Write("ordered, " + new StreamReader(response.GetResponseStream()).ReadToEnd());
			}
		}
	}

	/// <summary>The stock service's page.</summary>
	public sealed class StockHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			context.Response.Write("in stock");
		}
	}
}
