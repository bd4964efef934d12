using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.probe.net;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.socket
{
	/// <summary>
	/// Represents an instance of SocketReceiveTracer tracer
	/// </summary>
	public class SocketReceiveTracer : SocketTracer, ITracer
	{
		private static Module sModule = new Module("SocketReceiveTracer");

		/// <summary>
		/// Constructs a new socket receive tracer.
		/// Each time an entry or exit is probed, this class gets called and its methods executed.
		/// </summary>
		/// <param name="agent"> the agent instance, so the tracer can make use of its facilities.</param>
		/// <param name="parameters"> tracing options specified in the current configuration</param>
		/// <param name="probe"> The probe specification for this tracer</param>
		/// <param name="sampleTracedObject"> A sample object being traced by this tracer</param>
		public SocketReceiveTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		/// <summary> Tracer method that is invoked at the start of the traced tracer method execution Socket.Receive()
		/// Invocation Data P(int buffer_length, byte array data) R(int ) S(Socket)
		/// </summary>
		/// <param name="tracerIndex"> the index of the tracer
		/// </param>
		/// <param name="data"> the data passed in from the instrumentation layer </param>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// The debug flag is read once and reused for every log call below.
			bool debug = getAgent().IAgent_getModuleFeedback().isDebugEnabled();
			if (debug)
			{
				getAgent().IAgent_getModuleFeedback().trace(sModule, "Start tracer");
			}

			// The traced object is assumed to be a Socket; a different type fails the cast.
			System.Net.Sockets.Socket socket = (System.Net.Sockets.Socket) data.getInvocationObject();
			// The monitor lookup may create server data for an unknown socket from its local
			// endpoint.
			SocketMonitor mon = getSocketMonitor(socket);
			if (mon != null)
			{
				// The invocation data goes to the monitor so the matching stop can close the same
				// read.
				mon.eventStartRead(data, false);
				if (debug)
				{
					getAgent().IAgent_getModuleFeedback().debug(sModule, "Event start read for socket " + socket);
				}
			}
			else
			{
				if (debug)
				{
					getAgent().IAgent_getModuleFeedback().debug("Socket data null for socket " + socket);
				}
			}
		}

		/// <summary> Finish tracer method invoked at the end of a C# Socket.Receive()
		/// Invocation Data P(int buffer_length, byte array data) R(int ) S(Socket)
		/// </summary>
		/// <param name="tracerIndex"> the index of the tracer
		/// </param>
		/// <param name="data"> the data passed in from the instrumentation layer
		/// </param>
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			bool debug = getAgent().IAgent_getModuleFeedback().isDebugEnabled();
			if (debug)
			{
				getAgent().IAgent_getModuleFeedback().trace(sModule, "Finish tracer");
			}
			System.Net.Sockets.Socket socket = (System.Net.Sockets.Socket) data.getInvocationObject();
			SocketMonitor mon = getSocketMonitor(socket);
			// A thrown exception ends the read without a length; only a normal return carries a
			// byte count.
			if (data.getInvocationThrownException() != null)
			{
				if (debug)
				{
					getAgent().IAgent_getModuleFeedback().debug(sModule, "Exception thrown in receive " + data.getInvocationThrownException());
				}
				if (mon != null)
				{
					// Each start read is paired with exactly one stop, with or without an
					// exception, when a monitor exists.
					mon.eventStopReadWithException(false);
					if (debug)
					{
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Event stop read with exception for socket " + socket);
					}
				}
				else
				{
					if (debug)
					{
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Socket monitor null for socket " + socket);
					}
				}
			}
			else
			{
				if (mon != null)
				{
					int length = 1;
					// The return value is the byte count from Receive, boxed as IntegerGlue; the
					// preset 1 is always replaced.
					length = ((IntegerGlue)data.getInvocationReturnValueAsObject()).intValue();
					// A zero length is passed on as is.
					mon.eventStopRead(length, false);
					if (debug)
					{
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Event stop read with length " + length);
					}
				}
				else
				{
					if (debug)
					{
						getAgent().IAgent_getModuleFeedback().error(sModule, "Socket monitor null for socket " + socket);
					}
				}
			}
		}
	}
}
