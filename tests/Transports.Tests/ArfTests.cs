/*
 * Tests play the ARF collector against the agent's reporter and socket transport. AgentProcess
 * starts the shared agent and its listener. The main test takes the client's command and data
 * links from that listener, drives the handshake and map commands on the command link, and reads
 * JSON lines back from the data link. Three tests use a private listener of their own to check the
 * transport's close, reopen and failed-reconnect paths. Link wraps each accepted socket as UTF-8
 * lines, and every wait is bounded by kTimeout.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.tracer.arf;
using com.melsabex.util.feedback;
using Newtonsoft.Json.Linq;
using Xunit;

namespace com.melsabex.tests.transports
{
	/// <summary>
	/// The ARF reporter loaded from its extension, against a collector played by this test: the
	/// JSON lines of its two links, the speak/arf handshake, the function map command, and data
	/// messages through the client's queue, and the fnC/fnR lines of a call traced by a common tracer.
	/// </summary>
	public class ArfTests
	{
		/// <summary>
		/// One bound for every wait here: link accepts, SpinUntil polls, socket receive timeouts
		/// and the readJsonWhere deadline.
		/// </summary>
		private static readonly TimeSpan kTimeout = TimeSpan.FromSeconds(30);

		[Fact]
		public void ReporterSpeaksArfJsonLinesToTheCollector()
		{
			IAgent agent = AgentProcess.start();
			Assert.IsType<MPATraceReporterFramework>(agent.IAgent_getTracerAdministrator().getTraceReporter());

			ArfClient client = null;
			// Instance is fetched on its own thread so this thread can accept the command link and
			// then the data link while the client opens them; Join follows only after both are
			// accepted.
			Thread starter = new Thread(() => client = ArfClient.Instance);
			starter.Start();
			using (Link command = Link.accept(AgentProcess.Collector))
			using (Link data = Link.accept(AgentProcess.Collector))
			{
				starter.Join();
				string pid = Process.GetCurrentProcess().Id.ToString();
				// For host "box" and pid 4242 this is "dotnet-box-4242", which both links must
				// carry.
				string instance = "dotnet-" + Dns.GetHostName() + "-" + pid;

				JObject init = command.readJson();
				Assert.Equal("commandConn", (string) init["op"]);
				Assert.Equal("dotnet", (string) init["probe"]);
				Assert.Equal(pid, (string) init["pid"]);
				Assert.Equal(instance, (string) init["instid"]);
				Assert.Equal(Dns.GetHostName(), (string) init["prms"]["hostName"]);
				JObject dataInit = data.readJson();
				Assert.Equal("dataConn", (string) dataInit["op"]);
				Assert.Equal(instance, (string) dataInit["instid"]);

				command.writeLine("{\"op\":\"speak\"}");
				Assert.Equal("{\"op\":\"arf\"}", command.readLine());

				// a mapped id is kept plus one, so 0 stays "not mapped"
				command.writeLine("{\"op\":\"config\",\"cmd\":\"map\",\"fn\":\"Shop.Cart.View\",\"fnid\":4}");
				// The client applies commands asynchronously, so the lookup is polled until it
				// changes or 30 s pass.
				Assert.True(SpinWait.SpinUntil(() => client.GetFunctionId("Shop.Cart.View") == 5, kTimeout));
				command.writeLine("{\"op\":\"config\",\"cmd\":\"version\"}");
				// After the version command the same name looks up as 0, i.e. unmapped again.
				Assert.True(SpinWait.SpinUntil(() => client.GetFunctionId("Shop.Cart.View") == 0, kTimeout));

				ArfMessage call = new ArfMessage(ArfMessage.kOpFunctionCall);
				call.Fn = "Shop.Cart.View";
				call.Seq = 7;
				call.Tid = "1";
				// A quote and a backslash check that the value survives JSON escaping unchanged.
				call.SetParam("query", "a=\"1\"\\b");
				Dictionary<string, object> nested = new Dictionary<string, object>();
				// A nested dictionary must be written as a nested JSON object; the long stays a
				// JSON integer.
				nested["status"] = 200L;
				call.SetParam("response", nested);
				client.SendDataMessage(call.WriteMessage());
				// Other data lines, such as metric lines, may arrive first and are skipped.
				JObject sent = data.readJsonWhere(line => line.Contains("\"fnC\""));
				Assert.Equal("Shop.Cart.View", (string) sent["fn"]);
				Assert.Equal(7L, (long) sent["seq"]);
				// A call message has no cseq; the JObject indexer gives null for an absent
				// property.
				Assert.Null(sent["cseq"]);
				Assert.Equal("a=\"1\"\\b", (string) sent["prms"]["query"]);
				Assert.Equal(200L, (long) sent["prms"]["response"]["status"]);

				// the agent's harvests reach the collector as metric lines
				JObject metric = data.readJsonWhere(line => line.Contains("\"mid\""));
				Assert.False(String.IsNullOrEmpty((string) metric["mid"]));
				Assert.NotNull(metric["val"]);
				// Here pid is read as a number, while the link's init line is compared as a
				// string.
				Assert.Equal(Process.GetCurrentProcess().Id, (int) metric["pid"]);

				// a traced call whose probe names a common tracer (SQLAgent.pbd's SQLCommonExecuteCommandTracer):
				// its fnC carries what the tracer adds, its fnR answers that seq
				SqlCommand sql = new SqlCommand("select qty from orders where id = 5", new SqlConnection("Data Source=dbhost\\shop"));
				string type = "[System.Data]System.Data.SqlClient.SqlCommand", descriptor = "[System.Data]System.Data.SqlClient.SqlDataReader()";
				string encoding = ",com.melsabex.introscope.agent.sqlagent.hc2.ExecuteCommandTracer,name=Backends|{database}|SQL|{commandtype}|{sql}";
				// The probe hash is computed from the same type, method, descriptor and encoding
				// that are passed, and the SqlCommand is the traced object the tracer reads.
				IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(type, "ExecuteReader", descriptor, encoding), type, "ExecuteReader", descriptor, sql, encoding);
				tracer.IMethodTracer_startTrace();
				tracer.IMethodTracer_finishTrace();
				JObject called = data.readJsonWhere(line => line.Contains("\"fnC\""));
				Assert.Equal("System.Data.SqlClient.SqlCommand ExecuteReader System.Data.SqlClient.SqlDataReader()", (string) called["fn"]);
				// The Data Source "dbhost\shop" is reported split into host and database.
				Assert.Equal("dbhost", (string) called["prms"]["host"]);
				Assert.Equal("shop", (string) called["prms"]["database"]);
				// The statement arrives upper-cased, with its literal 5 replaced by ?.
				Assert.Equal("SELECT QTY FROM ORDERS WHERE ID = ?", (string) called["prms"]["sql"]);
				JObject returned = data.readJsonWhere(line => line.Contains("\"fnR\""));
				// The return line points back at its call through cseq equal to the call's seq.
				Assert.Equal((long) called["seq"], (long) returned["cseq"]);
			}
		}

		[Fact]
		public void ReadGivesNullAndClosesTheLinkWhenTheCollectorClosesIt()
		{
			TcpListener collector = new TcpListener(IPAddress.Loopback, 0);
			collector.Start();
			try
			{
				// Building the transport connects at once and sends the commandConn line read
				// below.
				ArfSocketMessageTransport transport = new ArfSocketMessageTransport("127.0.0.1", ((IPEndPoint) collector.LocalEndpoint).Port,
					AgentProcess.start().IAgent_getModuleFeedback(), new ArfMessage(ArfMessage.kOpCommandConn));
				using (Link link = Link.accept(collector))
				{
					Assert.Equal("commandConn", (string) link.readJson()["op"]);
				}

				// end of stream: no line, and the link reads as closed, so the harvest thread reconnects it
				Assert.Null(transport.Read());
				Assert.False(transport.IsOpen);
			}
			finally
			{
				collector.Stop();
			}
		}

		[Fact]
		public void DataLinkOpensThoughTheCollectorStaysSilentOnTheReopenedCommandLink()
		{
			TcpListener collector = new TcpListener(IPAddress.Loopback, 0);
			collector.Start();
			try
			{
				int port = ((IPEndPoint) collector.LocalEndpoint).Port;
				IModuleFeedbackChannel feedback = AgentProcess.start().IAgent_getModuleFeedback();
				ArfSocketMessageTransport command = new ArfSocketMessageTransport("127.0.0.1", port, feedback, new ArfMessage(ArfMessage.kOpCommandConn));
				// The server end is dropped straight away, without any speak, and the client side
				// is then closed too.
				Link.accept(collector).Dispose();
				command.Close();
				// past the 5 s between two connect attempts, so the data link reopens the command link
				Thread.Sleep(5500);
				// Run on another thread, since the constructor opens links this thread must
				// accept: the command link reopens first, then the data link.
				Task.Run(() => new ArfSocketMessageTransport("127.0.0.1", port, feedback, new ArfMessage(ArfMessage.kOpDataConn), command));
				using (Link silent = Link.accept(collector))
				using (Link data = Link.accept(collector))
				{
					Assert.Equal("commandConn", (string) silent.readJson()["op"]);
					Assert.Equal("dataConn", (string) data.readJson()["op"]);
				}
			}
			finally
			{
				collector.Stop();
			}
		}

		[Fact]
		public void WriteSkipsWhenTheReconnectToADroppedCollectorFails()
		{
			TcpListener collector = new TcpListener(IPAddress.Loopback, 0);
			collector.Start();
			ArfSocketMessageTransport transport = new ArfSocketMessageTransport("127.0.0.1", ((IPEndPoint) collector.LocalEndpoint).Port,
				AgentProcess.start().IAgent_getModuleFeedback(), new ArfMessage(ArfMessage.kOpCommandConn));
			Link.accept(collector).Dispose();
			collector.Stop();
			// a write into the dropped link fails, and the link reads as closed
			Assert.ThrowsAny<Exception>(() => { for (int i = 0; i < 100; i++) { transport.Write("ping"); Thread.Sleep(20); } });
			Assert.False(transport.IsOpen);
			// past the 5 s between two connect attempts: the reconnect fails, and nothing is written
			Thread.Sleep(5500);
			Assert.Equal(5, transport.Write("ping"));
		}

		[Fact]
		public void NullParameterIsWrittenAsJsonNull()
		{
			ArfMessage call = new ArfMessage(ArfMessage.kOpFunctionCall);
			call.SetParam("user", null);
			JObject written = JObject.Parse(call.WriteMessage());
			Assert.Equal(JTokenType.Null, written["prms"]["user"].Type);
		}

		/// <summary>One accepted link of the collector, read and written in lines.</summary>
		private sealed class Link : IDisposable
		{
			private TcpClient fClient;
			private StreamReader fReader;
			private StreamWriter fWriter;

			public static Link accept(TcpListener listener)
			{
				Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
				// The Wait is bounded by kTimeout, so a missing link fails the test instead of
				// hanging.
				Assert.True(accepted.Wait(kTimeout), "the agent did not open its ARF link");
				return new Link(accepted.Result);
			}

			private Link(TcpClient client)
			{
				fClient = client;
				// A read that gets no data within kTimeout throws instead of blocking.
				fClient.ReceiveTimeout = (int) kTimeout.TotalMilliseconds;
				// No BOM, so the peer sees each line starting with its JSON.
				fReader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
				fWriter = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
			}

			public string readLine()
			{
				return fReader.ReadLine();
			}

			public JObject readJson()
			{
				return JObject.Parse(readLine());
			}

			/// <summary>
			/// Lines that are not accepted are consumed and lost.
			/// </summary>
			public JObject readJsonWhere(Func<string, bool> accept)
			{
				// The deadline is checked only between lines, and one read can block up to the
				// receive timeout.
				DateTime end = DateTime.UtcNow + kTimeout;
				while (DateTime.UtcNow < end)
				{
					string line = readLine();
					// End of stream fails the test rather than looping on nulls.
					Assert.NotNull(line);
					if (accept(line))
					{
						return JObject.Parse(line);
					}
				}
				throw new TimeoutException("no such line");
			}

			public void writeLine(string line)
			{
				fWriter.WriteLine(line);
				// Without the flush the line would stay buffered and the agent would never receive
				// it.
				fWriter.Flush();
			}

			public void Dispose()
			{
				// Closing the client closes the shared stream under both the reader and the
				// writer.
				fClient.Close();
			}
		}
	}
}
