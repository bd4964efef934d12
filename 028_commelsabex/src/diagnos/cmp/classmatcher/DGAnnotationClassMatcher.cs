/*
 * Matches a modeled class that carries the annotation named at construction, and writes the
 * annotation name, a comment and the skip cause into the current compiler log details. Name-only
 * matching is refused because annotations can be seen only on a modeled class. Equality and
 * hashing depend only on the annotation name, and the single matcher key is built from its
 * reflection-friendly qualified name.
 */
using System;

using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.log;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGAnnotationClassMatcher : AImmutableClassMatcher {
		public DGAnnotationClassMatcher( IClassName className )
			: base() {
			fClassName = className;
		}

		public override bool IClassMatcher_matches(IModeledClass cls) {
			bool containsAnn = cls.containsAnnotation( fClassName );
			// Log details are written only on a match, so a class without the annotation leaves
			// the current session's details untouched.
			if ( containsAnn ) {
				CompilerLogDetails curLogDetails = CompilerLogDetailsSession.getCurrent();
				curLogDetails.setAnnotationName( fClassName.getContainerAndPackageAndNameString() );
				curLogDetails.setComment( "DGAnnotationClassMatcher detected the annotation name as annotation in the modelled class" );
				curLogDetails.setSkipCause( CompilerLogDetails.kSkipAnnotationClassMatcher );
			}
			return containsAnn;
		}

		/// <summary>
		/// Returning false tells a compound matcher not to call the name-only overload on this
		/// matcher at all.
		/// </summary>
		public override bool IClassMatcher_supportsNameMatching() {
			return false;
		}

		public override bool IClassMatcher_matches( IClassName className ) {
			// We have to indicate that the class does not match because the agent
			// assumes this whole class can be skipped and therefore the actual presence of annotations is not checked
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
			if ( obj is DGAnnotationClassMatcher ) {
				DGAnnotationClassMatcher casted = (DGAnnotationClassMatcher) obj;
				return fClassName.Equals( casted.fClassName );
			}
			return false;
		}

		/// <summary>
		/// Only one key is produced, built by CompilerSettingsUtility from the reflection-friendly
		/// qualified name of the annotation.
		/// </summary>
		public override string[] getMatcherKeys()
		{
			return new String[] { CompilerSettingsUtility.getKeyFromString( fClassName.getReflectionFriendlyQualifiedNameString() ) };
		}

		private IClassName fClassName;
	}
}
