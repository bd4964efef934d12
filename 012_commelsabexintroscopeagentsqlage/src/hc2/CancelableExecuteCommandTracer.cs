/*
 * Extends blame-point tracing so that each traced command invocation carries the SQL it ran as a
 * parameter. startTrace registers this tracer as the invocation's parameter callback. Later,
 * addParameters puts one entry into the map: the key is a label picked from the command type, and
 * the value is the normalized SQL.
 */
using System;
using System.Collections.Specialized;
using System.Data.Common;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;



namespace com.melsabex.introscope.agent.sqlagent.hc2 {
	/* This Tracer assumes that the Function being sampled has a
	* first arg that extends DbCommand. el.
	* 	public virtual int Execute(DbCommand command)
	* or
	* 	public virtual DataSet Execute(DbCommand command)
	*/
	public sealed class CancelableExecuteCommandTracer : BlamePointTracer, IInvocationDataParameterCallback
	{
		private SQLAgentConfiguration fConfiguration;
		
		private static readonly StringDictionary sTTKeyLookup;
		static CancelableExecuteCommandTracer()
		{
			// Maps command-type names to parameter keys. A type not listed here, such as
			// "Unknown", gets the key "SQL" in getTTKey.
			sTTKeyLookup = new StringDictionary();
			sTTKeyLookup.Add( "Dynamic", "Dynamic SQL");
			sTTKeyLookup.Add( "Prepared", "Prepared SQL");
			sTTKeyLookup.Add( "Stored Procedures", "Stored Procedure SQL");
			sTTKeyLookup.Add( "Table Access", "Database Table");
		}
		
		
		public CancelableExecuteCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}
		
		
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			base.ITracer_startTrace(tracerIndex, data);
			// The callback is set only when none is registered yet, so an earlier registration on
			// this invocation is not replaced.
			if  (!data.isParameterCallbackInitialized()) //Lazy initialization
				data.setParameterCallback(this);	
		}
		
		
		private String getTTKey(InvocationData data)
		{
			String commandType = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), data);
			String commandKeyFromType = (String) sTTKeyLookup[ commandType ];
			if (commandKeyFromType == null)
				commandKeyFromType = "SQL";
			return commandKeyFromType;
		}
		
		
		/// <seealso>
		/// IInvocationDataParameterCallback.addParameters
		/// </seealso>
		public void IInvocationDataParameterCallback_addParameters(InvocationData data, com.melsabex.dotnetglue.java.util.MapGlue paramsMap)
		{
			String commandKey = getTTKey(data);
			// The normalized SQL is capped at the maximum length from the agent's SQL
			// configuration, which the constructor loads.
			String sql = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), data, fConfiguration.getNormalizedMaxSQLLength());
			paramsMap.put(commandKey, sql);
		}
		
	}
}
