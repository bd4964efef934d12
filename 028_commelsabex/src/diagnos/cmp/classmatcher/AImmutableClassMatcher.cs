/*
 * Abstract base for matchers that never change once built; generating an immutable matcher returns
 * the instance itself, so a compound matcher can reuse it as is.
 */
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public abstract class AImmutableClassMatcher : IClassMatcher {
		public abstract bool IClassMatcher_matches(IModeledClass param1);
		public abstract bool IClassMatcher_matches(IClassName param1);
		public abstract bool IClassMatcher_supportsNameMatching();
		public abstract string[] getMatcherKeys();

		public IClassMatcher IClassMatcher_generateImmutableMatcher() {
			return this;
		}
	}
}
