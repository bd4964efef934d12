using System; 
using System.Runtime.CompilerServices;
using System.Data;

using com.melsabex.introscope.agent.sqlagent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using com.melsabex.util.adt;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	/// <summary>
	/// Subclasses method finish counter to only function if the calls are within an valid
	/// connection.
	/// </summary>
	public sealed class SQLMethodFinishCounter : MethodFinishCounter
	{
		public SQLMethodFinishCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent,parameters,probe,sampleTracedObject)
		{
		}

		private readonly String kShouldRunTracer = "sqlMethodFinishCounter_ShouldRunTracer";

		/// <summary>
		/// The decision is made once at start and stored on the invocation, so finish skips the
		/// base counter exactly when start skipped it.
		/// </summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			bool isBroken = getDatabaseState(data);

			bool shouldRunTracer = false;

			if( !isBroken )
			{
				shouldRunTracer = true;
				base.ITracer_startTrace(tracerIndex, data);
			}

			data.put(kShouldRunTracer, shouldRunTracer);

		}
		
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// Throws if the flag was never stored, so finish relies on start having run for the
			// same invocation.
			bool shouldRunTracer = (bool) data.get(kShouldRunTracer);

			if( !shouldRunTracer )
			{
				return;
			}

			base.ITracer_finishTrace(tracerIndex, data);
		}

		private bool getDatabaseState(InvocationData data)
		{
			//get the method name from the probe
			String methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();

			//if not Close or Dispose then report as valid
			if(! (methodName.Equals("Close") || methodName.Equals("Dispose")))
			{
				// Only Close and Dispose are checked against the connection; any other method
				// always counts.
				return false;
			}

			//if we are doing a close call get the status from the connection
			IDbConnection conn = getConnection(data.getInvocationObject());
			// With no connection object, the state stays Closed, so a Close or Dispose call on a
			// non-connection is not counted.
			ConnectionState state = ConnectionState.Closed;
			if(conn != null)
			{
				state = conn.State;
			}
			
			//if Closed or Broken return broken
			return state == ConnectionState.Closed || state == ConnectionState.Broken;
		}

	    private IDbConnection getConnection(Object tracedObject)
	    {
	        if(tracedObject != null && tracedObject is IDbConnection)
	        {
	            return (IDbConnection) tracedObject;
	        }
	        else
	        {
	            return null;
	        }
	    }
	}
}
