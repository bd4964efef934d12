/*
 * Represents one HTTP matching rule and decides whether a request's parameter set satisfies it.
 * The constructor and setters resolve the stored operation types into an action object and a
 * name-type object. They also set flags for the not-exists and regex-name cases, so matches does
 * no lookup by name on each call. matches fetches the parameter for the rule's type, then either
 * tests a single value, or lets the name operation pick candidate entries from a value map and the
 * action operation test each one. Equality and hashing use a cached string built by ToString,
 * which every setter rebuilds.
 */
using System;
using System.Text;
using com.melsabex.introscope.agent.bizdef.adt;
using com.melsabex.introscope.agent.bizdef.operations;
using com.melsabex.introscope.agent.bizdef.types;
using com.melsabex.dotnetglue.java.util;
using IBizNameType = com.melsabex.introscope.agent.bizdef.operations.IBizNameType;

namespace com.melsabex.introscope.agent.bizdef.patternDef
{
	public sealed class BizHttpRulePattern : IBizRulePattern
	{
		/// <summary>
		/// Snapshot of ToString used by Equals and GetHashCode. Each setter must refresh it after
		/// changing a field, or two rules with equal content would compare unequal.
		/// </summary>
		private string cachedStringValue;
		private long fId;
		private BizDefEncapsulatedPattern fName;
		private IBizParameterType fType;
		private BizDefEncapsulatedPattern fPattern;
		private IBizOperationType fAction;
		private IBizAction fActionOperation;
		/// <summary>
		/// True when the action is a BizNameNotExistsOperation; matches then reports success when
		/// the parameter or the name is absent.
		/// </summary>
		private bool fIsNotExistNameOperation;
		private IBizOperationType fNameType;
		private IBizNameType fNameTypeOperation;
		private bool fIsBizRegexNameMatchOperation;
		private bool fCaseSensitiveValue;
		private bool fCaseSensitiveName;
		/// <summary>
		/// Name, type, pattern, action and name type are all null, and both case flags are true.
		/// The null operation types resolve to a simple value match and a name-exists check.
		/// </summary>
		public BizHttpRulePattern() : this(null, null, null, null, null, true, true)
		{
		}
		
		public BizHttpRulePattern(string name, IBizParameterType type, string pattern, IBizOperationType action, IBizOperationType nameType) : this(name, type, pattern, action, nameType, true, true)
		{
		}
		
		public BizHttpRulePattern(string name, IBizParameterType type, string pattern, IBizOperationType action, IBizOperationType nameType, bool caseSensitiveName, bool caseSensitiveValue)
		{
			fName = new BizDefEncapsulatedPattern(name);
			fType = type;
			fPattern = new BizDefEncapsulatedPattern(pattern);
			fAction = action;
			// The operation objects are resolved here from the constructor arguments, and again by
			// the setters below when a type field changes.
			fActionOperation = getActionOperation(fAction);
			fIsNotExistNameOperation = (fActionOperation is BizNameNotExistsOperation);
			fNameType = nameType;
			fNameTypeOperation = getNameTypeOperation(fNameType);
			fIsBizRegexNameMatchOperation = (fNameTypeOperation is BizRegexNameMatchOperation);
			fCaseSensitiveName = caseSensitiveName;
			fCaseSensitiveValue = caseSensitiveValue;
			cachedStringValue = this.ToString();
			// The id is the string hash widened to long and is assigned only here, so setters
			// leave it at the constructor's value even though they change cachedStringValue.
			fId = this.ToString().GetHashCode();
		}
		
		public long getId()
		{
			return fId;
		}

		public string getName()
		{
			return fName.getPattern();
		}

		public void setName(string name)
		{
			fName = new BizDefEncapsulatedPattern(name);
			cachedStringValue = this.ToString();
		}

		public IBizParameterType getType()
		{
			return fType;
		}

		public void setType(IBizParameterType type)
		{
			fType = type;
			cachedStringValue = this.ToString();
		}

		public string getPattern()
		{
			return fPattern.getPattern();
		}

