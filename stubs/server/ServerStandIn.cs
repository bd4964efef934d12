// Stand-in for the central server (outside this project): its console program.
using System;
using System.Threading;
using com.melsabex.introscope.install;
using com.melsabex.util.feedback;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// ServerStandIn.exe [port [trace-threshold-ms [bizdefs-file]]]: listens on 127.0.0.1 (the port the agent's code defaults to
	/// unless given), answers the agents' handshake and the services they call while they
	/// register, and prints each agent that registers and each timeslice of metrics it sends. With
	/// a threshold (-1: none) it starts a transaction-trace session on each agent, as the server's user does;
	/// with a file it hands the agents the business definitions written there (StandInBizDefinitions);
	/// with --di CALLING-CLASS CALLING-METHOD CLASS METHOD it asks each agent once for a dynamic
	/// directive (StandInDynamicInstrumentation), and with --di-permanent LABEL for it as a permanent one.
	/// </summary>
	public static class ServerStandIn
	{
		public static int Main(string[] args)
		{
			int port = KIntroscopeConfigConstants.kDefaultAgentServerTCPPort;
			int traceThreshold = -1;
			StandInTransports transports = new StandInTransports();
			args = transports.parse(args);
			StandInDynamicInstrumentation dynamicInstrumentation = new StandInDynamicInstrumentation();
			args = dynamicInstrumentation.parse(args);
			if ((args.Length > 0 && !Int32.TryParse(args[0], out port)) || (args.Length > 1 && !Int32.TryParse(args[1], out traceThreshold)))
			{
				Console.Error.WriteLine("usage: ServerStandIn.exe [port [trace-threshold-ms [bizdefs-file]]]");
				return 1;
			}
			StandInServer server = new StandInServer(Console.Out, SeverityLevel.WARN);
			server.setTraceThreshold(traceThreshold);
			if (args.Length > 2)
			{
				server.offerBizDefinitions(args[2]);
			}
			server.start(port);
			transports.start(server);
			dynamicInstrumentation.start(server);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
