namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Formatter whose output can be cached per probe.
    /// </summary>
    public interface ICachedNameFormatter : INameFormatter
	{
		/// <summary>Format a name out of the relevant probe information
		/// 
		/// </summary>
		/// <param name="name"> - the metric name
		/// </param>
		/// <param name="probe"> - the probe
		/// </param>
		/// <param name="sampleTracedObject"> - the object being traced.
		/// </param>
		string ICachedNameFormatter_format(string name, ProbeIdentification  probe, object sampleTracedObject);
	}
}
