using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.introscope.install;
using com.melsabex.stubs.server;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.feedback;
using Xunit;
using TraceLevel = com.melsabex.introscope.autoprobe.dotnet.TraceLevel;

namespace AutoProbe.Tests
{
	/// <summary>The class a dynamic directive is asked for: calls of Price made in Checkout.</summary>
	public class Shop
	{
		public int Checkout(int count)
		{
			return count * Price(count);
		}

		public int Price(int count)
		{
			return count > 10 ? 2 : 3;
		}

		public int Pay(int amount)
		{
			if (amount <= 0)
			{
				throw new ArgumentException("nothing to pay");
			}
			return amount;
		}
	}

	/// <summary>
	/// The agent of these tests, started once in the test's domain and reporting to a server stand-in
	/// that asks it for a dynamic directive (calls of Price in Checkout) and then for the same one as
	/// a permanent one under the label Prices. Checkout runs as the native profiler instruments it
	/// from the start, so the agent knows it before the server asks.
	/// </summary>
	public sealed class AgentFixture : IDisposable
	{
		internal readonly StringWriter fOutput = new StringWriter();
		internal readonly StandInServer fServer;
		internal readonly string fHome = Path.Combine(Path.GetTempPath(), "autoprobe-" + Guid.NewGuid().ToString("N"));

		public AgentFixture()
		{
			fServer = new StandInServer(fOutput, SeverityLevel.ERROR);
			int port = fServer.start(0);
			StandInDynamicInstrumentation dynamicInstrumentation = new StandInDynamicInstrumentation();
			dynamicInstrumentation.parse(new string[] { "--di", typeof(Shop).FullName, DynamicInstrumentationTests.signature("Checkout"), typeof(Shop).FullName, DynamicInstrumentationTests.signature("Price"), "--di-permanent", "Prices" });
			dynamicInstrumentation.start(fServer);
			Directory.CreateDirectory(Path.Combine(fHome, "ext"));
			string here = AppDomain.CurrentDomain.BaseDirectory;
			File.Copy(Path.Combine(here, "AutoProbe.ext.dll"), Path.Combine(fHome, "ext", "AutoProbe.ext.dll"));
			File.WriteAllText(Path.Combine(fHome, "Shop.pbd"), "TraceOneMethodOfClass: " + typeof(Shop).FullName + " Checkout BlamePointTracer \"Shop|Checkout\"\n");
			string profile = Path.Combine(fHome, "IntroscopeAgent.profile");
			File.WriteAllText(profile, "introscope.agent.agentName=AutoProbeTests\n"
				+ "introscope.agent.enterprisemanager.transport.tcp.host=127.0.0.1\n"
				+ "introscope.agent.enterprisemanager.transport.tcp.port=" + port + "\n"
				+ "introscope.agent.ext.directory=ext\n"
				+ "introscope.autoprobe.enable=true\n"
				+ "introscope.autoprobe.directivesFile=Shop.pbd\n"
				+ "introscope.agent.remoteagentdynamicinstrumentation.enabled=true\n");
			// the agent looks its system properties up by lower-cased key
			SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLowerInvariant(), profile);
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("AutoProbe.Tests");
			DynamicInstrumentationTests.checkout();
		}

		public void Dispose()
		{
			fServer.close();
			Directory.Delete(fHome, true);
		}
	}

	/// <summary>
	/// Instrumented methods enter the agent through PreAgentShim, and the server asks the running
	/// agent for a dynamic directive: the agent loads AutoProbe's instrument plug-ins from its ext
	/// folder, offers its dynamic instrumentation service once connected, stores the directive under
	/// the method entered through PreAgentShim, and exports it when it is made permanent.
	/// </summary>
	public class DynamicInstrumentationTests : IClassFixture<AgentFixture>
	{
		private const int kTimeoutInMillis = 60000;
		private const int kCheckoutId = 1;
		private const int kPayId = 2;

		private readonly AgentFixture fAgent;

		public DynamicInstrumentationTests(AgentFixture agent)
		{
			fAgent = agent;
		}

		internal static string signature(string method)
		{
			return MethodName.getMethodName(typeof(Shop).GetMethod(method), true).getNameAndSignatureString();
		}

		/// <summary>Checkout, entered and left as the code the native profiler inserts does.</summary>
		internal static int checkout()
		{
			MethodInfo method = typeof(Shop).GetMethod("Checkout");
			bool traced = PreAgentShim.initTrace(kCheckoutId, method, new TracerEncoding(",com.melsabex.introscope.agent.trace.BlamePointTracer,name=Shop|Checkout")) > TraceLevel.None;
			if (traced)
			{
				PreAgentShim.loadTrace();
				PreAgentShim.startTrace();
			}
			int total = new Shop().Checkout(2);
			if (traced)
			{
				PreAgentShim.finishTrace(total);
			}
			return total;
		}

		/// <summary>Pay, traced with its parameters: the exception it throws ends its trace.</summary>
		private static void pay(int amount)
		{
			MethodInfo method = typeof(Shop).GetMethod("Pay");
			bool traced = PreAgentShim.initTrace(kPayId, method, new TracerEncoding(",com.melsabex.introscope.agent.trace.BlamePointTracer,name=Shop|Pay"
				+ ",com.melsabex.introscope.agent.errors.MethodThrewErrorReportingTracer,name=Shop|Pay:Errors Per Interval", true)) > TraceLevel.None;
			Assert.True(traced);
			PreAgentShim.loadTrace();
			PreAgentShim.pushTrace(0, amount);
			PreAgentShim.startTrace();
			try
			{
				PreAgentShim.finishTrace(new Shop().Pay(amount));
			}
			catch (ArgumentException e)
			{
				PreAgentShim.catchTrace(e);
			}
		}

		/// <summary>Calls Checkout every 250 ms, as a running application does, until done.</summary>
		private static void waitFor(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < kTimeoutInMillis && !done())
			{
				checkout();
				Thread.Sleep(250);
			}
		}

		[Fact]
		public void MethodEnteredThroughPreAgentShimReportsItsMetrics()
		{
			pay(5);
			pay(0);
			waitFor(() => fAgent.fOutput.ToString().Contains("Shop|Pay:Errors Per Interval = 1"));
			string text = fAgent.fOutput.ToString();
			Assert.Contains("Shop|Pay:Errors Per Interval = 1", text);
			Assert.Contains("Shop|Pay:Average Response Time (ms) = ", text);
			Assert.Contains("Shop|Checkout:Responses Per Interval = ", text);
		}

		[Fact]
		public void ServerAddsADirectiveTheAgentStoresItAndExportsItWhenPermanent()
		{
			string exported = Path.Combine(fAgent.fHome, "dynamic", "Prices.pbd");
			// the agent exports the file before its result reaches the server
			waitFor(() => File.Exists(exported) && fAgent.fOutput.ToString().Contains(", label Prices, active, permanent"));
			string text = fAgent.fOutput.ToString();
			Assert.Contains("Dynamic instrumentation service offered at ", text);
			Assert.Contains("Dynamic instrumentation result: Agent Name: ; Status: 0, is Error False", text);
			Assert.Contains("    " + typeof(Shop).FullName + " " + signature("Price") + " ", text);
			Assert.Contains(", label Prices, active, permanent", text);
			Assert.Contains(": " + typeof(Shop).FullName + " " + signature("Price") + " \"Prices\" ", File.ReadAllText(exported));
		}
	}
}
