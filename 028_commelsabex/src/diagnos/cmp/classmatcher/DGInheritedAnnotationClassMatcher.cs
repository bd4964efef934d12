using System;

using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.log;

using com.melsabex.introscope.agent.transformer.dynamic;

namespace com.melsabex.diagnos.cmp.classmatcher {
	/// <summary>
	/// Matches classes that carry the annotation, or whose superclass does through a shallow
	/// request to the helper.
	/// </summary>
	public class DGInheritedAnnotationClassMatcher : AImmutableClassMatcher {
		public DGInheritedAnnotationClassMatcher( IClassName className )
			: base() {
			fAnnotationClassName = className;
		}

		public override bool IClassMatcher_matches(IModeledClass cls) {
			bool containsAnn = cls.containsAnnotation( fAnnotationClassName );
			if ( containsAnn ) {
				IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
				if( deepInheritanceHelper != null ){
					deepInheritanceHelper.noticeFoundAnnotationRoot( cls.getClassName(), fAnnotationClassName );
				}
			}
			else {
				//
				// We are pretty sure this class doesn't have the annotation..
				// but the super class requires a match only if the class doesn't have annotation
				//
				IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
				if( deepInheritanceHelper != null ){
					// A shallow request, unlike the deep matcher, which checks every ancestor;
					// without a helper the class does not match.
					return deepInheritanceHelper.addAnnotationShallowMatchRequest( cls, fAnnotationClassName );
				}
			}
			return containsAnn;
		}

		public override bool IClassMatcher_supportsNameMatching() {
			return false;
		}

		public override bool IClassMatcher_matches( IClassName className ) {
			// We have to indicate that the class does not match because the agent
			// assumes this whole class can be skipped and therefore the actual presence of annotations is not checked
			return false;
		}

		public virtual IClassName getClassName() {
			return this.fAnnotationClassName;
		}

		public override int GetHashCode() {
			int result = 17;	
			result = HashCodeUtils.accumulateHashCode( result, fAnnotationClassName ); 
			return result;
		}
		
		public override bool Equals(Object obj) {
			if ( obj is DGInheritedAnnotationClassMatcher ) {
				DGInheritedAnnotationClassMatcher casted = (DGInheritedAnnotationClassMatcher) obj;
				return fAnnotationClassName.Equals( casted.fAnnotationClassName );
			}
			return false;
		}

		public override string[] getMatcherKeys()
		{
			return IClassMatcher_Fields.kAllKeys;
		}

		private IClassName fAnnotationClassName;
	}
}
