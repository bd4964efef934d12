/*
 * Keeps the ordered list of business transaction rule sets and picks the one that best fits a
 * request's parameters. Each change is made to patternSetList while holding a lock on this object.
 * After the change, patternSetAsArray is rebuilt from the list. The matches method walks that
 * array without taking the lock. Among the rule sets that match, the one with the greatest
 * getLength wins, which is the length of its text form. On a tie, the one earlier in the array is
 * kept.
 */
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.bizdef.parameters;
using System;
using System.Text;
using com.melsabex.apm.spec.tess.beans.bizdefinition;
using com.melsabex.dotnetglue.java.util;






namespace com.melsabex.introscope.agent.bizdef.patternDef
{
	public sealed class BizRulePatternArraySet
	{
		private ListGlue patternSetList;
		/// <summary>
		/// Array copy of patternSetList, rebuilt after each change and walked by matches. It starts
		/// empty, so it can be handed to toArray to give the copy its element type.
		/// </summary>
		private BizRulePatternSet[] patternSetAsArray = new BizRulePatternSet[0];
		
		public BizRulePatternArraySet()
		{
			initialize();
		}
		
		public void  initialize()
		{
			lock (this)
			{
				patternSetList = new ArrayListGlue();
				this.patternSetAsArray = new BizRulePatternSet[0];
			}
		}
		
		public void  addPatternAtStart(BizRulePatternSet bizRulePatternSet)
		{
			lock (this)
			{
				patternSetList.add(0, bizRulePatternSet);
				// Passing the current array gives the copy the BizRulePatternSet element type. The
				// list has just grown, so the copy is a new, longer array.
				this.patternSetAsArray = (BizRulePatternSet[]) patternSetList.toArray(this.patternSetAsArray);
			}
		}
		
		public void  addPatternAtEnd(BizRulePatternSet bizRulePatternSet)
		{
			lock (this)
			{
				patternSetList.add(bizRulePatternSet);
				this.patternSetAsArray = (BizRulePatternSet[]) patternSetList.toArray(this.patternSetAsArray);
			}
		}
		
		public void  removePattern(BizRulePatternSet bizRulePatternSet)
		{
			lock (this)
			{
				patternSetList.remove(bizRulePatternSet);
				// A fresh empty array is passed here, so the result is sized to the shortened list
				// rather than filled into the longer existing array.
				this.patternSetAsArray = (BizRulePatternSet[]) patternSetList.toArray(new BizRulePatternSet[0]);
			}
		}
		
		public ListGlue getPatternList()
		{
			lock (this)
			{
				// Returns the list field itself, and the lock covers only this read. Changing the
				// list directly does not rebuild patternSetAsArray.
				return patternSetList;
			}
		}
		
		public bool contains(BizRulePatternSet bizRulePatternSet)
		{
			lock (this)
			{
				return patternSetList.contains(bizRulePatternSet);
			}
		}
		
		public bool containsPostPattern()
		{
			lock (this)
			{
				bool contains = false;
				
				// Returns true at the first rule set that holds a POST parameter. An empty list
				// gives false.
				for (var it = patternSetList.iterator(); it.hasNext(); )
				{
					BizRulePatternSet patternSet = (BizRulePatternSet) it.next();
					contains = contains || patternSet.containsPostParameters();
					
					if (contains)
						return true;
				}
				
				return contains;
			}
		}
		
		public BizRulePatternSet matches(IBizParameterSet bizParameterSet, IModuleFeedbackChannel feedback, int postFlag, bool isVerbose, bool forceTurnOffNonIdentifyingTxn)
		{
			if (isVerbose)
			{
				feedback.verbose(KBizConstants.kBizDefModule, "Attempting to match Business Parameter Set to a Business Pattern Rule Set, postFlag = " + postFlag);
			}
			
			// Starting at int.MinValue lets the first matching set win whatever its length. A
			// later match replaces it only if it is strictly longer, so for lengths 40, 55, 55 the
			// first set of length 55 is returned.
			int longestRuleLength = int.MinValue;
			BizRulePatternSet lastMatchingRule = null;
			int i = 0;
			
			while (i < patternSetAsArray.Length)
			{
				BizRulePatternSet patternSet = patternSetAsArray[i++];

                // Identifying sets are always tried. A non-identifying set is tried only when a
                // trace is requested for its transaction name and the caller has not forced such
                // sets off.
                if (patternSet.isIdentifying() || (!forceTurnOffNonIdentifyingTxn && CEMFilterHelper.getInstance().isTraceRequestedFor(patternSet.getBusinessTxnName())))
                {
                    bool setMatches;
                    try
                    {
                        setMatches = patternSet.matches(bizParameterSet, feedback, postFlag, isVerbose);
                    }
                    catch (com.melsabex.dotnetglue.java.util.regex.PatternSyntaxExceptionGlue e)
                    {
                        // A rule set holding an invalid regular expression is reported and
                        // skipped, so the other rule sets are still tried.
                        feedback.warn(KBizConstants.kBizDefModule, "Business Pattern Rule Set " + patternSet + " has an invalid regular expression and is skipped: " + e.Message);
                        setMatches = false;
                    }
                    if (setMatches)
                    {
                       
                            if (isVerbose)
                            {
                                feedback.verbose(KBizConstants.kBizDefModule, "Business Parameter Set found a match to a Business Pattern Rule Set");
                            }
                        
                        int patternLength = patternSet.getLength();
                        
                        if (patternLength > longestRuleLength)
                        {
                            longestRuleLength = patternLength;
                            lastMatchingRule = patternSet;
                        } 
                    }
                }
			}

            
                if (isVerbose && lastMatchingRule == null)
                {
                    feedback.verbose(KBizConstants.kBizDefModule, "Business Parameter Set did not find a match to any Business Pattern Rule Sets");
                }
            
			
			// Null when no rule set matched.
			return lastMatchingRule;
		}

        // Override toString to concatenate all the string representation of BizPatternRuleSet Obj
        // store in the array
        public override string ToString()
        {
            // Joins each set's text with no separator, and reads the list without taking the lock.
            StringBuilder sb = new StringBuilder("");
            for (var it = patternSetList.iterator(); it.hasNext(); )
            {
                BizRulePatternSet brps = (BizRulePatternSet)it.next();
                sb.Append(brps.ToString());
            }
            return sb.ToString();
        }

        public override bool Equals(object arg0)
        {
            if (arg0 == null)
            {
                return false;
            }
            // Equality compares text forms, so two collections holding rule sets with the same
            // text in the same order are equal.
            return (this.ToString().Equals((string)arg0.ToString()));
        }

        public override int GetHashCode()
        {
            return (this.ToString().GetHashCode());
        }

        public int size()
        {
            return (patternSetList.size());
        }
	}
}