		public void setPattern(string pattern)
		{
			fPattern = new BizDefEncapsulatedPattern(pattern);
			cachedStringValue = this.ToString();
		}
		
		public IBizOperationType getAction()
		{
			return fAction;
		}
		
		public void setAction(IBizOperationType action)
		{
			fAction = action;
			fActionOperation = getActionOperation(fAction);
			fIsNotExistNameOperation = (fActionOperation is BizNameNotExistsOperation);
			cachedStringValue = this.ToString();
		}
		
		public IBizOperationType getNameType()
		{
			return fNameType;
		}
		
		public void setNameType(IBizOperationType nameType)
		{
			fNameType = nameType;
			fNameTypeOperation = getNameTypeOperation(fNameType);
			fIsBizRegexNameMatchOperation = (fNameTypeOperation is BizRegexNameMatchOperation);
			cachedStringValue = this.ToString();
		}
		
		public bool getCaseSensitiveName()
		{
			return fCaseSensitiveName;
		}
		
		public bool getCaseSensitiveValue()
		{
			return fCaseSensitiveValue;
		}
		
		/// <summary>
		/// Maps an operation type to its action by comparing it with fixed names; for a
		/// BizOperationType, Equals compares its text, so a plain string comparison works. Null and
		/// any unrecognised name fall back to BizSimpleMatchValueOperation.
		/// </summary>
		public IBizAction getActionOperation(IBizOperationType type)
		{
			if (type == null)
			{
				return new BizSimpleMatchValueOperation(type);
			}
			if (type.Equals("SIMPLE_MATCH_VALUE_OPERATION"))
			{
				return new BizSimpleMatchValueOperation(type);
			}
			if (type.Equals("NAME_NOT_EXISTS_OPERATION"))
			{
				return new BizNameNotExistsOperation(type);
			}
			if (type.Equals("NOT_EQUALS_OPERATION"))
			{
				return new BizNotEqualOperation(type);
			}
			if (type.Equals("REGEX_VALUE_OPERATION"))
			{
				return new BizRegexValueMatchOperation(type);
			}
			if (type.Equals("UNDEFINED_OPERATION"))
			{
				return new BizUndefinedOperation(type);
			}
			return new BizSimpleMatchValueOperation(type);
		}

		/// <summary>
		/// Same lookup for the name step: null and unknown names give BizNameExistsOperation, and
		/// "REGEX_NAME_OPERATION" gives a regex name match. BizUndefinedOperation serves here as a
		/// name type and above as an action.
		/// </summary>
		public IBizNameType getNameTypeOperation(IBizOperationType type)
		{
			if (type == null)
			{
				return new BizNameExistsOperation(type);
			}
			if (type.Equals("LITERAL_NAME_OPERATION"))
			{
				return new BizNameExistsOperation(type);
			}
			if (type.Equals("REGEX_NAME_OPERATION"))
			{
				return new BizRegexNameMatchOperation(type);
			}
			if (type.Equals("UNDEFINED_OPERATION"))
			{
				return new BizUndefinedOperation(type);
			}
			return new BizNameExistsOperation(type);
		}
		
		/// <summary>
		/// Returns whether the request satisfies this rule. Example: with a NAME_NOT_EXISTS action
		/// and no parameter of the rule's type, the result is true; with any other action it is
		/// false.
		/// </summary>
		public bool matches(IBizParameterSet bizParameterSet)
		{
			IBizParameter patternTypeParameter = bizParameterSet.get_Renamed(fType);
			
			if (patternTypeParameter == null)
			{
				return fIsNotExistNameOperation;
			}
			
			// A parameter with a single value goes to workWithSingleParameter; otherwise its
			// values are held in a name-keyed map.
			if (patternTypeParameter.getValue() != null)
			{
				return workWithSingleParameter(patternTypeParameter);
			}
				
			CaseSensitiveMap values = patternTypeParameter.getValues();
			
			// A null result means no entry name satisfied the name operation.
			ListGlue valuesMatchingName = getParameterMatchingNameOperation(values);
			
			// For a not-exists rule, the outcome depends only on whether any name matched; the
			// action is not run.
			if (fIsNotExistNameOperation)
			{
				return valuesMatchingName == null;
			}
			
			if (valuesMatchingName == null)
			{
				return false;
			}
			
			// The rule matches if the action accepts any one candidate, and the first success ends
			// the loop.
			IteratorGlue itr = valuesMatchingName.iterator();
			
			while (itr.hasNext())
			{
				object ival = itr.next();
				if (fActionOperation.matches(ival, fName, fPattern, values, fCaseSensitiveName, fCaseSensitiveValue))
				{
					return true;
				}
			}
			
			return false;
		}
		
