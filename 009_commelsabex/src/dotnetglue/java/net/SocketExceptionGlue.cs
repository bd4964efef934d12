using System;
using System.IO;

namespace com.melsabex.dotnetglue.java.net
{
	/// <summary>
	/// Mirrors java.net.SocketException, an IOException, so callers catching IOException also see
	/// it. SocketGlue wraps the System.Net.Sockets.SocketException it meets in one.
	/// </summary>
	public class SocketExceptionGlue : IOException
	{
		public SocketExceptionGlue(String message) : base(message)
		{
		}

		public SocketExceptionGlue(String message, Exception cause) : base(message, cause)
		{
		}
	}
}
