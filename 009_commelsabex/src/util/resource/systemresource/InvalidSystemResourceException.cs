/*
 * Raised when a system resource name fails to parse or cannot be found; only subclasses or code in
 * this assembly can construct it.
 */
using com.melsabex.util.resource;
using com.melsabex.util.text;
namespace com.melsabex.util.resource.systemresource
{
	public class InvalidSystemResourceException:InvalidResourceException
	{
		private const long serialVersionUID = 4512630127787888006L;
		
		protected internal InvalidSystemResourceException(ILocalizableMessage userMessage) : base(userMessage)
		{
		}
	}
}
