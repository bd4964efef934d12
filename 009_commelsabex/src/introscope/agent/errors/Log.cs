using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.errors
{	
	/// <summary> A logging utility class. This should only be made once per class-loader still it is a
	/// memory-hog when constructing our JUnits. Therefore the static singleton.
	/// </summary>
	public class Log
	{
		public static IModuleFeedbackChannel out_Renamed;
		
		static Log()
		{
			// Stays null when the agent is unavailable, so any later use of out_Renamed would then
			// throw.
			IModuleFeedbackChannel outChannel = null;
			
			try
			{
				// Built once in the static constructor so every tracer shares a single "Errors"
				// channel.
				IModuleFeedbackChannel outFeedback = AgentShim.getAgent().IAgent_getModuleFeedback();
				outChannel = new SimpleModuleFeedbackChannel(outFeedback, "Errors");
			}
			catch (AgentNotAvailableException e)
			{
				AgentShim.handleError("The unthinkable has happened", e);
			}
			
			out_Renamed = outChannel;
		}
	}
}
