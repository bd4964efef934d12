using System;

namespace com.melsabex.debug
{
	/// <summary>
	/// A named debugging timer; a compound timer names the timers whose time makes up its own.
	/// </summary>
	public class FineGrainElapsedTimer
	{
		private readonly String fName;
		private readonly FineGrainElapsedTimer[] fChildren;

		public FineGrainElapsedTimer(String name) : this(name, new FineGrainElapsedTimer[0])
		{
		}

		public FineGrainElapsedTimer(String name, FineGrainElapsedTimer[] children)
		{
			fName = name;
			fChildren = children;
		}
	}
}
