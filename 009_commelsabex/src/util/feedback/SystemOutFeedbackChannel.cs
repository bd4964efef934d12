using System;

using System.IO;

namespace com.melsabex.util.feedback
{
	using com.melsabex.dotnetglue;
	/// <summary> This is a simple feedback mechanism that logs directly to the standard
	/// outputs.
	/// </summary>
	public sealed partial class SystemOutFeedbackChannel:IModuleFeedbackChannel
	{
		/// <summary> retrieve the OutputWriter from the instance of System.Out.
		/// use the encoding defined by the agent.
		/// </summary>
		/// <returns>the StreamWriter linked to the System.Out
		/// </returns>
		public StreamWriter getOutputWriter()
		{
			return fOutputWriter;
		}
		/// <summary>Returns the error writer of this Application.</summary>
		public System.IO.StreamWriter getErrorWriter()
		{
			return fErrorWriter;
		}
		private System.Globalization.DateTimeFormatInfo fTimeFormat;
		private System.Object fLock;
		
		private System.Object getFeedbackChannelLock()
		{
			return fLock;
		}
		private System.String fModuleName;
		/// <summary>
		/// Volatile because setLevel can run on another thread while isLogEnabled reads the level
		/// without taking fLock.
		/// </summary>
		private volatile SeverityLevel fSeverityLevel;
		
		// log severity constructor
		/// <summary> create a feedback channel for agent-service runable </summary>
		/// <param name="moduleName">module name
		/// </param>

		public SystemOutFeedbackChannel(String moduleName) : this(moduleName, SeverityLevel.VERBOSE)
		{
		}
		/// <summary>  create a feedback channel for agent-service runable with specified log-severitiy
		/// 
		/// </summary>
		/// <param name="moduleName">module name
		/// </param>
		/// <param name="severityLevel">severity level
		/// </param>
		public SystemOutFeedbackChannel(System.String moduleName, SeverityLevel severityLevel)
		{
		    
            // Stdout is wrapped in its own writer so text uses the agent's encoding rather than
            // the console default. AutoFlush makes each Write reach the stream at once, so nothing
            // is lost if the process exits without disposing the writer.
            System.IO.StreamWriter outputWriter = new System.IO.StreamWriter(System.Console.OpenStandardOutput(), CoreCompat.EncodingDefault());
            outputWriter.AutoFlush = true;
		    fOutputWriter = outputWriter;
			// we need to reencode for error as well, or some chinese chars are fried

            System.IO.StreamWriter errorWriter = new System.IO.StreamWriter(System.Console.OpenStandardError(), CoreCompat.EncodingDefault());
		    errorWriter.AutoFlush = true;
		    fErrorWriter = errorWriter;
			// May be null when the formatter fails; lines are then written without a timestamp.
			fTimeFormat = createTimeFormat();
			fLock = new System.Object();
			fSeverityLevel = severityLevel;
			fModuleName = moduleName;
		}

	    private System.Globalization.DateTimeFormatInfo createTimeFormat()
		{
            System.Globalization.DateTimeFormatInfo format = null;
			try
			{
                // The culture is captured once here, so later culture changes do not alter the
                // timestamp format.
                format = SupportClass.GetDateTimeFormatInstance(SupportClass.TIME_FIELD, SupportClass.DateTimeFormatFlag.SHORT, System.Globalization.CultureInfo.CurrentCulture);
			}
			catch (System.Exception e)
			{
				// Reported straight to Console.Error and then swallowed, so construction still
				// completes.
				Console.Error.WriteLine("Feedback channel time formatter failed to initialize");
				SupportClass.WriteStackTrace(e, Console.Error);
			}
			return format;
		}
		
		/// <summary>Sets the module name of this module.</summary>
		public void  setModuleName(System.String moduleName)
		{
			fModuleName = moduleName;
		}
		/// <summary>Returns the module name of this module.</summary>
		public System.String getModuleName()
		{
			return fModuleName;
		}
		/// <summary>Returns the application name of this module.</summary>
		public System.String getApplicationName()
		{
			// A fixed name that does not follow setModuleName.
			return "SystemOutFeedback";
		}
		/// <summary>Log a message at the error level.</summary>
		public void  error(System.String message)
		{
			log(SeverityLevel.ERROR, message, null);
		}
		/// <summary>Log a message at the error level with exception.</summary>
		public void  error(System.String message, System.Exception t)
		{
			log(SeverityLevel.ERROR, message, t);
		}
		
		/// <summary>Log a message at the warn event level.</summary>
		public void  warn(System.String message)
		{
			log(SeverityLevel.WARN, message, null);
		}
		/// <summary>Log a message at the warn event level with exception.</summary>
		public void  warn(System.String message, System.Exception t)
		{
			log(SeverityLevel.WARN, message, t);
		}
		
