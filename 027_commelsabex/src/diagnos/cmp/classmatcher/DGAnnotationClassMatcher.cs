/*
 * Matches a modeled class that carries the given annotation, and on a match writes the annotation
 * name, a comment and skip cause 256 into the current log details session. The name overload
 * always returns false, and supportsNameMatching reports false, so the compound matcher skips this
 * matcher when matching by name. Equality and hashing follow the annotation class name.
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
	
	
	public class DGAnnotationClassMatcher : AImmutableClassMatcher
	{
		
		public DGAnnotationClassMatcher(IClassName className)
		{
			fClassName = className;
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
            bool result = cls.containsAnnotation(fClassName);
            if (result)
            {
			    CompilerLogDetails details = CompilerLogDetailsSession.getCurrent();
			    details.setAnnotationName(fClassName.getContainerAndPackageAndNameString());
			    details.setComment("DGAnnotationClassMatcher detected the annotation name as annotation in the modelled class");
                details.setSkipCause(256);
            }
            return result;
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
			int hashCode = 17;
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fClassName);
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj is DGAnnotationClassMatcher)
			{
				DGAnnotationClassMatcher matcher = (DGAnnotationClassMatcher) obj;
				return fClassName.Equals(matcher.fClassName);
			}
			return false;
		}

        public override String[] getMatcherKeys()
        {
            String[] keys = new String[1];
            // The single key is built from the reflection-friendly qualified name, whereas the
            // exact matcher uses the package-and-name string.
            keys[0] = CompilerSettingsUtility.getKeyFromString(fClassName.getReflectionFriendlyQualifiedNameString());
            return keys;
        }

		private IClassName fClassName;
    }

}
