using System;

namespace com.melsabex.introscope.agent.transformer
{
	
	/// <summary> This exception is thrown by the instrumentation agent to indicate
	/// that it has been passed an ill-formed assembly definition.
	/// The exception contains the (possibly null) String given to its constructor.
	/// 
	/// </summary>
	[Serializable]
	public class IllegalClassFormatException:System.Exception
	{
		/// <summary>
		/// Serialization identifier; has no effect on how the runtime serializes this exception.
		/// </summary>
		private const long serialVersionUID = - 1586412407438920941L;
		
		/// <summary> Constructs an <code>IllegalClassFormatException</code> with no detail message.</summary>
		public IllegalClassFormatException()
		{
		}
		
		/// <summary> Constructs an <code>IllegalClassFormatException</code> with the
		/// specified detail message.
		/// 
		/// </summary>
		/// <param name="message">the detail message.
		/// 
		/// </param>
		public IllegalClassFormatException(System.String message):base(message)
		{
		}
	}
}
