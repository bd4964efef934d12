using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.blame;
namespace com.melsabex.introscope.appmap.agent.trace.hc2
{
	/// <summary>
	/// A tracer replayed against a recorded app map stack. actsOnStack is asked first, then the
	/// start and finish callbacks, and replay_shutdown comes last to clean up.
	/// </summary>
	public interface IAppMapReplayerTracer
	{
		/// <summary> Report out the data which represents the input to the hc2.trace.
		/// <p>
		/// The InvocationData object can be modified to provide a smaller memory
		/// footprint by truncating the number of bytes actually integrated
		/// based upon the actual usage.
		/// 
		/// </summary>
		/// <returns> boolean true to keep replaying tracers, false to stop replaying invocation
		/// </returns>
		bool replay_startTrace(int tracerIndex, InvocationData data, IAppMapStack stack);
		
		/// <summary> Report out the data which represents the output to the hc2.trace.
		/// <p>
		/// The <code>InvocationData</code> object can be modified to provide a smaller memory
		/// footprint by truncating the number of bytes actually integrated
		/// based upon the actual usage.  Similarly, references to the invocation data that are no
		/// longer required could be set to null.
		/// 
		/// 
		/// </summary>
		/// <returns> boolean true to keep replaying tracers, false to stop replaying invocation
		/// 
		/// </returns>
		bool replay_finishTrace(int tracerIndex, InvocationData data, IAppMapStack stack);
		
		/// <summary> Check to see if the tracer is interested in an action on the supplied stack type -
		/// that is, if it is participating.  This method is called before any other.
		/// 
		/// </summary>
		/// <param name="type">the type of the stack
		/// </param>
		/// <returns> boolean true if interested in replaying for that stack, false if not
		/// </returns>
		bool actsOnStack(IStackType type);
		
		/// <summary> Called as the last callback to a tracer in order that it can clean up
		/// any resources it created for the stack.  Note, this allows the replay mechanism
		/// to not require that you have a matching startTrace/finishTrace, so
		/// that if an exception occurs during instrumentation, the stack can be appropriately
		/// cleaned up.
		/// 
		/// </summary>
		bool replay_shutdown(int tracerIndex, InvocationData data, IAppMapStack stack);
		/// <summary>
		/// Tells whether this tracer is the one that handles app map owner names.
		/// </summary>
		bool isAppMapNameTracer();
	}
}
