using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.install;
using com.melsabex.stubs.server;
using com.melsabex.util.feedback;
using Xunit;

namespace ServerStandIn.Tests
{
	/// <summary>
	/// The agent, started as driverapp starts it, finds the stand-in named in its profile, registers
	/// under the profile's name and reports its own metrics: the whole start chain over loopback.
	/// </summary>
	public class AgentRegistersTests
	{
		private const int kTimeoutInMillis = 60000;

		[Fact]
		public void AgentRegistersAndItsTimesliceReachesTheServer()
		{
			StringWriter output = new StringWriter();
			StandInServer server = new StandInServer(output, SeverityLevel.ERROR);
			int port = server.start(0);
			string home = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			try
			{
				string profile = Path.Combine(home, "IntroscopeAgent.profile");
				File.WriteAllText(profile, "introscope.agent.agentName=TestAgent\n"
					+ "introscope.agent.enterprisemanager.transport.tcp.host=127.0.0.1\n"
					+ "introscope.agent.enterprisemanager.transport.tcp.port=" + port + "\n");
				// the agent looks its system properties up by lower-cased key
				SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLowerInvariant(), profile);
				AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("ServerStandIn.Tests");

				Stopwatch watch = Stopwatch.StartNew();
				string text = "";
				while (watch.ElapsedMilliseconds < kTimeoutInMillis && !text.Contains("Timeslice from"))
				{
					Thread.Sleep(250);
					text = output.ToString();
				}
				Assert.Contains("Agent registered: ", text);
				Assert.Contains("|TestAgent (", text);
				Assert.Contains("Timeslice from ", text);
				Assert.Contains("GC Heap:Bytes In Use = ", text);
			}
			finally
			{
				server.close();
				Directory.Delete(home, true);
			}
		}
	}
}
