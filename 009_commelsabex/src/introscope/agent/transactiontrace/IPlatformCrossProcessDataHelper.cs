using System;
using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using com.melsabex.dotnetglue.java.lang;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using SequenceId = com.melsabex.introscope.spec.server.transactiontrace.SequenceId;

namespace com.melsabex.introscope.agent.transactiontrace
{
    /// <summary>
	/// A helper to manage cross process data for  a specific platform
	/// </summary>
	public interface IPlatformCrossProcessDataHelper : IComparable
	{

		/// <summary>
		/// Gets the first port this platform helper supports
		/// </summary>
		/// <returns>a number representing the port or -1 if the given environment is not valid for this helper</returns>
		int isValidForPlatform();
		
		/// <summary>
		/// Initialize this helper
		/// </summary>
		/// <param name="feedback"></param> 
		bool initialize(IModuleFeedbackChannel feedback);
		
		/// <summary>
		/// Shuts down this helper
		/// </summary> 
        void teardown(IModuleFeedbackChannel feedback);
	
		/// <summary>
		/// Gets the cross process data for the current thread
		/// </summary>
		/// <param name="create">whether to create new cross process data if not found</param>
		/// <param name="feedback"></param>
		/// <returns>the cross process data or null if none found and create is false</returns> 
        SharedCrossProcessData getCurrentCrossProcessData(bool create, IModuleFeedbackChannel feedback);
	
		/// <summary>
		/// Increments the sequence ID of the TC message on the thread so that it may be passed to the next node.
		/// Called from injected code when the outer message is directed to a target.
		/// </summary>
        void incrementAndPropagateSequenceId(IModuleFeedbackChannel feedback);
		
		/// <summary>
		/// gets the platform type
		/// </summary>
		/// <returns>the platform type</returns>
		int getPlatformType();
	}
}
