namespace com.melsabex.diagnos.cmp.classfile
{
	using com.melsabex.util.text;
	
	/// <summary>DGInvalidVersionException is thrown when the modeling system determines that
	/// the class being modeled has higher version than the current machine
	/// </summary>
	public class DGInvalidVersionException:DGClassLoadingException
	{
		private const long serialVersionUID = -3531214825818534828L;
		private const System.String kInvalidVersionPrefix = "Invalid class file version ";
		
		private const System.String kInvalidVersionSeparator = ".";
		
		/// <summary>
		/// For major 52 and minor 0 the internal message reads "Invalid class file version 52.0";
		/// the two numbers are also passed as separate arguments to the localized message.
		/// </summary>
		public DGInvalidVersionException(int majorVersion, int minorVersion):base(kInvalidVersionPrefix + majorVersion + kInvalidVersionSeparator + minorVersion, new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Version", System.Convert.ToString(majorVersion), false, System.Convert.ToString(minorVersion), false))
		{
		}
	}
}
