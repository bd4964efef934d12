/*
 * Class-modification failure. The parameterless constructor uses the same fixed English text as
 * both the internal message and the localizable message; the other constructor passes both
 * through.
 */
namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	
	
	public class DGClassModificationException:DGClassException
	{
		private const long serialVersionUID = 3476867733566385395L;
		private const System.String kInvalidClassModificationMessage = "Invalid class modification";
		
		public DGClassModificationException():this(kInvalidClassModificationMessage, new SimpleLocalizableMessage(kInvalidClassModificationMessage))
		{
		}
		
		public DGClassModificationException(System.String internalMessage, ILocalizableMessage userMessage):base(internalMessage, userMessage)
		{
		}
	}
}
