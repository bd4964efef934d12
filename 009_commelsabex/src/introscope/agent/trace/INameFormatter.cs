namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Builds a metric name from a pattern and invocation data.
    /// </summary>
    public interface INameFormatter
	{
		/// <summary>Format a name out of the relevant probe information
		/// 
		/// </summary>
		/// <param name="name"> - the metric name
		/// </param>
		/// <param name="data"> - the invocation data
		/// </param>
		/// <returns> A formatted string
		/// </returns>
		string INameFormatter_format(string name, InvocationData data);
	}
}
