/*
 * Class-loading failure that passes an internal message and a localizable user message unchanged
 * to its base class.
 */
namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	
	
	public class DGClassLoadingException:DGClassException
	{
		private const long serialVersionUID = -739067077704444135L;
		
		public DGClassLoadingException(System.String internalMessage, ILocalizableMessage userMessage):base(internalMessage, userMessage)
		{
		}
	}
}
