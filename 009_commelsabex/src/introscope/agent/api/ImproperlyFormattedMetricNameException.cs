using System;

namespace com.melsabex.introscope.agent.api
{
    /// <summary> This is the IllegalMetricNameException for an illegally formatted metric name.  Since
    /// getting the formatting correct is sometimes not obvious, this class provides useful error
    /// messages to aid in the rectification of metric name problems.
    /// 
    /// </summary>
    public sealed class ImproperlyFormattedMetricNameException:IllegalMetricNameException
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
	    private const long serialVersionUID = 7657744762470163643L;
		
		/// <summary> Creates a new ImproperlyFormattedMetricNameException instance, which is an illegal
		/// metric name exception which specifies that a metric name is improperly formatted.
		/// Since getting the formatting correct is sometimes not obvious, this class provides
		/// useful error messages to aid in the rectification of metric name problems.
		/// </summary>
		/// <param name="msg">Message string to be given to the invoker of the method which
		/// generated this exception, which will hopefully help the user to correct his or her error.
		/// </param>
		internal ImproperlyFormattedMetricNameException(System.String msg):base(msg)
		{
		}
    }
}
