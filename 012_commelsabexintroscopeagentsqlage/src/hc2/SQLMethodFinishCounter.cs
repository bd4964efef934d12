/*
 * Runs its base MethodFinishCounter's tracing for connection calls, except that Close or Dispose
 * on a connection already closed or broken is skipped. ITracer_startTrace makes this decision per
 * call and stores it in the InvocationData under a fixed key. ITracer_finishTrace reads it back,
 * so the two must run as a pair on the same data. On every finish, whether traced or not, the
 * connection's database and server are appended to the error context.
 */
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace;
using System.Data;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    /// <summary>
    /// The SQLMethodFinishCounter has been modified to check the state of the database before running 
    /// so that we don't have to depend on the bizmap to check that the database is open.
    /// </summary>
    public sealed class SQLMethodFinishCounter : MethodFinishCounter
    {
        private IAgent fAgent;
        private IModuleFeedbackChannel fLog;

        /// <summary>
        /// Key under which the start-time decision is kept in the InvocationData for the matching
        /// finish.
        /// </summary>
        private readonly string kShouldRunTracer = "sqlMethodFinishCounter_ShouldRunTracer";

        public SQLMethodFinishCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fAgent = agent;
            // Debug messages go out through the agent's feedback channel, tagged with the module
            // name "SQL Counter".
            this.fLog = new ModuleFeedbackChannelWrapper(fAgent.IAgent_getModuleFeedback(), new Module("SQL Counter"));
        }

        override public void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            bool isClosedOrDisposed = getDatabaseState(data);
            bool shouldRunTracer = false;

            if (!isClosedOrDisposed)
            {
                shouldRunTracer = true;
                base.ITracer_startTrace(tracerIndex, data);
            }

            // Stored even when false, because ITracer_finishTrace unboxes it without checking for
            // its absence.
            data.put(kShouldRunTracer, shouldRunTracer);
        }

        override public void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            IDbConnection connection = getConnection(data.getInvocationObject());
            if (null != connection)
            {
                string dataSource = "Unknown";
                string[] connectionStringParts = connection.ConnectionString.Split(';');
                // fishing around the string for the Server or Data Source - this could be improved if it needs to be more exact
                foreach (string part in connectionStringParts)
                {
                    // Matching is case-sensitive and expects no space before the key; the first
                    // match wins. Example: "Server=db1;Database=Sales" with Database "Sales"
                    // appends "SQL:Sales@db1"; with neither key present the server part stays
                    // "Unknown".
                    if (part.StartsWith("Server=") || part.StartsWith("Data Source="))
                    {
                        dataSource = part.Substring(part.IndexOf('=') + 1);
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(connection.Database))
                {
                    ErrorFeature.AppendErrorContext(ExecuteCommandUtils.kSQLAgentRawSQL + connection.Database + "@" + dataSource);
                }
                else
                {
                    fLog.debug("Failed to get database name from DB Connection.");
                }
            }
            else
            {
                fLog.debug("Failed to get DB Connection.");
            }

            bool shouldRunTracer = (bool)data.get(kShouldRunTracer);
            if (!shouldRunTracer)
            {
                //it is not opened and not broken and had not run the tracer in start
                return;
            }

            base.ITracer_finishTrace(tracerIndex, data);
        }

        private bool getDatabaseState(InvocationData data)
        {
            string methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            // Calls other than Close and Dispose are always traced.
            if (!(methodName.Equals("Close") || methodName.Equals("Dispose")))
            {
                return false;
            }

            IDbConnection connection = getConnection(data.getInvocationObject());
            // A traced object that isn't an IDbConnection keeps this default Closed state, so its
            // Close or Dispose is skipped.
            ConnectionState state = ConnectionState.Closed;
            if (null != connection)
            {
                state = connection.State;
            }

            return ConnectionState.Closed == state || ConnectionState.Broken == state;
        }

        private IDbConnection getConnection(object tracedObject)
        {
            if ((null != tracedObject) && tracedObject is IDbConnection)
            {
                return (IDbConnection)tracedObject;
            }

            return null;
        }
    }
}
