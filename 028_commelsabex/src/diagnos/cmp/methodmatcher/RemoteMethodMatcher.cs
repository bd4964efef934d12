/*
 * Matches a modeled method that reports itself as remote and, on a match, records the
 * remote-method skip cause in the current compiler log details; the matcher holds no state.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.methodmatcher
{
	/// <summary>
	/// Matches any Remote Methods.
	/// </summary>
	public class RemoteMethodMatcher : IMethodMatcher
	{
		/// <summary>
		/// constructor
		/// </summary>
		public RemoteMethodMatcher()
		{
		}
		public virtual bool IMethodMatcher_matches(IModeledMethod input)
		{
			bool isMatch = input.isRemote();
			if (isMatch)
			{
                CompilerLogDetails currentInfo = CompilerLogDetailsSession.getCurrent();
				currentInfo.setSkipCause(CompilerLogDetails.kSkipRemoteMethodMatcher);
            }
			return isMatch;
		}
		public override System.String ToString()
		{
			return "[RemoteMethodMatcher]";
		}
		public override bool Equals(System.Object o)
		{
			// Any RemoteMethodMatcher, subclass instances included, counts as equal, in line with
			// GetHashCode hashing a fixed string.
			return o is RemoteMethodMatcher;
		}
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}
}
