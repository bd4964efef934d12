/*
 * Reports an invalid regex pattern, carrying the .NET parser's message.
 */
using System;

namespace com.melsabex.dotnetglue.java.util.regex
{
	public class PatternSyntaxExceptionGlue: Exception
	{
		public PatternSyntaxExceptionGlue(String message)
			:base(message)
		{}
	}
}
