// Stand-in for the central server (outside this project): its console program.
using System;
using System.Threading;
using com.melsabex.introscope.install;
using com.melsabex.util.feedback;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// ServerStandIn.exe [port]: listens on 127.0.0.1 (the port the agent's code defaults to
	/// unless given), answers the agents' handshake and the services they call while they
	/// register, and prints each agent that registers and each timeslice of metrics it sends.
	/// </summary>
	public static class ServerStandIn
	{
		public static int Main(string[] args)
		{
			int port = KIntroscopeConfigConstants.kDefaultAgentServerTCPPort;
			if (args.Length > 0 && !Int32.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: ServerStandIn.exe [port]");
				return 1;
			}
			StandInServer server = new StandInServer(Console.Out, SeverityLevel.WARN);
			server.start(port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
