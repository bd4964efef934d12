using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.install;
using com.melsabex.stubs.server;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.feedback;
using Xunit;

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
	}

	/// <summary>
	/// The server asks a running agent for a dynamic directive: the agent loads AutoProbe's
	/// instrument plug-ins from its ext folder, offers its dynamic instrumentation service once
	/// connected, and answers the request with the directive it took.
	/// </summary>
	public class DynamicInstrumentationTests
	{
		private const int kTimeoutInMillis = 60000;

		private static string signature(string method)
		{
			return MethodName.getMethodName(typeof(Shop).GetMethod(method), true).getNameAndSignatureString();
		}

		[Fact]
		public void ServerAddsADirectiveAndTheAgentAnswers()
		{
			StringWriter output = new StringWriter();
			StandInServer server = new StandInServer(output, SeverityLevel.ERROR);
			int port = server.start(0);
			StandInDynamicInstrumentation dynamicInstrumentation = new StandInDynamicInstrumentation();
			dynamicInstrumentation.parse(new string[] { "--di", typeof(Shop).FullName, signature("Checkout"), typeof(Shop).FullName, signature("Price") });
			dynamicInstrumentation.start(server);
			string home = Path.Combine(Path.GetTempPath(), "autoprobe-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(home, "ext"));
			try
			{
				string here = AppDomain.CurrentDomain.BaseDirectory;
				File.Copy(Path.Combine(here, "AutoProbe.ext.dll"), Path.Combine(home, "ext", "AutoProbe.ext.dll"));
				File.WriteAllText(Path.Combine(home, "Shop.pbd"), "TraceOneMethodOfClass: " + typeof(Shop).FullName + " Checkout BlamePointTracer \"Shop|Checkout\"\n");
				string profile = Path.Combine(home, "IntroscopeAgent.profile");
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

				Stopwatch watch = Stopwatch.StartNew();
				string text = "";
				while (watch.ElapsedMilliseconds < kTimeoutInMillis && !text.Contains("Dynamic instrumentation result: "))
				{
					Thread.Sleep(250);
					text = output.ToString();
				}
				Assert.Contains("Dynamic instrumentation service offered at ", text);
				Assert.Contains("Dynamic instrumentation result: Agent Name: ; Status: 0, is Error False", text);
				Assert.Contains("    " + typeof(Shop).FullName + " " + signature("Price") + " ", text);
			}
			finally
			{
				server.close();
				Directory.Delete(home, true);
			}
		}
	}
}
