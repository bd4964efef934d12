/*
 * Matches classes whose name loosely matches a fixed class name, judging modeled classes by name
 * only. On a match it records skip cause 1024 and the pattern in the log details session. Equality
 * requires the same runtime type, so a dynamic subclass never equals a plain exact matcher that
 * has the same name.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
    using Console = System.Console;
    using String = System.String;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.directives.utility;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.util;
    using com.melsabex.util.classfile;
	
	
	public class DGExactClassMatcher : AImmutableClassMatcher
	{
		
		public DGExactClassMatcher(IClassName className)
		{
			fClassName = className;
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			return IClassMatcher_matches(cls.getClassName());
		}
		
		public override bool IClassMatcher_supportsNameMatching()
		{
			return true;
		}
		
		public override bool IClassMatcher_matches(IClassName className)
		{
			//matches either the fully-qualified name of this class or its container name:
			bool result = ClassFileUtilities.looselyMatches(fClassName, className);
			if (result)
			{
				CompilerLogDetails details = CompilerLogDetailsSession.getCurrent();
				details.setSkipCause(1024);
				details.setExactClassMatcherPattern(fClassName);
			}
			return result;
		}
		
		
        public override int GetHashCode()
		{
			int hashCode = 17;
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fClassName);
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj is DGExactClassMatcher && obj.GetType() == GetType())
			{
				DGExactClassMatcher matcher = (DGExactClassMatcher) obj;
				return fClassName.Equals(matcher.fClassName);
			}
			return false;
		}

        public override String[] getMatcherKeys()
        {
            String[] keys = new String[1];
            keys[0] = CompilerSettingsUtility.getKeyFromString(fClassName.getPackageAndNameString());
            return keys;
        }

        /// <summary>
        /// Protected internal so that the dynamic subclasses can read the seed name.
        /// </summary>
        protected internal IClassName fClassName;
	}
}
