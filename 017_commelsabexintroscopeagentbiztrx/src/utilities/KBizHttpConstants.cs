/*
 * Shared constants for the BizHttpTrx module: the module name and the single feedback Module built
 * from it, the property key and default name of the config file, the tag and attribute names read
 * from that file, default case-sensitivity values and the codes of the two match operators. The
 * tracer uses kBizHttpModule to tag every log call.
 */
using System;

using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.biztrxhttp.utilities
{
	public sealed class KBizHttpConstants
	{
		public const String kBizHttpModuleName = "BizHttpTrx";
		public readonly static Module kBizHttpModule = new Module(kBizHttpModuleName);

		public const String kBizHttpConfigFileKey = "introscope.agent.bizhttptrx.configfile";
		public const String kBizHttpConfigDefaultFile = "config.xml";
		public const String kBizHttpParametersTag = "Parameters";
		public const String kBizHttpNameAttribute = "name";
		public const String kBizHttpValueAttribute = "value";
		public const String kBizHttpTypeAttribute = "type";
		public const String kBizHttpActionAttribute = "action";
		// kBizHttpNameTypeAttribute is to determine if the name is an Http header or CONTEXT attribute and how to collect it
		public const String kBizHttpNameTypeAttribute = "nameType";
		public const String kBizHttpCaseNameAttribute = "caseSensitivityName";
		public const String kBizHttpCaseValueAttribute = "caseSensitivityValue";
		/// <summary>
		/// The case-sensitivity defaults come in pairs, one string and one bool, and both members
		/// of each pair hold true.
		/// </summary>
		public const String kBizHttpCaseNameDefaultValue = "true";
		public const bool kBizHttpCaseNameDefaultBooleanValue = true;
		public const String kBizHttpCaseNameDefaultName = "true";
		public const bool kBizHttpCaseNameDefaultBooleanName = true;
		/// <summary>
		/// Operator codes are kept as strings, "1" for equal and "2" for not equal.
		/// </summary>
		public const String kBizHttpEqualOpType = "1";
		public const String kBizHttpNotEqualOpType = "2";
	}
}
