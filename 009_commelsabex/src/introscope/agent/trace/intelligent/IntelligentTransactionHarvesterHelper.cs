using System;
using com.melsabex.introscope.agent.trace.cas;

namespace com.melsabex.introscope.agent.trace.intelligent
{
	/// <summary>
	/// Harvest helpers that are placeholders; neither one harvests.
	/// </summary>
	public class IntelligentTransactionHarvesterHelper
	{
		/// <summary>
		/// Static method to call to harvest transaction for highperformance Intelligence
		/// </summary>
		/// <param name="sAgent"></param>
		/// <param name="fResponseThreshold"></param>
		/// <param name="stckElement"></param>
		/// <param name="callback"></param>
		/// <param name="passedNormalOrErrorFilter"></param>
		/// <returns></returns>
		public static Boolean harvestTransactionHighPerformance(
			IAgent sAgent, 
			int fResponseThreshold, 
			IStackElement stckElement, 
			ICallbackOnStartHarvestTransaction callback,
			Boolean passedNormalOrErrorFilter)
		{
		    // Always false whatever threshold or filter flag is passed.
		    return false;

        }


		/*
		 * Static method to call to harvest transaction for highperformance Intelligence
		 */
		public static Boolean harvestTransactionHighPerformanceWithThrottle(
			IAgent sAgent, 
			int fResponseThreshold,
			IStackElement stckElement, 
			ICallbackOnStartHarvestTransaction callback,
			Boolean passedNormalOrErrorFilter,
			int transactionThrottleState, 
			int componentMax)
		{
		    // Always false; the throttle state and component maximum are ignored.
		    return false;
		}
	}
}
