/*
 * Counts finished calls as its base MethodFinishCounter does, except for Close or Dispose calls
 * whose target is not an open connection. ITracer_startTrace makes that decision and stores it in
 * the invocation data. ITracer_finishTrace reads the decision back, so the base start and finish
 * either both run or both are skipped.
 */
using System;
using System.Data;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;


namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class SQLMethodFinishCounter : MethodFinishCounter
    {
        private readonly String kShouldRunTracer = "sqlMethodFinishCounter_ShouldRunTracer";

        public SQLMethodFinishCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        { }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // True only for Close or Dispose on a target that is not open: closing an Open
            // connection returns false and is counted, while closing one that is already Closed
            // returns true and is skipped.
            bool stateHandled = getDatabaseState(data);

            bool shouldRunTracer = false;
            if (!stateHandled)
            {
                shouldRunTracer = true;
                // formatParameterizedName runs only on the counted path, ahead of
                // base.ITracer_startTrace.
                formatParameterizedName(data);
                base.ITracer_startTrace(tracerIndex, data);
            }

            // The flag is stored on both paths, because ITracer_finishTrace reads this key back
            // for the same invocation data.
            data.put(kShouldRunTracer, shouldRunTracer);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            bool answer = (Boolean)data.get_Renamed(kShouldRunTracer);
            if (!answer)
            {
                return;
            }

            base.ITracer_finishTrace(tracerIndex, data);
        }

        private bool getDatabaseState(InvocationData data)
        {
            String probeMethodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            if (!(probeMethodName.Equals("Close")) && !(probeMethodName.Equals("Dispose")))
            {
                return false;
            }

            IDbConnection conn = getConnection(data.getInvocationObject());

            // Because the state starts as Closed, a Close or Dispose on an object that is not an
            // IDbConnection is also treated as handled and is not counted.
            ConnectionState state = ConnectionState.Closed;
            if (conn != null)
            {
                state = conn.State;
            }

            return (state == ConnectionState.Closed || state == ConnectionState.Broken);
        }

        private IDbConnection getConnection(System.Object tracedObject)
        {
            if ((tracedObject != null) && (tracedObject is IDbConnection))
            {
                return (IDbConnection)tracedObject;
            }

            return null;
        }
    }
}
