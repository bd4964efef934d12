/*
 * Declares string constants only, with no state or methods; because they are const, their values
 * are compiled into every caller, so changing one needs the callers rebuilt to take effect.
 */
using System;

using Logger = com.melsabex.util.log.Logger;

namespace com.melsabex.introscope.agent.bizdef.constants
{
	
	using System;
	
	public class KBizDefStringKeys
	{
		/// <summary>
		/// Each value is the constant's name without the leading k, with BizDef_ in front and
		/// underscores between words, and all values in the class are distinct.
		/// </summary>
		public const System.String kBizDefLongName = "BizDef_Long_Name";
		public const System.String kBizDefShortName = "BizDef_Short_Name";
		
		public const System.String kStartServiceMessage = "BizDef_Settings_StartService";
		public const System.String kReadingConfigFile = "BizDef_Reading_ConfigFile";
		public const System.String kParsingConfigFile = "BizDef_Parsing_ConfigFile";
		public const System.String kNoParsingConfigFile = "BizDef_No_Parsing_ConfigFile";
		public const System.String kBuildingBizCentricMetrics = "BizDef_Building_BizCentricMetrics";
		public const System.String kBizCentricMetricsEquals = "BizDef_BizCentricMetrics_Equals";
		
		public const System.String kBuildingBizParameterSet = "BizDef_Building_BizParameterSet";
		public const System.String kAddedBizParameterSet = "BizDef_Added_BizParameterSet";
		/// <summary>
		/// These three warning keys differ only in their last word: Before, After and Never.
		/// </summary>
		public const System.String kWarnPostMatchBefore = "BizDef_Warn_PostMatchBefore";
		public const System.String kWarnPostMatchAfter = "BizDef_Warn_PostMatchAfter";
		public const System.String kWarnPostMatchNever = "BizDef_Warn_PostMatchNever";
	}
}
