/*
 * Holds one native-profiler call record for an instrumented method, laid out sequentially so an
 * array of them can be passed to and filled by native code; the constructor always sets callcount
 * to zero.
 */
using System.Runtime.InteropServices;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	[StructLayout(LayoutKind.Sequential)]
	public struct DIData
	{
		public int bSentFlag;
		
		public int level;
		
		public int order;
		
		public int callcount;
		
		public long startTime;
		
		public long finishTime;
		
		public ulong classMethodId;
		
		public DIData(ulong uniqueClassMethodId, long startTime, long finishTime, int level, int order, int sentFlag)
			:this()
		{
			this.bSentFlag = sentFlag;
			this.classMethodId = uniqueClassMethodId;
			this.startTime = startTime;
			this.finishTime = finishTime;
			this.level = level;
			this.order = order;
			this.callcount = 0;
		}
	};
}
