using System;

namespace com.melsabex.rave.agent.config
{
	
	/// <summary> 
	/// Exception thrown when a configuration error occurs, generally while parsing a configuration element.
	/// </summary>
	public class ConfigException:System.Exception
	{
		/// <summary>
		/// The <code>serialVersionUID</code> for this <code>Serializable</code> class
		/// </summary>
		private const long serialVersionUID = 1L;
		
		/// <summary> 
		/// Constructor specifing error detail message.
		/// </summary>
		/// <param name="message">exception message
		/// </param>
		public ConfigException(System.String message):base(message)
		{
            
		}
	}
}
