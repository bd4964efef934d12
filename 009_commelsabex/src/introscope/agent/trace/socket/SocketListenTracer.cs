/*
 * Traces socket Listen calls by marking the socket's cached SocketData as a server. This clears
 * its host, so later monitors are chosen by local port alone.
 */
using System;
using System.Net.Sockets;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.socket
{
	public class SocketListenTracer : SocketTracer, ITracer
	{
		private static Module sModule = new Module("SocketListenTracer");
		public SocketListenTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :
			base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			if (getAgent().IAgent_getModuleFeedback().isTraceEnabled())
			{
				getAgent().IAgent_getModuleFeedback().trace(sModule, "Start tracer");
			}
			Socket socket = (Socket)data.getInvocationObject();
			if (socket == null)
			{
				getModuleFeedback().warn("Unable to resolve socket object");
				return;
			}
			// Reads the cache directly rather than through getSocketMonitor, so no fallback data
			// is created. A socket with no entry only produces a warning.
			SocketData socketData = getSocketData(socket);
			if (socketData == null)
			{
				getModuleFeedback().warn("Listen called on socket with no bind");
				return;
			}
			// Changes the cached instance in place, so every tracer that looks up this socket
			// afterwards sees it as a server.
			socketData.convertToServer();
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
