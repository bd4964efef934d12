using System.Net;
using System.Net.Sockets;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.socket
{
	/// <summary>
	///     Traces the bind method on a new socket.  This provides us with a quick and easy way to register the
	///     outbound stream.  The bind method is just before the connect method is called and does not block,
	///     so we have not effected the timing of the BT.
	/// </summary>
	public class SocketBindTracer : SocketTracer, ITracer
	{
		private static Module sModule = new Module ("SocketBindTracer");

		public SocketBindTracer (IAgent agent, AttributeListing parameters, ProbeIdentification probe,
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

			Socket socket =
				(Socket)data.getInvocationObject ();

			if (socket == null) {
				getModuleFeedback ()
					.warn ("Unable to resolve socket object");
				// Without the socket there is nothing to attach client data to.
				return;
			}

			// Only the single-argument overload is handled, and its argument is taken as an
			// IPEndPoint.
			if (data.getInvocationParameterCount () != 1) {
				getModuleFeedback ()
					.warn ("Bind called with " + data.getInvocationParameterCount () + " arguments");

				return;
			}

			IPEndPoint endpoint =
				(IPEndPoint)data.getInvocationParameterAsObject (0);

			// Data is registered on entry, before bind runs, so it exists even if bind later
			// fails.
			createClientSocketData (socket, endpoint);
		}

		public override void ITracer_finishTrace (int tracerIndex, InvocationData data)
		{
			if (getAgent ().IAgent_getModuleFeedback ().isTraceEnabled ()) {
				getAgent ().IAgent_getModuleFeedback ().trace (sModule, "Finish tracer");
			}
		}
	}
}
