/*
 * Do-nothing error snapshot feature shared through INSTANCE: flagging never records an error and
 * returns false, and throttle changes are ignored.
 */
using System;

namespace com.melsabex.introscope.agent.errors
{
	public class NullErrorSnapshotFeature : IErrorSnapshotFeature
	{
		private NullErrorSnapshotFeature()
		{
			
		}
		
		public virtual bool flagErrorInManagedApplication(System.String errorMessage)
		{
			return false;
		}
		
		public virtual void  setThrottle(Throttle throttle)
		{
		}
		
		public static readonly NullErrorSnapshotFeature INSTANCE = new NullErrorSnapshotFeature();
	}
}
