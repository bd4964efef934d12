/*
 * Runs the agent's correlation tracers end to end, inside one process. A shared agent is started
 * once from a generated profile. Tracers are then loaded through the shim by probe id, class,
 * method, descriptor and an encoded tracer spec. One test has the client tracer stamp a CorID
 * header, which a server tracer on another thread reads back from an ASP.NET request. The other
 * serves two requests on one thread and checks that each gets its own correlation. Worker threads
 * keep any exception in a captured variable, so the test thread can assert on it after Join.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.extensions.webservices.trace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.install;
using com.melsabex.util.properties;
using Xunit;

namespace Extensions.Tests
{
	/// <summary>
	/// The correlation header round trip, as the agent runs it with the extensions loaded from
	/// its ext folder: the client tracer puts a CorID header on a real HttpWebRequest, and the
	/// server tracer, given an ASP.NET request carrying that header, continues the caller's
	/// correlation on its own thread.
	/// </summary>
	public class CorrelationTests
	{
		/// <summary>A request of ASP.NET's own worker-request kind, with the headers given.</summary>
		internal sealed class HeaderWorkerRequest : SimpleWorkerRequest
		{
			/// <summary>
			/// Each entry is a name/value pair: index 0 is the header name and index 1 its value.
			/// </summary>
			private readonly string[][] fHeaders;

			public HeaderWorkerRequest(string[][] headers) : base("/", Path.GetTempPath(), "default.aspx", "", new StringWriter())
			{
				fHeaders = headers;
			}

			public override string[][] GetUnknownRequestHeaders()
			{
				return fHeaders;
			}

			/// <summary>
			/// Scans the pairs in order with a case-insensitive ordinal match and returns the value
			/// of the first match, or null when no pair has that name.
			/// </summary>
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
		}

		/// <summary>
		/// The encoding is the tracer type's full name, a comma, and the saved attribute listing
		/// whose name key is Correlation.
		/// </summary>
		internal static string encoding(Type tracer)
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, "Correlation");
			return tracer.FullName + "," + parameters.save();
		}

		[Fact]
		public void ClientHeaderIsReadBackByTheServerTracer()
		{
			AgentProcess.start();
			// GetResponse is never called, so no connection is made; the test relies on the header
			// being on the request once loadTracer returns.
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://127.0.0.1:9/orders");
			IMethodTracer client = AgentShim.ProbeBuilderEntryPoint_loadTracer(7401, typeof(HttpWebRequest).FullName, "GetResponse", "[System]System.Net.WebResponse()", request, encoding(typeof(DotnetHttpClientCorrelationTracer)));
			string corId = request.Headers.Get("CorID");
			// Read before finishTrace, while the client trace is still open.
			string clientCorrelation = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache().getCorrelationID();
			client.IMethodTracer_finishTrace();
			Assert.False(string.IsNullOrEmpty(corId));
			Assert.False(string.IsNullOrEmpty(clientCorrelation));

			string serverCorrelation = null;
			Exception failure = null;
			// A fresh thread starts without the client's correlation state, so a matching value
			// can only come from the header.
			Thread server = new Thread(() =>
			{
				try
				{
					HttpContext context = new HttpContext(new HeaderWorkerRequest(new string[][] { new string[] { "CorID", corId } }));
					// Checks that the header reaches HttpContext first, so a later mismatch points
					// at the tracer.
					Assert.Equal(corId, context.Request.Headers.Get("CorID"));
					IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(7402, "Shop.OrdersHandler", "ProcessRequest", "[mscorlib]System.Void([System.Web]System.Web.HttpContext)", null, encoding(typeof(DotnetHttpServerCorrelationTracer)));
					// The context must be parameter 0 before startTrace, since the tracer reads
					// the request from it when the trace starts.
					tracer.IParameterizedMethodTracer_setParameter(0, (object) context);
					tracer.IMethodTracer_startTrace();
					serverCorrelation = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache().getCorrelationID();
					tracer.IMethodTracer_finishTrace();
				}
				catch (Exception e)
				{
					// An assertion failing inside the thread would not fail the test, so it is
					// kept here and surfaced by Assert.Null after Join.
					failure = e;
				}
			});
			server.Start();
			server.Join();
			Assert.Null(failure);
			Assert.Equal(clientCorrelation, serverCorrelation);
		}
	}

	/// <summary>
	/// In the default configuration the correlation of one request ends with it: two requests
	/// served one after the other on one thread each send their own CorID, each at sequence 1:1.
	/// </summary>
	public class RequestCorrelationTests
	{
		[Fact]
		public void EachRequestOnAThreadCarriesItsOwnCorrelation()
		{
			AgentProcess.start();
			string[] carried = new string[2];
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					for (int i = 0; i < carried.Length; i++)
					{
						// No headers, so nothing is taken up from a caller.
						HttpContext context = new HttpContext(new CorrelationTests.HeaderWorkerRequest(new string[0][]));
						IParameterizedMethodTracer server = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(7403, "Shop.FrontHandler", "ProcessRequest", "[mscorlib]System.Void([System.Web]System.Web.HttpContext)", null, CorrelationTests.encoding(typeof(DotnetHttpServerCorrelationTracer)));
						server.IParameterizedMethodTracer_setParameter(0, (object) context);
						server.IMethodTracer_startTrace();
						HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://127.0.0.1:9/stock");
						IMethodTracer client = AgentShim.ProbeBuilderEntryPoint_loadTracer(7404, typeof(HttpWebRequest).FullName, "GetResponse", "[System]System.Net.WebResponse()", request, CorrelationTests.encoding(typeof(DotnetHttpClientCorrelationTracer)));
						// Read while both the server and client traces are open.
						carried[i] = request.Headers.Get("CorID");
						client.IMethodTracer_finishTrace();
						// The client trace is finished before the server trace, inner before
						// outer.
						server.IMethodTracer_finishTrace();
					}
				}
				catch (Exception e)
				{
					failure = e;
				}
			});
			thread.Start();
			thread.Join();
			Assert.Null(failure);
			// Splitting at the comma gives the id first and the sequence second; for example
			// "abc,1:1" yields ["abc", "1:1"].
			string[] first = carried[0].Split(',');
			string[] second = carried[1].Split(',');
			Assert.NotEqual(first[0], second[0]);
			Assert.Equal("1:1", first[1]);
			Assert.Equal("1:1", second[1]);
		}
	}

	/// <summary>
	/// The agent of this process, started once by the shim, with the test output folder and its
	/// *.ext.dll as its extensions.
	/// </summary>
	internal static class AgentProcess
	{
		/// <summary>
		/// The lock keeps concurrent test classes from starting a second agent.
		/// </summary>
		private static readonly object sLock = new object();
		private static IAgent sAgent;

		public static IAgent start()
		{
			lock (sLock)
			{
				if (sAgent == null)
				{
					// A folder unique to this run holds the generated profile.
					string home = Path.Combine(Path.GetTempPath(), "extensions-tests-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(home);
					string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
					File.WriteAllText(profile,
						"introscope.agent.agentName=ExtensionsTests\n" +
						"introscope.agent.decorator.enabled=true\n" +
						"introscope.agent.decorator.security=clear\n" +
						"introscope.agent.ext.directory=" + Path.GetDirectoryName(typeof(AgentProcess).Assembly.Location) + "\n");
					// The profile path is set before the shim is initialized, so initialization
					// can find it.
					SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
					AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("ExtensionsTests");
					// The agent is cached, so every later call returns this same agent.
					sAgent = AgentShim.getAgent();
					Assert.NotNull(sAgent);
				}
				return sAgent;
			}
		}
	}
}
