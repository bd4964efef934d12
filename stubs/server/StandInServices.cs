// Stand-in for the central server (outside this project): the services an agent calls while it
// registers and reports. They keep or print what the agent sends and compute nothing for it.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using com.melsabex.apm.spec.server.beans.clamp;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.api;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.introscope.spec.server.beans.loadbalancing;
using com.melsabex.introscope.spec.server.beans.properties;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.ongoingquery;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.util.tree;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// The registry the server hub owns: where services are found by path
	/// ("/service/&lt;interface&gt;"). Entries live in a RegistryServiceLocal tree.
	/// </summary>
	public sealed class StandInRegistry : IRegistryService
	{
		private RegistryServiceLocal fTree = new RegistryServiceLocal();
		private SortedDictionary<string, RegistryEntry> fEntries = new SortedDictionary<string, RegistryEntry>();
		private Action<DirectoryPath, RegistryEntry> fEntryAdded;

		/// <summary>Called after each entry is added (StandInDynamicInstrumentation watches for the agents' services).</summary>
		public void setEntryAddedListener(Action<DirectoryPath, RegistryEntry> listener)
		{
			fEntryAdded = listener;
		}

		public DirectoryPathAndEntry[] queryEntries(string query)
		{
			Regex pattern = new Regex("^(" + query + ")$");
			List<DirectoryPathAndEntry> matches = new List<DirectoryPathAndEntry>();
			lock (this)
			{
				foreach (KeyValuePair<string, RegistryEntry> pair in fEntries)
				{
					if (pattern.IsMatch(pair.Key))
					{
						matches.Add(new DirectoryPathAndEntry(new DirectoryPath(pair.Key), pair.Value));
					}
				}
			}
			return matches.ToArray();
		}

		/// <summary>
		/// Clients clone the registry through this; the stand-in sends them no copies, which the
		/// clone tolerates: its reads then go to this registry.
		/// </summary>
		public void registerOngoingQuery(string query, AQueryNotification notification)
		{
		}

		public void addEntry(PostOfficeSpecifier postOffice, DirectoryPath path, RegistryEntry entry)
		{
			lock (this)
			{
				fTree.addEntry(path, entry);
				fEntries[path.getPathString()] = entry;
			}
			if (fEntryAdded != null)
			{
				fEntryAdded(path, entry);
			}
		}

		public RegistryEntry getEntry(DirectoryPath path)
		{
			lock (this)
			{
				return fTree.getEntry(path);
			}
		}

		public void deleteEntry(DirectoryPath path)
		{
			lock (this)
			{
				fTree.deleteEntry(path);
				fEntries.Remove(path.getPathString());
			}
		}

		public string[] getSubDirectories(DirectoryPath path)
		{
			lock (this)
			{
				return fTree.getSubDirectories(path);
			}
		}
	}

	/// <summary>One server only: every agent stays on it (null: no other collector) and may send.</summary>
	public sealed class StandInLoadBalancer : ILoadBalancer
	{
		public ReconnectInfo getCollectorToReconnectTo(string host, string process, string name, int metricCount, string socketType)
		{
			return null;
		}

		public AdvancedReconnectInfo getCollectorReconnectList(string host, string hostIP, string process, string name, int metricCount, string socketType, bool hasFallback)
		{
			return new AdvancedReconnectInfo(ReconnectInfo.kEmptyReconnectInfoArray, false, true, true, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
		}

		/// <summary>The stand-in never rebalances, so it never calls the agent back.</summary>
		public void registerLoadBalancerNotification(LoadBalancerNotificationCallback callback, string agentQualifiedName)
		{
		}
	}

	/// <summary>Gives each agent its own bridge service, on the server's post office.</summary>
	public sealed class StandInAgentManager : IAgentManager
	{
		private StandInServer fServer;

		public StandInAgentManager(StandInServer server)
		{
			fServer = server;
		}

		public MessageServiceInfo createNewAgentBridgeService(Address asyncAgentControlChannelAddress, MessageServiceInfo syncAgentControlChannelInfo)
		{
			RemoteCallerInfo caller = PostOffice.getRemoteCallerInfo();
			PostOfficeSpecifier agentPostOffice = caller == null ? asyncAgentControlChannelAddress.getPostOffice() : caller.getRemotePostOffice();
			MessageService service = new MessageService(fServer.getPostOffice());
			service.initialize(typeof(IAgentBridgeService), new StandInAgentBridge(fServer, agentPostOffice, asyncAgentControlChannelAddress));
			service.allowAllGroupsToAccess();
			fServer.addBridge(agentPostOffice, service);
			return service.getServiceInfo();
		}
	}

	/// <summary>
	/// One agent's link: prints its registration and each timeslice of metrics it sends. Once the
	/// agent is ready, it tells the agent, over the agent's control pipe, to start sending.
	/// </summary>
	public sealed class StandInAgentBridge : IAgentBridgeService, IMessagePipeData
	{
		private StandInServer fServer;
		private PostOfficeSpecifier fAgentPostOffice;
		private Address fControlChannelAddress;
		private AAsyncMessagePipeEndpoint fControlChannel;
		private volatile string fAgentName;

		public StandInAgentBridge(StandInServer server, PostOfficeSpecifier agentPostOffice, Address controlChannelAddress)
		{
			fServer = server;
			fAgentPostOffice = agentPostOffice;
			fControlChannelAddress = controlChannelAddress;
		}

		/// <summary>Closes the control pipe to the agent, if open.</summary>
		public void close()
		{
			if (fControlChannel != null)
			{
				fControlChannel.close();
			}
		}

		public string getAgentName()
		{
			return fAgentName;
		}

		public string handleRegisterAgent(string host, string ipAddress, string process, string newName, bool clonedAgent)
		{
			return handleRegisterAgent(host, ipAddress, process, newName, clonedAgent, false, null, null);
		}

		public string handleRegisterAgent(string host, string ipAddress, string process, string newName, bool clonedAgent, int[] filterTypes)
		{
			return handleRegisterAgent(host, ipAddress, process, newName, clonedAgent, false, null, filterTypes);
		}

		/// <summary>The agent keeps the name it asks for.</summary>
		public string handleRegisterAgent(string host, string ipAddress, string process, string newName, bool clonedAgent, bool isLoadBalanced, string socketType, int[] filterTypes)
		{
			fAgentName = host + "|" + process + "|" + newName;
			fServer.print("Agent registered: " + fAgentName + " (address " + ipAddress + ", " + (socketType == null ? "socket" : socketType) + ")");
			return newName;
		}

		public void recordTimesliceBindingList(AgentMetricData[] bindings)
		{
			fServer.printTimeslice(fAgentName, bindings);
		}

		public void recordTimesliceBindingList(ICompressedTimesliceData bindings)
		{
			fServer.printTimeslice(fAgentName, bindings.toArray());
		}

		public void recordTimesliceBindingList(FastSerializedAgentMetricDataSet bindings)
		{
			fServer.printTimeslice(fAgentName, bindings.toArray());
		}

		public void handleMetricsWentAway(AgentMetric[] metrics)
		{
			fServer.print("Metrics went away from " + fAgentName + ": " + metrics.Length);
		}

		public void handleTransactions(TransactionComponentData[] transactions)
		{
			fServer.print("Transactions from " + fAgentName + ": " + transactions.Length);
			foreach (TransactionComponentData trace in transactions)
			{
				fServer.print("    trace from " + fAgentName + ": " + trace.getResource() + ", " + trace.getDurationInMillisecs() + " ms, " + trace.getParameterValue("Trace Type"));
				printComponents(trace, "        ");
			}
		}

		/// <summary>Prints the components a trace's component called, nested, with their durations.</summary>
		private void printComponents(TransactionComponentData component, string indent)
		{
			for (int i = 0; i < component.getCalledComponentCount(); i++)
			{
				TransactionComponentData called = component.getCalledComponent(i);
				fServer.print(indent + called.getResource() + ", " + called.getDurationInMillisecs() + " ms");
				printComponents(called, indent + "    ");
			}
		}

		public void handleClientDisconnect()
		{
			fServer.print("Agent disconnecting: " + fAgentName);
		}

		public void handleClientReadyToSendData()
		{
			fServer.print("Agent ready to send data: " + fAgentName);
			fControlChannel = new AAsyncMessagePipeEndpoint(fServer.getPostOffice(), typeof(IAsyncAgentControlChannel), this);
			fControlChannel.connectToPipeEndpoint(fControlChannelAddress);
			((IAsyncAgentControlChannel) fControlChannel.getPublisher()).startSendingData();
			if (fServer.getTraceThreshold() >= 0)
			{
				fServer.print("Starting a transaction trace session on " + fAgentName + ": calls of " + fServer.getTraceThreshold() + " ms or more");
				((IAsyncAgentControlChannel) fControlChannel.getPublisher()).updateTTFilter(new ThresholdTransactionTraceFilter(fServer.getTraceThreshold()), true);
			}
		}

		public void handleClampChanged(AgentMonitorEventContext eventCnt)
		{
			fServer.print("Metric clamp changed on " + fAgentName + ": " + eventCnt);
		}

		public string handleClientNameChanged(string host, string process, string newName, bool clonedAgent)
		{
			fAgentName = host + "|" + process + "|" + newName;
			fServer.print("Agent renamed: " + fAgentName);
			return newName;
		}

		public void handleRefreshConnectionRequest()
		{
		}

		public void setMetricShutoffState(AgentMetric metric, bool isShutoff)
		{
			fServer.print("Metric " + metric + (isShutoff ? " shut off" : " turned on") + " by " + fAgentName);
		}

		public void handleClientDynamicStatusChanged(int newStatus)
		{
			fServer.print("Agent status of " + fAgentName + ": " + newStatus);
		}

		public bool handleUpdateEdgeData(ListGlue edgeData)
		{
			fServer.print("Map edges from " + fAgentName + ": " + edgeData.size());
			return true;
		}

		public bool handleUpdateVertexData(ListGlue vertexData)
		{
			fServer.print("Map vertices from " + fAgentName + ": " + vertexData.size());
			return true;
		}

		/// <summary>The stand-in ages no map data: no granularity.</summary>
		public long getGranularityForAgent()
		{
			return 0L;
		}
	}

	/// <summary>The agents' map data: printed, never aged.</summary>
	public sealed class StandInAppMapAgentService : IAppMapAgentService
	{
		private StandInServer fServer;

		public StandInAppMapAgentService(StandInServer server)
		{
			fServer = server;
		}

		public bool handleUpdateEdgeData(ListGlue edgeData)
		{
			fServer.print("Map edges: " + edgeData.size());
			printEach(edgeData);
			return true;
		}

		public bool handleUpdateVertexData(ListGlue vertexData)
		{
			fServer.print("Map vertices: " + vertexData.size());
			printEach(vertexData);
			return true;
		}

		/// <summary>One line (or more: a vertex prints its properties below it) per element, as it reads itself.</summary>
		private void printEach(ListGlue data)
		{
			IteratorGlue iterator = data.iterator();
			while (iterator.hasNext())
			{
				fServer.print("  " + iterator.next());
			}
		}

		public long getGranularityForAgent()
		{
			return 0L;
		}
	}

	/// <summary>The stand-in holds no server properties: every lookup finds none.</summary>
	public sealed class StandInPropertyService : IPropertyService
	{
		public void getPropertiesAsync(IPropertySpecifier specifier, PropertyNotification notification)
		{
		}

		public PropertyEvent[] getProperties(IPropertySpecifier specifier)
		{
			return new PropertyEvent[0];
		}

		public int getNumberOfOngoingMatchers()
		{
			return 0;
		}

		public string getProperty(string propertyName, string defaultValue)
		{
			return defaultValue;
		}

		public string getProperty(string propertyName)
		{
			return null;
		}

		public FileGlue getInstallationRootDirectory()
		{
			return new FileGlue(AppDomain.CurrentDomain.BaseDirectory);
		}
	}
}
