/*
 * Constant holder: four integer codes numbered 0 to 3, and two method-name strings,
 * transitionToState and crash, as static readonly fields.
 */
using System;

namespace com.melsabex.rave.agent.ds.states
{
	public struct IAgentDataSourceState_Fields
	{
		public static readonly int kAgent = 0;
		public static readonly int kNetwork = 1;
		public static readonly int kServer = 2;
		public static readonly int kDataSource = 3;
		public static readonly System.String kTransitionToState = "transitionToState";
		public static readonly System.String kCrash = "crash";
	}
}
