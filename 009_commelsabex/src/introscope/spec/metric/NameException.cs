/*
 * Signals a name error. Each constructor passes an internal message and a user-facing localizable
 * message to ESEException; when no user message is given, it defaults to the "Unknown_Error" key.
 */
namespace com.melsabex.introscope.spec.metric
{
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using SimpleLocalizableMessage = com.melsabex.util.text.SimpleLocalizableMessage;
	
	public class NameException:ESEException
	{
		private const long serialVersionUID = 1373149927102222852L;
		
		public NameException() : base(new SimpleLocalizableMessage("Unknown_Error"))
		{
		}
		
		public NameException(string internalMessage):base(internalMessage, new SimpleLocalizableMessage("Unknown_Error"))
		{
		}
		
		public NameException(string internalMessage, ILocalizableMessage userMessage):base(internalMessage, userMessage)
		{
		}
	}
}
