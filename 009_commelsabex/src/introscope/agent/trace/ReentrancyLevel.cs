/*
 * A fixed set of three reentrancy levels; the private constructor allows no others, so callers
 * compare them by reference.
 */
namespace com.melsabex.introscope.agent.trace
{
	public sealed class ReentrancyLevel
	{
		public static readonly ReentrancyLevel kNone = new ReentrancyLevel();
		public static readonly ReentrancyLevel kInstance = new ReentrancyLevel();
		public static readonly ReentrancyLevel kMethodName = new ReentrancyLevel();
		
		private ReentrancyLevel()
		{
		}
	}
}
