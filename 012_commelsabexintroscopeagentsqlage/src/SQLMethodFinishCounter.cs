/*
 * Counts finishes of traced database methods, but skips a Close or Dispose call made on a
 * connection that is already Closed or Broken. startTrace decides whether the base tracer should
 * run and stores that decision in the InvocationData under kShouldRunTracer. finishTrace reads the
 * decision back, so both calls must see the same InvocationData and start must come first. Calls
 * to any other method are always traced.
 */
using System;
using System.Data;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.heap;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent
{
	public sealed class SQLMethodFinishCounter : MethodFinishCounter
	{
		/// <summary>
		/// Key for the start-time decision. finishTrace casts the stored value straight to bool, so
		/// a value must have been put here first.
		/// </summary>
		private readonly String kShouldRunTracer = "sqlMethodFinishCounter_ShouldRunTracer";

		public SQLMethodFinishCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{}

		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			//If we are closing or disposing a connection, then only run
			//the tracer if the connection is open.
			bool isConnectionClosed = getDatabaseState(data);
            bool shouldRunNormalTracer = false;
			if (!isConnectionClosed)
			{
                shouldRunNormalTracer = true;
                base.formatParameterizedName(data);
				base.ITracer_startTrace(tracerIndex, data);
			}
			// The flag is stored on both branches, so finishTrace finds a value even when tracing
			// was skipped.
			data.put(kShouldRunTracer, shouldRunNormalTracer);
		}

		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			bool shouldRunNormalTracer = (bool) data.get(kShouldRunTracer);
			if (!shouldRunNormalTracer)
				return ;
			
			base.ITracer_finishTrace(tracerIndex, data);
		}

		private bool getDatabaseState(InvocationData data)
		{
			// Exact, case-sensitive match against the two method names.
			String methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
			if (!methodName.Equals("Close") && !methodName.Equals("Dispose"))
			{
				//Not closing or disposing. Let it run.
				return false;
			}

			IDbConnection connection = getConnection(data.getInvocationObject());
			// If the invocation object is not an IDbConnection, the state stays Closed. Close or
			// Dispose on such an object is therefore not traced.
			ConnectionState currentConnectonOpenState = ConnectionState.Closed;
			if (connection != null)
			{
				currentConnectonOpenState = connection.State;
			}

			return (ConnectionState.Closed == currentConnectonOpenState) ||
			       (ConnectionState.Broken == currentConnectonOpenState);
		}

		/// <summary>
		/// Returns null for a null object or for any object that is not an IDbConnection.
		/// </summary>
		private IDbConnection getConnection(Object tracedObject)
		{
			if (tracedObject != null)
			{
				if (tracedObject is IDbConnection)
				{
					return (IDbConnection)tracedObject;
				}
			}
			return null;
		}
	}
}
