namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Notified of each metric name the formatter produces.
    /// </summary>
    public interface IMetricNameFormatListener
	{
		/// <summary>Notification of formatting, sent by name formatter.
		/// </summary>
		/// <param name="nameParameter"> - the parameter to the component
		/// </param>
		/// <param name="result"> - the result of the operation
		/// </param>
		void notifyFormatting(string nameParameter, string result);
	}
}
