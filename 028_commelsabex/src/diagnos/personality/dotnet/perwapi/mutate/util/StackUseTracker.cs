/*
 * Tracks the largest stack depth increase needed by inserted code. Single increases go to
 * useStack, which keeps the maximum; increases between open and close are summed, and close feeds
 * the sum to useStack. Assertions require open and close to alternate and all other calls to
 * happen while closed.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util {
	
	using Assertion = com.melsabex.wilyassert.Assertion;
	
	public class StackUseTracker {
		
		
		private uint fStackDepthIncrease;
		private bool fOpen;
		private uint fRunningTally;
		
		public StackUseTracker() {
			fStackDepthIncrease = 0;
			fOpen = false;
			fRunningTally = 0;
		}
		
		public uint getStackDepthIncrease() {
			Assertion.melsabexAssert(fOpen == false);
			return fStackDepthIncrease;
		}
		
		public void  useStack(uint depthIncrease) {
			Assertion.melsabexAssert(fOpen == false);
			if (depthIncrease > fStackDepthIncrease)
				fStackDepthIncrease = depthIncrease;
		}

		public void  useNoStack() {
			Assertion.melsabexAssert(fOpen == false);
		}
		
		public void  open() {
			Assertion.melsabexAssert(fOpen == false);
			fRunningTally = 0;
			fOpen = true;
		}
		
		public void  accumuate(uint increase) {
			Assertion.melsabexAssert(fOpen == true);
			fRunningTally += increase;
		}
		
		public void  close() {
			Assertion.melsabexAssert(fOpen == true);
			fOpen = false;
			// For example, useStack(2), open, accumuate(1), accumuate(3), close leaves the
			// recorded increase at 4.
			useStack(fRunningTally);
			fRunningTally = 0;
		}
	}
}
