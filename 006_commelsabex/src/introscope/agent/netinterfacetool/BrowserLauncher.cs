using System.Diagnostics;

namespace com.melsabex.introscope.agent.netinterfacetool
{
	/// <summary>
	/// Opens web pages in the system's default web browser.
	/// </summary>
	public class BrowserLauncher
	{
		internal const string errMsg = "Error attempting to launch web browser";

		/// <summary>
		/// Opens the specified web page in the web browser
		/// </summary>
		/// <param name="url"> A web address (URL) of a web page </param>
		public static bool openURL(string url)
		{
			try
			{
				// Starting a URL relies on the shell to pick the default browser; any failure is
				// reported as false instead of thrown.
				Process.Start(url);
			}
			catch (System.Exception)
			{
				return false;
			}

			return true;
		}

		internal static readonly string[] browsers = new string[] { "google-chrome", "firefox", "opera", "epiphany", "konqueror", "conkeror", "midori", "kazehakase", "mozilla" };
	}
}
