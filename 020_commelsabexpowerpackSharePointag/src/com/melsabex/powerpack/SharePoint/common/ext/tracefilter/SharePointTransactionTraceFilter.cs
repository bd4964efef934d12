/*
 * Filters transaction trace data by testing one named parameter against a stored value, using one
 * of sixteen integer operation codes. The settings live as strings in the base class's parameter
 * map, and the getters parse them on every call without caching. Each match first goes through
 * computeActualOperation, which turns the case-sensitivity flag into an ignore-case operation
 * code. Matching then takes one of two paths. The first is a full boolean test: passesFilter
 * searches an event-node tree, and shouldCollect tests a single map. The second is a split test,
 * where shouldCollectHead returns true, false or null and shouldCollectFinal gives a fixed answer
 * that depends only on whether the operation is negated. Display methods build descriptions from
 * localizer resource keys, except for the numeric comparisons, which use fixed English text.
 */
using System;
using System.Globalization;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.beans.event_Renamed;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.powerpack.sharepoint.common.ext.tracefilter;

public class SharePointTransactionTraceFilter : ACustomTransactionTraceFilter
{
	private static long serialVersionUID = 4361409756802126787L;

	/// <summary>
	/// Codes 0–9 are the base operators. Codes 10–15 are ignore-case forms that
	/// computeActualOperation derives from codes 0, 1, 2, 3, 5 and 6 when the case flag is 0. A
	/// stored operation may also hold one of codes 10–15 directly.
	/// </summary>
	public static int kEqualsMatchType = 0;

	public static int kStartsWithMatchType = 1;

	public static int kEndsWithMatchType = 2;

	public static int kContainsMatchType = 3;

	public static int kExistsMatchType = 4;

	public static int kDoesNotEqualMatchType = 5;

	public static int kDoesNotContainMatchType = 6;

	public static int kDoesNotExistMatchType = 7;

	public static int kGreaterThanMatchType = 8;

	public static int kLessThanMatchType = 9;

	public static int kEqualsIgnoreCaseMatchType = 10;

	public static int kStartsWithIgnoreCaseMatchType = 11;

	public static int kEndsWithIgnoreCaseMatchType = 12;

	public static int kContainsIgnoreCaseMatchType = 13;

	public static int kDoesNotEqualIgnoreCaseMatchType = 14;

	public static int kDoesNotContainIgnoreCaseMatchType = 15;

	/// <summary>
	/// Resource keys passed to IStringLocalizer. The greater-than and less-than operators have no
	/// key, and getLocalizedOperationName returns literal English text for them.
	/// </summary>
	public static string kOperatorExistsText = "Transaction_Trace_Parameter_Operator_Exists_Text";

	public static string kOperatorDoesNotExistText = "Transaction_Trace_Parameter_Operator_Does_Not_Exist_Text";

	public static string kOperatorEqualsText = "Transaction_Trace_Parameter_Operator_Equals_Text";

	public static string kOperatorDoesNotEqualText = "Transaction_Trace_Parameter_Operator_Does_Not_Equal_Text";

	public static string kOperatorContainsText = "Transaction_Trace_Parameter_Operator_Contains_Text";

	public static string kOperatorDoesNotContainText = "Transaction_Trace_Parameter_Operator_Does_Not_Contain_Text";

	public static string kOperatorStartsWithText = "Transaction_Trace_Parameter_Operator_Starts_With_Text";

	public static string kOperatorEndsWithText = "Transaction_Trace_Parameter_Operator_Ends_With_Text";

	public static string kTransactionTraceGenericFilterDescriptionMessage = "Transaction_Trace_Generic_Filter_Description_Message";

	public static string kTransactionTraceStatusBarSipFilterMessage = "Transaction_Trace_Status_Bar_Parameter_Filter_Message";

	/// <summary>
	/// Keys under which the base parameter map holds this filter's settings. Every value is read
	/// back as a string.
	/// </summary>
	public static string kFieldName = "fieldname";

	public static string kOperation = "operation";

	public static string kValue = "value";

	public static string kCaseSensitive = "casesensitivity";

	public static string kHashCode = "hashcode";

	public SharePointTransactionTraceFilter()
	{
	}

	/// <summary>
	/// The map supplied here is what every getter below reads, so it must hold the keys declared
	/// above.
	/// </summary>
	public SharePointTransactionTraceFilter(MapGlue parameters)
		: base(parameters)
	{
	}

	public string getFieldName()
	{
		return (string)getParameters().getValue((object)kFieldName);
	}

