/*
 * Records the largest stack depth increase seen, either from single useStack values or from
 * bracketed sums. open starts a tally, accumuate adds to it, and close offers the total as one
 * candidate maximum. Assertions forbid nesting, direct use inside an open bracket, and reading the
 * result while open.
 */
using com.melsabex.wilyassert;
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
	public class StackUseTracker
	{
		private uint fStackDepthIncrease;
		private bool fOpen;
		private uint fRunningTally;
		
		public StackUseTracker()
		{
			fStackDepthIncrease = 0;
			fOpen = false;
			fRunningTally = 0;
		}
		public uint getStackDepthIncrease()
		{
			Assertion.melsabexAssert(!fOpen);
			return fStackDepthIncrease;
		}
		
		public void  useStack(uint depthIncrease)
		{
			Assertion.melsabexAssert(!fOpen);
			if (depthIncrease > fStackDepthIncrease)
			{
				fStackDepthIncrease = depthIncrease;
			}
		}
		
		public void  useNoStack()
		{
			Assertion.melsabexAssert(!fOpen);
		}
		
		public void  open()
		{
			Assertion.melsabexAssert(!fOpen);
			fRunningTally = 0;
			fOpen = true;
		}
		
		public void  accumuate(uint increase)
		{
			Assertion.melsabexAssert(fOpen);
			fRunningTally += increase;
		}
		
		public void  close()
		{
			Assertion.melsabexAssert(fOpen);
			// Clearing fOpen first is required because useStack asserts that the tracker is
			// closed.
			fOpen = false;
			useStack(fRunningTally);
			fRunningTally = 0;
		}
	}
}
