/*
 * Traces socket Close calls. On entry it finds the socket's monitor and records a close event. On
 * exit it removes the socket's cached data, so the cache no longer holds an entry for the closed
 * socket.
 */
using System;
using System.Net.Sockets;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.probe.net;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.socket
{
	public class SocketCloseTracer : SocketTracer, ITracer
	{
		private static Module sModule = new Module("SocketCloseTracer");
		public SocketCloseTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :
			base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			bool debug = getAgent().IAgent_getModuleFeedback().isDebugEnabled();
			Socket socket = (Socket)data.getInvocationObject();
			// When no data is cached, getSocketMonitor creates server data from the local endpoint
			// port, so a null here means that fallback also failed.
			SocketMonitor socketMonitor = getSocketMonitor(socket);
			if (socketMonitor != null)
			{
				socketMonitor.eventClose();
			}
			else
			{
				if (debug)
				{
					getAgent().IAgent_getModuleFeedback().debug("Socket data null for socket " + socket);
				}
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
			{
				getAgent().IAgent_getModuleFeedback().debug(sModule, "Finish tracer");
			}
			Socket socket = (Socket)data.getInvocationObject();
			// Removal runs in finish, after the close event in start has used the cached data. A
			// failure here is only logged.
			try
			{
				removeSocketData(socket);
			}
			catch (Exception)
			{
				getAgent().IAgent_getModuleFeedback().debug(sModule, "Exception cleaning up socket data for socket] " + socket);
			}
		}
	}
}
