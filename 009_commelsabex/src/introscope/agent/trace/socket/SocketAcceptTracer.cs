using System.Net;
using System.Net.Sockets;
using com.melsabex.introscope.agent.probe.net;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.socket
{
	/// <summary>
	///     Traces the accepts on sockets and creates server side socket monitors.  These monitors are stored
	///     in the SocketMonitor class and are looked up by the port number.
	/// </summary>
	public class SocketAcceptTracer : SocketTracer, ITracer
	{
		private static Module sModule = new Module ("SocketAcceptTracer");

		public SocketAcceptTracer (IAgent agent, AttributeListing parameters, ProbeIdentification probe,
			object sampleTracedObject) :
			base (agent, parameters, probe, sampleTracedObject)
		{
			// blank constructor
		}

		// ========== ITracer Implementation ==========

		public override void ITracer_startTrace (int tracerIndex, InvocationData data)
		{
			if (getAgent ().IAgent_getModuleFeedback ().isTraceEnabled ()) {
				getAgent ().IAgent_getModuleFeedback ().trace (sModule, "Start tracer");
			}
		}

		public override void ITracer_finishTrace (int tracerIndex, InvocationData data)
		{
			if (getAgent ().IAgent_getModuleFeedback ().isTraceEnabled ()) {
				getAgent ().IAgent_getModuleFeedback ().trace (sModule, "Finish tracer");
			}

			// For accepted calls, we need to create a server socket to represent the new
			// network connection and track it since they do not call the connect method
			// (more or less).  Once it is created and stored in the monitor, we need to
			// issue an open
			ServerSocketMonitor accept =
				recordAcceptEvent (data);

			// A missing monitor for the port leaves the accept unrecorded and skips the open.
			if (accept != null) {
				accept.eventOpen ();
			}
		}

		// ========== METHODS ==========

		/// <summary>
		///     Records an open event based on the data in the invocation and the socket data. If the socket
		///     data is not present an error is logged and return.
		/// </summary>
		/// <param name="data">Invocation data from the tracer</param>
		private void recordOpenEvent (InvocationData data)
		{
			bool debug = getAgent ().IAgent_getModuleFeedback ().isDebugEnabled ();

			Socket socket = (Socket)data.getInvocationObject ();

			SocketData info =
				getSocketData (socket);

			// check to make sure that the SocketData was set.
			if (info != null) {
				// okay it was somewhere, so we can do some good now
				ServerSocketMonitor server =
					SocketMonitor.getServerSocketMonitor (info.getPort ());
				server.eventOpen ();

				if (debug) {
					getAgent ().IAgent_getModuleFeedback ()
						.trace (sModule, "Open event for client socket " + info);
				}
			} else {
				if (debug) {
					getAgent ().IAgent_getModuleFeedback ()
						.error ("Finish trace could not get socket data for " + info);
				}
			}
		}

		/// <summary>
		///     Records an accept event based on the data in the invocation. Checks for debugging information
		///     and reports debugging information through the correct channel.
		/// </summary>
		/// <param name="data">Invocation data from the tracer</param>
		/// <returns>The server socket monitor that corresponds to the accepted event that was recorded</returns>
		private ServerSocketMonitor recordAcceptEvent (InvocationData data)
		{
			bool debug = getAgent ().IAgent_getModuleFeedback ().isDebugEnabled ();

			Socket socket = (Socket)data.getInvocationObject ();

			if (debug) {
				getAgent ().IAgent_getModuleFeedback ()
					.debug (sModule, "Creating socket data for endpoint " + socket.LocalEndPoint);
			}

			// create the socket data
			SocketData info =
				createServerSocketData (socket,
					((IPEndPoint)socket.LocalEndPoint).Port);

			// now get the ServerSocketMonitor from the collection so we can tell
			// this one bit of code served its purpose (notice chances of having
			// agents be clients and servers, which means that a lot of checks are
			// required to make sure the accepts are tracked correctly) and to mark
			// it as traced
			ServerSocketMonitor server =
				SocketMonitor.getServerSocketMonitor (info.getPort ());

			if (server != null) {
				server.eventAccept ();

				if (debug) {
					getAgent ().IAgent_getModuleFeedback ().trace (sModule, "Accept event fired " + info);
				}
			} else {
				if (debug) {
					getAgent ().IAgent_getModuleFeedback ()
						.debug (sModule, "Could not get server socket monitor for socket " + info);
				}
			}

			return server;
		}
	}
}
