using System;
namespace com.melsabex.introscope.spec.agent.beans.remoteconfiguration
{
	
	/// <summary>  This exception is used by the configurable beans to signal to the
	/// remote config mechanism that this class should not even be
	/// instanciated (even before setters are called) in case
	/// the known enable flag is set to false.
	///
	/// </summary>
	public class DisabledException : System.IO.IOException
	{
		private const long serialVersionUID = - 4043124538567353094L;
		public DisabledException(String message):base(message)
		{
		}
	}
}
