/*
 * Matcher that accepts every class, by modeled class or by name alone, and records in the current
 * compiler log details that the all-class matcher caused the skip. It holds no state, so all
 * instances are equal and share one hash value.
 */
using System;

using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.log;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGAllClassMatcher : AImmutableClassMatcher {
		public DGAllClassMatcher()
			: base() {
				
		}

		/// <summary>
		/// Both match paths set the same skip cause before returning true, so whichever path the
		/// caller uses, the log entry reads the same.
		/// </summary>
		public override bool IClassMatcher_matches(IModeledClass cls) {
			CompilerLogDetails curLogDetails = CompilerLogDetailsSession.getCurrent();
			curLogDetails.setSkipCause(CompilerLogDetails.kSkipAllClassMatcher);
			return true;
		}
		public override bool IClassMatcher_supportsNameMatching() {
			return true;
		}

		public override bool IClassMatcher_matches( IClassName className ) {
			CompilerLogDetails curLogDetails = CompilerLogDetailsSession.getCurrent();
			curLogDetails.setSkipCause( CompilerLogDetails.kSkipAllClassMatcher );
			return true;
		}
		
		public override int GetHashCode() {
			return 17;
		}
		
		public override bool Equals(Object obj) {
			if ( !( obj is DGAllClassMatcher ) ) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Applies to every key, unlike matchers that build a key from a single class name.
		/// </summary>
		public override string[] getMatcherKeys()
		{
			return IClassMatcher_Fields.kAllKeys;
		}
	}
}