	/// <summary>
	/// True only for the five negated codes (5, 7, 14, 6, 15). shouldCollectFinal uses this to
	/// choose the default answer for the split evaluation.
	/// </summary>
	private static bool isNotOperation(int operation)
	{
		if (operation == kDoesNotEqualMatchType || operation == kDoesNotContainMatchType || operation == kDoesNotExistMatchType || operation == kDoesNotEqualIgnoreCaseMatchType || operation == kDoesNotContainIgnoreCaseMatchType)
		{
			return true;
		}
		return false;
	}

	public int getOperationType()
	{
		// Convert.ToInt32 returns 0 for a null string, so a missing operation entry acts as
		// Equals. A non-numeric entry throws FormatException.
		return Convert.ToInt32((string)getParameters().getValue((object)kOperation));
	}

	public string getValue()
	{
		int operationType = getOperationType();
		// The existence operators ignore any stored value. Returning "" here means equals and
		// hashCode treat two existence filters on the same field as identical even if their stored
		// values differ.
		if (operationType == kExistsMatchType || operationType == kDoesNotExistMatchType)
		{
			return "";
		}
		return (string)getParameters().getValue((object)kValue);
	}

	public int getCaseSensitive()
	{
		// A missing flag parses to 0, which computeActualOperation treats as case-insensitive. Any
		// nonzero value means case-sensitive.
		return Convert.ToInt32((string)getParameters().getValue((object)kCaseSensitive));
	}

	public bool equals(object obj)
	{
		if (obj is SharePointTransactionTraceFilter)
		{
			SharePointTransactionTraceFilter sharePointTransactionTraceFilter = (SharePointTransactionTraceFilter)obj;
			// Compares the same four settings that hashCode concatenates, so filters that compare
			// equal also produce equal hash strings.
			if (getOperationType() == sharePointTransactionTraceFilter.getOperationType() && getFieldName().Equals(sharePointTransactionTraceFilter.getFieldName()) && getValue().Equals(sharePointTransactionTraceFilter.getValue()))
			{
				return getCaseSensitive() == sharePointTransactionTraceFilter.getCaseSensitive();
			}
			return false;
		}
		return false;
	}

	public int hashCode()
	{
		// Example: field "Title", operation 3, value "abc", flag 1 concatenates to "Title3abc1"
		// before hashing.
		return string.Concat(getFieldName(), getOperationType(), getValue(), getCaseSensitive()).GetHashCode();
	}

	public override int ITransactionTraceFilter_getFilterType()
	{
		return 70;
	}

	public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
	{
		return localizer.IStringLocalizer_getFormattedLocalizedString(kTransactionTraceGenericFilterDescriptionMessage, ITransactionTraceFilter_getLocalizedStatusMessage(localizer));
	}

	public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
	{
		string fieldName = getFieldName();
		string localizedOperationName = getLocalizedOperationName(localizer, getOperationType());
		string value = ((getValue() == null) ? "" : getValue());
		// The ignore-case marker appears only when the flag is 0 and there is a value to match.
		// Existence operators, whose value is "", never show it.
		string casingString = ((getCaseSensitive() != 0 || value.Length <= 0) ? "" : "[ignore case]");
		return fieldName + " that " + localizedOperationName + " " + value + " " + casingString;
	}