		private ListGlue getParameterMatchingNameOperation(CaseSensitiveMap parameterMap)
		{
			return fNameTypeOperation.matches(fName, parameterMap, fCaseSensitiveName, fCaseSensitiveValue);
		}

		/// <summary>
		/// Single values match only for PATH, HOST and PORT types, and only when the parameter has
		/// a name. Equals on the type compares against the plain string, so any other type yields
		/// false without running the action.
		/// </summary>
		private bool workWithSingleParameter(IBizParameter bizParameter)
		{
			if (bizParameter.getName() == null)
			{
				return false;
			}
			
			return (fType.Equals("PATH") || 
				fType.Equals("HOST") || 
				fType.Equals("PORT")) && 
				fActionOperation.matches(fPattern, bizParameter.getValue(), 
				fCaseSensitiveValue);
		}
		
		/// <summary>
		/// Sums the text lengths of name, type, pattern and action. Example: type "POST" adds 4 and
		/// action "REGEX_VALUE_OPERATION" adds 21. fName and fPattern are always set by the
		/// constructor and setters, so they always contribute.
		/// </summary>
		public int getLength()
		{
			int finalLength = 0;
			
			if (fName != null)
			{
				finalLength += fName.ToString().Length;
			}
			if (fType != null)
			{
				finalLength += fType.ToString().Length;
			}
			if (fPattern != null)
			{
				finalLength += fPattern.ToString().Length;
			}
			if (fAction != null)
			{
				finalLength += fAction.ToString().Length;
			}
			
			return finalLength;
		}
		
		/// <summary>
		/// Field order is name, pattern, type, name type, action, then both case flags; null type
		/// fields are left out. Two rules are equal exactly when this text matches, so any field
		/// omitted here would be ignored by Equals.
		/// </summary>
		public override string ToString()
		{
			StringBuilder retVal = new StringBuilder("");
			
			if (fName != null)
			{
				retVal.Append("Pattern Name = ");
				retVal.Append(fName.ToString());
				retVal.Append(",");
			}
				
			if (fPattern != null)
			{
				retVal.Append("Pattern Value = ");
				retVal.Append(fPattern.ToString());
				retVal.Append(",");
			}
			
			if (fType != null)
			{
				retVal.Append("Pattern Type =");
				retVal.Append(fType.ToString());
				retVal.Append(",");
			}
			
			if (fNameType != null)
			{
				retVal.Append("Pattern NameType Operation = ");
				retVal.Append(fNameType.ToString());
				retVal.Append(",");
			}
				
			if (fAction != null)
			{
				retVal.Append("Pattern Action Operation = ");
				retVal.Append(fAction.ToString());
				retVal.Append(",");
			}
			
			retVal.Append("Pattern Case Sensitive Name = ");
			retVal.Append(fCaseSensitiveName);
			retVal.Append(",Pattern Case Sensitive Value = ");
			retVal.Append(fCaseSensitiveValue);
			
			return retVal.ToString();
		}
		
		public override int GetHashCode()
		{
			return cachedStringValue.GetHashCode();
		}
						
		public override bool Equals(object arg0)
		{
			BizHttpRulePattern other = arg0 as BizHttpRulePattern;
			return other != null && cachedStringValue.Equals(other.cachedStringValue);
		}
	}
}