		/// <summary>Log a message at the info event level.</summary>
		public void  info(System.String message)
		{
			log(SeverityLevel.INFO, message, null);
		}
		/// <summary>Log a message at the info event level with exception.</summary>
		public void  info(System.String message, System.Exception t)
		{
			log(SeverityLevel.INFO, message, t);
		}
		
		/// <summary>Log a message at the verbose level.</summary>
		public void  verbose(System.String message)
		{
			log(SeverityLevel.VERBOSE, message, null);
		}
		/// <summary>Log a message at the verbose level with exception.</summary>
		public void  verbose(System.String message, System.Exception t)
		{
			log(SeverityLevel.VERBOSE, message, t);
		}
		
		/// <summary>Log a message at the Debug level.</summary>
		public void  debug(System.String message)
		{
			log(SeverityLevel.DEBUG, message, null);
		}
		/// <summary>Log a message at the Debug level with exception.</summary>
		public void  debug(System.String message, System.Exception t)
		{
			log(SeverityLevel.DEBUG, message, t);
		}
		
		/// <summary>Log a message at this level.</summary>
		public void  log(SeverityLevel severity, System.String message)
		{
			log(severity, message, null);
		}
		/// <summary> Log a message at this level with exception.
		/// 
		/// This is automatically determined.  The decision is made on the parameters
		/// present.  This method, regardless of log level, is always single threaded.
		/// Log messages trickle here in the end.
		/// </summary>
		public void  log(SeverityLevel severity, System.String message, System.Exception t)
		{
			// severity compare is heavier weight but we still want to expose the
			// ability to enable/disable based on the *actual* severity level
			// received by the logging call.
			if (isLogEnabled(severity, null))
			{
				// The level check runs before any lock is taken, so filtered calls never contend
				// for fLock.
				doLog(severity, message, t);
			}
		}
		
		/// <summary>Log an exception at the error level.</summary>
		public void  error(System.Exception t)
		{
			log(SeverityLevel.ERROR, (System.String)null, t);
		}
		/// <summary>Log an exception at the verbose level.</summary>
		public void  verbose(System.Exception t)
		{
			log(SeverityLevel.VERBOSE, (System.String)null, t);
		}
		/// <summary>Log an exception at the Debug level.</summary>
		public void  debug(System.Exception t)
		{
			log(SeverityLevel.DEBUG, (System.String)null, t);
		}
		
		/// <summary>
		/// The message line and the exception trace each take the lock separately. Output from
		/// another thread can land between a message and its trace.
		/// </summary>
		private void  doLog(SeverityLevel severity, System.String message, System.Exception t)
		{
			// With a null message no header line is written, and exception-only calls produce just
			// the trace.
			if (message != null)
				doLogMessage(severity, message);
			
			if (t != null)
				doLogException(t);
		}
		private void  doLogMessage(SeverityLevel severity, System.String message)
		{
			lock (getFeedbackChannelLock())
			{
				System.IO.StreamWriter writer;
				// Only ERROR goes to stderr; WARN and lower go to stdout. Exceptions always go to
				// stderr whatever their severity (see doLogException).
				if (severity == SeverityLevel.ERROR)
					writer = getErrorWriter();
				else
					writer = getOutputWriter();


			    // Builds "<time> [<severity>] [<module>] <message>". Without a time format the
			    // line starts with the space.
			    writeFormattedTimestamp(writer);

                // We need to use Write("string") and not Write(char)
                //   because byte conversion is mangled by .NET if observing
                //   null bytes.  Write to the native filedescriptor.
			    

                writer.Write(" ");
			    writeSegment(writer, severity.ToString());
			    writer.Write(" ");
			    writeSegment(writer, getModuleName());
			    writer.Write(" ");
			    writer.WriteLine(message);
			}
		}
		private void  doLogException(System.Exception t)
		{
			// Re-entered by writeFormattedTimestamp on the same thread; C# lock is reentrant, so
			// this does not deadlock.
			lock (getFeedbackChannelLock())
			{
				// we don't bother writing to out if we've got exceptions to write;
				// exceptions go to err.
                System.IO.StreamWriter writer = getErrorWriter();
				writeFormattedTimestamp(writer);
                // The four spaces separate the timestamp from the first line of the trace.
                writer.Write("    ");
                SupportClass.WriteStackTrace(t, writer);
			}
		}
		private void  writeSegment(System.IO.StreamWriter writer, System.String segment)
		{
			writer.Write("[");
			writer.Write(segment);
			writer.Write("]");
		}
	    ///<summary> <tt>writeFormattedTime</tt> writes a timestamp to the console.
        /// We use the timestamp format defined by the agent's locale and timezone.  The 
        /// java equivalent also uses a SHORT format.  It's worth mentioning that our user
        /// interface is %4dd/%2d/%2d %2d:%2d whereas the default .NET DateTime format is
        ///  mm/dd/yyyy hh:mm:ss.  Forcing such a strict format for a time stamp might 
        /// be crude and uncouth.
        /// </summary>

