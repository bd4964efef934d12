/*
 * String keys for messages about the SQL agent's settings, one per setting. They cover statement
 * analysis limits, maximum SQL length, blame participation, normalizer extensions, lowercasing
 * database names, turning metrics or traces off, and reporting only the ART metric. They also
 * cover putting raw SQL, parameters, parameter count and parameter value length limits into
 * traces.
 */
namespace com.melsabex.introscope.agent.sqlagent.properties
{
	public sealed class KSQLAgentStringsKeys
    {
		public const string kSQLAgentLimitingSQLStatementAnalysisMessage = @"SQLAgent_Limiting_Statement_Analysis" ;

		public const string kSQLAgentConfiguredMaxSQLLengthMessage = @"SQLAgent_Configured_Max_SQL_Length" ;

		public const string kSQLAgentConfiguredBlameParticipationMessage = @"SQLAgent_Configured_Blame_Participation" ;

		public const string kSQLAgentConfiguredNormalizerExtensionMessage = @"SQLAgent_Configured_Normalizer_Extension_Message" ;

		public const string kSQLAgentConfiguredNormalizerExtensionErrorCountMessage = @"SQLAgent_Configured_Normalizer_Extension_ErrorCount_Message" ;

		public const string kSQLAgentConfiguredNormalizerExtensionRunPredefinedSchemeMessage = @"SQLAgent_Configured_Normalizer_Extension_RunPredefinedScheme_Message" ;

		public const string kSQLAgentConfiguredToLowercaseDBNameMessage = @"SQLAgent_Configured_ToLowercaseDBName_Message" ;

		public const string kSQLAgentTurnOffSQLMetricsMessage = @"SQLAgent_Turn_Off_Metrics" ;

		public const string kSQLAgentReportOnlyArtMetricMessage = @"SQLAgent_Report_Only_ART_Metric" ;

		public const string kSQLAgentRawSQLInTraceMessage = @"SQLAgent_Raw_SQL_In_Trace" ;

        public const string kSQLAgentParamsInTraceMessage = @"SQLAgent_Params_In_Trace";

        public const string kSQLAgentParamsCountInTraceMessage = @"SQLAgent_Params_Count_In_Trace";

        public const string kSQLAgentParamsValueMaxLimitInTraceMessage = @"SQLAgent_ParamsValueMaxLimit_In_Trace";

        public const string kSQLAgentTurnOffTraceMessage = @"SQLAgent_Turn_Off_Trace" ;

        public const string kSQLAgentSQLParametersInTraceMessage = @"SQLAgent_Raw_Parameters_In_Trace";

        /// <summary>
        /// The private constructor keeps the class from being instantiated; it holds only const
        /// fields, whose values are compiled into the code that reads them.
        /// </summary>
        private KSQLAgentStringsKeys()
        {
        }
	}
}
