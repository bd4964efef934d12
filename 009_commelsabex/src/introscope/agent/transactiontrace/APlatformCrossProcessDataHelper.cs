/*
 * Declares the abstract contract for platform-specific helpers that supply cross-process data: set
 * up and tear down, report platform fit, return the current shared data, and advance and propagate
 * the sequence id. Helpers are also comparable with each other.
 */
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.transactiontrace
{
	
	public abstract class APlatformCrossProcessDataHelper:IPlatformCrossProcessDataHelper, System.IComparable
	{
		
		public abstract int getPlatformType();
		
		/// <summary>
		/// Codes 0, 1 and 2 form one set of validity values, while the platform type constants
		/// reuse 0 and 1, so the two sets must not be mixed.
		/// </summary>
		public const int kIsValidForPlatform = 0;
		
		public const int kIsNotValidForPlatform = 1;
		
		public const int kMayBeValidForPlatform = 2;
		
		public const int kWeblogicPlatformType = 0;
		
		public const int kWebspherePlatformType = 1;
		
		public abstract bool initialize(IModuleFeedbackChannel logger);
		
		public abstract void  teardown(IModuleFeedbackChannel logger);
		
		public abstract int isValidForPlatform();
		
		public abstract SharedCrossProcessData getCurrentCrossProcessData(bool alwaysSetFixedParams, IModuleFeedbackChannel logger);
		
		public abstract void  incrementAndPropagateSequenceId(IModuleFeedbackChannel logger);
		
		public abstract int CompareTo(System.Object obj);
	}
}
