/*
 * Matches classes that are instances of the seed class: modeled classes through isInstanceOf, and
 * names through reflection when the named type is available on this thread.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using System;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.introscope.agent.transformer.dynamic;
    using com.melsabex.util.classfile;
	
	public class DGDynamicInheritedClassMatcher : DGExactClassMatcher, IDynamicClassMatcher
	{
		
		public DGDynamicInheritedClassMatcher(IClassName seed):base(seed)
		{
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			return cls.isInstanceOf(fClassName);
		}
		
        public override bool IClassMatcher_matches(IClassName className) {
            // When the named type is available, the seed is loaded through that type's class
            // loader and tested with IsAssignableFrom, and a seed that cannot be loaded gives
            // false. When the named type is unavailable, this falls back to the inherited loose
            // exact-name match. A TypeLoadException also gives false.
            try {
                Type dynamic = getClass(className);
                if (dynamic != null) {
                    Type inherited = ClassGlue.forName(fClassName.getReflectionFriendlyQualifiedNameString(), false, ClassGlue.getClassLoader(dynamic));
                    if (inherited != null) {
                        return inherited.IsAssignableFrom(dynamic);
                    } else {
                        return false;
                    }
                } else {
                    return base.IClassMatcher_matches(className);
                }
            } catch (System.TypeLoadException ) {
                return false;
            }
        }

        private Type getClass(IClassName className) {
            return ThreadLocalClassHelper.getClass(className);
        }

        public virtual IClassName getClassName()
		{
			return fClassName;
		}
		
        public override bool IClassMatcher_supportsNameMatching()
		{
			return true;
		}
	}
}
