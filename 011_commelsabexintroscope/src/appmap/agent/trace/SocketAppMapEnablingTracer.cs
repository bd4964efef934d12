/*
 * Limits the AppMap enabling tracer to client sockets: allocation returns this tracer only when
 * the invoked socket has recorded socket data that is not marked as server, and null otherwise, so
 * server-side and unknown sockets get no component.
 */
using System;
using System.Net.Sockets;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.socket;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.appmap.agent.trace
{
	public class SocketAppMapEnablingTracer:AppMapEnablingTracer
	{
		
		public SocketAppMapEnablingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		
		public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
		{
			Socket socket = (Socket) data.getInvocationObject();
			SocketData socketData = SocketTracer.getSocketData(socket);
			if (socketData != null)
			{
				if (!socketData.isServer())
				{
					return this;
				}
			}
			return null;
		}
	}
}
