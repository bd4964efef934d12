// Stand-in for the native CLR profiler (outside this project), an example: it does by hand what
// the profiler's rewritten IL does, and nothing more. All measuring, naming and reporting is the agent's.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler
{
	/// <summary>
	/// ProfilerStandIn.exe [seconds]: starts the agent as the profiler's first rewritten method does
	/// (the agent reads IntroscopeAgent.profile from the working folder, as driverapp's does), then for
	/// the given time (default 30 s) serves one ASP.NET request a second through Mono's System.Web. Each
	/// request's handler calls a local HttpListener with HttpWebRequest and makes a socket round trip on
	/// 127.0.0.1, and every fourth request asks for a page that is missing, so GetResponse throws.
	/// Beside them, from the third second on, one request on its own thread asks for a page the listener
	/// answers only ten seconds before the run ends (a slow, concurrent call), and each request's page name is read by a method whose
	/// encoding names a tracer the agent does not know (it logs that, and the method still runs).
	/// Every traced method is wrapped as the profiler wraps it: load the tracer with the encoding the
	/// shipped directives (required.pbd, default.pbd) give it, hand over the arguments, start, run the
	/// original body, hand over the result or the exception, finish.
	/// </summary>
	public static class ProfilerStandIn
	{
		// The encodings: ",<tracer class>,<parameters>" for each tracer the directives put on the method.
		private const string kHandlerEncoding = ",com.melsabex.introscope.agent.trace.asp.PageInfoTracer,name=ASP.NET"
			+ ",com.melsabex.introscope.agent.errors.HTTPErrorCodeReporter,name=ASP.NET:Errors Per Interval"
			+ ",com.melsabex.introscope.agent.trace.asp.hc2.BAInfoTracer,name=Browser Agent"
			+ ",com.melsabex.introscope.agent.trace.asp.hc2.BRTMFilterInjectionTracer,name=Browser Agent"
			+ ",com.melsabex.introscope.agent.trace.asp.hc2.BRTMCorrelationTracer,name=Browser Agent";
		private const string kGetResponseEncoding = ",com.melsabex.introscope.agent.trace.BackendTracer,name={classname}"
			+ ",com.melsabex.introscope.agent.errors.MethodThrewErrorReportingTracer,name=Backends|{classname}:Errors Per Interval";
		private const string kSocketEncoding = ",com.melsabex.introscope.agent.trace.socket.Socket{0}Tracer,name=Sockets";
		// An encoding naming a tracer class that no assembly of the agent holds.
		private const string kUnknownEncoding = ",com.melsabex.introscope.agent.trace.NoSuchTracer,name=Shop|Page";

		private const string kVoid = "[mscorlib]System.Void";
		private const string kInt = "[mscorlib]System.Int32";

		internal static int sHttpPort;
		internal static int sEchoPort;
		internal static int sSlowMillis;

		public static int Main(string[] args)
		{
			int seconds = args.Length > 0 ? int.Parse(args[0]) : 30;
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(ProfilerStandIn).FullName);

			sSlowMillis = Math.Max(seconds - 12, 0) * 1000;
			HttpListener listener = startHttpListener();
			TcpListener echo = startEchoListener();
			Thread slow = new Thread(() => serve(-1, "slow"));
			for (int i = 0; i < seconds; i++)
			{
				if (i == 2)
				{
					slow.Start();
				}
				serve(i, (i % 4 == 3) ? "missing" : "hello");
				Thread.Sleep(1000);
			}
			if (slow.IsAlive)
			{
				slow.Join();
			}
			listener.Stop();
			echo.Stop();
			return 0;
		}

		/// <summary>One ASP.NET request through the traced handler, ended as the host ends it.</summary>
		private static void serve(int i, string page)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/shop", Directory.GetCurrentDirectory(), page + ".aspx", "round=" + i, output));
			IHttpHandler handler = new ShopHandler();
			// TraceOneMethodWithParametersIfInherits: System.Web.IHttpHandler ProcessRequest PageInfoTracer ...
			IParameterizedMethodTracer tracer = loadParameterized(typeof(ShopHandler).FullName, "ProcessRequest", kVoid + "([System.Web]System.Web.HttpContext)", handler, kHandlerEncoding);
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
			// the end of the request, as the host ends it
			context.Response.Flush();
			Console.WriteLine("request " + i + " /shop/" + page + ".aspx: " + context.Response.StatusCode + " " + output.ToString().Trim());
		}

		/// <summary>The page name of a request, read by a method whose directive names an unknown tracer.</summary>
		internal static string pageName(HttpContext context)
		{
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(typeof(ShopHandler).FullName, "pageName", "[mscorlib]System.String()", kUnknownEncoding),
				typeof(ShopHandler).FullName, "pageName", "[mscorlib]System.String()", null, kUnknownEncoding);
			tracer.IMethodTracer_startTrace();
			try
			{
				return Path.GetFileNameWithoutExtension(context.Request.Path);
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}

		/// <summary>A call of HttpWebRequest.GetResponse, as rewritten (it is a host method the directives name).</summary>
		internal static HttpWebResponse getResponse(HttpWebRequest request)
		{
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(typeof(HttpWebRequest).FullName, "GetResponse", "[System]System.Net.WebResponse()", kGetResponseEncoding),
				typeof(HttpWebRequest).FullName, "GetResponse", "[System]System.Net.WebResponse()", request, kGetResponseEncoding);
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

		/// <summary>A socket round trip: connect, send, receive, close, each a rewritten Socket method.</summary>
		internal static string roundTrip(string text)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			IParameterizedMethodTracer tracer = loadSocket("Connect", kVoid + "([System]System.Net.IPAddress," + kInt + ")", socket);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) IPAddress.Loopback);
			tracer.IParameterizedMethodTracer_setParameter(1, sEchoPort);
			run(tracer, () => { socket.Connect(IPAddress.Loopback, sEchoPort); return null; });

			byte[] sent = System.Text.Encoding.ASCII.GetBytes(text);
			tracer = loadSocket("Send", kInt + "([mscorlib]System.Byte[])", socket);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) sent);
			run(tracer, () => socket.Send(sent));

			byte[] received = new byte[256];
			tracer = loadSocket("Receive", kInt + "([mscorlib]System.Byte[])", socket);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) received);
			int length = (int) run(tracer, () => socket.Receive(received));

			tracer = loadSocket("Close", kVoid + "()", socket);
			run(tracer, () => { socket.Close(); return null; });
			return System.Text.Encoding.ASCII.GetString(received, 0, length);
		}

		/// <summary>Start, the original body, its result (an int result goes through the int overload) or exception, finish.</summary>
		private static object run(IParameterizedMethodTracer tracer, Func<object> body)
		{
			tracer.IMethodTracer_startTrace();
			try
			{
				object result = body();
				if (result is int)
				{
					tracer.IParameterizedMethodTracer_setReturnValue((int) result);
				}
				else if (result != null)
				{
					tracer.IParameterizedMethodTracer_setReturnValue(result);
				}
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

		private static IParameterizedMethodTracer loadSocket(string method, string descriptor, Socket socket)
		{
			return loadParameterized(typeof(Socket).FullName, method, descriptor, socket, string.Format(kSocketEncoding, method));
		}

		private static IParameterizedMethodTracer loadParameterized(string className, string method, string descriptor, object self, string encoding)
		{
			return AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
		}

		/// <summary>A local HTTP server (not traced): /hello answers, /slow answers late, anything else is 404.</summary>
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
					HttpListenerContext context;
					try { context = listener.GetContext(); } catch (Exception) { return; }
					ThreadPool.QueueUserWorkItem(state =>
					{
						string path = context.Request.Url.AbsolutePath;
						if (path == "/slow")
						{
							Thread.Sleep(sSlowMillis);
						}
						bool found = path == "/hello" || path == "/slow";
						context.Response.StatusCode = found ? 200 : 404;
						byte[] body = System.Text.Encoding.ASCII.GetBytes(found ? "in stock" : "no such page");
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					});
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		/// <summary>A local echo server (not traced).</summary>
		private static TcpListener startEchoListener()
		{
			TcpListener echo = new TcpListener(IPAddress.Loopback, 0);
			echo.Start();
			sEchoPort = ((IPEndPoint) echo.LocalEndpoint).Port;
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try { client = echo.AcceptTcpClient(); } catch (Exception) { return; }
					using (client)
					{
						NetworkStream stream = client.GetStream();
						byte[] buffer = new byte[256];
						int n = stream.Read(buffer, 0, buffer.Length);
						stream.Write(buffer, 0, n);
					}
				}
			}) { IsBackground = true }.Start();
			return echo;
		}
	}

	/// <summary>The application's page handler: it asks the stock service over HTTP and a socket.</summary>
	public sealed class ShopHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string page = ProfilerStandIn.pageName(context);
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://127.0.0.1:" + ProfilerStandIn.sHttpPort + "/" + page);
			try
			{
				using (HttpWebResponse response = ProfilerStandIn.getResponse(request))
				{
					context.Response.Write(new StreamReader(response.GetResponseStream()).ReadToEnd());
				}
			}
			catch (WebException e)
			{
				// InstrumentPoint: CatchException
				AgentShim.ProbeBuilderEntryPoint_traceCaughtException(e, typeof(ShopHandler).FullName, "ProcessRequest");
				context.Response.StatusCode = 404;
				context.Response.Write("not found");
			}
			context.Response.Write(" / " + ProfilerStandIn.roundTrip("echo " + page));
		}
	}
}
