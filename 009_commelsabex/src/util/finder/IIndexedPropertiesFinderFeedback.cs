namespace com.melsabex.util.finder
{
	/// <summary>Receives the localized messages of properties finders as they search.</summary>
	public interface IIndexedPropertiesFinderFeedback
	{
		/// <summary>An attempt is starting or has been made.</summary>
		void IIndexedPropertiesFinderFeedback_feedbackStatus(string message);

		/// <summary>The properties were found.</summary>
		void IIndexedPropertiesFinderFeedback_feedbackSuccess(string message);

		/// <summary>An attempt failed.</summary>
		void IIndexedPropertiesFinderFeedback_feedbackFailure(string message);
	}
}
