/*
 * Shared constants for business transaction matching. They cover operation type names, each with a
 * ready IBizOperationType, default case-sensitivity flags, the feedback module, HTTP parameter
 * names and types with their IBizParameterType objects, and flags for matching POST parameters.
 * The objects are created once in static initializers, so every reader of a field gets the same
 * instance.
 */
using System;
using com.melsabex.introscope.agent.bizdef;
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.introscope.agent.bizdef.types;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.bizdef.constants
{
	public sealed class KBizConstants
	{
		public KBizConstants()
		{
		}

		/// <summary>
		/// Each operation string is paired with a BizOperationType built from it, and the pattern
		/// repeats down to the undefined operation.
		/// </summary>
		public const String kBizSimpleMatchOperation = "SIMPLE_MATCH_VALUE_OPERATION";
		public static readonly IBizOperationType kBizSimpleMatchOperationType = new BizOperationType(kBizSimpleMatchOperation);

		public const String kBizNotEqualsOperation = "NOT_EQUALS_OPERATION";
		public static readonly IBizOperationType kBizNotEqualsOperationType = new BizOperationType(kBizNotEqualsOperation);

		public const String kBizRegexValueOperation = "REGEX_VALUE_OPERATION";
		public static readonly IBizOperationType kBizRegexValueOperationType = new BizOperationType(kBizRegexValueOperation);

		public const String kBizNameNotExistsOperation = "NAME_NOT_EXISTS_OPERATION";
		public static readonly IBizOperationType kBizNameNotExistsOperationType = new BizOperationType(kBizNameNotExistsOperation);

		public const String kBizLiteralNameOperation = "LITERAL_NAME_OPERATION";
		public static readonly IBizOperationType kBizLiteralNameOperationType = new BizOperationType(kBizLiteralNameOperation);

		public const String kBizRegexNameOperation = "REGEX_NAME_OPERATION";
		public static readonly IBizOperationType kBizRegexNameOperationType = new BizOperationType(kBizRegexNameOperation);

		public const String kBizUndefinedOperation = "UNDEFINED_OPERATION";
		public static readonly IBizOperationType kBizUndefinedOperationType = new BizOperationType(kBizUndefinedOperation);

		/// <summary>
		/// Both name matching and value matching default to case-sensitive.
		/// </summary>
		public const bool kBizCaseSensitiveNameDefaultValue = true;
		public const bool kBizCaseSensitiveValueDefaultValue = true;

		/// <summary>
		/// Feedback module named BizTrxDef.
		/// </summary>
		public static readonly Module kBizDefModule = new Module("BizTrxDef");

		/// <summary>
		/// URL has a type string and type object but no separate name constant.
		/// </summary>
		public const String kBizHttpURLType = "URL";
		public static readonly IBizParameterType kBizURLTypeObject = BizDefType.getInstance(kBizHttpURLType);

		/// <summary>
		/// The Name constant holds the mixed-case form and the Type constant the uppercase form
		/// given to BizDefType.getInstance (Path vs PATH). For POST, HTTP, COOKIE, QUERY and XWTG
		/// both strings are identical.
		/// </summary>
		public const String kBizHttpPathName = "Path";
		public const String kBizHttpPathType = "PATH";
		public static readonly IBizParameterType kBizHttpPathTypeObject = BizDefType.getInstance(kBizHttpPathType);

		public const String kBizHttpServerName = "Host";
		public const String kBizHttpServerType = "HOST";
		public static readonly IBizParameterType kBizHttpServerTypeObject = BizDefType.getInstance(kBizHttpServerType);

		/// <summary>
		/// Port has name and type strings but no IBizParameterType object.
		/// </summary>
		public const String kBizHttpPortName = "Port";
		public const String kBizHttpPortType = "PORT";

		public const String kBizHttpPostParamName = "POST";
		public const String kBizHttpPostParamType = "POST";
		public static readonly IBizParameterType kBizHttpPostParamTypeObject = BizDefType.getInstance(kBizHttpPostParamType);

		public const String kBizHttpHeaderName = "HTTP";
		public const String kBizHttpHeaderType = "HTTP";
		public static readonly IBizParameterType kBizHttpHeaderTypeObject = BizDefType.getInstance(kBizHttpHeaderType);

		public const String kBizHttpCookieName = "COOKIE";
		public const String kBizHttpCookieType = "COOKIE";
		public static readonly IBizParameterType kBizHttpCookieTypeObject = BizDefType.getInstance(kBizHttpCookieType);

		public const String kBizHttpUrlQueryName = "QUERY";
		public const String kBizHttpUrlQueryType = "QUERY";
		public static readonly IBizParameterType kBizHttpQueryStringTypeObject = BizDefType.getInstance(kBizHttpUrlQueryType);

		public const String kBizHttpXWTGName = "XWTG";
		public const String kBizHttpXWTGType = "XWTG";
		public static readonly IBizParameterType kBizHttpXWTGTypeObject = BizDefType.getInstance(kBizHttpXWTGType);

		/// <summary>
		/// Three distinct int flags, 0, 1 and 2, for including, excluding or delaying POST
		/// parameters. They are static readonly rather than const, so they can't serve as switch
		/// case labels.
		/// </summary>
		public struct PostMatchFlag_Fields
		{
			public static readonly int kBizDefIncludePostParams = 0;
			public static readonly int kBizDefExcludePostParams = 1;
			public static readonly int kBizDefDelayPostParams = 2;
		}
	}
}
