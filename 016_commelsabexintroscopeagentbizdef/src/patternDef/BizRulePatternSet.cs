/*
 * Holds the rule patterns that together identify one business transaction, and tests whether a
 * request's parameter set satisfies all of them. Each add replaces patternArray with a copy one
 * element longer. It then rebuilds the cached text form, its length and its hash, so ToString,
 * getLength and GetHashCode never recompute. The text form starts with the transaction id, so sets
 * with identical patterns for different transactions stay distinct. BizRulePatternArraySet uses
 * its length to choose among sets that match. The postFlag passed to matches decides whether POST
 * patterns reject the set, are skipped, or are tested like any other.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.bizdef.types;
using com.melsabex.introscope.agent.bizdef.parameters;
using System;
using System.Text;
using com.melsabex.apm.spec.tess.beans.bizdefinition;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;




namespace com.melsabex.introscope.agent.bizdef.patternDef
{
	// A IBizPatternRuleSet is a set of patterns that are used to match
	// against a IBizParameterSet.  A rule set is equivalent to a particular
	// business transaction identification.  This interface provides
	// services for adding rule patterns to the set of patterns.
	// It also provides a service for matching a Business Parameter Set
	// against the enclosed patterns.
	public sealed class BizRulePatternSet
	{
		// Patterns are stored as arrays of IBizRulePattern objects,
		// in their configured order.
		private IBizRulePattern[] patternArray;
		/// <summary>
		/// Set once any added pattern's type equals "POST", and never cleared afterwards.
		/// </summary>
		private bool fContainsPostParams;
		/// <summary>
		/// Length of fString, not the number of patterns; numOfParams gives the count.
		/// </summary>
		private int length;
		private long fBizId;
		private string fString;
		/// <summary>
		/// Cached hash of fString, refreshed on every add.
		/// </summary>
		[System.NonSerialized]private int fHashcode;
        private string fBTName;
        private bool fIdentifying;
		
		public BizRulePatternSet(TransactionComponent transactionComponent)
		{
			initialize(transactionComponent);
		}
		
		private void  initialize(TransactionComponent trxComponent)
		{
			// The id must be a number, since it is cast and read as a long. It goes into the text
			// form built just below.
			this.fBizId = ((NumberGlue) trxComponent.getId()).longValue();
			patternArray = new IBizRulePattern[0];
			fContainsPostParams = false;
			
			// At this point no pattern has been added, so the text is only the bracketed id. For
			// example, "[42]" has length 4.
			fString = privateToString();
			length = fString.Length;
			fHashcode = fString.GetHashCode(); // otherwise we recalculate each time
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
		
		public void  addPatternAtStart(IBizRulePattern bizRulePattern)
		{
			int length = patternArray.Length;
			IBizRulePattern[] oldArray = patternArray;
			
			patternArray = new IBizRulePattern[length + 1];
			
			// Copies the old patterns one place to the right so the new pattern lands at index 0.
			// For [A, B], adding C gives [C, A, B].
			System.Array.Copy(oldArray, 0, patternArray, 1, length);
			
			patternArray[0] = bizRulePattern;
			
			if (bizRulePattern.getType().Equals("POST"))
			{
				// Marking the set as holding POST patterns lets matches reject it at once when
				// POST parameters are excluded.
				fContainsPostParams = true;
			}
			
			// Refreshes the cached text, length and hash so they include the new pattern. Without
			// this, getLength and equality would still reflect the old contents.
			fString = privateToString();
			this.length = fString.Length;
			fHashcode = fString.GetHashCode(); // otherwise we recalculate each time
		}
		
		public void  addPatternAtEnd(IBizRulePattern bizRulePattern)
		{
			int length = patternArray.Length;
			IBizRulePattern[] newPatternArray = new IBizRulePattern[length + 1];
			
			System.Array.Copy(patternArray, 0, newPatternArray, 0, patternArray.Length);
			
			newPatternArray[newPatternArray.Length - 1] = bizRulePattern;
			patternArray = newPatternArray;
			
			if (bizRulePattern.getType().Equals("POST"))
			{
				fContainsPostParams = true;
			}
			
			fString = privateToString();
			this.length = fString.Length;
			fHashcode = fString.GetHashCode(); // otherwise we recalculate each time
		}
		
		/// <summary>
		/// A non-null argument is compared with Equals, and a null argument matches a null slot.
		/// Returns -1 when nothing is found.
		/// </summary>
		public int indexOf(System.Object o)
		{
			if (o == null)
			{
				for (int i = 0; i < patternArray.Length; i++)
				if (patternArray[i] == null)
					return i;
			}
			else
			{
				for (int i = 0; i < patternArray.Length; i++)
				if (o.Equals(patternArray[i]))
					return i;
			}
			return - 1;
		}
		
		public bool contains(BizParameterSet bizParameterSet)
		{
			// True only when some pattern in the array reports itself Equals to the given
			// parameter set.
			return indexOf(bizParameterSet) >= 0;
		}
		
		public bool matches(IBizParameterSet bizParameterSet, IModuleFeedbackChannel feedback, int postFlag, bool isVerboseEnabled)
		{
			// With the exclude flag, any set holding a POST pattern fails at once, before any
			// pattern is tested.
			if (fContainsPostParams && (postFlag == KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams))
			{
				if (isVerboseEnabled)
				{
					//// Don't even try matching this rule
					feedback.verbose(KBizConstants.kBizDefModule, "Business Pattern Rule Set Contains Post Parameter that needs to be excluded from matching.");
				}
				
				return false;
			}
			
			for (System.Int32 iLength = 0; (iLength < patternArray.Length); )
			{
				IBizRulePattern bizRulePattern = patternArray[iLength++];
				
				// With the delay flag, POST patterns are skipped and all remaining patterns must
				// still match.
				if ((System.Object) bizRulePattern.getType() == (System.Object) BizDefType.kBizHttpPostParamType && postFlag == KBizConstants.PostMatchFlag_Fields.kBizDefDelayPostParams)
				{
					if (isVerboseEnabled)
					{
						feedback.verbose(KBizConstants.kBizDefModule, "Business Pattern Rule Set Contains Post Parameter that needs to be matched later.");
					}
					
					continue;
				}
				
				if (isVerboseEnabled)
				{
					feedback.verbose(KBizConstants.kBizDefModule, "Business Pattern Rule Set Contains the Following Parameters: " + bizRulePattern);
				}
				
				// Each pattern is cast to BizHttpRulePattern, so every pattern added must be of
				// that type. The first pattern that fails ends the match with false.
				if (!((BizHttpRulePattern) bizRulePattern).matches(bizParameterSet))
				{
					if (isVerboseEnabled)
					{
						feedback.verbose(KBizConstants.kBizDefModule, "Business Parameter Set did not find a match");
					}
					
					return false;
				}
			}
			
			// A set with no patterns never matches. A set whose only patterns were skipped as
			// delayed POST still returns true.
			return patternArray.Length > 0;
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
			return (patternArray.Length);
		}
		
		public override int GetHashCode()
		{
			return fHashcode;
		}
		
		public override string ToString()
		{
			
			return fString;
		}
		
		private string privateToString()
		{
			int length = patternArray.Length;
			StringBuilder buffer = new StringBuilder(length * 256);
			
			// First append bizTxn ID to to the String to make sure tht BizPatternRuleSet would be unique
			// for unique bizObj with same childpatterns
			buffer.Append("[").Append(fBizId).Append("]");
			
			for (int i = 0; i < length; i++)
			{
				IBizRulePattern pattern = patternArray[i];
				// Each pattern's text is followed by a space, so id 7 with patterns P and Q gives
				// "[7]P Q ".
				buffer.Append(pattern);
				buffer.Append(" ");
			}
			
			return buffer.ToString();
		}
	
        public override bool Equals(Object arg0)
        {
            if (arg0 == null)
            {
                return false;
            }
            // Compares the cached text with the other object's text, so any object that prints the
            // same string counts as equal.
            return (this.fString.Equals((string)arg0.ToString()));
        }

	}
}
