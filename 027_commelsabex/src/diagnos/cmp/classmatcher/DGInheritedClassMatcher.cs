/*
 * Matches a modeled class whose immediate superclass loosely matches the configured name, or which
 * directly implements it as an interface. Deeper ancestors are not walked here. On a match it
 * writes the name and an inherited-class skip cause into the current compiler log details session,
 * so a session must be current when matching. Name-only matching is unsupported.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.util;
using com.melsabex.util.classfile;


namespace com.melsabex.diagnos.cmp.classmatcher
{
	public class DGInheritedClassMatcher : AImmutableClassMatcher
	{
		private IClassName fClassName;

		public DGInheritedClassMatcher(IClassName className) : base()
		{
			fClassName = className;
		}

		private bool executeMatches(IModeledClass cls)
		{
			// The superclass name is read only when the class reports having one; a class without
			// a superclass goes straight to the interface check.
			if (cls.hasSuperClass())
				{
					if (ClassFileUtilities.looselyMatches(fClassName, cls.getSuperClassName()))
						return true;
				}

			return cls.inheritsDirectlyFromInterface(fClassName);
		}

		public override bool IClassMatcher_supportsNameMatching()
		{
			return false;
		}

		public override bool IClassMatcher_matches(IClassName className)
		{
			return false;
		}

		public virtual IClassName getClassName()
		{
			return fClassName;
		}

		public override int GetHashCode()
		{
			int result = 17;
			result = HashCodeUtils.accumulateHashCode(result, fClassName);
			return result;
		}

		public override bool Equals(object obj)
		{
			if (obj is DGInheritedClassMatcher)
				{
					DGInheritedClassMatcher other = (DGInheritedClassMatcher) obj;
					return fClassName.Equals(other.fClassName);
				}

			return false;
		}

		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			bool result = executeMatches(cls);

			if (result)
				{
					CompilerLogDetails details = CompilerLogDetailsSession.getCurrent();
					details.setInheritedClassName(fClassName);
					details.setSkipCause(CompilerLogDetails.kSkipInheritedClassMatcher);
				}

			return result;
		}

		public override string[] getMatcherKeys()
		{
			// Exactly one key, derived from the target's package-and-name string, unlike the
			// annotation matcher, which reports all keys.
			string[] result = new string[1];
			result[0] = CompilerSettingsUtility.getKeyFromString(fClassName.getPackageAndNameString());
			return result;
		}
	}
}
