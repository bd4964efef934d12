using System;

using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.log;

using com.melsabex.introscope.agent.transformer.dynamic;

namespace com.melsabex.diagnos.cmp.classmatcher {
	/// <summary>
	/// Matches classes that carry the annotation or, through the deep inheritance helper, inherit
	/// it from any ancestor.
	/// </summary>
	public class DGDeepInheritedAnnotationClassMatcher : AImmutableClassMatcher {
		public DGDeepInheritedAnnotationClassMatcher( IClassName className )
			: base() {
			fAnnotationClassName = className;
		}

		public override bool IClassMatcher_matches(IModeledClass cls) {
			bool containsAnn = cls.containsAnnotation( fAnnotationClassName );
			if ( containsAnn ) {
				IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
				if( deepInheritanceHelper != null ){
					// Records this class as a root carrying the annotation so subclasses can be
					// matched against it.
					deepInheritanceHelper.noticeFoundAnnotationRoot( cls.getClassName(), fAnnotationClassName );
				}
			}
			else {
				//
				// We are pretty sure this class doesn't have the annotation..
				// but none of the classes it inherits from necessarily have it either
				//
				IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
				if( deepInheritanceHelper != null ){
					// The helper decides whether an ancestor carries the annotation; without a
					// helper the class does not match.
					return deepInheritanceHelper.addAnnotationMatchRequest( cls, fAnnotationClassName );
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
			if ( obj is DGDeepInheritedAnnotationClassMatcher ) {
				DGDeepInheritedAnnotationClassMatcher casted = (DGDeepInheritedAnnotationClassMatcher) obj;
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
