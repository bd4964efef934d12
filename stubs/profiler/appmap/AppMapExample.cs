// Stand-in for the native CLR profiler (outside this project), an example for the AppMap extension: it does
// by hand only what the IL rewritten after build/AppMap/AppMap.pbd (with default.pbd's tracers on the same
// methods) does, and nothing more. All measuring, naming and reporting is the agent's and its extension's.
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

namespace com.melsabex.stubs.profiler.appmap
{
	/// <summary>
	/// AppMapExample.exe [seconds]: starts the agent as the profiler's first rewritten method does (the agent
	/// reads IntroscopeAgent.profile from the working folder, or the one the environment variable
	/// com.melsabex.introscope.agentProfile names), then for the given time (default 25 s) serves one ASP.NET
	/// request a second through Mono's System.Web; its handler (the client) connects to a local socket server
	/// on 127.0.0.1 and makes one round trip with it. The handler and Socket.Connect are wrapped as the
	/// profiler wraps them, with the encodings the probe builder writes for the shipped directives.
	/// </summary>
	public static class AppMapExample
	{
		// The encodings: ",<tracer class>,<parameters>" for each tracer the directives put on the method; the
		// probe builder joins a tracer's parameters with '&', lower-cases their names and escapes the values.
		private const string kHandlerEncoding = ",com.melsabex.introscope.agent.trace.asp.PageInfoTracer,name=ASP.NET"
			+ ",com.melsabex.introscope.agent.errors.HTTPErrorCodeReporter,name=ASP.NET:Errors Per Interval"
			+ ",com.melsabex.introscope.appmap.agent.trace.hc2.AppMapApplicationNameTracer,name=Application Name"
			+ "&ownertype=Application&nameformatter=com.melsabex.introscope.appmap.agent.trace.hc2.AppMapApplicationNameFormatter"
			+ ",com.melsabex.introscope.appmap.agent.trace.hc2.AppMapMarkerTracer,name=ASP.NET|{classname}"
			+ "&nodelevel=Class%2CMethodClass&ownertype=Application&nodetype=GenericFrontend";
		private const string kConnectEncoding = ",com.melsabex.introscope.agent.trace.socket.SocketConnectTracer,name=Sockets"
			+ ",com.melsabex.introscope.appmap.agent.trace.hc2.SocketAppMapEnablingTracer,name=Sockets|{classname}|{method}"
			+ "&nodelevel=Class%2CMethodClass&ownertype=Application&nodetype=Socket&boundarytype=Backend";

		private const string kVoid = "[mscorlib]System.Void";
		private const string kInt = "[mscorlib]System.Int32";

		internal static int sServerPort;

		public static int Main(string[] args)
		{
			int seconds = args.Length > 0 ? int.Parse(args[0]) : 25;
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(AppMapExample).FullName);

			TcpListener server = startServer();
			for (int i = 0; i < seconds; i++)
			{
				serve(i);
				Thread.Sleep(1000);
			}
			server.Stop();
			return 0;
		}

		/// <summary>One ASP.NET request through the traced handler, ended as the host ends it.</summary>
		private static void serve(int i)
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new SimpleWorkerRequest("/shop", Directory.GetCurrentDirectory(), "stock.aspx", "round=" + i, output));
			IHttpHandler handler = new StockHandler();
			IParameterizedMethodTracer tracer = load(typeof(StockHandler).FullName, "ProcessRequest", kVoid + "([System.Web]System.Web.HttpContext)", handler, kHandlerEncoding);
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
			context.Response.Flush();
			Console.WriteLine("request " + i + " /shop/stock.aspx: " + context.Response.StatusCode + " " + output.ToString().Trim());
		}

		/// <summary>Socket.Connect(IPAddress, int), as rewritten; send and receive are left plain.</summary>
		internal static void connect(Socket socket, IPAddress address, int port)
		{
			IParameterizedMethodTracer tracer = load(typeof(Socket).FullName, "Connect", kVoid + "([System]System.Net.IPAddress," + kInt + ")", socket, kConnectEncoding);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) address);
			tracer.IParameterizedMethodTracer_setParameter(1, port);
			tracer.IMethodTracer_startTrace();
			try
			{
				socket.Connect(address, port);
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

		private static IParameterizedMethodTracer load(string className, string method, string descriptor, object self, string encoding)
		{
			return AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
		}

		/// <summary>The socket server (not traced): answers each line with "<n> in stock".</summary>
		private static TcpListener startServer()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			sServerPort = ((IPEndPoint) listener.LocalEndpoint).Port;
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
					using (client)
					{
						NetworkStream stream = client.GetStream();
						byte[] buffer = new byte[256];
						int n = stream.Read(buffer, 0, buffer.Length);
						byte[] answer = System.Text.Encoding.ASCII.GetBytes(System.Text.Encoding.ASCII.GetString(buffer, 0, n).Length + " in stock");
						stream.Write(answer, 0, answer.Length);
					}
				}
			}) { IsBackground = true }.Start();
			return listener;
		}
	}

	/// <summary>The application's page (the client): it asks the stock server over a socket.</summary>
	public sealed class StockHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
			{
				AppMapExample.connect(socket, IPAddress.Loopback, AppMapExample.sServerPort);
				socket.Send(System.Text.Encoding.ASCII.GetBytes("widgets"));
				byte[] received = new byte[256];
				int length = socket.Receive(received);
				context.Response.Write(System.Text.Encoding.ASCII.GetString(received, 0, length));
			}
		}
	}
}
