/*
 * Matches a class whose name loosely matches the stored name, deciding modeled classes by their
 * name alone. On a match it records the skip cause and the stored pattern in the current compiler
 * log details. Equality and hashing use only the stored name. Its single matcher key is built from
 * the package-and-name string, so dynamic subclasses that inherit it share the same key.
 */
using System;

using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.log;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGExactClassMatcher : AImmutableClassMatcher {
		public DGExactClassMatcher( IClassName className )
			: base() {
			fClassName = className;
		}

		public override bool IClassMatcher_matches(IModeledClass cls) {
			return IClassMatcher_matches( cls.getClassName() );
		}

		public override bool IClassMatcher_supportsNameMatching() {
			return true;
		}

		
		/// <summary>
		/// The comparison is done by ClassFileUtilities.looselyMatches, with the stored name as the
		/// pattern and the candidate as the second argument.
		/// </summary>
		public override bool IClassMatcher_matches( IClassName className ) {
			bool result = ClassFileUtilities.looselyMatches( fClassName, className );
			if ( result ) {
				CompilerLogDetails curLogDetails = CompilerLogDetailsSession.getCurrent();
				curLogDetails.setSkipCause( CompilerLogDetails.kSkipExactClassMatcher );
				curLogDetails.setExactClassMatcherPattern( fClassName );
			}
			return result;
		}
		
		public override int GetHashCode() {
			int result = 17;	
			result = HashCodeUtils.accumulateHashCode( result, fClassName ); 
			return result;
		}
		
		public override bool Equals(Object obj) {
			if ( obj is DGExactClassMatcher ) {
				DGExactClassMatcher casted = (DGExactClassMatcher) obj;
				return fClassName.Equals( casted.fClassName );
			}
			return false;
		}

		public override string[] getMatcherKeys()
		{
			return new String[] { CompilerSettingsUtility.getKeyFromString( fClassName.getPackageAndNameString() ) };
		}
	
		/// <summary>
		/// Declared protected internal so that the dynamic subclasses can read the stored name.
		/// </summary>
		protected internal IClassName fClassName;
	}
}
