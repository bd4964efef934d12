/*
 * Combines child matchers with OR: a class or name matches when any child matches, with children
 * checked in insertion order and the check stopping at the first hit. A per-instance flag guards
 * each matching call, so if the child graph leads back to this same instance during a check, the
 * nested call returns false instead of recursing. A second flag guards immutable generation and
 * throws on re-entry. The immutable form is the single child's own immutable form or a fixed
 * compound over each child's immutable form. Comparing the child lists for equality is delegated
 * to CollectionEquivalenceCheckers.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
    using Console = System.Console;
    using SystemException = System.SystemException;
    using String = System.String;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.directives.utility;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.dotnetglue.java.util;
    using com.melsabex.util;
    using com.melsabex.util.classfile;
	
	
	public class DGCompoundClassMatcher : IClassMatcher
	{
		
		
		public DGCompoundClassMatcher()
		{
            fMatchers = new ArrayListGlue();
			fMatchInProgress = false;
			fImmutableCreationInProgress = false;
        }
		
		public virtual void addClassMatcher(IClassMatcher matcher)
		{
			fMatchers.add(matcher);
		}
		
		public virtual IteratorGlue getClassMatchers()
		{
			return fMatchers.iterator();
		}
		
		public virtual int size()
		{
			return fMatchers.size();
		}

        private bool isMatchInProgress()
        {
            return fMatchInProgress;
        }
        private void setMatchInProgress(bool matchInProgress)
        {
            fMatchInProgress = matchInProgress;
        }
		
        public virtual bool IClassMatcher_matches(IModeledClass cls) {
            // A nested call on the same instance returns false at once. The finally resets the
            // flag even when a child throws or a match returns early.
            if (!isMatchInProgress()) {
                setMatchInProgress(true);
                try {
                    for (int loop = 0; loop < fMatchers.size(); ++loop) {
                        IClassMatcher ifx = (IClassMatcher)fMatchers.getValue(loop);
                        if (ifx.IClassMatcher_matches(cls)) {
                            return true;
                        }
                    }
                } finally {
                    setMatchInProgress(false);
                }
            }
            return false;
        }
		
        public virtual bool IClassMatcher_supportsNameMatching() {
            // A nested call skips the loop and falls through to the size check below.
            if (!isMatchInProgress()) {
                setMatchInProgress(true);
                try {
                    for (int loop = 0; loop < fMatchers.size(); ++loop) {
                        IClassMatcher ifx = (IClassMatcher)fMatchers.getValue(loop);
                        if (ifx.IClassMatcher_supportsNameMatching()) {
                            return true;
                        }
                    }
                } finally {
                    setMatchInProgress(false);
                }
            }
            //if any child matchers support name matching, we want to leave so
            //we return true;
            //otherwise, we will only do matching for compound matchers like this when
            //they have no children;
            return (this.size() == 0);
        }
		
		public virtual bool IClassMatcher_matches(IClassName className)
		{
			if (!isMatchInProgress())
			{
				setMatchInProgress(true);
				try
				{
					for (int loop = 0; loop < fMatchers.size(); ++loop)
					{
						IClassMatcher ifx = (IClassMatcher) fMatchers.getValue(loop);
						// Children that do not support name matching are skipped rather than
						// asked, so annotation and deep-inheritance children never match by name
						// here.
						if (ifx.IClassMatcher_supportsNameMatching() && ifx.IClassMatcher_matches(className))
						{
							return true;
						}
					}
				}
				finally
				{
					setMatchInProgress(false);
				}
			}
			return false;
		}
		
		public virtual IClassMatcher IClassMatcher_generateImmutableMatcher()
		{
			if (fImmutableCreationInProgress)
			{
				//this shouldn't happen, but we detect it here because we're seeing a stack overflow and we don't know what causes it;
				throw new SystemException("detected a cycle in the class matchers");
            }
            fImmutableCreationInProgress = true;
            try {
                // Example: one child G yields G's own immutable form. Three children yield a
                // FixedCompoundClassMatcher over three immutable forms, and zero children yield
                // one over an empty array.
                if (fMatchers.size() == 1) {
                    return ((IClassMatcher)fMatchers.getValue(0)).IClassMatcher_generateImmutableMatcher();
                }
                else {
                    IClassMatcher[] matchers = new IClassMatcher[fMatchers.size()];
                    for (int loop = 0; loop < fMatchers.size(); ++loop) {
                        IClassMatcher matcher = (IClassMatcher)fMatchers.getValue(loop);
                        matchers[loop] = matcher.IClassMatcher_generateImmutableMatcher();
                    }
                    return new FixedCompoundClassMatcher(matchers);
                }
            } finally {
                fImmutableCreationInProgress = false;
            }
        }
		
		public override int GetHashCode()
		{
			int hashCode = 17;
			// Summing the child hashes makes the hash independent of child order; in the default
			// unchecked context the sum wraps on overflow.
			int accumulator = 0;
			IteratorGlue iterator = fMatchers.iterator();
			while (iterator.hasNext())
			{
				System.Object matcher = iterator.next();
				accumulator += matcher.GetHashCode();
			}
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, accumulator);
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj is DGCompoundClassMatcher)
			{
				DGCompoundClassMatcher other = (DGCompoundClassMatcher) obj;
				return CollectionEquivalenceCheckers.listsAreEquivalent(fMatchers, other.fMatchers);
			}
			return false;
		}
		
		
        public virtual String[] getMatcherKeys()
        {
            return IClassMatcher_Fields.kAllKeys;
       }

		private ListGlue fMatchers;
		private bool fMatchInProgress;
		private bool fImmutableCreationInProgress;
	}
}
