/*
 * Contract that decides whether a class matches, either from its model or by name, and can produce
 * an immutable matcher.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using com.melsabex.util.classfile;

	public interface IClassMatcher
	{
	  bool IClassMatcher_matches(IModeledClass cls);

	  bool IClassMatcher_supportsNameMatching();

	  bool IClassMatcher_matches(IClassName className);

	  IClassMatcher IClassMatcher_generateImmutableMatcher();

	  string[] getMatcherKeys();
	}
}
