/*
 * Localizable parser exception whose constructors pass a user message, an optional internal
 * message and an optional cause to the localizable-exception base.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.text;
	
	
	public class DGParserException:ALocalizableException
	{
		private const long serialVersionUID = 9140022465494421641L;
		
		public DGParserException(ILocalizableMessage userMessage):base(userMessage)
		{
		}
		
		public DGParserException(System.String internalMessage, ILocalizableMessage userMessage):base(internalMessage, userMessage)
		{
		}
		
		public DGParserException(System.String internalMessage, System.Exception cause, ILocalizableMessage userMessage):base(internalMessage, cause, userMessage)
		{
		}
	}
}
