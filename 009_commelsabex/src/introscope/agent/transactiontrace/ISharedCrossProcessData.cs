using System;
using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using SequenceId = com.melsabex.introscope.spec.server.transactiontrace.SequenceId;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;

namespace com.melsabex.introscope.agent.transactiontrace
{
    /// <summary>
   	/// A representation of the data that is shared between two processes. This
   	/// should be unique to each process and must contain a <see cref="SequenceId"/>
   	/// </summary>
   	public interface ISharedCrossProcessData 
   	{

   		/// <summary>
   		/// sets the correlation Id
   		/// </summary>
   		/// <param name="corID">the correlation Id</param>
   		void setCorrelationID(String corID);

        /// <summary>
   		/// gets the correlation Id
   		/// </summary>
   		/// <returns>the correlation id</returns>
   		String getCorrelationID();

   		/// <summary>
   		/// gets the sequence id to send to next process to get next sequence ID
   		/// </summary>
   		/// <param name="feedback">for writing messages to agent log</param>
   		/// <returns>the sequence id for next process</returns>
   		SequenceId retrieveSeqIDforOutgoingProcess(IModuleFeedbackChannel feedback);
   		
   		/// <summary>
   		/// creates the sequence Id with an incrementor attached
   		/// </summary>
   		void createSeqID();
   		/// <summary>
   		/// Creates the sequence id starting from the given value rather than a new one.
   		/// </summary>
   		void createSeqID(String initialValue);

   		/// <summary>
   		/// gets the sequence Id for this cross process data
   		/// </summary>
   		/// <returns></returns> 
   		SequenceId getSeqID();

   		/// <summary>
   		/// whether the cross process data is currently marked for sympathetic tracing
   		/// </summary>
   		/// <returns>whether the cross process data is currently marked for sympathetic tracing</returns>
   		BooleanGlue isMarkedForSympatheticCrossJVMTracing();
   		
   		/// <summary>
   		/// mark this cross process data with the given state
   		/// </summary>
        /// <param name="currentData">the data to mark it with</param>
        void markForSympatheticCrossJVMTracing(ISharedCrossProcessData currentData, IModuleFeedbackChannel feedback);	
   	}
}
