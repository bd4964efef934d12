namespace com.melsabex.util.feedback
{
	/// <summary>
	/// Collects what a validation run (loading extensions, tracer factories, ...) has to say,
	/// so it can be reported together at the end.
	/// </summary>
	public interface IValidationFeedbackChannel
	{
		void info(string message);

		void error(string message);

		void error(string message, System.Exception cause);
	}
}
