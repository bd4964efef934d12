/*
 * Matches transaction trace nodes by comparing one named parameter with a stored value, using one
 * of sixteen operator codes, and reads every setting back from the filter's parameter map on each
 * call. computeActualOperation turns a request to ignore case into the matching ignore-case code.
 * shouldCollect then gives a plain yes or no. The head path splits this into two answers:
 * shouldCollectHead gives kTrue, kFalse or null for no decision, and shouldCollectFinal gives true
 * just for the negative operators. ITransactionTraceFilter_passesFilter walks a node tree depth
 * first with shouldCollect and stops at the first match. The remaining methods build localized or
 * plain descriptions of the filter.
 */
using System;
using System.Globalization;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.beans.event_Renamed;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.text;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.soa.ttracefilters.common
{
    public class SoaTransactionTraceFilter:ACustomTransactionTraceFilter
    {
        private const long serialVersionUID = 4361409756802126787L;

        // Operator arrangements        
        public const int kEqualsMatchType = 0;
        /// <summary>
        /// Each code is one more than the one before, so they run 0 to 15 in declaration order
        /// (Equals 0, Exists 4, DoesNotExist 7, GreaterThan 8, EqualsIgnoreCase 10,
        /// DoesNotContainIgnoreCase 15). The operation parameter holds one of these as a decimal
        /// string, so reordering the list changes which operator a stored number selects.
        /// </summary>
        public const int kStartsWithMatchType = kEqualsMatchType + 1;
        public const int kEndsWithMatchType = kStartsWithMatchType + 1;
        public const int kContainsMatchType = kEndsWithMatchType + 1;
        public const int kExistsMatchType = kContainsMatchType + 1;
        public const int kDoesNotEqualMatchType = kExistsMatchType + 1;
        public const int kDoesNotContainMatchType = kDoesNotEqualMatchType + 1;
        public const int kDoesNotExistMatchType = kDoesNotContainMatchType + 1;
        public const int kGreaterThanMatchType = kDoesNotExistMatchType + 1;
        public const int kLessThanMatchType = kGreaterThanMatchType + 1;
        public const int kEqualsIgnoreCaseMatchType = kLessThanMatchType + 1;
        public const int kStartsWithIgnoreCaseMatchType = kEqualsIgnoreCaseMatchType + 1;
        public const int kEndsWithIgnoreCaseMatchType = kStartsWithIgnoreCaseMatchType + 1;
        public const int kContainsIgnoreCaseMatchType = kEndsWithIgnoreCaseMatchType + 1;
        public const int kDoesNotEqualIgnoreCaseMatchType = kContainsIgnoreCaseMatchType + 1;
        public const int kDoesNotContainIgnoreCaseMatchType = kDoesNotEqualIgnoreCaseMatchType + 1;

        // Messages
        public const string kSipOperatorExistsText = "Transaction_Trace_Parameter_Operator_Exists_Text";
        /// <summary>
        /// These are localizer keys for operator names and messages, and getLocalizedOperationName
        /// picks one per operator; greater than and less than have no key here.
        /// </summary>
        public const string kSipOperatorDoesNotExistText = "Transaction_Trace_Parameter_Operator_Does_Not_Exist_Text";
        public const string kSipOperatorEqualsText = "Transaction_Trace_Parameter_Operator_Equals_Text";
        public const string kSipOperatorDoesNotEqualText = "Transaction_Trace_Parameter_Operator_Does_Not_Equal_Text";
        public const string kSipOperatorContainsText = "Transaction_Trace_Parameter_Operator_Contains_Text";
        public const string kSipOperatorDoesNotContainText = "Transaction_Trace_Parameter_Operator_Does_Not_Contain_Text";
        public const string kSipOperatorStartsWithText = "Transaction_Trace_Parameter_Operator_Starts_With_Text";
        public const string kSipOperatorEndsWithText = "Transaction_Trace_Parameter_Operator_Ends_With_Text";
        public const string kSipOperatorIgnoreCaseText = "Transaction_Trace_Parameter_Operator_Ignore_Case";
        public const string kTransactionTraceGenericFilterDescriptionMessage = "Transaction_Trace_Generic_Filter_Description_Message";
        public const string kTransactionTraceStatusBarSipFilterMessage = "Transaction_Trace_Status_Bar_Parameter_Filter_Message";

        // Parameter names
        public const string kSipFieldName = "fieldname";
        /// <summary>
        /// These are keys into the filter's parameter map; operation and casesensitivity hold
        /// decimal strings that are parsed on every read, not cached.
        /// </summary>
        public const string kSipOperation = "operation";
        public const string kSipValue = "value";
        public const string kSipCaseSensitive = "casesensitivity";
        public const string kSipHashCode = "hashcode";

        public SoaTransactionTraceFilter()
        {
        }

        /// <summary>
        /// The map is handed to the base class, and every getter below reads from getParameters, so
        /// the filter holds no settings of its own beyond that map.
        /// </summary>
        public SoaTransactionTraceFilter(MapGlue parameters)
            : base(parameters)
        {
        }

        public virtual string getFieldName()
        {
            // Names the key looked up in each node's parameter map; a node without that entry
            // yields null for it.
            return (string)getParameters().getValue(kSipFieldName);
        }

        private static bool isNotOperation(int operation)
        {
            // True for the five negative operators, in both their case-sensitive and ignore-case
            // codes; shouldCollectFinal applies it to the raw operation type.
            return operation == SoaTransactionTraceFilter.kDoesNotEqualMatchType ||
                   operation == SoaTransactionTraceFilter.kDoesNotContainMatchType ||
                   operation == SoaTransactionTraceFilter.kDoesNotExistMatchType ||
                   operation == SoaTransactionTraceFilter.kDoesNotEqualIgnoreCaseMatchType ||
                   operation == SoaTransactionTraceFilter.kDoesNotContainIgnoreCaseMatchType;
        }

        public virtual int getOperationType()
        {
            // The stored string is parsed on each call, so a missing or non-numeric entry surfaces
            // here, through IntegerGlue, rather than at construction.
            return ((NumberGlue)new IntegerGlue((string)getParameters().getValue(kSipOperation))).intValue();
        }

        public virtual string getValue()
        {
            // Exists and DoesNotExist compare no text, so they report an empty value whatever is
            // stored. Other operators return the stored value, which is null if the key is absent.
            switch (getOperationType())
            {
                case kExistsMatchType:
                case kDoesNotExistMatchType:
                    return "";
            }
            return (string)getParameters().getValue(kSipValue);
        }

        public virtual int getCaseSensitive()
        {
            // Zero means ignore case: computeActualOperation and the display methods test only for
            // 0, so every other number counts as case sensitive.
            return ((NumberGlue)new IntegerGlue((string)getParameters().getValue(kSipCaseSensitive))).intValue();
        }

        public virtual string getCaseSensitiveValue(IStringLocalizer localizer)
        {
            // Returns the ignore-case label whatever the flag is; the callers decide whether to
            // show it.
            return localizer.IStringLocalizer_getLocalizedString(kSipOperatorIgnoreCaseText);
        }

        public override bool Equals(object obj)
        {
            // Two filters are equal when operation, field name, value and case flag all match.
            // These are the same four inputs GetHashCode joins, so equal filters hash alike.
            if (obj is SoaTransactionTraceFilter)
            {
                SoaTransactionTraceFilter other = (SoaTransactionTraceFilter)obj;
                return this.getOperationType() == other.getOperationType() && this.getFieldName().Equals(other.getFieldName()) && this.getValue().Equals(other.getValue()) && this.getCaseSensitive() == other.getCaseSensitive();
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Joins the four values into one string before hashing, e.g. field op, operation 3,
            // value get and flag 1 give "op3get1".
            string v = this.getFieldName() + this.getOperationType() + this.getValue() + this.getCaseSensitive(); // Add case-sensitivity
            return v.GetHashCode();
        }

        new public static int getFilterType()
        {
            // Hides the base class's static member with 50. The instance override below returns
            // 60, and that instance value is the one SoaFilterService registers.
            return 50;
        }

        public override int ITransactionTraceFilter_getFilterType()
        {
            return 60;
        }

        public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
        {
            // Puts the status message into the generic description text through the localizer's
            // formatted lookup, so description and status name the filter the same way.
            return localizer.IStringLocalizer_getFormattedLocalizedString(kTransactionTraceGenericFilterDescriptionMessage, this.ITransactionTraceFilter_getLocalizedStatusMessage(localizer));
        }

        public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
        {
            // get the field name here
            string fieldName = this.getFieldName();
            // Uses the raw operation type, so the operator name is the case-sensitive form and the
            // case setting is shown separately.
            string operationName = getLocalizedOperationName(localizer, this.getOperationType());
            // there is NO value for exisits or Does not exist
            string value = this.getValue() == null ? "" : this.getValue();
            // case sensitive is only represented by a String when it is false
            string casingString = (this.getCaseSensitive() == 0 && value.Length > 0) ? "[" + this.getCaseSensitiveValue(localizer) + "]" : "";

            // For field op, Contains, value get and flag 0 this gives "op that <contains text> get
            // [<ignore case text>]". With Exists the value is empty, so the ignore-case suffix is
            // dropped and the text ends in two spaces.
            return fieldName + " that " + operationName + " " + value + " " + casingString;
        }

        public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, CultureInfo locale)
        {
            string fieldName = this.getFieldName();
            // Produces the same text as the overload above, except that the operator name is
            // looked up for the given culture; the ignore-case label still uses the localizer's
            // default.
            string operationName = getLocalizedOperationName(localizer, this.getOperationType(), locale);
            string value = this.getValue() == null ? "" : this.getValue();
            string casingString = (this.getCaseSensitive() == 0 && value.Length > 0) ? "[" + this.getCaseSensitiveValue(localizer) + "]" : "";

            return fieldName + " that " + operationName + " " + value + " " + casingString;
        }

        public override bool isHeadFilter()
        {
            return true;
        }

        public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData data)
        {
            Assertion.melsabexAssert(false);
            // Treats the component data as an event node tree and hands it to the recursive walk.
            return this.ITransactionTraceFilter_passesFilterInternalRecursive((IEventDataNode)data);
        }

        private bool ITransactionTraceFilter_passesFilterInternalRecursive(IEventDataNode data)
        {
            // Searches pre-order and depth first: the node's own parameters are tested first, then
            // each child in index order, and the first match ends the walk. If the root and child
            // 0 fail and child 1's subtree matches, child 2 is never visited; a childless node
            // that fails returns false.
            bool result = false;
            MapGlue mapGlue = data.getParameters();
            result = shouldCollect(mapGlue);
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

        public override bool shouldCollect(MapGlue txComponentParams)
        {
            // A missing field gives null, which settles the result before any string call:
            // positive operators then fail and negative ones pass.
            string fieldValue = (string)txComponentParams.getValue(getFieldName());
            string filterValue = getValue();
            // Maps a request to ignore case onto the ignore-case code, so exactly one branch below
            // handles each effective operator.
            int operation = computeActualOperation(getOperationType(), getCaseSensitive());

            if (operation == kEqualsMatchType)
            {
                if (fieldValue == null) return false;
                return filterValue.Equals(fieldValue);
            }
            else if (operation == kEqualsIgnoreCaseMatchType)
            {
                if (fieldValue == null) return false;
                // Both sides are lowered before comparing, so GetQuote equals getquote in this
                // branch.
                return filterValue.ToLower().Equals(fieldValue.ToLower());
            }
            else if (operation == kDoesNotEqualMatchType)
            {
                if (fieldValue == null) return true;
                return !filterValue.Equals(fieldValue);
            }
            else if (operation == kDoesNotEqualIgnoreCaseMatchType)
            {
                if (fieldValue == null) return true;
                return !filterValue.ToLower().Equals(fieldValue.ToLower());
            }
            else if (operation == kContainsMatchType)
            {
                if (fieldValue == null) return false;
                // An empty filter value is found at index 0, so Contains matches any present
                // field. StartsWith and EndsWith below likewise accept any present field for an
                // empty filter value.
                return (fieldValue.IndexOf(filterValue) > -1);
            }
            else if (operation == kContainsIgnoreCaseMatchType)
            {
                if (fieldValue == null) return false;
                // Example: field GetQuote and filter quote lower to getquote and quote; IndexOf
                // returns 3, so the node matches.
                return (fieldValue.ToLower().IndexOf(filterValue.ToLower()) > -1);
            }
            else if (operation == kDoesNotContainMatchType)
            {
                if (fieldValue == null) return true;
                // This is the inverse of Contains: the node passes only when IndexOf finds nothing
                // and returns -1.
                return (fieldValue.IndexOf(filterValue) <= -1);
            }
            else if (operation == kDoesNotContainIgnoreCaseMatchType)
            {
                if (fieldValue == null) return true;
                return (fieldValue.ToLower().IndexOf(filterValue.ToLower()) <= -1);
            }
            else if (operation == kStartsWithMatchType)
            {
                if (fieldValue == null) return false;
                return fieldValue.StartsWith(filterValue);
            }
            else if (operation == kStartsWithIgnoreCaseMatchType)
            {
                if (fieldValue == null) return false;
                return fieldValue.ToLower().StartsWith(filterValue.ToLower());
            }
            else if (operation == kEndsWithMatchType)
            {
                if (fieldValue == null) return false;
                return (fieldValue.EndsWith(filterValue));
            }
            else if (operation == kEndsWithIgnoreCaseMatchType)
            {
                if (fieldValue == null) return false;
                return (fieldValue.ToLower().EndsWith(filterValue.ToLower()));
            }
            else if (operation == kExistsMatchType)
            {
                // Only the key's presence counts here, so a field whose value is an empty string
                // still exists.
                return fieldValue != null;
            }
            else if (getOperationType() == kDoesNotExistMatchType)
            {
                // computeActualOperation never remaps DoesNotExist, so testing the raw type here
                // gives the same result as testing operation.
                return fieldValue == null;
            }
            else if (operation == kGreaterThanMatchType)
            {
                if (fieldValue == null) return false;
                // Only all-digit values are compared, so a sign, a decimal point or spaces mean no
                // match; an empty value passes the loop, and it fails the parse below, as a value
                // too long for an int does: no match either.
                for (int index = 0; index < fieldValue.Length; index++)
                {
                    if (!(Char.IsDigit(fieldValue[index])))
                    {
                        return false;
                    }
                }
                int intFieldValue;
                try
                {
                    // Parse errors, such as a digit string too long for an int, land in the catch
                    // and count as no match.
                    intFieldValue = ((NumberGlue)new IntegerGlue(fieldValue)).intValue();
                }
                catch (System.Exception)
                {
                    return false;
                }
                // The filter value is parsed outside the try block, so a non-numeric filter value
                // leaves this method as an exception rather than as false.
                int intFilterValue = ((NumberGlue)new IntegerGlue(filterValue)).intValue();
                // Example: field 120 with filter 100 gives true, and field 100 gives false because
                // the test is strict. Field -5 has already failed the digit check.
                return (intFieldValue > intFilterValue);
            }
            else if (operation == kLessThanMatchType)
            {
                if (fieldValue == null) return false;
                // Uses the same digit check and parsing rules as greater than, with the comparison
                // reversed.
                for (int index = 0; index < fieldValue.Length; index++)
                {
                    if (!(Char.IsDigit(fieldValue[index])))
                    {
                        return false;
                    }
                }
                int intFieldValue;
                try
                {
                    intFieldValue = ((NumberGlue)new IntegerGlue(fieldValue)).intValue();
                }
                catch (System.Exception)
                {
                    return false;
                }
                int intFilterValue = ((NumberGlue)new IntegerGlue(filterValue)).intValue();
                return intFieldValue < intFilterValue;
            }
            // Any code outside 0 to 15 matches nothing.
            return false;
        }

        private void printTxComponentData(string indent, IEventDataNode eventNode)
        {
            // Writes each node's resource and parameters to standard output, then does the same
            // for its children, recursively.
            System.Console.Out.WriteLine(indent + "Resource: " + eventNode.getResource() + ", parameters: " + SupportClass.CollectionToString(eventNode.getParameters()));
            int numSubNodes = eventNode.getSubNodeCount();
            // Each level adds two spaces, so a grandchild prints four spaces further in than its
            // root.
            indent = indent + "  ";
            for (int i = 0; i < numSubNodes; i++)
            {
                IEventDataNode subNode = eventNode.getSubNode(i);
                printTxComponentData(indent, subNode);
            }
        }

        private int computeActualOperation(int inOperation, int caseSensitive)
        {
            // Only a case flag of 0 changes anything, and only for the six text operators. Exists,
            // DoesNotExist, GreaterThan, LessThan and codes already in ignore-case form pass
            // through unchanged.
            int actualOperation = inOperation;

            if (caseSensitive == 0)
            {
                if (inOperation == kEqualsMatchType)
                {
                    actualOperation = kEqualsIgnoreCaseMatchType;
                }
                else if (inOperation == kStartsWithMatchType)
                {
                    actualOperation = kStartsWithIgnoreCaseMatchType;
                }
                else if (inOperation == kEndsWithMatchType)
                {
                    actualOperation = kEndsWithIgnoreCaseMatchType;
                }
                else if (inOperation == kContainsMatchType)
                {
                    actualOperation = kContainsIgnoreCaseMatchType;
                }
                else if (inOperation == kDoesNotEqualMatchType)
                {
                    actualOperation = kDoesNotEqualIgnoreCaseMatchType;
                }
                else if (inOperation == kDoesNotContainMatchType)
                {
                    actualOperation = kDoesNotContainIgnoreCaseMatchType;
                }
            }
            // Example: Contains (3) with flag 0 returns ContainsIgnoreCase (13). Contains with
            // flag 1, or Exists (4) with flag 0, returns its input.
            return actualOperation;
        }

        public override string ToString()
        {
            // Gives a plain, unlocalized form with raw numbers, e.g. "[SOA Field = op, Operator=3,
            // Search String=get, Case Sensitivity=0]".
            return "[SOA Field = " + getFieldName() + ", Operator=" + getOperationType() + ", Search String=" + getValue() + ", Case Sensitivity=" + getCaseSensitive() + "]";
        }

        public virtual string toDisplayString(IStringLocalizer localizer)
        {
            // Unlike the status message, this uses a fixed English suffix. It adds the suffix
            // whenever the flag is 0, including for Exists and DoesNotExist, whose value is empty.
            string display = getFieldName() + " " + getLocalizedOperationName(localizer, getOperationType()) + " " + getValue();
            if (getCaseSensitive() == 0)
            {
                display += " [ignore case]";
            }
            return display;
        }

        public static string getLocalizedOperationName(IStringLocalizer localizer, int operationType, CultureInfo locale)
        {
            // Maps an operator code to its localized name for the given culture; the ignore-case
            // codes 10 to 15 fall through to an empty string.
            if (kEndsWithMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorEndsWithText);
            }
            else if (kStartsWithMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorStartsWithText);
            }
            else if (operationType == kEqualsMatchType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorEqualsText);
            }
            else if (kDoesNotEqualMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorDoesNotEqualText);
            }
            else if (kContainsMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorContainsText);
            }
            else if (kDoesNotContainMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorDoesNotContainText);
            }
            else if (kExistsMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorExistsText);
            }
            else if (kDoesNotExistMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(locale, kSipOperatorDoesNotExistText);
            }
            else if (kGreaterThanMatchType == operationType)
            {
                // Greater than and less than come back as fixed English text in every culture.
                return "greater than";
            }
            else if (kLessThanMatchType == operationType)
            {
                return "less than";
            }
            return "";
        }

        public static string getLocalizedOperationName(IStringLocalizer localizer, int operationType)
        {
            // Uses the same mapping as the culture overload, with the localizer's default culture.
            if (kEndsWithMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorEndsWithText);
            }
            else if (kStartsWithMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorStartsWithText);
            }
            else if (operationType == kEqualsMatchType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorEqualsText);
            }
            else if (kDoesNotEqualMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorDoesNotEqualText);
            }
            else if (kContainsMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorContainsText);
            }
            else if (kDoesNotContainMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorDoesNotContainText);
            }
            else if (kExistsMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorExistsText);
            }
            else if (kDoesNotExistMatchType == operationType)
            {
                return localizer.IStringLocalizer_getLocalizedString(kSipOperatorDoesNotExistText);
            }
            else if (kGreaterThanMatchType == operationType)
            {
                return "greater than";
            }
            else if (kLessThanMatchType == operationType)
            {
                return "less than";
            }
            return "";
        }

        private BooleanGlue evaluateParameterNameValueOperationPartial(MapGlue txComponentParams)
        {
            // Gives a three-valued head answer. Positive operators can only answer kTrue and
            // negative ones only kFalse; wherever shouldCollect would give the other answer, this
            // returns null.
            string fieldValue = (string)txComponentParams.getValue(getFieldName());
            string filterValue = getValue();
            bool fieldValueExists = fieldValue != null;
            int operation = computeActualOperation(getOperationType(), getCaseSensitive());
            // A missing field leaves every text and number operator undecided, so the string calls
            // below never see a null field; only Exists and DoesNotExist carry on without one.
            if (!fieldValueExists && operation != kExistsMatchType && operation != kDoesNotExistMatchType)
            {
                return null;
            }
            if (operation == kEqualsMatchType)
            {
                if (filterValue.Equals(fieldValue))
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kEqualsIgnoreCaseMatchType)
            {
                if (filterValue.ToLower().Equals(fieldValue.ToLower()))
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kDoesNotEqualMatchType)
            {
                // For a negative operator, finding the text is the only decisive outcome, so a
                // match yields kFalse.
                if (filterValue.Equals(fieldValue))
                    return BooleanGlue.kFalse;
                else
                    return null; // Note that 'true' is not returned
            }
            else if (operation == kDoesNotEqualIgnoreCaseMatchType)
            {
                if (filterValue.ToLower().Equals(fieldValue.ToLower()))
                    return BooleanGlue.kFalse;
                else
                    return null; // Note that 'true' is not returned
            }
            else if (operation == kContainsMatchType)
            {
                if (fieldValue.IndexOf(filterValue) > -1)
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kContainsIgnoreCaseMatchType)
            {
                if (fieldValue.ToLower().IndexOf(filterValue.ToLower()) > -1)
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kDoesNotContainMatchType)
            {
                if (fieldValue.IndexOf(filterValue) > -1)
                    return BooleanGlue.kFalse;
                else
                    return null; // Note that 'true' is not returned
            }
            else if (operation == kDoesNotContainIgnoreCaseMatchType)
            {
                if (fieldValue.ToLower().IndexOf(filterValue.ToLower()) > -1)
                    return BooleanGlue.kFalse;
                else
                    return null; // Note that 'true' is not returned
            }
            else if (operation == kStartsWithMatchType)
            {
                if (fieldValue.StartsWith(filterValue))
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kStartsWithIgnoreCaseMatchType)
            {
                if (fieldValue.ToLower().StartsWith(filterValue.ToLower()))
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kEndsWithMatchType)
            {
                if (fieldValue.EndsWith(filterValue))
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kEndsWithIgnoreCaseMatchType)
            {
                if (fieldValue.ToLower().EndsWith(filterValue.ToLower()))
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kExistsMatchType)
            {
                // This branch is reached with the field present or absent; an absent field yields
                // null rather than kFalse.
                if (fieldValueExists)
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (getOperationType() == kDoesNotExistMatchType)
            {
                // A present field settles DoesNotExist as kFalse. An absent one gives null, and
                // shouldCollectFinal answers true for this operator.
                if (fieldValueExists)
                    return BooleanGlue.kFalse;
                else
                    return null; // Note that 'true' is not returned
            }
            else if (operation == kGreaterThanMatchType)
            {
                // Non-digit characters and parse failures give null here, not kFalse; an empty
                // string passes the loop and then fails the parse.
                for (int index = 0; index < fieldValue.Length; index++)
                {
                    if (!(Char.IsDigit(fieldValue[index])))
                    {
                        return null;
                    }
                }
                int intFieldValue;
                try
                {
                    intFieldValue = ((NumberGlue)new IntegerGlue(fieldValue)).intValue();
                }
                catch (System.Exception)
                {
                    return null;
                }
                // As in shouldCollect, the filter value is parsed outside the try block.
                int intFilterValue = ((NumberGlue)new IntegerGlue(filterValue)).intValue();
                if (intFieldValue > intFilterValue)
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            else if (operation == kLessThanMatchType)
            {
                for (int index = 0; index < fieldValue.Length; index++)
                {
                    if (!(Char.IsDigit(fieldValue[index])))
                    {
                        return null;
                    }
                }
                int intFieldValue;
                try
                {
                    intFieldValue = ((NumberGlue)new IntegerGlue(fieldValue)).intValue();
                }
                catch (System.Exception)
                {
                    return null;
                }
                int intFilterValue = ((NumberGlue)new IntegerGlue(filterValue)).intValue();
                if (intFieldValue < intFilterValue)
                    return BooleanGlue.kTrue;
                else
                    return null; // Note that 'false' is not returned
            }
            // Unknown codes give no decision.
            return null;
        }

        private bool evaluateParameterNameValueOperationFinal()
        {
            // Depends only on the raw operation type and never on a node. It is true for the five
            // negative operators and false for the rest, so DoesNotContain (6) gives true and
            // Contains (3) gives false.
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

        public override BooleanGlue shouldCollectHead(MapGlue parameters)
        {
            // Runs the three-valued evaluation against one parameter map.
            return evaluateParameterNameValueOperationPartial(parameters);
        }
    }
}
