/*
 * Class-loading failure for an incomplete class file, built without arguments from a fixed
 * internal message and its own localizable key.
 */
namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	
	
	public class DGIncompleteClassFileException:DGClassLoadingException
	{
		private const long serialVersionUID = -9124721330290916812L;
		private const System.String kIncompleteClassFileMessage = "Incomplete class file";
		
		public DGIncompleteClassFileException():base(kIncompleteClassFileMessage, new SimpleLocalizableMessage("Diagnos_Exception_Incomplete_Class_File"))
		{
		}
	}
}
