/*
 * Console test program: prints start messages, waits for one character from standard input, then
 * sleeps for the longest possible time, so it keeps running until the sleep is interrupted, after
 * which it prints an end message.
 */
using System;
using System.IO;
using System.Text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.rave.test.testApp
{
	public class SampleApp
	{
		/// <summary>
		/// Reads standard input with the system default encoding.
		/// </summary>
		internal static StreamReader in_Renamed = new StreamReader(System.Console.OpenStandardInput(), System.Text.Encoding.Default);
		
		//
		// Get a single character from System.in
		//
		public static char getChar()
		{
			try
			{
				return (char) InputStreamReaderGlue.read(in_Renamed);
			}
			catch (System.Exception ex)
			{
				// A read failure is printed to standard error and a space is returned in place of
				// a character.
				SupportClass.WriteStackTrace(ex, Console.Error);
				System.Console.Error.WriteLine("Exception caught! Returning empty char.");
				return (char) ' ';
			}
		}
		
		[STAThread]
		public static void  Main(System.String[] args)
		{
			System.Console.Out.WriteLine("StandaloneTestApp Started!");
			System.Console.Out.WriteLine("Press <ENTER> to exit...");
			getChar();
			try
			{
				// Sleeping for Int64.MaxValue keeps the process alive; only an interrupt leads on
				// to the end message.
				com.melsabex.dotnetglue.java.lang.ThreadGlue.sleep(System.Int64.MaxValue);
			}
			catch (System.Threading.ThreadInterruptedException ex)
			{
				SupportClass.WriteStackTrace(ex, Console.Error);
			}
			System.Console.Out.WriteLine("StandaloneTestApp Ended!");
		}
	}
}
