namespace com.melsabex.introscope.agent.api
{
	/// <summary> Indicates that a metric name was not permitted by Introscope.  The message
	/// of this exception will provide details about why the metric name was rejected.
	/// </summary>
	/// <seealso cref="DataRecorder">
	/// </seealso>
	/// <seealso cref="DataRecorderFactory">
	/// </seealso>
	/// <seealso cref="DataRecorder#getMetricName">
	/// </seealso>
	/// <seealso cref="MetricNameAlreadyInUseException">
	/// </seealso>
	public class IllegalMetricNameException : DataRecorderException
	{
		private const long serialVersionUID = 6873083520820623940L;
		
		internal IllegalMetricNameException(System.String msg):base(msg)
		{

		}
	}
}
