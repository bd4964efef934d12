using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.probe.net;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.socket
{
	/// <summary>
	/// Represents an instance of SocketSendTracer tracer
	/// </summary>
	public class SocketSendTracer : SocketTracer, ITracer
	{
		private static Module sModule = new Module("SocketSendTracer");

		/// <summary>
		/// Constructs a new socket send tracer.
		/// Each time an entry or exit is probed, this class gets called and its methods executed.
		/// </summary>
		/// <param name="agent"> the agent instance, so the tracer can make use of its facilities.</param>
		/// <param name="parameters"> tracing options specified in the current configuration</param>
		/// <param name="probe"> The probe specification for this tracer</param>
		/// <param name="sampleTracedObject"> A sample object being traced by this tracer</param>
		public SocketSendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		/// <summary> Tracer method that is invoked at the start of the traced tracer method execution Socket.Send()
		/// Invocation Data P(int buffer_length, byte array data) R(int ) S(Socket)
		/// </summary>
		/// <param name="tracerIndex"> the index of the tracer
		/// </param>
		/// <param name="data"> the data passed in from the instrumentation layer </param>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// The debug flag is read once and reused for the log calls.
			bool debug = getAgent().IAgent_getModuleFeedback().isDebugEnabled();
			if (debug)
			{
				getAgent().IAgent_getModuleFeedback().trace(sModule, "Start tracer");
			}

			System.Net.Sockets.Socket socket = (System.Net.Sockets.Socket) data.getInvocationObject();
			// Looking up the monitor may register server data for an untracked socket from its
			// local endpoint.
			SocketMonitor mon = getSocketMonitor(socket);
			if (mon != null)
			{
				// The invocation data is passed so the monitor can match this start to the stop
				// below.
				mon.eventStartWrite(data, false);
			}
			else
			{
				if (debug)
				{
					getAgent().IAgent_getModuleFeedback().debug(sModule, "Socket monitor null for socket");
				}
			}
		}

		/// <summary> Finish tracer method invoked at the end of a C# Socket.Send()
		/// Invocation Data P(int buffer_length, byte array data) R(int ) S(Socket) T(null)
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
				getAgent().IAgent_getModuleFeedback().debug(sModule, "Finish tracer");
			}
			System.Net.Sockets.Socket socket = (System.Net.Sockets.Socket) data.getInvocationObject();
			SocketMonitor mon = getSocketMonitor(socket);
			if (mon != null)
			{
				// A send that threw has no return value, so only the exception path is reported.
				if (data.getInvocationThrownException() != null)
				{
					if (debug)
					{
						getAgent().IAgent_getModuleFeedback().debug("Exception thrown in send " + data.getInvocationThrownException());
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Event stop write for socket");
					}
					mon.eventStopWriteWithException(false);
				}
				else
				{
					// The return value is the number of bytes sent, boxed as IntegerGlue.
					int length = ((IntegerGlue)data.getInvocationReturnValueAsObject()).intValue();
					// Each start write reaches exactly one stop call when a monitor exists.
					mon.eventStopWrite(length, false);
				}
			}
			else
			{
				if (debug)
				{
					getAgent().IAgent_getModuleFeedback().debug(sModule, "Socket monitor null for socket");
				}
			}
		}
	}
}
