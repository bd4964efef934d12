using System;

namespace com.melsabex.introscope.agent.api
{
    /// <summary> This is an illegal metric name exception which specifies that a name is
    /// already in use.
    /// 
    /// </summary>
    public sealed class MetricNameAlreadyInUseException : IllegalMetricNameException
    {
	    /// <summary>  Determines if a de-serialized file is compatible with this class.
	    /// 
	    /// Maintainers must change this value if and only if the new version
	    /// of this class is not compatible with old versions. See Sun docs
	    /// for <a href=http://java.sun.com/j2se/1.5.0/docs/guide/serialization/spec/version.html>
	    /// details. </a>
	    /// 
	    /// Not necessary to include in first version of the class, but
	    /// included here as a reminder of its importance.
	    /// </summary>
	    private const long serialVersionUID = 306316472252540232L;
		
		/// <summary> Creates a new MetricNameAlreadyInUseException instance, which is an
		/// illegal metric name exception which specifies that the passed-in
		/// metric name is already in use.
		/// </summary>
		/// <param name="msg">Message string to be wrapped into the MetricNameAlreadyInUseException
		/// which will be helpful in understanding the nature of the exception.
		/// </param>
		internal MetricNameAlreadyInUseException(System.String msg):base(msg)
		{
		}
    }
}
