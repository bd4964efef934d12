/*
 * A level flag fixed at DEBUG for the given channel's module.
 */
namespace com.melsabex.util.feedback
{
	
	
	public class FeedbackDebugFlag:FeedbackLevelFlag
	{
		public FeedbackDebugFlag(IModuleFeedbackChannel feedback):base(feedback, SeverityLevel.DEBUG)
		{
		}
	}
}