		private void  writeFormattedTimestamp(System.IO.StreamWriter writer)
		{
			// Local time, not UTC.
			System.DateTime now = System.DateTime.Now;
			writeFormattedTimestamp(writer, ref now);
		}
		private void  writeFormattedTimestamp(System.IO.StreamWriter writer, ref System.DateTime when)
		{
			lock (getFeedbackChannelLock())
			{
				if (fTimeFormat != null)
					writer.Write(SupportClass.FormatDateTime(fTimeFormat, when));
			}
		}
		
		// *******************************************************************************
		// IModuleFeedbackChannel Specific Methods
		//
		// The Set* methods are typically ignored.
		// *******************************************************************************
		public void  setConfigPath(System.String configPath)
		{
		}
	    public void setConfigURL(Uri configURL) { }

	    public void  setRootVerbose()
		{
		}
		
		// Helper methods to match the IModule API
		public void  error(Module module, System.String message)
		{
			log(SeverityLevel.ERROR, module, message, null);
		}
		public void  error(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.ERROR, module, message, t);
		}
		public void  warn(Module module, System.String message)
		{
			log(SeverityLevel.WARN, module, message, null);
		}
		public void  warn(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.WARN, module, message, t);
		}
		public void  info(Module module, System.String message)
		{
			log(SeverityLevel.INFO, module, message, null);
		}
		public void  info(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.INFO, module, message, t);
		}
		public void  verbose(Module module, System.String message)
		{
			log(SeverityLevel.VERBOSE, module, message, null);
		}
		public void  verbose(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.VERBOSE, module, message, t);
		}
		public void  debug(Module module, System.String message)
		{
			log(SeverityLevel.DEBUG, module, message, null);
		}
		public void  debug(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.DEBUG, module, message, t);
		}
		public void  trace(System.String message)
		{
			// Passes a null module, which is ignored downstream anyway.
			log(SeverityLevel.TRACE, null, message, null);
		}
		public void  trace(Module module, System.String message)
		{
			log(SeverityLevel.TRACE, module, message, null);
		}
		public void trace(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.TRACE, module, message, t);
		}
		
		// log version
		public void  log(SeverityLevel severity, Module module, System.String message)
		{
			log(severity, module, message, null);
		}
		/// <summary>
		/// The module argument is dropped, so the bracketed name is always fModuleName, never the
		/// caller's module.
		/// </summary>
		public void log(SeverityLevel severity, Module module, System.String message, System.Exception t)
		{
			// ignore module
			log(severity, message, t);
		}
		
		// logImmediate version
		public void  logImmediate(SeverityLevel severity, Module module, System.String message)
		{
			// Same as log: this channel writes synchronously and has nothing to flush early.
			log(severity, module, message, null);
		}
		public void logImmediate(SeverityLevel severity, Module module, System.String message, System.Exception t)
		{
			log(severity, module, message, t);
		}
		
		// Helper to check the state of an FeedbackChannel
		public bool isVerboseEnabled()
		{
			return isLogEnabled(SeverityLevel.VERBOSE, null);
		}
		public bool isDebugEnabled()
		{
			return isLogEnabled(SeverityLevel.DEBUG, null);
		}
		public bool isTraceEnabled()
		{
			return isLogEnabled(SeverityLevel.TRACE, null);
		}
		public bool isErrorEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.ERROR, module);
		}
		public bool isWarningEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.WARN, module);
		}
		public bool isInfoEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.INFO, module);
		}
		public bool isVerboseEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.VERBOSE, module);
		}
		public bool isDebugEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.DEBUG, module);
		}
		public bool isTraceEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.TRACE, module);
		}
		public bool isLogEnabled(SeverityLevel severity, Module module)
		{
			// A severity passes when it compares at or below the current level. The module is
			// ignored, so all modules share one threshold.
			return severity.compareTo(fSeverityLevel) <= 0;
		}
		
		// Helper to retrieve the logging level
		public SeverityLevel getEffectiveLevel(Module module)
		{
			return getLevel(module);
		}
		public SeverityLevel getLevel(Module module)
		{
			return fSeverityLevel;
		}
		public void  setLevel(SeverityLevel level, Module module)
		{
			// Applies to every module and takes effect on the next log call in any thread.
			fSeverityLevel = level;
		}
    }
    //SystemOutFeedbackChannel
}
