/*
 * Matches a modeled class that carries a given annotation, and otherwise lets the current thread's
 * deep-inheritance helper decide through a shallow match request. A direct annotation hit is also
 * reported to that helper as an annotation root. Both side effects need a helper on the thread
 * before matching. Name-only matching is not supported. Instances compare equal by annotation
 * class name.
 */
using System;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.util;
using com.melsabex.util.classfile;



namespace com.melsabex.diagnos.cmp.classmatcher
{
	public class DGInheritedAnnotationClassMatcher : AImmutableClassMatcher
	{
		private IClassName fAnnotationClassName;

		public DGInheritedAnnotationClassMatcher(IClassName className) : base()
		{
			fAnnotationClassName = className;
		}

		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			// Without a helper, a class lacking the annotation never matches. A class that has the
			// annotation still matches but records nothing.
			bool result = cls.containsAnnotation(fAnnotationClassName);
			if (result)
				{
					IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
					if (deepInheritanceHelper != null)
						deepInheritanceHelper.noticeFoundAnnotationRoot(cls.getClassName(), fAnnotationClassName);
				}
			else
				{
					IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
					return deepInheritanceHelper != null && deepInheritanceHelper.addAnnotationShallowMatchRequest(cls, fAnnotationClassName);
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
			int result = 17;
			result = HashCodeUtils.accumulateHashCode(result, fAnnotationClassName);
			return result;
		}

		public override bool Equals(Object obj)
		{
			if (obj is DGInheritedAnnotationClassMatcher)
				{
					DGInheritedAnnotationClassMatcher other = (DGInheritedAnnotationClassMatcher) obj;
					return fAnnotationClassName.Equals(other.fAnnotationClassName);
				}

			return false;
		}

		public override string[] getMatcherKeys()
		{
			// Reports the shared all-keys marker rather than a key derived from the annotation
			// name.
			return IClassMatcher_Fields.kAllKeys;
		}
	}
}
