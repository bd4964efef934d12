/*
 * Base for matchers that return themselves as their immutable form. Subclasses supply both
 * matching overloads, name-matching support and matcher keys.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using com.melsabex.util.classmatcher;
	
	
	public abstract class AImmutableClassMatcher : IClassMatcher
	{
		public abstract bool IClassMatcher_matches(com.melsabex.util.classfile.IModeledClass modeledClass);
		public abstract bool IClassMatcher_matches(com.melsabex.util.classfile.IClassName className);
		public abstract bool IClassMatcher_supportsNameMatching();
        public abstract string[] getMatcherKeys();
		
		public IClassMatcher IClassMatcher_generateImmutableMatcher()
		{
			return this;
		}
	}
}
