/*
 * Combines a fixed array of class matchers with logical OR. A modeled class matches when any
 * member matches, checked in array order, and the first hit ends the scan. Name matching consults
 * only members that declare support for it. The compound claims that support if any member does,
 * or if the array is empty. It can be converted to a mutable compound, recursing into nested fixed
 * compounds. It also holds the shared all-keys marker.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.util;
using com.melsabex.util.classfile;


namespace com.melsabex.diagnos.cmp.classmatcher
{
	public class FixedCompoundClassMatcher : AImmutableClassMatcher
	{
		private IClassMatcher[] fMatchers;

		public FixedCompoundClassMatcher(IClassMatcher[] matchers) : base()
		{
			fMatchers = matchers;
		}

		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			for (int i = 0; i < fMatchers.Length; i++)
				{
					if (fMatchers[i].IClassMatcher_matches(cls))
						return true;
				}

			return false;
		}

		public override bool IClassMatcher_supportsNameMatching()
		{
			for (int i = 0; i < fMatchers.Length; i++)
				{
					if (fMatchers[i].IClassMatcher_supportsNameMatching())
						return true;
				}

			// An empty compound claims name-matching support, yet both its name and class matches
			// return false.
			return (fMatchers.Length == 0);
		}

		public override bool IClassMatcher_matches(IClassName className)
		{
			for (int i = 0; i < fMatchers.Length; i++)
				{
					if (fMatchers[i].IClassMatcher_supportsNameMatching() && fMatchers[i].IClassMatcher_matches(className))
						return true;
				}

			return false;
		}

		public virtual DGCompoundClassMatcher generateMutableMatcher()
		{
			DGCompoundClassMatcher newRep = new DGCompoundClassMatcher();

			for (int i = 0; i < fMatchers.Length; i++)
				{
					IClassMatcher matcher = fMatchers[i];
					// Nested fixed compounds are converted recursively; every other matcher is
					// passed to the new compound as is.
					if (matcher is FixedCompoundClassMatcher)
						{
							newRep.addClassMatcher(((FixedCompoundClassMatcher) matcher).generateMutableMatcher());
						}
					else
						{
							newRep.addClassMatcher(fMatchers[i]);
						}
				}

			return newRep;
		}

		public override int GetHashCode()
		{
			int result = 17;

			int sum = 0;

			// Summing member hashes makes the result independent of their order; the int sum wraps
			// on overflow in the default unchecked context.
			for (int i = 0; i < fMatchers.Length; i++)
				{
					sum += fMatchers[i].GetHashCode();
				}

			result = HashCodeUtils.accumulateHashCode(result, sum);
			return result;
		}

		public override bool Equals(object obj)
		{
			if (obj is FixedCompoundClassMatcher)
				{
					FixedCompoundClassMatcher other = (FixedCompoundClassMatcher) obj;
					return CollectionEquivalenceCheckers.listsAreEquivalent(ArraysGlue.asList(fMatchers), ArraysGlue.asList(other.fMatchers));
				}

			return false;
		}

		public override string[] getMatcherKeys()
		{
			ListGlue list = new ArrayListGlue();

			for (int i = 0; i < fMatchers.Length; i++)
				{
					string[] newKeys = fMatchers[i].getMatcherKeys();
					if (newKeys != null)
						{
							for (int j = 0; j < newKeys.Length; j++)
							{
								list.add(newKeys[j]);
							}
						}
					else
						{
							// A single member with no keys makes the whole result null and
							// discards any keys already gathered.
							return null;
						}
				}

			return (string[]) list.toArray(new string[0]);
		}
	}

	public struct IClassMatcher_Fields
	{
		public static readonly string kAllKeysKey = "AllKeys";
		public static readonly string[] kAllKeys = {kAllKeysKey};
	}
}
