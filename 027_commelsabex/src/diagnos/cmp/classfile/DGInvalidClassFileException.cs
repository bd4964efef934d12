/*
 * Class-loading failure for an invalid class file. Without arguments, the fixed English text
 * serves as both the internal and the localizable message; otherwise both messages go through to
 * the base class.
 */
namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	
	
	public class DGInvalidClassFileException:DGClassLoadingException
	{
		private const long serialVersionUID = -1451606705173830128L;
		private const System.String kInvalidClassFileMessage = "Invalid class file";
		
		public DGInvalidClassFileException():this(kInvalidClassFileMessage, new SimpleLocalizableMessage(kInvalidClassFileMessage))
		{
		}
		
		public DGInvalidClassFileException(System.String internalMessage, ILocalizableMessage userMessage):base(internalMessage, userMessage)
		{
		}
	}
}
