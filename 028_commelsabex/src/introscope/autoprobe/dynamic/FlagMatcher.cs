/*
 * Ties a named flag and its enabled state to a class matcher and a set of method matcher infos. It
 * reports whether a modeled method matches any of the method matchers.
 */
namespace com.melsabex.introscope.autoprobe.dynamic
{
	using System;
	using IClassMatcher = com.melsabex.diagnos.cmp.classmatcher.IClassMatcher;
	using IMethodMatcher = com.melsabex.diagnos.cmp.methodmatcher.IMethodMatcher;
	using HashSetGlue = com.melsabex.dotnetglue.java.util.HashSetGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
	using HashCodeUtils = com.melsabex.util.HashCodeUtils;
	using IModeledMethod = com.melsabex.util.classfile.IModeledMethod;

	public class FlagMatcher
	{
		private string fFlagName;
		private IClassMatcher fClassMatcher;
		private bool fIsEnabled;
		/// <summary>
		/// A hash set, so adding an info equal to one already present keeps only one.
		/// getMethodMatcherInfo hands out this live set, so callers' changes affect matchesMethod,
		/// while getClonedMethodMatcherSet returns the set's Clone.
		/// </summary>
		private SetGlue fMethodMatcherInfos = new HashSetGlue();

		public FlagMatcher(string flagName, IClassMatcher classMatcher, bool isEnabled)
		{
			fFlagName = flagName;
			fClassMatcher = classMatcher;
			fIsEnabled = isEnabled;
		}

		public virtual string getFlagName()
		{
			return fFlagName;
		}

		public virtual IClassMatcher getClassMatcher()
		{
			return fClassMatcher;
		}

		public virtual void addMethodMatcherInfo(MethodMatcherInfo matcherInfo)
		{
			fMethodMatcherInfos.add(matcherInfo);
		}

		public virtual SetGlue getMethodMatcherInfo()
		{
			return fMethodMatcherInfos;
		}

		public virtual SetGlue getClonedMethodMatcherSet()
		{
			return (SetGlue) ((HashSetGlue) fMethodMatcherInfos).Clone();
		}

		public virtual bool isEnabled()
		{
			return fIsEnabled;
		}

		/// <summary>
		/// Returns at the first matching matcher. An empty set never matches.
		/// </summary>
		public virtual bool matchesMethod(IModeledMethod modeledMethod)
		{
			IteratorGlue iter = fMethodMatcherInfos.iterator();
			while (iter.hasNext())
			{
				MethodMatcherInfo next = (MethodMatcherInfo) iter.next();
				IMethodMatcher methodMatcher = next.getMethodMatcher();
				if (methodMatcher.IMethodMatcher_matches(modeledMethod))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// obj is cast without a type check. Two matchers are equal when their flag name, enabled
		/// state and class matcher are equal; the method matcher sets are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			FlagMatcher other = (FlagMatcher) obj;
			if (!other.getFlagName().Equals(fFlagName))
			{
				return false;
			}
			if (other.isEnabled() != fIsEnabled)
			{
				return false;
			}
			if (!other.getClassMatcher().Equals(fClassMatcher))
			{
				return false;
			}
			return true;
		}

		public override string ToString()
		{
			return "Flag Matcher for flag [" + fFlagName + "] is Enabled :" + fIsEnabled;
		}

		public override int GetHashCode()
		{
			// Combines only the flag name and enabled state. Both are compared in Equals, so equal
			// matchers get equal hash codes.
			return HashCodeUtils.accumulateHashCode(fFlagName.GetHashCode(), fIsEnabled);
		}
	}
}
