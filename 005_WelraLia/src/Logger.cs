using System;

namespace WelraLia
{
	/// <summary>
	///   This class implements an standard console logging implementation
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// Debug output defaults to on; only the console entry point turns it off.
		/// </summary>
		protected bool debug = true;

		/// <summary>
		/// Sets whether to print debug logging
		/// </summary>
		/// <param name="_debug">print debug messages or not</param>
		public void setDebug(bool _debug)
		{
			debug = _debug;
		}

		/// <summary>
		/// writes supplied argument to standard console logger
		/// </summary>
		/// <param name="szMessage">message text string</param>
		public virtual void WriteLine(string szMessage)
		{
			System.Console.WriteLine(szMessage);
		}

		/// <summary>
		/// writes conditional debug only supplied argument to standard console logger
		/// </summary>
		/// <param name="szMessage">message text string</param>
		public virtual void DebugWriteLine(string szMessage)
		{
			if (debug)
			{
				System.Console.WriteLine(szMessage);
			}
		}
	}
}
