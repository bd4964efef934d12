/*
 * Blame-point tracer for command execution that adds the command's normalized SQL to the
 * invocation's parameters, under a key chosen from the command type. ITracer_startTrace registers
 * this object as the parameter callback. IInvocationDataParameterCallback_addParameters later
 * builds the key with getTTKey and fetches the SQL, trimmed to the configured maximum length.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class CancelableExecuteCommandTracer : BlamePointTracer , IInvocationDataParameterCallback
	{
		readonly private SQLAgentConfiguration fConfiguration;

		/// <summary>
		/// Maps command-type labels to parameter keys; StringDictionary matches keys without regard
		/// to case.
		/// </summary>
		private static readonly StringDictionary sTTKeyLookup;

		static CancelableExecuteCommandTracer() {
			sTTKeyLookup = new StringDictionary();
			sTTKeyLookup.Add("Dynamic", "Dynamic SQL");
			sTTKeyLookup.Add("Prepared", "Prepared SQL");
			sTTKeyLookup.Add("Stored Procedures", "Stored Procedure SQL");
			sTTKeyLookup.Add("Table Access", "Database Table");
		}
		

		public CancelableExecuteCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base( agent, parameters, probe, sampleTracedObject) {
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data) {
			base.ITracer_startTrace(tracerIndex, data);

			/* add trace information */
			if (!data.isParameterCallbackInitialized()) {
				data.setParameterCallback(this);
			}
		}
		
		private String getTTKey(InvocationData data) {
			String commandType = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), data);
			String ttKey = sTTKeyLookup[commandType];
			// An unlisted type falls back to the plain key. For example, "Table Access" gives
			// "Database Table", while "Unknown" gives "SQL".
			if (ttKey == null) {
				ttKey = "SQL";
			}
			return ttKey;
		}

		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue paramsMap) {
			String ttKey = getTTKey(data);
			String normalizedSql = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), data, fConfiguration.getNormalizedMaxSQLLength()); 
			paramsMap.put(ttKey, normalizedSql);
		}
	}
}
