/*
 * Rate limiter that lets up to the throttle count of requests through per period; a heartbeat
 * resets the count every two default harvesting periods.
 */
using System;
using com.melsabex.util.heartbeat;
using com.melsabex.introscope.spec.server;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.errors
{
	public class Throttle : ITimestampedRunnable
	{
		private int currentCount;
		
		private int throttle;
		
		private IModuleFeedbackChannel feedbackChannel;
		
		public Throttle(IntervalHeartbeat clearHeartbeat, IModuleFeedbackChannel channel, int throttle)
		{
			feedbackChannel = channel;
			this.throttle = throttle;
			this.currentCount = 0;
			clearHeartbeat.addBehavior(this, "Throttle clear", true, 2 * KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis, false);
		}
		
		public virtual void  ITimestampedRunnable_execute(long nowInMillis)
		{
			lock(this)
			{
				this.currentCount = 0;
			}
		}
		
		//=================================================================
		public virtual bool peekIsOK()
		{
			lock(this)
			{
				return this.currentCount < this.throttle;
			}
		}

		public virtual void setThrottle(int throttle)
		{
			lock(this)
			{
				this.throttle = throttle;
			}
		}
		
		/// <summary>
		/// Counts every call, even refused ones. With a throttle of 10, calls one to ten see 0 to 9
		/// and pass; the eleventh sees 10, logs the warning once and fails, and later calls fail
		/// until the heartbeat resets the count.
		/// </summary>
		public virtual bool request()
		{
			int i = 0;
			lock(this)
			{
				i = currentCount++;
			}
			
			if (i == throttle)
			{
				// Don't count the error here because we'll get it by way of the error actually being counted
				feedbackChannel.warn("Temporarily throttling the errors sent because more than " + throttle.ToString() + " have occurred in a short time");
			}

			return (i < throttle);
		}
		
		public override System.String ToString()
		{
			return System.Convert.ToString(throttle);
		}
	}
}
