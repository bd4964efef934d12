/*
 * Groups the rule patterns of one transaction component and decides whether a request meets all of
 * them. Each add rebuilds a cached string, its length and its hash, which back ToString, getLength
 * and GetHashCode. BizRulePatternArraySet uses the length to choose among matching sets. matches
 * tests the patterns in order and stops at the first failure, and a flag lets POST patterns be
 * excluded or deferred.
 */
using System;
using System.Text;
using com.melsabex.apm.spec.tess.beans.bizdefinition;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.introscope.agent.bizdef.parameters;
using com.melsabex.introscope.agent.bizdef.types;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.bizdef.patternDef
{
	public sealed class BizRulePatternSet
	{
		private IBizRulePattern[] patternArray;
		/// <summary>
		/// Set once any added pattern has type POST; nothing here clears it.
		/// </summary>
		private bool fContainsPostParams;
		private int length;
		private long fBizId;
		private string fString;
		[NonSerialized] private int fHashcode;
		private string fBTName;
		private bool fIdentifying;
		
		public BizRulePatternSet(TransactionComponent transactionComponent)
		{
			initialize(transactionComponent);
		}

		/// <summary>
		/// The component id must be a NumberGlue, or the cast throws. With no patterns yet, the
		/// string is just the bracketed id, for example "[7]" with length 3.
		/// </summary>
		private void initialize(TransactionComponent trxComponent)
		{
			fBizId = ((NumberGlue) trxComponent.getId()).longValue();
			patternArray = new IBizRulePattern[0];
			fContainsPostParams = false;
			fString = privateToString();
			length = fString.Length;
			fHashcode = fString.GetHashCode();
			fBTName = trxComponent.getBusinessTransactionName();
			fIdentifying = trxComponent.getIsIdentifying().booleanValue();
		}

		public string getBusinessTxnName()
		{
			return fBTName;
		}

		public bool isIdentifying()
		{
			return fIdentifying;
		}

		/// <summary>
		/// Copies the existing patterns one slot to the right and puts the new one at index 0.
		/// addPatternAtEnd instead keeps their positions and fills the new last slot.
		/// </summary>
		public void addPatternAtStart(IBizRulePattern bizRulePattern)
		{
			int len = patternArray.Length;
			IBizRulePattern[] temp = new IBizRulePattern[len + 1];
			Array.Copy(patternArray, 0, temp, 1, len);
			temp[0] = bizRulePattern;
			patternArray = temp;
			// Equals on the type accepts the plain string, so a BizDefType of "POST" sets the
			// flag.
			if (bizRulePattern.getType().Equals("POST"))
			{
				fContainsPostParams = true;
			}
			
			// Refreshes the cached text, length and hash so they include the new pattern.
			fString = privateToString();
			length = fString.Length;
			fHashcode = fString.GetHashCode();
		}
		
		public void addPatternAtEnd(IBizRulePattern bizRulePattern)
		{
			int len = patternArray.Length;
			IBizRulePattern[] temp = new IBizRulePattern[len + 1];
			Array.Copy(patternArray, 0, temp, 0, patternArray.Length);
			temp[temp.Length - 1] = bizRulePattern;
			patternArray = temp;
			if (bizRulePattern.getType().Equals("POST"))
			{
				fContainsPostParams = true;
			}
			
			fString = privateToString();
			length = fString.Length;
			fHashcode = fString.GetHashCode();
		}
		
		/// <summary>
		/// Returns the first index whose element equals o, using o's Equals, or -1 if there is
		/// none; a null o looks for a null entry.
		/// </summary>
		public int indexOf(object o)
		{
			if (o == null)
			{
			    for (int i = 0; i < patternArray.Length; i++)
			    {
					if (patternArray[i] == null)
					{
						return i;
					}
			    }
			}
			else
			{
			    for (int i = 0; i < patternArray.Length; i++)
			    {
					if (o.Equals(patternArray[i]))
					{
						return i;
					}
			    }
			}
			return -1;
		}
		public bool contains(BizParameterSet bizParameterSet)
		{
			return indexOf(bizParameterSet) >= 0;
		}
		
		/// <summary>
		/// With the exclude flag, any set holding a POST pattern fails at once. With the delay
		/// flag, POST patterns are skipped and the remaining ones must match.
		/// </summary>
		public bool matches(IBizParameterSet bizParameterSet, IModuleFeedbackChannel feedback, int postFlag, bool isVerboseEnabled)
		{
			if (fContainsPostParams && postFlag == KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams)
			{
				if (isVerboseEnabled)
				{
					feedback.verbose(KBizConstants.kBizDefModule, "Business Pattern Rule Set Contains Post Parameter that needs to be excluded from matching.");
				}
				return false;
			}
			
			bool isMatch = true;
			int i = 0;
			while (i < patternArray.Length)
			{
				IBizRulePattern pattern = patternArray[i++];
				// Compares references, so this is true when the type is the shared POST instance
				// that BizDefType.getInstance returns.
				if (pattern.getType() == BizDefType.kBizHttpPostParamType)
				{
					if (postFlag == KBizConstants.PostMatchFlag_Fields.kBizDefDelayPostParams)
					{
						if (isVerboseEnabled)
						{
							feedback.verbose(KBizConstants.kBizDefModule, "Business Pattern Rule Set Contains Post Parameter that needs to be matched later.");
						}
						continue;
					}
				}
				
				if (isVerboseEnabled)
				{
					feedback.verbose(KBizConstants.kBizDefModule, "Business Pattern Rule Set Contains the Following Parameters: " + pattern.ToString());
				}
				// Every pattern must be a BizHttpRulePattern; any other implementation makes this
				// cast throw InvalidCastException.
				if (!((BizHttpRulePattern) pattern).matches(bizParameterSet))
				{
					if (isVerboseEnabled)
					{
						feedback.verbose(KBizConstants.kBizDefModule, "Business Parameter Set did not find a match");
					}
					isMatch = false;
					break;
				}
			}
			
			// i is incremented before each test, so it is nonzero whenever the array is nonempty,
			// and an empty set never matches. A set whose only patterns are POST ones skipped
			// under the delay flag does match.
			return (i != 0) && isMatch;
		}
		
		public bool containsPostParameters()
		{
			return fContainsPostParams;
		}
		
		public int getLength()
		{
			return length;
		}
		
		public int numOfParams()
		{
			return patternArray.Length;
		}
				
		public override int GetHashCode()
		{
			return fHashcode;
		}
		
		public override string ToString()
		{
			return fString;
		}
		
		/// <summary>
		/// The initial capacity allows about 256 characters per pattern, and each pattern's text is
		/// followed by a space.
		/// </summary>
		private string privateToString()
		{
			int len = (patternArray.Length);
			StringBuilder buf = new StringBuilder(len * 256);
			buf.Append("[").Append(fBizId).Append("]");
			for (int i = 0; i < len; i++)
			{
				IBizRulePattern bizRulePattern = patternArray[i];
				buf.Append(bizRulePattern.ToString());
				buf.Append(" ");
			}
			return buf.ToString();
		}

		/// <summary>
		/// Compares with any object's ToString, so equality follows the cached text.
		/// </summary>
		public override bool Equals(object arg0)
		{
			return arg0 != null && fString.Equals(arg0.ToString());
		}
	}
}
