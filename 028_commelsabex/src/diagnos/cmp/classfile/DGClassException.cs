namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	
	
	/// <summary>
	/// Base of the errors met while loading, modeling or modifying one class: an internal message
	/// for the log and a localizable message for the user.
	/// </summary>
	public class DGClassException:ALocalizableException
	{
		private const long serialVersionUID = 1L;
		
		public DGClassException(System.String internalMessage, ILocalizableMessage userMessage):base(internalMessage, userMessage)
		{
		}
	}
}
