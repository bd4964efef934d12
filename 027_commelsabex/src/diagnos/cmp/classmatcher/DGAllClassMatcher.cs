/*
 * Matches every class, whether given as a model or as a name, and records skip cause 128 in the
 * current log details session on each call. All instances are equal and share one hash code, and
 * its keys are the all-keys set.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using System;
	using com.melsabex.diagnos.cmp.log;

	using com.melsabex.util.classfile;
	
	
	public class DGAllClassMatcher : AImmutableClassMatcher
	{
		public DGAllClassMatcher()
		{
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			CompilerLogDetailsSession.getCurrent().setSkipCause(128);
			return true;
		}
		
		public override bool IClassMatcher_supportsNameMatching()
		{
			return true;
		}
		
		public override bool IClassMatcher_matches(IClassName className)
		{
			CompilerLogDetailsSession.getCurrent().setSkipCause(128);
			return true;
		}
		
		public override int GetHashCode()
		{
			int hashCode = 17;
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (!(obj is DGAllClassMatcher))
			{
				return false;
			}
			return true;
		}
		
        public override String[] getMatcherKeys()
        {
            return IClassMatcher_Fields.kAllKeys;
        }
	}
}
