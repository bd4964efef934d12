/*
 * String keys for the long and short names and for progress and warning messages; each value is
 * its key text with a BizDef_ prefix.
 */
using System;
using com.melsabex.introscope.agent.bizdef;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.bizdef.constants
{
	public class KBizDefStringKeys
	{
		public const String kBizDefLongName = "BizDef_Long_Name";
		public const String kBizDefShortName = "BizDef_Short_Name";

		/// <summary>
		/// Configuration stages: starting the service, reading, parsing, or not parsing the config
		/// file.
		/// </summary>
		public const String kStartServiceMessage = "BizDef_Settings_StartService";
		public const String kReadingConfigFile = "BizDef_Reading_ConfigFile";
		public const String kParsingConfigFile = "BizDef_Parsing_ConfigFile";
		public const String kNoParsingConfigFile = "BizDef_No_Parsing_ConfigFile";

		public const String kBuildingBizCentricMetrics = "BizDef_Building_BizCentricMetrics";
		public const String kBizCentricMetricsEquals = "BizDef_BizCentricMetrics_Equals";
		public const String kBuildingBizParameterSet = "BizDef_Building_BizParameterSet";
		public const String kAddedBizParameterSet = "BizDef_Added_BizParameterSet";
		/// <summary>
		/// Warnings about matching POST parameters, for the before, after and never cases.
		/// </summary>
		public const String kWarnPostMatchBefore = "BizDef_Warn_PostMatchBefore";
		public const String kWarnPostMatchAfter = "BizDef_Warn_PostMatchAfter";
		public const String kWarnPostMatchNever = "BizDef_Warn_PostMatchNever";
	}
}
