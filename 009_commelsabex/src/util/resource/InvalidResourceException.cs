/*
 * Exception for resource failures; it only passes its localizable user message to
 * ALocalizableException.
 */
using com.melsabex.util.text;
namespace com.melsabex.util.resource
{
	/// <summary> 
	/// InvalidResourceException
	/// </summary>
	public class InvalidResourceException:ALocalizableException
	{
		private const long serialVersionUID = 136535657371250843L;
		
		public InvalidResourceException(ILocalizableMessage userMessage) : base(userMessage)
		{
		}
	}
}
