/*
 * Immutable description of how often a task runs, either once (interval 0) or every given number
 * of seconds, built only through the two static factories because the constructor is private.
 */
namespace com.melsabex.rave.agent.task
{
	public class Schedule
	{
		private static readonly int kOneRun = 0;
		private static readonly int kRepetitive = 1;
		
		private Schedule(int type, int interval)
		{
			fType = type;
			fInterval = interval;
		}
		
		public static Schedule getRepetetiveSchedule(int interval)
		{
			return new Schedule(kRepetitive, interval);
		}
		
		public static Schedule getOneRunSchedule()
		{
			return new Schedule(kOneRun, 0);
		}
		
		public virtual int getIntervalInSec()
		{
			return fInterval;
		}
		
		public virtual int getIntervalInMillisec()
		{
			// Seconds times 1000, so 60 gives 60000; above 2147483 seconds the int product
			// overflows.
			return fInterval * 1000;
		}
		
		public virtual bool isRepetitive()
		{
			return fType == kRepetitive;
		}
		
		public virtual bool isOneRun()
		{
			return fType == kOneRun;
		}
		
		// ======================= private part ============
		private int fType;
		private int fInterval;
	}
}
