using System;

namespace com.melsabex.rave.spec
{
	/// <summary>
	/// Exception raised when two contents being compared for a change don't match.
	/// </summary>
	public class InvalidContent : System.Exception
	{
		// For Externalizable support
		private const long serialVersionUID = 1L;
		
		public InvalidContent(System.String message):base(message)
		{
		}
	}
}
