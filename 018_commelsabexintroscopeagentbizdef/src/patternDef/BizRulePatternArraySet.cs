/*
 * Holds the ordered list of rule sets and picks the one that best matches a request. Writers lock
 * the instance, change the list and rebuild patternSetAsArray from it; matches scans that array
 * without taking the lock. Among the matching sets, the one with the longest text is returned.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.bizdef.constants;

namespace com.melsabex.introscope.agent.bizdef.patternDef
{
	public sealed class BizRulePatternArraySet
	{
		private ListGlue patternSetList;
		/// <summary>
		/// Array form of patternSetList, rebuilt by the add and remove methods; matches iterates
		/// only this array.
		/// </summary>
		BizRulePatternSet[] patternSetAsArray = new BizRulePatternSet[0];
		
		public BizRulePatternArraySet()
		{
			initialize();
		}
		
		/// <summary>
		/// Resets both the list and the array to empty under the lock.
		/// </summary>
		public void initialize()
		{
			lock (this)
			{
				patternSetList = new ArrayListGlue();
				patternSetAsArray = new BizRulePatternSet[0];
			}
		}
		
		public void addPatternAtStart(BizRulePatternSet bizRulePatternSet)
		{
			lock (this)
			{
				patternSetList.@add(0, bizRulePatternSet);
				patternSetAsArray = (BizRulePatternSet[])patternSetList.toArray(patternSetAsArray);
			}
		}

		public void addPatternAtEnd(BizRulePatternSet bizRulePatternSet)
		{
			lock (this)
			{
				patternSetList.@add(bizRulePatternSet);
				patternSetAsArray = (BizRulePatternSet[])patternSetList.toArray(patternSetAsArray);
			}
		}

		public void removePattern(BizRulePatternSet bizRulePatternSet)
		{
			lock (this)
			{
				patternSetList.@remove(bizRulePatternSet);
				patternSetAsArray = (BizRulePatternSet[])patternSetList.toArray(new BizRulePatternSet[0]);
			}
		}

		/// <summary>
		/// Returns the list object held by this set, not a new list.
		/// </summary>
		public ListGlue getPatternList()
		{
			ListGlue retVal;
			lock (this)
			{
				retVal = patternSetList;
			}
			return retVal;
		}

		public bool contains(BizRulePatternSet bizRulePatternSet)
		{
			bool retVal;
			lock (this)
			{
				retVal = patternSetList.contains(bizRulePatternSet);
			}
			return retVal;
		}

		/// <summary>
		/// Becomes true, and the loop stops, as soon as one set contains a POST pattern.
		/// </summary>
		public bool containsPostPattern()
		{
			bool retVal;
			lock (this)
			{
				retVal = false;
				for (IteratorGlue it = patternSetList.iterator(); it.hasNext();)
				{
					BizRulePatternSet bizRulePatternSet =(BizRulePatternSet) it.next();
					retVal = retVal || bizRulePatternSet.containsPostParameters();
					if (retVal)
					{
						break;
					}
				}
			}
			return retVal;
		}
		
		/// <summary>
		/// Candidates are identifying sets, plus non-identifying ones whose transaction name has a
		/// trace requested, unless forceTurnOffNonIdentifyingTxn is set. The longest matching
		/// candidate wins, and null means none matched.
		/// </summary>
		public BizRulePatternSet matches(IBizParameterSet bizParameterSet, IModuleFeedbackChannel feedback, int postFlag, bool isVerbose, bool forceTurnOffNonIdentifyingTxn)
		{
			if (isVerbose)
			{
				feedback.verbose(KBizConstants.kBizDefModule, "Attempting to match Business Parameter Set to a Business Pattern Rule Set, postFlag = " + postFlag);
			}

			// Starting at int.MinValue lets any matching set, even one of length zero, replace the
			// null result.
			int maxLength = int.MinValue;
			BizRulePatternSet retVal = null;

			int i = 0;
			while (i < patternSetAsArray.Length)
			{
				BizRulePatternSet bizRulePatternSet = patternSetAsArray[i++];
				
				// && binds tighter than ||, so an identifying set is always considered whatever
				// the force flag says.
				if (bizRulePatternSet.isIdentifying() || !forceTurnOffNonIdentifyingTxn && 
					CEMFilterHelper.getInstance().isTraceRequestedFor(bizRulePatternSet.getBusinessTxnName()))
				{
					if (bizRulePatternSet.matches(bizParameterSet, feedback, postFlag, isVerbose))
					{
						if (isVerbose)
						{
							feedback.verbose(KBizConstants.kBizDefModule, "Business Parameter Set found a match to a Business Pattern Rule Set");
						}
						int tempLength = bizRulePatternSet.getLength();
						// Strict greater-than keeps the earlier set on a tie. Example: matching
						// sets of length 40, 55 and 55, in that order, return the first set of
						// length 55.
						if (tempLength > maxLength)
						{
							maxLength = tempLength;
							retVal = bizRulePatternSet;
						}
					}
				}
			}

			if (isVerbose && retVal == null)
			{
				feedback.verbose(KBizConstants.kBizDefModule, "Business Parameter Set did not find a match to any Business Pattern Rule Sets");
			}
			return retVal;
		}
	
		public override string ToString()
		{
			StringBuilder buf = new StringBuilder("");
			
			for (IteratorGlue it = patternSetList.iterator(); it.hasNext();)
			{
				BizRulePatternSet bizRulePatternSet = (BizRulePatternSet) it.next();
				buf.Append(bizRulePatternSet.ToString());
			}
			return buf.ToString();
		}
		
		/// <summary>
		/// Equal to any object whose ToString yields the same concatenated text, not only to
		/// another BizRulePatternArraySet.
		/// </summary>
		public override bool Equals(object arg0)
		{
			return arg0 != null && this.ToString().Equals(arg0.ToString());
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}


		public int size()
		{
			return patternSetList.size();
		}
	}
}
