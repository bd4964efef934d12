/*
 * Predicate that decides whether a modeled method matches.
 */
namespace com.melsabex.diagnos.cmp.methodmatcher
{
	using com.melsabex.util.classfile;

	public interface IMethodMatcher
	{
	  bool IMethodMatcher_matches(IModeledMethod method);
	}
}
