namespace WelraLia
{
	/// <summary>
	/// Message types that MsiProcessMessage accepts (msi.h INSTALLMESSAGE); only the one used here.
	/// </summary>
	public enum INSTALLMESSAGE
	{
		/// <summary>
		/// Informative message, written to the installation log only.
		/// </summary>
		INSTALLMESSAGE_INFO = 0x04000000
	}
}
