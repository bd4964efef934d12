using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent
{
	/// <summary> The AgentShimFeedbackChannel is the agent's feedback channel to the outside
	/// world. It should be used in all agent generated notices, warnings and errors.
	/// </summary>
	public class AgentShimFeedbackChannel:AsynchFeedbackChannel
	{
        /// <summary>
        /// The default output target name is passed through unchanged to the base channel.
        /// </summary>
        public AgentShimFeedbackChannel() : this("DefaultSystemError") { }
			
		public AgentShimFeedbackChannel(string defaultOutputTarget) : base("IntroscopeAgent", defaultOutputTarget) {}
	}
}
