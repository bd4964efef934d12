/*
 * Holds shared constants for the business definition beans. These are the keys under which
 * ABizObject and its subclasses store values in their fields map, codes for filter types, field
 * types, operators, parameter name types and parameter actions, and string names for parameter
 * types.
 */
namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{

    /// <summary>
    /// A struct with only static members, so instances carry no data; the values are static
    /// readonly rather than const, so they are read at run time and not copied into calling code.
    /// </summary>
    public struct IBizDefinitionConstants_Fields
    {

        /// <summary>
        /// ABizObject uses the id and description keys. BusinessProcess and BusinessTransaction
        /// share the process name key, so both store the process name under the same string.
        /// </summary>
        public static readonly string kFieldNameId = "id";

        public static readonly string kFieldNameDescription = "description";

        public static readonly string kFieldNameBusinessProcessName = "businessProcessName";

        public static readonly string kFieldNameBusinessTransactionName = "businessTransactionName";

        /// <summary>
        /// Keys for BusinessTransaction's enabled flag and its two dates, which it stores as
        /// BooleanGlue and boxed DateTime values.
        /// </summary>
        public static readonly string kFieldNameBusinessTransactionEnabled = "enabled";

        public static readonly string kFieldNameBusinessTransactionCreationDate = "ts_creation_date";

        public static readonly string kFieldNameBusinessTransactionLastModifiedDate = "ts_last_modified_date";

        /// <summary>
        /// Key for the incarnation id, which BusinessTransaction.hasChanged reads through
        /// longValue.
        /// </summary>
        public static readonly string kFieldNameIncarnationId = "incarnationId"; //added on jul 3, 2008.

        public static readonly string kFieldNameTransactionComponentName = "transactionComponentName";

        public static readonly string kFieldNameIsIdentifying = "isIdentifying";

        public static readonly string kFieldNameIsResponseBased = "isResponseBased";

        public static readonly string kFieldNameAgent = "agentName";

        public static readonly string kFilterTypeIDParamType = "IDParamType";

        public static readonly string kIDParamTypesSeperator = ",";

        public static readonly string kFieldNamePrevAgent = "prevAgentName";

        /// <summary>
        /// Filter type codes start at 1, while the field type codes below start at 0 and run to 6.
        /// </summary>
        public static readonly int kFilterTypeIScopeDomainName = 1;

        public static readonly int kFilterTypeIScopeAgentName = 2;

        public static readonly int kFilterTypeTimName = 3; //not required now

        public static readonly int kFieldTypeString = 0;

        public static readonly int kFieldTypeInt = 1;

        public static readonly int kFieldTypeLong = 2;

        public static readonly int kFieldTypeDouble = 3;

        public static readonly int kFieldTypeBoolean = 4;

        public static readonly int kFieldTypeShort = 5;

        public static readonly int kFieldTypeTimestampMillis = 6;

        /// <summary>
        /// Operator codes run from 1 to 7 without gaps.
        /// </summary>
        public static readonly int kOperatorTypeEquals = 1;

        public static readonly int kOperatorTypeNotEquals = 2;

        public static readonly int kOperatorTypeGreaterThan = 3;

        public static readonly int kOperatorTypeGreaterThanEquals = 4;

        public static readonly int kOperatorTypeLessThan = 5;

        public static readonly int kOperatorTypeLessThanEquals = 6;

        public static readonly int kOperatorTypeLike = 7;

        //-------------------------

        public static readonly short kParamNameTypeLiteral = 0;
        //String (default): Literal type name to be matched as-is

        public static readonly short kParamNameTypeWildcards = 1;
        //String: Literal type name regular expression (glob) to be matched

        public static readonly short kParamNameTypeRegexpr = 3;
        //String: Literal type name regular expression to be matched


        public static readonly short kParamActionIGNORE = 0;
        //String (default): Don't match, don't send a request to the webserver	

        public static readonly short kParamActionPattern = 1;
        //String: Literal param value pattern to match	

        public static readonly short kParamActionExist = 2;
        //Boolean: Match requests containing this parameter

        public static readonly short kParamActionExpression = 3;
        //String: Literal param value pattern to match


        public static readonly string kBizDefUpdatesRegistrationServiceLocal = "BizDefUpdatesRegistrationServiceLocal";
        // from com.melsabex.apm.util.cm.bizdefinition.constants.BusinessDefinitionConstants
        public static readonly string kParamNameTypeQUERY = "QUERY";
        /// <summary>
        /// These string names form a separate set from the short name type codes above; the two
        /// sets share no values.
        /// </summary>
        public static readonly string kParamNameTypeURL = "URL";
        public static readonly string kParamNameTypeCOOKIE = "COOKIE";
        public static readonly string kParamNameTypePOST = "POST";
        public static readonly string kParamNameTypeXML = "XML";
        public static readonly string kParamNameTypeHTTP = "HTTP";
        /// <summary>
        /// The plug-in name contains a hyphen, unlike the underscores used elsewhere, so string
        /// matches must use it exactly.
        /// </summary>
        public static readonly string kParamNameTypePLUGIN = "PLUG-IN";
        public static readonly string kParamNameTypeXWTGINFO = "X_WTG_INFO";
        public static readonly string kParamNameTypeNETEGRITYSITEMINDER = "NETEGRITY_SITEMINDER";
        public static readonly string kParamNameTypeNTLMAUTH = "NTLM_AUTH";
        public static readonly string kParamNameTypeBASICAUTH = "BASIC_AUTH";
        public static readonly string kParamNameTypePATH = "PATH";
    }

}
