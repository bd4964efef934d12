using System;
using System.Net;
using System.Net.Sockets;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.probe.net;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using IAgent = com.melsabex.introscope.agent.IAgent;
using DataAccumulatorFactory = com.melsabex.introscope.agent.stat.DataAccumulatorFactory;
using StringUtils = com.melsabex.util.StringUtils;
using IDnsService = com.melsabex.introscope.agent.dns.IDnsService;

namespace com.melsabex.introscope.agent.trace.socket
{
	/// <summary>
	/// Contains common code for all socket based tracers
	/// The tracers based on this class are
	/// SocketCloseTracer - handles the Close request, called before the socket is closed
	/// SocketConnectTracer - handles the Connect request, this is called before a connection is created (for clients) or accepted (for servers)
	/// SocketListenTracer - handles the Listen request, marks the socket as a server socket
	/// SocketReceiveTracer - handles a data receive event
	/// SocketSendTracer - handles a data send event
	/// </summary>
	public class SocketTracer : ASingleInstanceTracerFactory, ITracer
	{
		/// <summary>
		/// One shared lock object guards every read and write of the socket data cache.
		/// </summary>
		private static SocketDataLock sLock = new SocketDataLock();
		private sealed class SocketDataLock
		{
		}
		private static SocketDataLock getSocketDataLock()
		{
			return sLock;
		}

		/// <summary>
		/// The static agent is set by every constructor; the static helpers need a tracer to have
		/// been built first.
		/// </summary>
		private static IAgent sAgent;
		/// <summary>
		/// Keyed by object identity with weak keys, so a socket that is never closed does not stay
		/// alive because of this entry.
		/// </summary>
		private static WeakIdentityHashMap sDataCache = new WeakIdentityHashMap();

		private static bool sReportRateMetrics;

		private static bool shouldAnnotateTT;

