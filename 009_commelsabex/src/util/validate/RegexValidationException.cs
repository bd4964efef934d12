using System;

namespace com.melsabex.util.validate
{
	
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	/// <summary>
	/// Exception that's thrown when validation of some data using a regular expression
	/// pattern fails.
	/// </summary>
	public class RegexValidationException:ValidationException
	{
		/// <summary>
		/// Constructs a new RegexValidationException indicating that validation of some data
		/// using a regular expression pattern failed. The exception will
		/// not specify any explanation for failure.
		/// </summary>
		public RegexValidationException()
		{
		}
		
		/// <summary>
		/// Constructs a new RegexValidationException indicating that validation of some data
		/// using a regular expression pattern failed. 
		/// </summary>
		/// <param name="regexError">indicates what went wrong with regex validation
		///</param>
		public RegexValidationException(com.melsabex.util.text.ILocalizableMessage regexError):base(regexError)
		{
		}
		
		/// <summary>
		/// Constructs a new RegexValidationException indicating that validation of some data
		/// using a regular expression pattern failed.  In the latter case, this exception
		/// will have use compound message joining userMessagePrefix and
		/// regExError messages.
		/// </summary>
		/// <param name="regexError">a description of the problem</param>
		/// <param name="userMessagePrefix">prefix that will be a part of this message - if empty
		/// prefix will not be used. When null, a default prefix will be used.
		///</param>
		public RegexValidationException(com.melsabex.util.text.ILocalizableMessage userMessagePrefix, com.melsabex.util.text.ILocalizableMessage regexError):base(userMessagePrefix, regexError)
		{
		}
	}
}
