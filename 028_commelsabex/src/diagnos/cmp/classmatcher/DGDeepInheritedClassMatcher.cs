/*
 * Matches a class when it is the named class, when its direct superclass is the named class, or
 * when it directly implements the named interface. Deeper ancestry is left to a per-thread
 * deep-inheritance helper, whose answer is returned when it is present. On any match the matcher
 * records the inherited class name and skip cause in the current compiler log details. Name-only
 * matching is refused because inheritance can be checked only on a modeled class.
 */
using System;

using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.log;

using com.melsabex.introscope.agent.transformer.dynamic;

namespace com.melsabex.diagnos.cmp.classmatcher {

	public class DGDeepInheritedClassMatcher : AImmutableClassMatcher, IDynamicClassMatcher {
		public DGDeepInheritedClassMatcher( IClassName className )
			: base() {
			fClassName = className;
		}

		/// <summary>
		/// Checks run from cheapest to broadest: the class itself, then its superclass, then its
		/// direct interfaces, and only then the helper.
		/// </summary>
		private bool executeMatches(IModeledClass cls) {
			// A match on the class itself is reported to the helper as a found root, because that
			// class is where the named type was found.
			if ( ClassFileUtilities.looselyMatches( fClassName, cls.getClassName() ) ) {
				IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
				if( deepInheritanceHelper != null ){
					deepInheritanceHelper.noticeFoundRoot( fClassName );
				}
				return true;
			}
			else {
				// The superclass is compared only when one exists, so a class with no superclass
				// moves on to the interface check.
				if ( cls.hasSuperClass() && 
					 ClassFileUtilities.looselyMatches( fClassName, cls.getSuperClassName() ) ) {
					return true;
				}
				if ( cls.inheritsDirectlyFromInterface( fClassName ) ) {
					return true;
				}
				// Here the helper's answer to the inheritance request becomes the result, so a
				// class that is not yet resolved can still count as a match.
				IDeepInheritanceHelper deepInheritanceHelper = ThreadLocalClassHelper.getDeepInheritanceHelper();
				if( deepInheritanceHelper != null ){
					return deepInheritanceHelper.addInheritanceMatchRequest( cls, fClassName );
				}
				
				// There was no deepInheritanceHelper..
				// This would occur for instance when using a dynamic transformation to cause a class to be loaded

				return false;
			}
		}

		public override bool IClassMatcher_supportsNameMatching() {
			return false;
		}

		public override bool IClassMatcher_matches( IClassName className ) {
			//
			// We have to indicate that the class does not match because the agent
			// assumes this whole class can be skipped and therefore the actual inheritance is not checked
			//

			return false;
		}
		
		public virtual IClassName getClassName() {
			return this.fClassName;
		}

		public override int GetHashCode() {
			int result = 17;	
			result = HashCodeUtils.accumulateHashCode( result, fClassName ); 
			return result;
		}
		
		public override bool Equals(Object obj) {
			if ( obj is DGDeepInheritedClassMatcher ) {
				DGDeepInheritedClassMatcher casted = (DGDeepInheritedClassMatcher) obj;
				return fClassName.Equals( casted.fClassName );
			}
			return false;
		}

		/// <summary>
		/// Log details are set only after executeMatches returns true, which includes matches the
		/// helper reports.
		/// </summary>
		public override bool IClassMatcher_matches(IModeledClass cls) {
			bool result = executeMatches( cls );
			if ( result )
			{
				CompilerLogDetails curLogDetails = CompilerLogDetailsSession.getCurrent();
				curLogDetails.setInheritedClassName( fClassName );
				curLogDetails.setSkipCause( CompilerLogDetails.kSkipInheritedClassMatcher );
			}
			return result;
		}

		public override string[] getMatcherKeys()
		{
			return IClassMatcher_Fields.kAllKeys;
		}

		private IClassName fClassName;
	}
}
