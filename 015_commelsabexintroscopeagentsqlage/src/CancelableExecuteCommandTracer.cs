/*
 * A blame-point tracer for command execution that, when configuration enables blame participation,
 * pushes a component carrying a transaction-trace key and the command's normalized SQL. The key
 * comes from the formatter's command-type label mapped through a fixed table, with "SQL" for any
 * label not in the table. On removal, the component is popped under the same configuration check.
 */
using System;
using System.Collections.Specialized;

using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;

using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.parameter;


namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class CancelableExecuteCommandTracer : BlamePointTracer
    {

        /// <summary>
        /// Maps the command-type labels produced by the formatter to transaction-trace keys; the
        /// keys must match those labels exactly, apart from case, since StringDictionary ignores
        /// case.
        /// </summary>
        private static readonly StringDictionary sTTKeyLookup = new StringDictionary();

        public CancelableExecuteCommandTracer(IAgent agent, AttributeListing parameters,
                                        ProbeIdentification probe,
                                        Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        static CancelableExecuteCommandTracer()
        {
            sTTKeyLookup.Add("Dynamic", "Dynamic SQL");
            sTTKeyLookup.Add("Prepared", "Prepared SQL");
            sTTKeyLookup.Add("Stored Procedures", "Stored Procedure SQL");
            sTTKeyLookup.Add("Table Access", "Database Table");
        }

        /// <summary>
        /// Both the key and the SQL are derived from the traced command through reflection, so a
        /// traced object that is not a command still adds a component, keyed "SQL" with the SQL
        /// text "null".
        /// </summary>
        protected override void addComponentToBlameStack(String component,
                                               InvocationData data)
        {
            if (fConfiguration.shouldParticipateInBlame())
            {
                String ttKey = getTTKey(data);
                String sql = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(),
                                                                                   data, fConfiguration.getNormalizedMaxSQLLength());
                base.getComponentTracer().addComponent(component, ttKey, sql);
            }
        }

        private String getTTKey(InvocationData data)
        {
            String commandType = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), data);
            String ttKey = (String)sTTKeyLookup[commandType];
            // Labels with no entry, such as "Unknown", make the indexer return null; they fall
            // back to the generic "SQL" key.
            if (ttKey == null)
            {
                ttKey = "SQL";
            }
            return ttKey;
        }

        /// <summary>
        /// Guarded by the same setting as the add, so removal is skipped exactly when the add was
        /// skipped, provided the setting does not change between the two calls.
        /// </summary>
        protected override void removeComponentFromBlameStack(String component,
                                                    InvocationData data)
        {
            if (fConfiguration.shouldParticipateInBlame())
            {
                base.getComponentTracer().removeComponent(component);
            }
        }

        private readonly SQLAgentConfiguration fConfiguration;
    }
}
