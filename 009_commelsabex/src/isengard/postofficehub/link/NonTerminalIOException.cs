/*
 * IOException that also holds a flag, set when it is created, saying whether it came from a method
 * call result; callers read the flag with isMethodCallResult.
 */
using System;
using System.IO;
namespace com.melsabex.isengard.postofficehub.link
{
	
	public class NonTerminalIOException:System.IO.IOException
	{
		private const long serialVersionUID = -4155323191848266072L;

		public NonTerminalIOException(String message, bool isMethodCallResult)
			: base(message)
		{
			fIsMethodCallResult = isMethodCallResult;
		}

		virtual public bool isMethodCallResult()
		{
			return fIsMethodCallResult;
		}
		private bool fIsMethodCallResult;
	}
}
