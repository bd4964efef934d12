/*
 * Combines any number of class matchers into one that matches when at least one member matches, in
 * either of its matches overloads. With no members it matches nothing. NullTracerGroup holds one
 * static instance. getClassMatcherSet returns the live set, so changes made through it affect
 * later matching.
 */
using System;

using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	
	public class NullCompoundClassMatcher:IClassMatcher
	{
		
		private SetGlue fClassMatchers = new HashSetGlue();
		
		/// <summary>
		/// Returns null instead of an immutable copy.
		/// </summary>
		public virtual IClassMatcher IClassMatcher_generateImmutableMatcher()
		{
			return null;
		}

        public virtual bool IClassMatcher_matches(IClassName className)
		{
			IteratorGlue it = fClassMatchers.iterator();
			while (it.hasNext())
			{
				IClassMatcher classMatcher = (IClassMatcher) it.next();
				if (classMatcher.IClassMatcher_matches(className))
				{
					return true;
				}
			}
			return false;
		}
		
		public virtual bool IClassMatcher_matches(IModeledClass cls)
		{
			IteratorGlue it = fClassMatchers.iterator();
			while (it.hasNext())
			{
				IClassMatcher classMatcher = (IClassMatcher) it.next();
				if (classMatcher.IClassMatcher_matches(cls))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Always reports false, whatever matchers the set holds.
		/// </summary>
		public virtual bool IClassMatcher_supportsNameMatching()
		{
			return false;
		}
		
		public virtual void  addClassMatcher(IClassMatcher classMatcher)
		{
			fClassMatchers.add(classMatcher);
		}
		
		public virtual SetGlue getClassMatcherSet()
		{
			return fClassMatchers;
		}
		
		public virtual void  clear()
		{
			fClassMatchers.clear();
		}

		public  override bool Equals(System.Object obj)
		{
			NullCompoundClassMatcher allCompoundMatcher = (NullCompoundClassMatcher) obj;
			// Cast throws for non-NullCompoundClassMatcher arguments; Object.Equals is true for
			// the same set reference, otherwise it defers to the set's own Equals.
			return System.Object.Equals(allCompoundMatcher.getClassMatcherSet(), fClassMatchers);
		}
		
        /// <summary>
        /// Concatenates every member's keys in iteration order. If any member returns null, the
        /// whole result is null. An empty set yields an empty array.
        /// </summary>
        public virtual System.String[] getMatcherKeys()
		{
			ListGlue list = new ArrayListGlue();
			IteratorGlue it = fClassMatchers.iterator();
            while (it.hasNext())
            {
                System.String[] matcherKeys = ((IClassMatcher) it.next()).getMatcherKeys();
                if (matcherKeys != null)
                {
                    for (int i = 0; i < matcherKeys.Length; i++)
                    {
                        list.add(matcherKeys[i]);
                    }
                }
                else
                {
                    return null;
                }
            }
			
			return (System.String[]) list.toArray(new System.String[0]);
		}
		
		public  override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
