namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.diagnos.cmp.directives.parser;
	using com.melsabex.util.text;
	
	
	/// <summary>DGInvalidUTFDataException is thrown when the modeling system determines that
	/// the class file being modeled has invalid UTF data
	/// </summary>
	public class DGInvalidUTFDataException:DGClassLoadingException
	{
		private const long serialVersionUID = -3756919625916572648L;
		private const System.String kInvalidUTFDataMessage = "Invalid UTF Data";
		
		/// <summary>
		/// Both messages are fixed; no detail of the bad data is carried.
		/// </summary>
		public DGInvalidUTFDataException():base(kInvalidUTFDataMessage, new SimpleLocalizableMessage("Diagnos_Exception_Invalid_UTF_Data"))
		{
		}
	}
}
