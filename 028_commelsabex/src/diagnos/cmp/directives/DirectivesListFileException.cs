/*
 * Exception for list-file errors, passing an internal message and a localizable user message
 * unchanged to DirectivesException.
 */
using com.melsabex.util.text;
namespace com.melsabex.diagnos.cmp.directives
{
	public class DirectivesListFileException : DirectivesException
	{
		private const long serialVersionUID = -7727310727896669008L;
		public DirectivesListFileException(string internalMessage, com.melsabex.util.text.ILocalizableMessage userMessage)
			: base(internalMessage, userMessage)
		{
		}
	}
}
