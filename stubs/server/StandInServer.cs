// Stand-in for the central server (outside this project): listens on 127.0.0.1 for agents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.introscope.spec.server.beans.loadbalancing;
using com.melsabex.introscope.spec.server.beans.properties;
using com.melsabex.isengard.api;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.util.tree;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.thread;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// The server hub ("Server", the name agents expect of the server tier) with one post office
	/// that holds the registry and the services agents call. Each accepted socket becomes a
	/// ServerSocketTransport on this hub; the hub routes the agent's calls to the services.
	/// </summary>
	public sealed class StandInServer : IPostOfficeNotification
	{
		public const string kServerHubName = "Server";

		private TextWriter fOut;
		private IModuleFeedbackChannel fFeedback;
		private PostOfficeHub fHub;
		private PostOffice fPostOffice;
		private StandInRegistry fRegistry = new StandInRegistry();
		private MessageService fRegistryService;
		private List<MessageService> fServices = new List<MessageService>();
		private Dictionary<string, List<MessageService>> fBridges = new Dictionary<string, List<MessageService>>();
		private List<TcpListener> fListeners = new List<TcpListener>();
		private Thread fAcceptThread;
		private int fConnectionCount;
		private volatile bool fClosed;
		private int fTraceThresholdMillis = -1;

		/// <summary>
		/// A threshold of zero or more makes the server start a transaction-trace session on each
		/// agent once it is ready: calls that take at least that long are traced.
		/// </summary>
		public void setTraceThreshold(int millis)
		{
			fTraceThresholdMillis = millis;
		}

		public int getTraceThreshold()
		{
			return fTraceThresholdMillis;
		}

		public StandInServer(TextWriter output, SeverityLevel logLevel)
		{
			fOut = TextWriter.Synchronized(output);
			fFeedback = new SystemOutFeedbackChannel("ServerStandIn", logLevel);
			IThreadFactory threadFactory = new DefaultThreadFactory(true);
			fHub = new PostOfficeHub(kServerHubName, null, TransportConfiguration.getDefaultServerConfigurationNoHttpTunneling(), fFeedback, ClassGlue.getClassLoader(typeof(StandInServer)), threadFactory, new IndexedProperties());
			fHub.setPostOfficeNotification(this);
			fPostOffice = new PostOffice(fHub, "server_main");

			fRegistryService = new MessageService(fPostOffice);
			fRegistryService.initialize(typeof(IRegistryService), fRegistry);
			fRegistryService.allowAllGroupsToAccess();
			offer(typeof(ILoadBalancer), new StandInLoadBalancer());
			offer(typeof(IAgentManager), new StandInAgentManager(this));
			offer(typeof(IAppMapAgentService), new StandInAppMapAgentService(this));
			offer(typeof(IPropertyService), new StandInPropertyService());
			offer(typeof(com.melsabex.rave.server.api.IAgentServiceLocator), new StandInAgentServiceLocator(this));
		}

		/// <summary>Starts a service and enters it in the registry under its interface's name.</summary>
		private void offer(Type serviceInterface, IMessageService handler)
		{
			offer(serviceInterface, handler, null);
		}

		/// <summary>Offers the business-definition services with the definitions of a file.</summary>
		public void offerBizDefinitions(string path)
		{
			StandInBizDefinitions definitions = new StandInBizDefinitions(this, path);
			offer(typeof(com.melsabex.apm.spec.tess.beans.bizdefinition.IBizDefinitionLibrary), definitions);
			offer(typeof(com.melsabex.apm.spec.tess.beans.bizdefinition.IBizDefinitionUpdatesRegistrationService), definitions);
		}

		private HashSet<string> fWatchedAgents = new HashSet<string>();

		/// <summary>Starts the IWatchedAgent service of a ChangeDetector agent once.</summary>
		internal void offerWatchedAgent(string agentName)
		{
			lock (fWatchedAgents)
			{
				if (fWatchedAgents.Add(agentName))
				{
					offer(typeof(com.melsabex.rave.server.api.IWatchedAgent), new StandInWatchedAgent(this, agentName), agentName);
				}
			}
		}

		private void offer(Type serviceInterface, IMessageService handler, string location)
		{
			MessageService service = new MessageService(fPostOffice);
			service.initialize(serviceInterface, handler);
			service.allowAllGroupsToAccess();
			RegistryEntry entry = new RegistryEntry();
			entry.setAddress(service.getAddress());
			entry.setProperty(MessageService.kRegistryInterfaceProperty, serviceInterface.FullName);
			fRegistry.addEntry(fPostOffice.getSpecifier(), new DirectoryPath(RegisteredMessageService.getServiceName(serviceInterface, location)), entry);
			fServices.Add(service);
		}

		internal StandInRegistry getRegistry()
		{
			return fRegistry;
		}

		public PostOffice getPostOffice()
		{
			return fPostOffice;
		}

		/// <summary>Listens on 127.0.0.1 at the port (0: any free one); returns the port.</summary>
		public int start(int port)
		{
			return start(port, null, "");
		}

		/// <summary>
		/// Listens on 127.0.0.1 for agents whose socket carries the agent stream inside another
		/// protocol: wrap turns the accepted socket's stream into the agent stream (null: plain).
		/// </summary>
		public int start(int port, Func<Stream, Stream> wrap, string transport)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			fListeners.Add(listener);
			int actualPort = ((IPEndPoint) listener.LocalEndpoint).Port;
			fAcceptThread = new Thread(() => acceptLoop(listener, wrap));
			fAcceptThread.IsBackground = true;
			fAcceptThread.Name = "Server Stand-in Accept";
			fAcceptThread.Start();
			print("Listening on 127.0.0.1:" + actualPort + transport);
			return actualPort;
		}

		private void acceptLoop(TcpListener listener, Func<Stream, Stream> wrap)
		{
			while (!fClosed)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Thread connection = new Thread(() => acceptAgent(client, wrap));
				connection.IsBackground = true;
				connection.Name = "Server Stand-in Login";
				connection.Start();
			}
		}

		/// <summary>Handshake and login on the connection's own thread; a failed one is closed.</summary>
		private void acceptAgent(TcpClient client, Func<Stream, Stream> wrap)
		{
			EndPoint remote = client.Client.RemoteEndPoint;
			ServerSocketTransport transport;
			try
			{
				transport = new ServerSocketTransport(client, wrap == null ? client.GetStream() : wrap(client.GetStream()), KIsengardConstants.kIsengardProtocolVersion);
				client.NoDelay = true;
			}
			catch (Exception e)
			{
				print("Connection from " + remote + " refused: " + e.Message);
				client.Close();
				return;
			}
			login(transport, remote);
		}

		/// <summary>Handshake and login of an agent's transport (socket or tunnel); a failed one is closed.</summary>
		internal void login(ServerSocketTransport transport, EndPoint remote)
		{
			string clientHubName = "Agent" + Interlocked.Increment(ref fConnectionCount);
			try
			{
				transport.setTransportConfiguration(fHub.getDefaultTransportConfiguration());
				transport.setThreadFactory(fHub.getThreadFactory());
				transport.initialize(fHub);
				string group = transport.accept(kServerHubName, clientHubName, fRegistryService.getAddress());
				print("Connection from " + remote + " (group " + group + ", hub " + clientHubName + ")");
			}
			catch (Exception e)
			{
				print("Connection from " + remote + " refused: " + e.Message);
				transport.close();
			}
		}

		internal void addBridge(PostOfficeSpecifier agentPostOffice, MessageService bridge)
		{
			lock (fBridges)
			{
				List<MessageService> bridges;
				if (!fBridges.TryGetValue(agentPostOffice.getHubName(), out bridges))
				{
					bridges = new List<MessageService>();
					fBridges[agentPostOffice.getHubName()] = bridges;
				}
				bridges.Add(bridge);
			}
		}

		public void postOfficeAdded(PostOfficeSpecifier postOffice)
		{
		}

		/// <summary>An agent's post office went away: its bridges close.</summary>
		public void postOfficeRemoved(PostOfficeSpecifier postOffice)
		{
			List<MessageService> bridges;
			lock (fBridges)
			{
				if (!fBridges.TryGetValue(postOffice.getHubName(), out bridges))
				{
					return;
				}
				fBridges.Remove(postOffice.getHubName());
			}
			foreach (MessageService bridge in bridges)
			{
				StandInAgentBridge handler = (StandInAgentBridge) bridge.getInvocationHandler();
				print("Agent disconnected: " + handler.getAgentName());
				handler.close();
				bridge.close();
			}
		}

		/// <summary>A line to the output, stamped with the time.</summary>
		internal void print(string line)
		{
			fOut.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
			fOut.Flush();
		}

		/// <summary>
		/// One timeslice: the agent, the slice's end, then each metric with its value. A value the
		/// agent marks as holding no data (a blame context of the metric that recorded nothing) is
		/// left out.
		/// </summary>
		internal void printTimeslice(string agentName, AgentMetricData[] bindings)
		{
			StringBuilder text = new StringBuilder();
			long end = bindings.Length == 0 ? 0L : bindings[0].getDataValue().getStopTimestampInMillis();
			text.Append(DateTime.Now.ToString("HH:mm:ss")).Append(" Timeslice from ").Append(agentName).Append(" ending ").Append(DateTimeOffset.FromUnixTimeMilliseconds(end).LocalDateTime.ToString("HH:mm:ss")).Append(": ").Append(bindings.Length).Append(" metrics");
			AgentMetricData[] sorted = (AgentMetricData[]) bindings.Clone();
			Array.Sort(sorted, (a, b) => String.CompareOrdinal(a.getAgentMetric().ToString(null), b.getAgentMetric().ToString(null)));
			foreach (AgentMetricData binding in sorted)
			{
				if (binding.getTimeslicedValue() != null && binding.getTimeslicedValue().dataIsAbsent())
				{
					continue;
				}
				text.Append(Environment.NewLine).Append("    ").Append(binding.getAgentMetric().ToString(null)).Append(" = ").Append(binding.getDataValue().getValueAsString());
			}
			fOut.WriteLine(text.ToString());
			fOut.Flush();
		}

		/// <summary>Stops listening and closes the hub (and with it every agent's connection).</summary>
		public void close()
		{
			fClosed = true;
			foreach (TcpListener listener in fListeners)
			{
				listener.Stop();
			}
			fHub.close();
		}
	}
}
