/*
 * Reports a SQL command execution as a blame component when the SQL agent configuration allows
 * blame participation. The component is named with a key chosen from the command's type and
 * carries the normalized SQL. It is removed at the end of the call, under the same configuration
 * check.
 */
using System;
using System.Collections.Specialized;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent
{

    public sealed class CancelableExecuteCommandTracer : BlamePointTracer
    {

        /// <summary>
        /// Maps the command-type labels produced by CancelableDatabaseNameFormatter.getCommandType
        /// to component keys. StringDictionary keys are case-insensitive.
        /// </summary>
        static readonly StringDictionary sTTKeyLookup = new StringDictionary();

        static CancelableExecuteCommandTracer()
        {
            sTTKeyLookup.Add("Dynamic", "Dynamic SQL");
            sTTKeyLookup.Add("Prepared", "Prepared SQL");
            sTTKeyLookup.Add("Stored Procedures", "Stored Procedure SQL");
            sTTKeyLookup.Add("Table Access", "Database Table");
        }

        private readonly SQLAgentConfiguration fConfiguration;

        public CancelableExecuteCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        protected override void addComponentToBlameStack(String component, InvocationData data)
        {
            if (fConfiguration.shouldParticipateInBlame())
            {
                String ttKey = getTTKey(data);
                String sql = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), data, fConfiguration.getNormalizedMaxSQLLength());
                getComponentTracer().addComponent(component, ttKey, sql);
            }
        }

        private string getTTKey(InvocationData data)
        {
            string commandType = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), data);
            // StringDictionary returns null for a missing key, so "Unknown" or any other unmapped
            // label falls back to "SQL".
            string ttkey = (String)sTTKeyLookup[commandType];
            if (ttkey == null)
            {
                ttkey = "SQL";
            }
            return ttkey;
        }

        protected override void removeComponentFromBlameStack(String component, InvocationData data)
        {
            if (fConfiguration.shouldParticipateInBlame())
            {
                getComponentTracer().removeComponent(component);
            }
        }
    }
}
