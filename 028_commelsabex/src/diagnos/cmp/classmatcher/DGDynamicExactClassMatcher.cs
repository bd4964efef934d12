/*
 * Exact-name matcher that also implements IDynamicClassMatcher and exposes its class name. Both
 * match paths defer to the exact matcher's loose name comparison, so the matching logic is
 * unchanged.
 */
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGDynamicExactClassMatcher : DGExactClassMatcher, IDynamicClassMatcher {
		public DGDynamicExactClassMatcher( IClassName seed )
			: base( seed ) {
		}

		public override bool IClassMatcher_matches( IModeledClass cls ) {
			return base.IClassMatcher_matches( cls );
		}

		public override bool IClassMatcher_matches( IClassName className ) {
			return base.IClassMatcher_matches( className );
		}

		/// <summary>
		/// Reads the protected name field from DGExactClassMatcher.
		/// </summary>
		public virtual IClassName getClassName() {
			return this.fClassName;
		}

		public override bool IClassMatcher_supportsNameMatching() {
			return true;
		}
	}
}
