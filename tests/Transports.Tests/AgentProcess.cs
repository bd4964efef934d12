using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.install;
using Xunit;

namespace com.melsabex.tests.transports
{
	/// <summary>
	/// The agent of this process, started once by the shim with the test output folder (its
	/// *.ext.dll) as its extensions and, as its ARF collector, a listener on 127.0.0.1 at an
	/// ephemeral port that ArfTests accepts the agent's two links from.
	/// </summary>
	internal static class AgentProcess
	{
		public const string kCredential = "secret-token";

		private static readonly object sLock = new object();
		private static IAgent sAgent;
		private static TcpListener sCollector;

		public static TcpListener Collector
		{
			get { start(); return sCollector; }
		}

		public static IAgent start()
		{
			lock (sLock)
			{
				if (sAgent == null)
				{
					sCollector = new TcpListener(IPAddress.Loopback, 0);
					sCollector.Start();
					int port = ((IPEndPoint) sCollector.LocalEndpoint).Port;
					string home = Path.Combine(Path.GetTempPath(), "transports-tests-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(home);
					string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
					File.WriteAllText(profile,
						"introscope.agent.agentName=TransportsTests\n" +
						"collector.enabled=true\n" +
						"collector.url=tcp://127.0.0.1:" + port + "\n" +
						"agentManager.credential=" + kCredential + "\n" +
						"introscope.agent.ext.directory=" + Path.GetDirectoryName(typeof(AgentProcess).Assembly.Location) + "\n");
					SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
					AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("TransportsTests");
					sAgent = AgentShim.getAgent();
					Assert.NotNull(sAgent);
				}
				return sAgent;
			}
		}
	}
}
