/*
 * Puts the executing SQL command on the blame stack while it runs, when the SQL agent
 * configuration allows blame participation. The stack entry carries a key chosen from the command
 * type, plus the normalized SQL text; both are resolved through DatabaseNameFormatter from the
 * traced command.
 */
using System;
using System.Collections.Specialized;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent
{
    // NORMALIZED SQL STATEMENT keys for blame stack as distinct from metric name
    public sealed class ExecuteCommandTracer : BlamePointTracer
    {
        private readonly SQLAgentConfiguration fConfiguration;

        public ExecuteCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            :
                base(agent, parameters, probe, sampleTracedObject)
        {
            fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        /// <summary>
        /// The configuration flag is read on every call, not once at construction.
        /// </summary>
        protected override void addComponentToBlameStack(String component, InvocationData data)
        {
            if (fConfiguration.shouldParticipateInBlame())
            {
                String ttKey = getTTKey(data);
                String normalizedSQL
                =
                    DatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), data,
                        fConfiguration.getNormalizedMaxSQLLength());
                getComponentTracer().addComponent(component, ttKey, normalizedSQL);
            }
        }

        private String getTTKey(InvocationData data)
        {
            // "stored procedures", "table access", "dynamic", "prepared"
            String commandType = DatabaseNameFormatter.getCommandType(getModuleFeedback(), data);

            // StringDictionary returns null for a missing key and compares keys without regard to
            // case, so "Unknown" (from a null command or an unlisted CommandType) falls back to
            // "SQL". Example: a Text command not marked prepared gives "Dynamic" and then "Dynamic
            // SQL".
            String ttKey = sTTKeyLookup[commandType];
            if (ttKey == null)
            {
                ttKey = "SQL"; // generic
            }
            return ttKey;
        }

        private static StringDictionary sTTKeyLookup = new StringDictionary();

        static ExecuteCommandTracer()
        {
            // Keys must match the labels that DatabaseNameFormatter.getCommandType returns.
            sTTKeyLookup.Add("Dynamic", "Dynamic SQL");
            sTTKeyLookup.Add("Prepared", "Prepared SQL");
            sTTKeyLookup.Add("Stored Procedures", "Stored Procedure SQL");
            sTTKeyLookup.Add("Table Access", "Database Table");
        }

        /// <summary>
        /// Checks the same flag as addComponentToBlameStack, so when blame participation is off,
        /// neither add nor remove runs.
        /// </summary>
        protected override void removeComponentFromBlameStack(String component, InvocationData data)
        {
            if (fConfiguration.shouldParticipateInBlame())
            {
                getComponentTracer().removeComponent(component);
            }
        }
    }
}
