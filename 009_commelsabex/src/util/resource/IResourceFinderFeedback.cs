using com.melsabex.util.text;

namespace com.melsabex.util.resource
{
	/// <summary>Receives the localized messages of resource finders as they search.</summary>
	public interface IResourceFinderFeedback
	{
		/// <returns>the localizer the finders format their messages with</returns>
		IStringLocalizer IResourceFinderFeedback_getStringLocalizer();

		/// <summary>An attempt is starting or has been made.</summary>
		void IResourceFinderFeedback_feedbackStatus(string message);

		/// <summary>The resource was found.</summary>
		void IResourceFinderFeedback_feedbackSuccess(string message);

		/// <summary>An attempt failed.</summary>
		void IResourceFinderFeedback_feedbackFailure(string message);
	}
}
