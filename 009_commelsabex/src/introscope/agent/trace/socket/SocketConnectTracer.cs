/*
 * Traces socket Connect calls. On entry it reads the remote address and port from the arguments,
 * finds or creates the socket's cached SocketData, and records an open on the matching monitor.
 * Server data gets an accept and an open on the per-port monitor; client data gets an open on the
 * monitor keyed by host name and port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.probe.net;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.socket
{
	public class SocketConnectTracer : SocketTracer, ITracer
	{
		private static Module sModule = new Module("SocketConnectTracer");
		public SocketConnectTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :
			base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			if (getAgent().IAgent_getModuleFeedback().isTraceEnabled())
			{
				getAgent().IAgent_getModuleFeedback().trace(sModule, "Start tracer");
			}
			if (data == null)
			{
				return;
			}
			Socket socket = (Socket)data.getInvocationObject();
			if (socket == null)
			{
				return;
			}
			SocketData socketData = null;
			String ipaddress = null;
			int port = 0;
			// With one or three arguments, the first is an IPEndPoint. With two or four, an
			// address is followed by a boxed int port. Any other count is logged and skipped.
			if (data.getInvocationParameterCount() == 1 || data.getInvocationParameterCount() == 3)
			{
				IPEndPoint ep = (IPEndPoint)data.getInvocationParameterAsObject(0);
				ipaddress = ep.Address.ToString();
				port = ep.Port;
			}
			else if (data.getInvocationParameterCount() == 2 || data.getInvocationParameterCount() == 4)
			{
				Object addressObj = data.getInvocationParameterAsObject(0);
				port = ((IntegerGlue)data.getInvocationParameterAsObject(1)).intValue();
				if (addressObj is IPAddress)
				{
					ipaddress = addressObj.ToString();
				}
				else if (addressObj is IPAddress[])
				{
					ipaddress = ((IPAddress[])addressObj)[0].ToString();
				}
				else if (addressObj is String)
				{
					ipaddress = (String)addressObj;
				}
			}
			else
			{
				getModuleFeedback().info("Connect called with unsupported number of arguments:" + data.getInvocationParameterCount().ToString());
				return;
			}
			// Existing data wins, so a socket that Listen already marked as a server keeps that
			// role. Only sockets with no entry get new client data, whose host name is resolved
			// through the agent's DNS service.
			socketData = getSocketData(socket);
			if (socketData == null)
			{
				socketData = createClientSocketData(socket, ipaddress, port);
			}
			if (socketData != null)
			{
				if (socketData.isServer())
				{
					ServerSocketMonitor serverMon = SocketMonitor.getServerSocketMonitor(socketData.getPort());
					serverMon.eventAccept();
					serverMon.eventOpen();
				}
				else
				{
					String hostName = socketData.getHostName();
					SocketMonitor clientMon = SocketMonitor.getClientSocketMonitor(hostName, socketData.getPort());
					clientMon.eventOpen();
				}
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (getAgent().IAgent_getModuleFeedback().isTraceEnabled())
			{
				getAgent().IAgent_getModuleFeedback().trace(sModule, "Finish tracer");
			}
		}
	}
}
