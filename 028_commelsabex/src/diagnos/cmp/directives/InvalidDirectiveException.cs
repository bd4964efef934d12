/*
 * Exception for invalid directives, passing an internal message and a localizable user message
 * unchanged to DirectivesException.
 */
using com.melsabex.util.text;
namespace com.melsabex.diagnos.cmp.directives
{
	public class InvalidDirectiveException : DirectivesException
	{
		private const long serialVersionUID = 4925550517634300463L;
		public InvalidDirectiveException(string internalMessage, com.melsabex.util.text.ILocalizableMessage userMessage)
			: base(internalMessage, userMessage)
		{
		}
	}
}
