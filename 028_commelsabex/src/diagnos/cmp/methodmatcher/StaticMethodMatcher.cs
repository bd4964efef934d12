/*
 * Matches a modeled method that reports itself as static and, on a match, records the
 * static-method skip cause in the current compiler log details; nothing else is logged.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.methodmatcher
{
	/// <summary>
	/// Matches any Static Methods.
	/// </summary>
	public class StaticMethodMatcher : IMethodMatcher
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public StaticMethodMatcher()
		{
		}
		
		// interface methods 
		public virtual bool IMethodMatcher_matches(IModeledMethod input)
		{
			bool isMatch = input.isStatic();
			if (isMatch)
			{
				CompilerLogDetails currentInfo = CompilerLogDetailsSession.getCurrent();
				currentInfo.setSkipCause(CompilerLogDetails.kSkipStaticMethodMatcher);
			}
			return isMatch;
		}
		public override System.String ToString()
		{
			return "[StaticMethodMatcher]";
		}
		public override bool Equals(System.Object o)
		{
			// Instances carry no state, so equality is only a type check and GetHashCode hashes a
			// fixed string.
			return o is StaticMethodMatcher;
		}
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}
}
