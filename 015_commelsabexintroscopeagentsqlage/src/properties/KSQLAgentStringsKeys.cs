/*
 * Holds const message keys for the SQL agent's localized strings. Because C# const values are
 * compiled into the code that uses them, renaming a key's text requires rebuilding that code, and
 * each value must match a key that exists in the bundle.
 */
using System;

namespace com.melsabex.introscope.agent.sqlagent.properties
{
	/// <summary>
	/// This class serves as a centralized mechenism for accessing 
	/// the keys to message and error strings returned by the Sql Agent 
	/// localized string bundle.
	/// </summary>
	public sealed class KSQLAgentStringsKeys
	{
        public const System.String kSQLAgentLimitingSQLStatementAnalysisMessage = "SQLAgent_Limiting_Statement_Analysis";
		
		// configuration stuff
		public const System.String kSQLAgentConfiguredMaxSQLLengthMessage = "SQLAgent_Configured_Max_SQL_Length";
		public const System.String kSQLAgentConfiguredBlameParticipationMessage = "SQLAgent_Configured_Blame_Participation";
		/// <summary>
		/// These three keys cover the normalizer-extension settings: the plugin name, its error
		/// count and whether the predefined scheme runs first.
		/// </summary>
		public const System.String kSQLAgentConfiguredNormalizerExtensionMessage = "SQLAgent_Configured_Normalizer_Extension_Message";
		public const System.String kSQLAgentConfiguredNormalizerExtensionErrorCountMessage = "SQLAgent_Configured_Normalizer_Extension_ErrorCount_Message";
		public const System.String kSQLAgentConfiguredNormalizerExtensionRunPredefinedSchemeMessage = "SQLAgent_Configured_Normalizer_Extension_RunPredefinedScheme_Message";
		public const System.String kSQLAgentConfiguredToLowercaseDBNameMessage = "SQLAgent_Configured_ToLowercaseDBName_Message";
		
		public const System.String kSQLAgentTurnOffSQLMetricsMessage = "SQLAgent_Turn_Off_Metrics";
		
		public const System.String kSQLAgentReportOnlyArtMetricMessage = "SQLAgent_Report_Only_ART_Metric";
		
		public const System.String kSQLAgentRawSQLInTraceMessage = "SQLAgent_Raw_SQL_In_Trace";
		
		public const System.String kSQLAgentParamsInTraceMessage = "SQLAgent_Params_In_Trace";

		public const System.String kSQLAgentParamsCountInTraceMessage = "SQLAgent_Params_Count_In_Trace";
		
		/// <summary>
		/// The key names differ from the constant names in places, for example ParamsValueMaxLimit
		/// here, so callers must use the constants rather than retyping the text.
		/// </summary>
		public const System.String kSQLAgentParamsValueMaxLimitInTraceMessage = "SQLAgent_ParamsValueMaxLimit_In_Trace";
		
		public const System.String kSQLAgentTurnOffTraceMessage = "SQLAgent_Turn_Off_Trace";
		
		public const System.String kSQLAgentSQLParametersInTraceMessage = "SQLAgent_Raw_Parameters_In_Trace";
		
		/// <summary>
		/// The private constructor stops instances from being created; the class is accessed only
		/// through its constants.
		/// </summary>
		private KSQLAgentStringsKeys()
		{
		}
	}
}
