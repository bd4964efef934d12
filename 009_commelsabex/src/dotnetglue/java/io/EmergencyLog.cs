using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// A log for the places that run before (or beneath) the agent's logging: the profiler
	/// bridge, the IL rewriter. It is switched on by a system property naming the file to append
	/// to; without the property the log is silent, so callers log unconditionally. Writing never
	/// throws.
	/// </summary>
	public class EmergencyLog
	{
		private readonly string fFileName;
		private readonly string fPrefix;

		private EmergencyLog(string fileName, string prefix)
		{
			fFileName = fileName;
			fPrefix = prefix;
		}

		/// <summary>
		/// A log writing to the file that the property <paramref name="propertyName"/> names, each
		/// line starting with <paramref name="prefix"/>; a silent log when the property is unset.
		/// </summary>
		public static EmergencyLog createLogFromProperty(string propertyName, string prefix)
		{
			string fileName = SystemGlue.getProperty(propertyName);
			if (fileName != null && fileName.Trim().Length == 0)
			{
				fileName = null;
			}
			return new EmergencyLog(fileName, prefix);
		}

		/// <summary>Whether the log writes anywhere.</summary>
		public virtual bool isEnabled()
		{
			return fFileName != null;
		}

		/// <summary>Appends one line: time, prefix, message.</summary>
		public virtual void log(string message)
		{
			if (fFileName == null)
			{
				return;
			}
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + fPrefix + " " + message;
			try
			{
				lock (typeof(EmergencyLog))
				{
					File.AppendAllText(fFileName, line + Environment.NewLine);
				}
			}
			catch (Exception)
			{
				// An emergency log must never break its caller.
			}
		}

		/// <summary>As <see cref="log(string)"/>, with <c>string.Format</c> arguments.</summary>
		public virtual void log(string format, params object[] args)
		{
			if (fFileName == null)
			{
				return;
			}
			string message;
			try
			{
				message = string.Format(format, args);
			}
			catch (FormatException)
			{
				message = format;
			}
			log(message);
		}

		/// <summary>Appends the exception with its stack trace.</summary>
		public virtual void log(Exception t)
		{
			if (t != null)
			{
				log(t.ToString());
			}
		}

		/// <summary>
		/// Writes the message to standard error, for code that has no log of its own (it reads no
		/// property, so the property code itself can use it).
		/// </summary>
		public static void logDefault(string message)
		{
			try
			{
				Console.Error.WriteLine("[EmergencyLog] " + message);
			}
			catch (Exception)
			{
			}
		}
	}
}
