/*
 * Keys that name localized messages, not the message text itself; a localizer looks up each key.
 */
using System;

namespace com.melsabex.introscope.agent.biztrxhttp.utilities
{
	public class KBizHttpStringKeys
	{
		public const String kStartServiceMessage = "BizHttp_Settings_StartService";
		public const String kReadingConfigFile = "BizHttp_Reading_ConfigFile";
		public const String kParsingConfigFile = "BizHttp_Parsing_ConfigFile";
		public const String kNoParsingConfigFile = "BizHttp_No_Parsing_ConfigFile";
		/// <summary>
		/// The tracer writes these two key values as literals instead of using these constants, so
		/// renaming a key here would not change the tracer.
		/// </summary>
		public const String kBuildingBizCentricMetrics = "BizHttp_Building_BizCentricMetrics";
		public const String kBizCentricMetricsEquals = "BizHttp_BizCentricMetrics_Equals";
		public const String kBuildingBizParameterSet = "BizHttp_Building_BizParameterSet";
		public const String kAddedBizParameterSet = "BizHttp_Added_BizParameterSet";			
	}
}
