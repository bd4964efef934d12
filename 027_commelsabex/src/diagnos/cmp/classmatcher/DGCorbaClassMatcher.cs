/*
 * Matches by the simple name string from getNameString, so the package plays no part. A modeled
 * class is judged by its name alone. On a match, the name and skip cause 512 go into the current
 * log details session. All instances are equal, and the keys are the all-keys set.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using System;
	using com.melsabex.diagnos.cmp.log;

	using com.melsabex.util.classfile;
	
	
	public class DGCorbaClassMatcher : AImmutableClassMatcher
	{
		
        public DGCorbaClassMatcher()
		{
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
            return IClassMatcher_matches(cls.getClassName());
		}
		
		public override bool IClassMatcher_supportsNameMatching()
		{
			return true;
		}
		
		/** if a class name starts with _sk_ or _st_, it is corba generated code 
		*/
		public override bool IClassMatcher_matches(IClassName className)
		{
			String name = className.getNameString();
			bool result = name.StartsWith("_sk_") || name.StartsWith("_st_");
			if(result)
			{
				CompilerLogDetails details = CompilerLogDetailsSession.getCurrent();
				details.setCorbaName(name);
				details.setSkipCause(512);
			}
			return result;
		}
		
		public override int GetHashCode()
		{
			int hashCode = 17;
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (!(obj is DGCorbaClassMatcher))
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
