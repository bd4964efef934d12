using System;
using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
using Math = System.Math;

namespace com.melsabex.util.clock
{
	/// <summary> For use by *all* Entity-cache related code/objects. Provides a "current time" value
	/// that is guaranteed to progress forward monotonically, regardless of machine-
	/// specific quirks like backwards time adjustments or weird clock speeds.
	///
	/// NOTE: Clients of this class should *only* call currentTimeMillis and lastClock.
	/// If you need some fancier clock (like nanosecond timing) use the ApproxClock class
	/// family.
	///
	/// </summary>
	
	public class MasterClock
	{
		private static long fLastClockTime = 0;
		private static readonly object fClockLock = new object();
		
		public static long LastClock()
		{
			return fLastClockTime;
		}
		
		public static long currentTimeMillis()
		{
			// Takes the larger of the last returned value and the system time, so a backwards
			// clock adjustment repeats the old value rather than going back. The read and write
			// are under a lock.
			lock (fClockLock)
			{
				return fLastClockTime = Math.Max(fLastClockTime, SystemGlue.currentTimeMillis());
			}
		}
	}
}