	public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, CultureInfo locale)
	{
		string fieldName = getFieldName();
		string localizedOperationName = getLocalizedOperationName(localizer, getOperationType(), locale);
		string value = ((getValue() == null) ? "" : getValue());
		string casingString = ((getCaseSensitive() != 0 || value.Length <= 0) ? "" : "[ignore case]");
		// Same text as the overload above, but the operator name is looked up for the given
		// locale.
		return fieldName + " that " + localizedOperationName + " " + value + " " + casingString;
	}

	public override bool isHeadFilter()
	{
		return true;
	}

	public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData data)
	{
		Assertion.melsabexAssert(condition: false);
		return ITransactionTraceFilter_passesFilterInternalRecursive(data);
	}

	private bool ITransactionTraceFilter_passesFilterInternalRecursive(IEventDataNode data)
	{
		// Searches depth-first in pre-order. A node's own parameters are tested before its
		// children, and the search stops at the first node that passes. A tree with no passing
		// node returns false.
		bool result = ITransactionTraceFilter_passesFilterInternal(data);
		if (!result)
		{
			int subNodeCount = data.getSubNodeCount();
			for (int i = 0; i < subNodeCount; i++)
			{
				IEventDataNode subNode = data.getSubNode(i);
				result = ITransactionTraceFilter_passesFilterInternalRecursive(subNode);
				if (result)
				{
					break;
				}
			}
		}
		return result;
	}

	private bool ITransactionTraceFilter_passesFilterInternal(IEventDataNode data)
	{
		MapGlue mapGlue = data.getParameters();
		return ITransactionTraceFilter_passesFilterInternal(mapGlue);
	}

	private bool ITransactionTraceFilter_passesFilterInternal(MapGlue txComponentParams)
	{
		// A null result means the component has no parameter under the configured field name. Each
		// branch below decides how that case counts.
		string fieldValue = (string)txComponentParams.getValue((object)getFieldName());
		string filterValue = getValue();
		// Example: Contains (3) with flag 0 becomes ContainsIgnoreCase (13). With flag 1 it stays
		// 3.
		int operation = computeActualOperation(getOperationType(), getCaseSensitive());
		if (operation == kEqualsMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return filterValue.Equals(fieldValue);
		}
		if (operation == kEqualsIgnoreCaseMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return filterValue.ToLower().Equals(fieldValue.ToLower());
		}
		if (operation == kDoesNotEqualMatchType)
		{
			// A missing field fails DoesNotEqual. DoesNotContain, below, treats a missing field as
			// a pass instead.
			if (fieldValue == null)
			{
				return false;
			}
			return !filterValue.Equals(fieldValue);
		}
		if (operation == kDoesNotEqualIgnoreCaseMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return !filterValue.ToLower().Equals(fieldValue.ToLower());
		}
		if (operation == kContainsMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return fieldValue.IndexOf(filterValue) > -1;
		}
		if (operation == kContainsIgnoreCaseMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return fieldValue.ToLower().IndexOf(filterValue.ToLower()) > -1;
		}
		if (operation == kDoesNotContainMatchType)
		{
			// A missing field cannot contain the filter value, so DoesNotContain passes.
			if (fieldValue == null)
			{
				return true;
			}
			return fieldValue.IndexOf(filterValue) <= -1;
		}
		if (operation == kDoesNotContainIgnoreCaseMatchType)
		{
			if (fieldValue == null)
			{
				return true;
			}
			return fieldValue.ToLower().IndexOf(filterValue.ToLower()) <= -1;
		}
		if (operation == kStartsWithMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return fieldValue.StartsWith(filterValue);
		}
		if (operation == kStartsWithIgnoreCaseMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return fieldValue.ToLower().StartsWith(filterValue.ToLower());
		}
		if (operation == kEndsWithMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return fieldValue.EndsWith(filterValue);
		}
		if (operation == kEndsWithIgnoreCaseMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			return fieldValue.ToLower().EndsWith(filterValue.ToLower());
		}
		if (operation == kExistsMatchType)
		{
			return fieldValue != null;
		}
		if (getOperationType() == kDoesNotExistMatchType)
		{
			return fieldValue == null;
		}
		if (operation == kGreaterThanMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			// Rejects any non-digit character, so "-5", "+5" and " 5" all fail. An empty string
			// passes this loop but then fails TryParse.
			for (int i = 0; i < fieldValue.Length; i++)
			{
				if (!char.IsDigit(fieldValue[i]))
				{
					return false;
				}
			}
			// Catches digit strings too large for an int, such as "99999999999", and any digits
			// that char.IsDigit accepts but int parsing does not.
			if (!int.TryParse(fieldValue, out int intFieldValue))
			{
				return false;
			}
			// The filter value must parse as an int, otherwise Convert.ToInt32 throws
			// FormatException. A null filter value becomes 0.
			int intFilterValue = Convert.ToInt32(filterValue);
			return intFieldValue > intFilterValue;
		}
		if (operation == kLessThanMatchType)
		{
			if (fieldValue == null)
			{
				return false;
			}
			for (int j = 0; j < fieldValue.Length; j++)
			{
				if (!char.IsDigit(fieldValue[j]))
				{
					return false;
				}
			}
			if (!int.TryParse(fieldValue, out int intFieldValue))
			{
				return false;
			}
			int intFilterValue = Convert.ToInt32(filterValue);
			return intFieldValue < intFilterValue;
		}
		// Unrecognised operation codes never pass.
		return false;
	}

	private void printTxComponentData(string indent, IEventDataNode eventNode)
	{
		int subNodeCount = eventNode.getSubNodeCount();
		indent += "  ";
		for (int i = 0; i < subNodeCount; i++)
		{
			IEventDataNode subNode = eventNode.getSubNode(i);
			printTxComponentData(indent, subNode);
		}
	}

	/// <summary>
	/// Tests only the given map and does not search any tree.
	/// </summary>
	public override bool shouldCollect(MapGlue parameters)
	{
		return ITransactionTraceFilter_passesFilterInternal(parameters);
	}

	private int computeActualOperation(int inOperation, int caseSensitive)
	{
		// Only the six base text operators are remapped. Exists, DoesNotExist, GreaterThan,
		// LessThan and codes that are already ignore-case pass through unchanged. For example,
		// code 10 with flag 1 still matches ignoring case.
		int result = inOperation;
		if (caseSensitive == 0)
		{
			if (inOperation == kEqualsMatchType)
			{
				result = kEqualsIgnoreCaseMatchType;
			}
			else if (inOperation == kStartsWithMatchType)
			{
				result = kStartsWithIgnoreCaseMatchType;
			}
			else if (inOperation == kEndsWithMatchType)
			{
				result = kEndsWithIgnoreCaseMatchType;
			}
			else if (inOperation == kContainsMatchType)
			{
				result = kContainsIgnoreCaseMatchType;
			}
			else if (inOperation == kDoesNotEqualMatchType)
			{
				result = kDoesNotEqualIgnoreCaseMatchType;
			}
			else if (inOperation == kDoesNotContainMatchType)
			{
				result = kDoesNotContainIgnoreCaseMatchType;
			}
		}
		return result;
	}

	public string toString()
	{
		return "[SharePoint Field = " + getFieldName() + ", Operator=" + getOperationType() + ", Search String=" + getValue() + ", Case Sensitivity=" + getCaseSensitive() + "]";
	}

	public string toDisplayString(IStringLocalizer localizer)
	{
		// Unlike the status message, this adds "[ignore case]" whenever the flag is 0, even for
		// existence operators, and it puts no "that" between the field and the operator.
		string display = getFieldName() + " " + getLocalizedOperationName(localizer, getOperationType()) + " " + getValue();
		if (getCaseSensitive() == 0)
		{
			display += " [ignore case]";
		}
		return display;
	}

	/// <summary>
	/// Maps only codes 0–9. The ignore-case codes 10–15 and unknown codes fall through to "".
	/// </summary>
	public static string getLocalizedOperationName(IStringLocalizer localizer, int operationType)
	{
		if (kEndsWithMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorEndsWithText);
		}
		if (kStartsWithMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorStartsWithText);
		}
		if (kEqualsMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorEqualsText);
		}
		if (kDoesNotEqualMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorDoesNotEqualText);
		}
		if (kContainsMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorContainsText);
		}
		if (kDoesNotContainMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorDoesNotContainText);
		}
		if (kExistsMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorExistsText);
		}
		if (kDoesNotExistMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(kOperatorDoesNotExistText);
		}
		if (kGreaterThanMatchType == operationType)
		{
			return "greater than";
		}
		if (kLessThanMatchType == operationType)
		{
			return "less than";
		}
		return "";
	}

	/// <summary>
	/// Same mapping as the overload above, with the localizer asked for the given locale.
	/// GreaterThan and LessThan stay in English.
	/// </summary>
	public static string getLocalizedOperationName(IStringLocalizer localizer, int operationType, CultureInfo locale)
	{
		if (kEndsWithMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorEndsWithText);
		}
		if (kStartsWithMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorStartsWithText);
		}
		if (kEqualsMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorEqualsText);
		}
		if (kDoesNotEqualMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorDoesNotEqualText);
		}
		if (kContainsMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorContainsText);
		}
		if (kDoesNotContainMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorDoesNotContainText);
		}
		if (kExistsMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorExistsText);
		}
		if (kDoesNotExistMatchType == operationType)
		{
			return localizer.IStringLocalizer_getLocalizedString(locale, kOperatorDoesNotExistText);
		}
		if (kGreaterThanMatchType == operationType)
		{
			return "greater than";
		}
		if (kLessThanMatchType == operationType)
		{
			return "less than";
		}
		return "";
	}

	/// <summary>
	/// Returns a three-way verdict. Positive operators return kTrue when they match and null
	/// otherwise. Negated operators return kFalse when the value they exclude is found and null
	/// otherwise. So a negated operator can settle a rejection here, and a positive operator can
	/// settle an acceptance, but neither settles the opposite outcome.
	/// </summary>
	private BooleanGlue evaluateParameterNameValueOperationPartial(MapGlue txComponentParams)
	{
		string fieldValue = (string)txComponentParams.getValue((object)getFieldName());
		string filterValue = getValue();
		bool fieldValueExists = fieldValue != null;
		int operation = computeActualOperation(getOperationType(), getCaseSensitive());
		// If the field is missing, the head pass gives no verdict (null) for every operation
		// except the two existence tests. This keeps later branches from dereferencing a null
		// fieldValue.
		if (!fieldValueExists && operation != kExistsMatchType && operation != kDoesNotExistMatchType)
		{
			return null;
		}
		if (operation == kEqualsMatchType)
		{
			if (filterValue.Equals(fieldValue))
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kEqualsIgnoreCaseMatchType)
		{
			if (filterValue.ToLower().Equals(fieldValue.ToLower()))
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		// Example: DoesNotEqual "x" against a field value of "x" returns kFalse, and against "y"
		// returns null. The passing outcome is left to shouldCollectFinal.
		if (operation == kDoesNotEqualMatchType)
		{
			if (filterValue.Equals(fieldValue))
			{
				return BooleanGlue.kFalse;
			}
			return null;
		}
		if (operation == kDoesNotEqualIgnoreCaseMatchType)
		{
			if (filterValue.ToLower().Equals(fieldValue.ToLower()))
			{
				return BooleanGlue.kFalse;
			}
			return null;
		}
		if (operation == kContainsMatchType)
		{
			if (fieldValue.IndexOf(filterValue) > -1)
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kContainsIgnoreCaseMatchType)
		{
			if (fieldValue.ToLower().IndexOf(filterValue.ToLower()) > -1)
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kDoesNotContainMatchType)
		{
			if (fieldValue.IndexOf(filterValue) > -1)
			{
				return BooleanGlue.kFalse;
			}
			return null;
		}
		if (operation == kDoesNotContainIgnoreCaseMatchType)
		{
			if (fieldValue.ToLower().IndexOf(filterValue.ToLower()) > -1)
			{
				return BooleanGlue.kFalse;
			}
			return null;
		}
		if (operation == kStartsWithMatchType)
		{
			if (fieldValue.StartsWith(filterValue))
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kStartsWithIgnoreCaseMatchType)
		{
			if (fieldValue.ToLower().StartsWith(filterValue.ToLower()))
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kEndsWithMatchType)
		{
			if (fieldValue.EndsWith(filterValue))
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kEndsWithIgnoreCaseMatchType)
		{
			if (fieldValue.ToLower().EndsWith(filterValue.ToLower()))
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kExistsMatchType)
		{
			if (fieldValueExists)
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		// Comparing the raw operation type gives the same result as comparing operation, because
		// computeActualOperation never remaps DoesNotExist.
		if (getOperationType() == kDoesNotExistMatchType)
		{
			if (fieldValueExists)
			{
				return BooleanGlue.kFalse;
			}
			return null;
		}
		if (operation == kGreaterThanMatchType)
		{
			// Same digit-only and TryParse checks as the full test, but a failure here yields null
			// rather than false.
			for (int i = 0; i < fieldValue.Length; i++)
			{
				if (!char.IsDigit(fieldValue[i]))
				{
					return null;
				}
			}
			if (!int.TryParse(fieldValue, out int intFieldValue))
			{
				return null;
			}
			// The filter value is parsed through IntegerGlue here, where the full test uses
			// Convert.ToInt32.
			int intFilterValue = ((NumberGlue)new IntegerGlue(filterValue)).intValue();
			if (intFieldValue > intFilterValue)
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		if (operation == kLessThanMatchType)
		{
			for (int j = 0; j < fieldValue.Length; j++)
			{
				if (!char.IsDigit(fieldValue[j]))
				{
					return null;
				}
			}
			if (!int.TryParse(fieldValue, out int intFieldValue))
			{
				return null;
			}
			int intFilterValue = ((NumberGlue)new IntegerGlue(filterValue)).intValue();
			if (intFieldValue < intFilterValue)
			{
				return BooleanGlue.kTrue;
			}
			return null;
		}
		return null;
	}

	/// <summary>
	/// Returns true for the negated operators and false for all others. Since the head pass gives
	/// negated operators only kFalse or null, and positive operators only kTrue or null, this
	/// supplies each kind's opposite outcome.
	/// </summary>
	private bool evaluateParameterNameValueOperationFinal()
	{
		if (isNotOperation(getOperationType()))
		{
			return true;
		}
		return false;
	}

	public override bool shouldCollectFinal()
	{
		return evaluateParameterNameValueOperationFinal();
	}

	/// <summary>
	/// Evaluates only the given parameter map. For a missing field, it returns null for every
	/// operation other than the two existence tests.
	/// </summary>
	public override BooleanGlue shouldCollectHead(MapGlue parameters)
	{
		return evaluateParameterNameValueOperationPartial(parameters);
	}
}
