namespace WelraLia
{
	/// <summary>
	///   This class overrides the default logger class to provide a consistent method signature override
	/// </summary>
	public class MsiLogger : Logger
	{
		/// <summary>
		/// writes supplied argument to MSI logger
		/// </summary>
		/// <param name="szMessage"></param>
		public override void WriteLine(string szMessage)
		{
			WilyMsi.LogMsiMessage(INSTALLMESSAGE.INSTALLMESSAGE_INFO, szMessage);
		}

		/// <summary>
		/// writes supplied argument to MSI logger in debug mode
		/// </summary>
		/// <param name="szMessage"></param>
		public override void DebugWriteLine(string szMessage)
		{
			// debug is the flag inherited from Logger, which defaults to true, so MSI debug lines
			// are written unless setDebug(false) is called.
			if (debug)
			{
				WilyMsi.LogMsiMessage(INSTALLMESSAGE.INSTALLMESSAGE_INFO, szMessage);
			}
		}
	}
}
