using System.Net.Sockets;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.socket;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.appmap.agent.trace.hc2 {
    /// <summary>
    /// This tracer enables app map tracing for client sockets only.
    /// </summary>
    public class SocketAppMapEnablingTracer : AppMapMarkerTracer {

        public SocketAppMapEnablingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject) {
        }

        /// <summary>
        /// Returning null allocates no tracer, so app map tracing stays off for server sockets and
        /// for sockets with no socket data.
        /// </summary>
        public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data) {
            // Assumes the traced object is a Socket; any other type throws an invalid cast.
            Socket socket = (Socket)data.getInvocationObject();
            SocketData socketData = SocketTracer.getSocketData(socket);
            if (socketData != null && !socketData.isServer()) {
                // A client connect opens the app map cursor that finishTrace replays.
                data.setHasNewCursor();
                return this;
            }

            return null;
        }

    }

}