		/// <summary> 
		/// Constructs the tracers and records the agent instance.
		/// </summary>
		/// <param name="agent"> the agent instance, so the tracer can make use of its facilities.</param>
		/// <param name="parameters"> tracing options specified in the current configuration</param>
		/// <param name="probe"> The probe specification for this tracer</param>
		/// <param name="sampleTracedObject"> A sample object being traced by this tracer</param>
		public SocketTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// The reentrancy level is set per instance, using instance-level reentrancy as the
			// default.
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);
			sAgent = agent;
		}

		/// <summary>
		/// Returns the data accumulator factory
		/// 
		/// </summary>
		protected static DataAccumulatorFactory getDataAccumulatorFactory()
		{
			if (sAgent != null)
			{
				return sAgent.IAgent_getDataAccumulatorFactory();
			}
			return null;
		}

		/// <summary>
		/// Returns the socket data for the socket.
		/// 
		/// </summary>
		/// <param name="socket"> the Socket reference </param>
		/// <returns> socket data
		/// @since 2.2 </returns>
		public static SocketData getSocketData(Socket socket)
		{
			// Reads take the same lock as put and remove.
			lock(getSocketDataLock())
			{
				if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
				{
					getAgent().IAgent_getModuleFeedback().debug("Getting socket data for " + socket + " - " + sDataCache.get_Renamed(socket));
				}
				return (SocketData) sDataCache.get_Renamed(socket);
			}
		}

		/// <summary>
		/// Registers the SocketData for this Socket instance in a cache
		/// </summary>
		/// <param name="socket"> Socket we are tracking </param>
		/// <param name="ep"> remote end point of a conenction </param>
		protected static SocketData createClientSocketData(Socket socket, IPEndPoint ep)
		{
			SocketData sockData = new SocketData(ep);
			lock(getSocketDataLock())
			{
				sDataCache.put(socket, sockData);
			}
			return sockData;
		}

		/// <summary>
		/// </summary>
		/// <param name="socket"> </param>
		/// <param name="address"> </param>
		/// <param name="port">
		///  @since 2.2 </param>
		protected static SocketData createClientSocketData(Socket socket, String address, int port)
		{
			// The host name is resolved before the lock is taken, so a DNS lookup never blocks
			// other cache writers.
			SocketData sockData = new SocketData(address, port, getHostNameFromHostIp(address));
			lock(getSocketDataLock())
			{
				sDataCache.put(socket, sockData);
			}
			return sockData;
		}

		/// <summary>
		/// Registers a SocketData instance for this server socket
		/// </summary>
		/// <param name="socket"> Socket we are tracking </param>
		/// <param name="port">
		///  @since 2.2 </param>
		protected static SocketData createServerSocketData(Socket socket, int port)
		{
			SocketData sockData = new SocketData(port);
			lock(getSocketDataLock())
			{
				sDataCache.put(socket, sockData);
			}
			return sockData;
		}

		/// <summary>
		/// Removes the socket data for the given socket.
		/// </summary>
		/// <param name="socket"> Socket we are tracking </param>
		protected static void removeSocketData(Socket socket)
		{
			lock(getSocketDataLock())
			{
				if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
				{
					getAgent().IAgent_getModuleFeedback().debug("Removing socket data for " + socket);
				}
				sDataCache.remove(socket);
			}
		}

		/// <summary>
		/// Maps a socket to a server monitor by port or a client monitor by host name and port.
		/// </summary>
		protected SocketMonitor getSocketMonitor(Socket socket)
		{
			SocketData sockdata = getSocketData(socket);
			SocketMonitor socketMonitor = null;
			if (sockdata != null)
			{
				if (sockdata.isServer())
				{
					socketMonitor = SocketMonitor.getServerSocketMonitor(sockdata.getPort());
				}
				else
				{
					String hostName = sockdata.getHostName();
					socketMonitor = SocketMonitor.getClientSocketMonitor(hostName, sockdata.getPort());
				}
			}
            else
			{
                	// Unknown sockets are treated as servers on their local port; a socket with no
                	// local endpoint throws, and that is caught, leaving null.
                	try
                	{
                		//It is possible that the agent did not see all the required calls to maintain a socket
                		//data instance. For instance, listen or bind. So, lets get our socket data anyway to characterize it.
                		sockdata = createServerSocketData(socket, ((IPEndPoint)socket.LocalEndPoint).Port);
                		socketMonitor = SocketMonitor.getServerSocketMonitor(sockdata.getPort());
                		if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
                		{
							getAgent().IAgent_getModuleFeedback().debug("Null socket data for " + socket);
                		}
                	}
                	catch (Exception)
                	{
                	}
            }
			return socketMonitor;
		}

		protected static IAgent getAgent()
		{
			return sAgent;
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
		}


		private ReentrancyLevel fReentrancyLevel;
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}

		/// <returns> true if shut off </returns>
		public override bool ITracerFactory_isShutoff()
		{
			// Never reports itself as shut off.
			return false;
		}

		/// <summary>
		/// Checks whether the given address is a loopback address.
		/// </summary>
		/// <returns> true if the address parses and is a loopback address </returns>
		private static bool isIpaddressLoopBack(String ipAddress)
		{
		   	// Text that does not parse as an IP address counts as not loopback.
		   	try
			{
				IPAddress aIPAddress = IPAddress.Parse(ipAddress);

				return IPAddress.IsLoopback(aIPAddress);
			} 
			catch
			{
				return false;
			}
		}


		/// <summary>
		/// Falls back to the given address when there is no agent or DNS service.
		/// </summary>
		private static String getHostNameFromHostIp(String ipAddress)
		{
		    if (sAgent != null)
		    {
		        
		        IDnsService  fDnsService = sAgent.IAgent_getDnsService();

				if (fDnsService != null)
				{
				    // Dashes are turned back into colons so an IPv6 address stored in dashed form
				    // can be looked up.
				    String ipAddr = ipAddress.Replace('-', ':');

				    // Loopback addresses use the local machine name instead of a DNS lookup.
				    if (isIpaddressLoopBack(ipAddress))
				    {
				        return Dns.GetHostName();
				    }
				    else
				    {
				        String hostname = fDnsService.getDnsHostNameByIPAddr(ipAddr);
				        return hostname;
				    }
				}
				return ipAddress;
		    }
            return ipAddress;
        }
	}
}
