/*
 * Holds the string keys, default flags and shared type objects that the business-definition code
 * uses to identify parameter types and match operations. Each operation name is wrapped once in a
 * BizOperationType. Each HTTP type key is turned into its IBizParameterType through
 * BizDefType.getInstance when the class is initialized.
 */
namespace com.melsabex.introscope.agent.bizdef.constants {
	using BizOperationType = com.melsabex.introscope.agent.bizdef.types.BizOperationType;
	using BizDefType = com.melsabex.introscope.agent.bizdef.types.BizDefType;
	using Module = com.melsabex.util.feedback.Module;
	
	public sealed class KBizConstants {
		/// <summary>
		/// Post-parameter handling modes as the ints 0, 1 and 2; they are readonly statics rather
		/// than constants, so they cannot serve as switch case labels.
		/// </summary>
		public struct PostMatchFlag_Fields {
			public static readonly int kBizDefIncludePostParams = 0;
			public static readonly int kBizDefExcludePostParams = 1;
			public static readonly int kBizDefDelayPostParams = 2;
		}
		
		public const string kBizSimpleMatchOperation = "SIMPLE_MATCH_VALUE_OPERATION";
		public const string kBizNotEqualsOperation = "NOT_EQUALS_OPERATION";
		public const string kBizRegexValueOperation = "REGEX_VALUE_OPERATION";
		public const string kBizNameNotExistsOperation = "NAME_NOT_EXISTS_OPERATION";
		public const string kBizLiteralNameOperation = "LITERAL_NAME_OPERATION";
		public const string kBizRegexNameOperation = "REGEX_NAME_OPERATION";
		public const string kBizUndefinedOperation = "UNDEFINED_OPERATION";
		/// <summary>
		/// Case-sensitive matching is the default for both names and values.
		/// </summary>
		public const bool kBizCaseSensitiveNameDefaultValue = true;
		public const bool kBizCaseSensitiveValueDefaultValue = true;
		/// <summary>
		/// Type keys are the lookup strings, and the paired names are display names. For path, host
		/// and port the two differ ("Path" against "PATH"), while for POST, HTTP, COOKIE, QUERY and
		/// XWTG they are identical, so the name constant also works as a type key.
		/// </summary>
		public const string kBizHttpURLType = "URL";
		public const string kBizHttpPathName = "Path";
		public const string kBizHttpPathType = "PATH";
		public const string kBizHttpServerName = "Host";
		public const string kBizHttpServerType = "HOST";
		public const string kBizHttpPortName = "Port";
		public const string kBizHttpPortType = "PORT";
		public const string kBizHttpPostParamName = "POST";
		public const string kBizHttpPostParamType = "POST";
		public const string kBizHttpHeaderName = "HTTP";
		public const string kBizHttpHeaderType = "HTTP";
		public const string kBizHttpCookieName = "COOKIE";
		public const string kBizHttpCookieType = "COOKIE";
		public const string kBizHttpUrlQueryName = "QUERY";
		public const string kBizHttpUrlQueryType = "QUERY";
		public const string kBizHttpXWTGName = "XWTG";
		public const string kBizHttpXWTGType = "XWTG";

		public static readonly IBizOperationType kBizSimpleMatchOperationType =
			new BizOperationType(kBizSimpleMatchOperation);
		public static readonly IBizOperationType kBizNotEqualsOperationType =
			new BizOperationType(kBizNotEqualsOperation);
		public static readonly IBizOperationType kBizRegexValueOperationType =
			new BizOperationType(kBizRegexValueOperation);
		public static readonly IBizOperationType kBizNameNotExistsOperationType =
			new BizOperationType(kBizNameNotExistsOperation);
		public static readonly IBizOperationType kBizLiteralNameOperationType =
			new BizOperationType(kBizLiteralNameOperation);
		public static readonly IBizOperationType kBizRegexNameOperationType =
			new BizOperationType(kBizRegexNameOperation);
		public static readonly IBizOperationType kBizUndefinedOperationType =
			new BizOperationType(kBizUndefinedOperation);

		/// <summary>
		/// The feedback module under which LazyBizParameterSetMap checks verbosity and writes its
		/// verbose messages.
		/// </summary>
		public static readonly Module kBizDefModule = new Module("BizTrxDef");

		/// <summary>
		/// These are initialized in textual order after the const strings, which are compile-time
		/// values and so are always available here.
		/// </summary>
		public static readonly IBizParameterType kBizURLTypeObject =
			BizDefType.getInstance(kBizHttpURLType);
		public static readonly IBizParameterType kBizHttpPathTypeObject =
			BizDefType.getInstance(kBizHttpPathType);
		public static readonly IBizParameterType kBizHttpServerTypeObject =
			BizDefType.getInstance(kBizHttpServerType);
		public static readonly IBizParameterType kBizHttpPostParamTypeObject =
			BizDefType.getInstance(kBizHttpPostParamType);
		public static readonly IBizParameterType kBizHttpHeaderTypeObject =
			BizDefType.getInstance(kBizHttpHeaderType);
		public static readonly IBizParameterType kBizHttpCookieTypeObject =
			BizDefType.getInstance(kBizHttpCookieType);
		public static readonly IBizParameterType kBizHttpQueryStringTypeObject =
			BizDefType.getInstance(kBizHttpUrlQueryType);
		public static readonly IBizParameterType kBizHttpXWTGTypeObject =
			BizDefType.getInstance(kBizHttpXWTGType);
	}
}
