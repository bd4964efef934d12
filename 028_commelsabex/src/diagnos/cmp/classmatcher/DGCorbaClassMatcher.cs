/*
 * Matches classes whose name string starts with "_sk_" or "_st_", whether the caller passes a
 * modeled class or a name alone. On a match it records the name and the matcher's skip cause in
 * the current compiler log details. It holds no state, so all instances are equal.
 */
using System;

using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.log;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGCorbaClassMatcher : AImmutableClassMatcher {

		public DGCorbaClassMatcher()
			: base() {
		}

		/// <summary>
		/// The modeled-class path only reads the class name, which is why name-only matching is
		/// supported.
		/// </summary>
		public override bool IClassMatcher_matches(IModeledClass cls) {
			return IClassMatcher_matches( cls.getClassName() );
		}

		public override bool IClassMatcher_supportsNameMatching() {
			return true;
		}

		public override bool IClassMatcher_matches( IClassName className ) {
			String name = className.getNameString();
			// The check is case-sensitive and anchored at the start. For example, "_st_Foo"
			// matches, while "Foo_st_" and "_ST_Foo" do not.
			bool result = name.StartsWith( "_sk_" ) || name.StartsWith( "_st_" );
			if ( result ) {
				CompilerLogDetails curLogDetails = CompilerLogDetailsSession.getCurrent();
				curLogDetails.setCorbaName( name );
				curLogDetails.setSkipCause( CompilerLogDetails.kSkipCorbaClassMatcher );
			}
			return result;
		}
		
		public override int GetHashCode() {
			return 17;
		}
		
		public override bool Equals(Object obj) {
			if ( !( obj is DGCorbaClassMatcher ) ) {
				return false;
			}
			return true;
		}

		public override string[] getMatcherKeys()
		{
			return IClassMatcher_Fields.kAllKeys;
		}
	}


}
