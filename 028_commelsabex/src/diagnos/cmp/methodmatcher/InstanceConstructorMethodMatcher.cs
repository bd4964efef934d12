/*
 * Matches a modeled method that reports itself as an instance constructor, and on a match records
 * the instance-constructor skip cause in the current compiler log details; it holds no state, so
 * every instance behaves the same.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.methodmatcher
{
	/// <summary>
	/// Matches any instance constructors.
	/// </summary>
	public sealed class InstanceConstructorMethodMatcher : IMethodMatcher
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public InstanceConstructorMethodMatcher()
		{
		}
		
		// interface methods
		public bool IMethodMatcher_matches(IModeledMethod input)
		{
			bool isMatch = input.isInstanceConstructor();
			if (isMatch)
			{
				CompilerLogDetails currentInfo = CompilerLogDetailsSession.getCurrent();
				// Only the skip cause is set here; no method name is recorded.
				currentInfo.setSkipCause(CompilerLogDetails.kSkipInstanceContructorMatcher);
			}
			return isMatch;
		}
		
		public override System.String ToString()
		{
			return ("[InstanceConstructorMethodMatcher]");
		}
		public override bool Equals(System.Object o)
		{
			return o is InstanceConstructorMethodMatcher;
		}
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}
}
