/*
 * Matches a modeled class that carries the given annotation directly; otherwise it defers to a
 * thread-local deep-inheritance helper, whose answer can make the result true. The name overload
 * always returns false. Equality and hashing follow the annotation class name.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
    using System;
    using com.melsabex.util.classfile;
    using com.melsabex.introscope.agent.transformer.dynamic;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.directives.utility;
    using com.melsabex.util;
	
	public class DGDeepInheritedAnnotationClassMatcher : AImmutableClassMatcher
	{
		
		public DGDeepInheritedAnnotationClassMatcher(IClassName className)
		{
			fAnnotationClassName = className;
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			// On a direct hit, the thread's helper, if there is one, is told that this class is an
			// annotation root, and the result is true either way. On a miss, the helper's answer
			// to the match request becomes the result; with no helper, the result is false.
			bool result = cls.containsAnnotation(fAnnotationClassName);
			if (result)
			{
                IDeepInheritanceHelper utils = ThreadLocalClassHelper.getDeepInheritanceHelper();
                if (null != utils)
                {
                    utils.noticeFoundAnnotationRoot(cls.getClassName(), fAnnotationClassName);
                }
            }
            else
            {
                IDeepInheritanceHelper utils = ThreadLocalClassHelper.getDeepInheritanceHelper();
                if (null != utils)
                {
                    return utils.addAnnotationMatchRequest(cls, fAnnotationClassName);
                }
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
			return fAnnotationClassName;
		}
		
		public override int GetHashCode()
		{
			int hashCode = 17;
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fAnnotationClassName);
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj is DGDeepInheritedAnnotationClassMatcher)
			{
				DGDeepInheritedAnnotationClassMatcher matcher = (DGDeepInheritedAnnotationClassMatcher) obj;
				return fAnnotationClassName.Equals(matcher.fAnnotationClassName);
			}
			return false;
		}

        public override String[] getMatcherKeys()
        {
            return IClassMatcher_Fields.kAllKeys;
         }

        private IClassName fAnnotationClassName;
	}
}
