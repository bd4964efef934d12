using System;
namespace com.melsabex.introscope.spec.agent.beans.remoteconfiguration
{

    /// <summary>
    /// This exception may be thrown by a Configurable in the setter methods. It's an indication to the remoteconfiguration machinery
    /// that because the configurable is already enbaled it will not accept the further config command.
    /// </summary>
	public class DisallowedException : System.IO.IOException
	{
		private const long serialVersionUID = - 1745238873547544025L;
		public DisallowedException(String message):base(message)
		{
		}
	}
}
