namespace com.melsabex.util.feedback
{
	using PrintWriterGlue = com.melsabex.dotnetglue.java.io.PrintWriterGlue;
	using DateFormatGlue = com.melsabex.dotnetglue.java.text.DateFormatGlue;
	
	/// <summary> A feedback channel that places output on the .NET System.Console.Out
	/// stream.
	///
	/// </summary>
	public sealed class SystemOutFeedbackChannel:IModuleFeedbackChannel
	{
        /// <summary>
        /// Both writers wrap the console streams captured at construction. Later console
        /// redirection does not reach an existing channel.
        /// </summary>
        private PrintWriterGlue fOutputWriter;
		private PrintWriterGlue fErrorWriter;
		private DateFormatGlue fTimeFormat;
		private System.Object fLock;
		/// <summary>
		/// The field is volatile so a setLevel on one thread is seen by loggers on others without
		/// taking the lock.
		/// </summary>
		private volatile SeverityLevel fSeverityLevel;
        private System.String fModuleName;
		
		/// <summary> Constructs a SystemOutFeedbackChannel with the given
		/// module name.  This default constructor initializes the
		/// severity level to the default (i.e. VERBOSE).
		///
    	/// </summary>
		/// <param name="moduleName">The module name that the feedback channel should use.
		/// </param>
		public SystemOutFeedbackChannel(System.String moduleName):this(moduleName, SeverityLevel.VERBOSE)
		{
		}
		
		/// <summary> Constructs a SystemOutFeedbackChannel with the given
		/// module name and the given severity level.
		///
    	/// </summary>
		/// <param name="moduleName">The module name that the feedback channel should use.
		/// </param>
		/// <param name="severityLevel">The SeverityLevel that should be used for all
		/// log requests.
		/// </param>
		public SystemOutFeedbackChannel(System.String moduleName, SeverityLevel severityLevel)
		{
			// Normal output goes to Console.Out; ERROR messages and all exceptions go to
			// Console.Error.
			fOutputWriter = new PrintWriterGlue(System.Console.Out);
			fErrorWriter = new PrintWriterGlue(System.Console.Error);
			// The format is built once per channel and only used under fLock, since the formatter
			// is shared by every log call.
			fTimeFormat = createTimeFormat();
			// A private lock object is used so that outside code cannot lock the same object and
			// block logging.
			fLock = new System.Object();
			fSeverityLevel = severityLevel;
			// The module name is printed on every line and is fixed per channel. The Module
			// arguments on logging calls do not change it.
			fModuleName = moduleName;
		}

        /// <summary> Returns the time format to use in formatting the current time value
        /// as a String during logging.
        ///
        /// </summary>
        /// <returns> A DateFormatGlue instance used.
        /// </returns>
        private DateFormatGlue createTimeFormat()
        {
            // SHORT date style with LONG time style.
            return DateFormatGlue.getDateTimeInstance((int)DateFormatGlue.FormatStyle.SHORT, (int)DateFormatGlue.FormatStyle.LONG);
        }
		
		/// <summary> Returns a PrintWriterGlue used to log messages with a SeverityLevel
		/// other than ERROR.
		///
    	/// </summary>
		/// <returns>An instance of a PrintWriterGlue to output log messages.
		///
    	/// </returns>
		/// <seealso cref="getErrorWriter()">
		/// </seealso>
		public PrintWriterGlue getOutputWriter()
		{
			return fOutputWriter;
		}
		
		/// <summary> Returns a PrintWriterGlue used to log messages with a SeverityLevel of
		/// ERROR and exceptions.
		///
    	/// </summary>
		/// <returns>An instance of a PrintWriterGlue to output log messages.
		///
    	/// </returns>
		/// <seealso cref="getOutputWriter()">
		/// </seealso>
		public PrintWriterGlue getErrorWriter()
		{
			return fErrorWriter;
		}
		
		/// <summary> Gets the object to synchronize on  when logging a message.
		///
    	/// </summary>
		/// <returns>Lock object.
		///
    	/// </returns>
		private System.Object getFeedbackChannelLock()
		{
			return fLock;
		}
		
		/// <summary> Sets the module name for the feedback channel.
		///
    	/// </summary>
		/// <param name="moduleName">Module name that should be used by this feedback channel.
		/// </param>
		/// <seealso cref="getModuleName()">
		/// </seealso>
        /// <seealso cref="IModuleFeedbackChannel.setModuleName(string)">
        /// </seealso>
		public void  setModuleName(System.String moduleName)
		{
			fModuleName = moduleName;
		}
		
		/// <summary> Gets the module name for this feedback channel.
		///
    	/// </summary>
		/// <returns>Module name for this feedback channel.
		///
    	/// </returns>
		/// <seealso cref="setModuleName(String)">
        /// </seealso>
		public System.String getModuleName()
		{
			return fModuleName;
		}
		
		/// <summary> Returns the name of the application associated with this feedback channel.
		///
    	/// </summary>
		/// <returns>Name of application associated with this feedback channel.
		///
    	/// </returns>
		public System.String getApplicationName()
		{
			// A fixed name that does not depend on the module name.
			return "SystemOutFeedback";
		}
		
		/// <summary> Logs an error message.  The message indicates a fatal programming error,
		/// such as "this subscriber is not properly prepared".
		///
    	/// </summary>
		/// <param name="message">Error message to log.
		///
    	/// </param>
		public void  error(System.String message)
		{
			log(SeverityLevel.ERROR, message, null);
		}
		
		/// <summary> Logs an error message. The message indicates a fatal programming error,
		/// such as "this subscriber is not properly prepared".
		///
    	/// </summary>
		/// <param name="message">Error message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  error(System.String message, System.Exception t)
		{
			log(SeverityLevel.ERROR, message, t);
		}
		
		/// <summary> Logs a warning message. This message is logged when there is a possibility that
		/// something is wrong with the subscriber.
		///
    	/// </summary>
		/// <param name="message">Warning message to log.
		///
    	/// </param>
		public void  warn(System.String message)
		{
			log(SeverityLevel.WARN, message, null);
		}
		
		/// <summary> Logs a warning message. This message is logged when there is a possibility that
		/// something is wrong with the subscriber.
		///
    	/// </summary>
		/// <param name="message">Warning message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  warn(System.String message, System.Exception t)
		{
			log(SeverityLevel.WARN, message, t);
		}
		
		/// <summary> Logs an informational message. This message is used to
		/// indicate what a subscriber is doing, and how well the subscriber is doing
		/// its job.
		///
    	/// </summary>
		/// <param name="message">Informational message to log.
		///
    	/// </param>
		public void  info(System.String message)
		{
			log(SeverityLevel.INFO, message, null);
		}
		
		/// <summary> Logs an informational message. This message is used to
		/// indicate what a subscriber is doing, and how well the subscriber is doing
		/// its job.
		///
    	/// </summary>
		/// <param name="message">Informational message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  info(System.String message, System.Exception t)
		{
			log(SeverityLevel.INFO, message, t);
		}
		
		/// <summary> Logs a verbose message that can be used to describe
		/// what a subscriber is doing.
		///
    	/// </summary>
		/// <param name="message">Verbose message to log.
		///
    	/// </param>
		public void  verbose(System.String message)
		{
			log(SeverityLevel.VERBOSE, message, null);
		}
		
		/// <summary> Logs a verbose message that can be used to describe
		/// what a subscriber is doing.
		///
    	/// </summary>
		/// <param name="message">Verbose message to log.
		/// </param>
        /// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  verbose(System.String message, System.Exception t)
		{
			log(SeverityLevel.VERBOSE, message, t);
		}
		
		/// <summary> Logs a message that provides help to developers while they debug
		/// new features.
		///
    	/// </summary>
		/// <param name="message">Debugging message to log.
		///
    	/// </param>
		public void  debug(System.String message)
		{
			log(SeverityLevel.DEBUG, message, null);
		}
		
		/// <summary> Logs a message that provides help to developers while they debug
		/// new features.
		///
    	/// </summary>
		/// <param name="message">Debugging message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  debug(System.String message, System.Exception t)
		{
			log(SeverityLevel.DEBUG, message, t);
		}
		
		/// <summary> Logs a message with the specified SeverityLevel severity level.
		///
    	/// </summary>
		/// <param name="severity">Severity level of this message.
		/// </param>
		/// <param name="message">Message to log.
		///
    	/// </param>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		/// <seealso cref="setLevel(SeverityLevel, Module)">
		/// </seealso>
		public void  log(SeverityLevel severity, System.String message)
		{
			log(severity, message, null);
		}
		
		/// <summary> Logs a message with the specified SeverityLevel severity level.
		///
    	/// </summary>
		/// <param name="severity">Severity level of this message.
		/// </param>
		/// <param name="message">Message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		/// <seealso cref="setLevel(SeverityLevel, Module)">
		/// </seealso>
		public void  log(SeverityLevel severity, System.String message, System.Exception t)
		{
			// Avoid the cost of writing if less severe
			if (isLogEnabled(severity, null))
			{
				// The check uses the channel-wide level; a per-module level is not consulted.
				doLog(severity, message, t);
			}
		}
		
		/// <summary> Logs an error message.
		///
    	/// </summary>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  error(System.Exception t)
		{
			// With a null message, only the stack trace is written.
			log(SeverityLevel.ERROR, null, t);
		}

        /// <summary> Logs a verbose message.
		///
    	/// </summary>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  verbose(System.Exception t)
		{
			log(SeverityLevel.VERBOSE, null, t);
		}
		
		/// <summary> Logs a debug message.
		///
    	/// </summary>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  debug(System.Exception t)
		{
			log(SeverityLevel.DEBUG, null, t);
		}

		/// <summary> Logs an error message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Error message to log.
		///
    	/// </param>
		public void  error(Module module, System.String message)
		{
			log(SeverityLevel.ERROR, module, message, null);
		}
		
		/// <summary> Logs an error message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Error message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  error(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.ERROR, module, message, t);
		}
		
		/// <summary> Logs a warning message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Warning message to log.
		///
    	/// </param>
		public void  warn(Module module, System.String message)
		{
			log(SeverityLevel.WARN, module, message, null);
		}
		
		/// <summary> Logs a warning message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Warning message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  warn(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.WARN, module, message, t);
		}
		
		/// <summary> Logs an informational message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Informational message to log.
		///
    	/// </param>
		public void  info(Module module, System.String message)
		{
			log(SeverityLevel.INFO, module, message, null);
		}
		
		/// <summary> Logs an informational message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Informational message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  info(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.INFO, module, message, t);
		}
		
		/// <summary> Logs a verbose message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Verbose message to log.
		///
    	/// </param>
		public void  verbose(Module module, System.String message)
		{
			log(SeverityLevel.VERBOSE, module, message, null);
		}

		/// <summary> Logs a verbose message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Verbose message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  verbose(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.VERBOSE, module, message, t);
		}
		
		/// <summary> Logs a debug message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Debugging message to log.
		///
    	/// </param>
		public void  debug(Module module, System.String message)
		{
			log(SeverityLevel.DEBUG, module, message, null);
		}
		
		/// <summary> Logs a debug message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Debugging message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  debug(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.DEBUG, module, message, t);
		}
		
		/// <summary> Logs a trace message.
		///
    	/// </summary>
		/// <param name="message">Trace message to log.
		///
    	/// </param>
		public void  trace(System.String message)
		{
			// The null module makes no difference, since every module-taking overload ignores it.
			log(SeverityLevel.TRACE, null, message, null);
		}
		
		/// <summary> Logs a trace message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Trace message to log.
		///
    	/// </param>
		public void  trace(Module module, System.String message)
		{
			log(SeverityLevel.TRACE, module, message, null);
		}
		
		/// <summary> Logs a trace message.
		///
    	/// </summary>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Trace message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  trace(Module module, System.String message, System.Exception t)
		{
			log(SeverityLevel.TRACE, module, message, t);
		}
		
		/// <summary> Logs a message with the specified SeverityLevel severity level.
		///
    	/// </summary>
		/// <param name="severity">Severity level of this message.
		/// </param>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Message to log.
		///
    	/// </param>
		public void  log(SeverityLevel severity, Module module, System.String message)
		{
			log(severity, module, message, null);
		}
		
		/// <summary> Logs a message with the specified SeverityLevel severity level.
		///
    	/// </summary>
		/// <param name="severity">Severity level of this message.
		/// </param>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  log(SeverityLevel severity, Module module, System.String message, System.Exception t)
		{
			// The module is dropped here, which is why every module-taking overload behaves like
			// its module-less form.
			log(severity, message, t);
		}
		
		/// <summary> Logs a message with the specified SeverityLevel severity level.
		///
    	/// </summary>
		/// <param name="severity">Severity level of this message.
		/// </param>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Message to log.
		///
    	/// </param>
		public void  logImmediate(SeverityLevel severity, Module module, System.String message)
		{
			// This goes through the same level check and writers as log; it does not skip or
			// bypass the filter.
			log(severity, module, message, null);
		}
		
		/// <summary> Logs a message with the specified SeverityLevel severity level.
		///
    	/// </summary>
		/// <param name="severity">Severity level of this message.
		/// </param>
		/// <param name="module">Module which is logging the message.
		/// </param>
		/// <param name="message">Message to log.
		/// </param>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		public void  logImmediate(SeverityLevel severity, Module module, System.String message, System.Exception t)
		{
			log(severity, module, message, t);
		}
		
		/// <summary> True if current severity level is equal to or
		/// less than VERBOSE.
		///
    	/// </summary>
		/// <returns><tt>true</tt> if verbose logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isVerboseEnabled()
		{
			return isLogEnabled(SeverityLevel.VERBOSE, null);
		}

		/// <summary> True if current severity level is equal to or
		/// less than DEBUG.
		///
    	/// </summary>
		/// <returns><tt>true</tt> if debug logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isDebugEnabled()
		{
			return isLogEnabled(SeverityLevel.DEBUG, null);
		}

		/// <summary> True if current severity level is equal to or
		/// less than TRACE.
		///
    	/// </summary>
		/// <returns><tt>true</tt> if trace logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isTraceEnabled()
		{
			return isLogEnabled(SeverityLevel.TRACE, null);
		}
		
		/// <summary> True if current severity level is equal to or
		/// less than ERROR.
		///
    	/// </summary>
		/// <param name="module">The Module for which we want to determine if error logging is enabled.
		/// </param>
		/// <returns><tt>true</tt> if error logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isErrorEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.ERROR, module);
		}
		
		/// <summary> True if current severity level is equal to or
		/// less than WARN.
		///
    	/// </summary>
		/// <param name="module">The Module for which we want to determine if warning logging is enabled.
		/// </param>
		/// <returns><tt>true</tt> if warning logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isWarningEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.WARN, module);
		}
		
		/// <summary> True if current severity level is equal to or
		/// less than INFO.
		///
    	/// </summary>
		/// <param name="module">The Module for which we want to determine if info logging is enabled.
		/// </param>
		/// <returns><tt>true</tt> if info logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isInfoEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.INFO, module);
		}
		
		/// <summary> True if current severity level is equal to or
		/// less than VERBOSE.
		///
    	/// </summary>
		/// <param name="module">The Module for which we want to determine if verbose logging is enabled.
		/// </param>
		/// <returns><tt>true</tt> if verbose logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isVerboseEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.VERBOSE, module);
		}
		
		/// <summary> True if current severity level is equal to or
		/// less than DEBUG.
		///
    	/// </summary>
		/// <param name="module">The Module for which we want to determine if debug logging is enabled.
		/// </param>
		/// <returns><tt>true</tt> if debug logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="setLevel(SeverityLevel, Module)">
		/// </seealso>
		public bool isDebugEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.DEBUG, module);
		}
		
		/// <summary> True if current severity level is equal to or
		/// less than TRACE.
		///
    	/// </summary>
		/// <param name="module">The Module for which we want to determine if trace logging is enabled.
		/// </param>
		/// <returns><tt>true</tt> if trace logging is enabled, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		public bool isTraceEnabled(Module module)
		{
			return isLogEnabled(SeverityLevel.TRACE, module);
		}
		
		/// <summary> True if current severity level is equal to or less than the parameter severity.
		///
    	/// </summary>
		/// <param name="severity">The SeverityLevel to check against.
		/// </param>
		/// <param name="module">The Module for which we want to determine if the indicated logging severity is enabled.
		/// </param>
		/// <returns><tt>true</tt> if logging is enabled for the indicated severity, <tt>false</tt> otherwise.
		///
    	/// </returns>
		/// <seealso cref="setLevel(SeverityLevel, Module)">
		/// </seealso>
		public bool isLogEnabled(SeverityLevel severity, Module module)
		{
			// A message is enabled when its number is at or below the channel's. For a channel at
			// INFO (3), WARN (2) passes and DEBUG (5) does not. OFF (0) still lets FATAL (0)
			// through.
			if (severity.compareTo(fSeverityLevel) <= 0)
				return true;
			return false;
		}
		
		/// <summary> Get the <tt>SeverityLevel</tt> for the given <tt>Module</tt>.
		/// The same level applies to all modules of this channel.
		///
    	/// </summary>
		/// <param name="module">The <tt>Module</tt> for which we want to determine logging status.
		/// </param>
		/// <returns> The calling instance's <tt>SeverityLevel</tt>.
		///
    	/// </returns>
		/// <seealso cref="Module">
		/// </seealso>
		public SeverityLevel getEffectiveLevel(Module module)
		{
			// The module is ignored; every module shares the channel's one level.
			return fSeverityLevel;
		}
		
		/// <summary> Get the <tt>SeverityLevel</tt> for the given <tt>Module</tt>.
		/// The same level applies to all modules of this channel.
		///
    	/// </summary>
		/// <param name="module">The <tt>Module</tt> for which we want to determine logging status.
		/// </param>
		/// <returns> The calling instance's <tt>SeverityLevel</tt>.
		///
    	/// </returns>
		/// <seealso cref="Module">
		/// </seealso>
		public SeverityLevel getLevel(Module module)
		{
			return fSeverityLevel;
		}

		/// <summary> Set the log level of this feedback channel.  All log messages with
		/// a SeverityLevel up to and including level will be logged.
		///
    	/// </summary>
		/// <param name="level">The severity level to use for feedback channel.
		///
    	/// </param>
		/// <param name="module">The <tt>Module</tt> to which the severity level applies.
		/// This is usually <tt>null</tt>.
		/// </param>
		/// <seealso cref="getLevel(Module)">
		/// </seealso>
		/// <seealso cref="SeverityLevel">
		/// </seealso>
        /// <seealso cref="Module">
		/// </seealso>
		public void  setLevel(SeverityLevel level, Module module)
		{
			// Since the level is channel-wide, setting it for one module changes it for all of
			// them.
			fSeverityLevel = level;
		}
		
		/// <summary> Actually do the logging. Presumably, we already know that it's
		/// okay to log this, because everything we've called includes a check.
		///
    	/// </summary>
		/// <param name="severity">The Severity of the message.
		/// </param>
		/// <param name="message">Text message to write to the log.
		///
    	/// </param>
		/// <param name="t">If non-<tt>null</tt>, the exception that caused the log
		/// message.
		///
    	/// </param>
		private void  doLog(SeverityLevel severity, System.String message, System.Exception t)
		{
			// Message and exception are written as separate locked blocks, so lines from other
			// threads can fall between them.
			if (message != null)
			{
				doLogMessage(severity, message);
			}
			if (t != null)
			{
				doLogException(t);
			}
		}
		
		/// <summary> Log a message to the correct log stream depending on the severity of the message.
		///
    	/// </summary>
		/// <param name="severity">Severity level of this message.
		/// </param>
		/// <param name="message">Message to log.
		///
    	/// </param>
		private void  doLogMessage(SeverityLevel severity, System.String message)
		{
			System.Object tempLock;
			lock (tempLock = getFeedbackChannelLock())
			{
				PrintWriterGlue writer;
				// Reference comparison works because levels are only the static instances; the
				// constructor is private.
				if (severity == SeverityLevel.ERROR)
				{
					writer = getErrorWriter();
				}
				else
				{
					writer = getOutputWriter();
				}
				
				// The line layout is timestamp, [LEVEL], [module], then the message. Some callers
				// may parse this order.
				writeFormattedTimestamp(writer);
				writer.Write(" ");
				writeSegment(writer, severity.ToString());
				writer.Write(" ");
				writeSegment(writer, getModuleName());
				writer.Write(" ");
				writer.WriteLine(message);
			}
		}
		
		/// <summary> Log an Exception's stack trace to the error stream.
		///
    	/// </summary>
		/// <param name="t">Exception to be logged.
		///
    	/// </param>
		private void  doLogException(System.Exception t)
		{
			System.Object tempLock;
			// The same lock is taken again inside writeFormattedTimestamp; C# monitors are
			// re-entrant, so the same thread does not deadlock.
			lock (tempLock = getFeedbackChannelLock())
			{
				PrintWriterGlue writer = getErrorWriter();
				
				writeFormattedTimestamp(writer);
				// Exceptions get four spaces of indent and no level or module segment.
				writer.Write("    ");
				SupportClass.WriteStackTrace(t, writer);
			}
		}
		
		/// <summary>  Print a message section enclosed in brackets like:
		/// "[INFO]"
		///
    	/// </summary>
		/// <param name="writer">Writer which will be source of messages.
		/// </param>
		/// <param name="segment">Message to log.
		///
    	/// </param>
		private void  writeSegment(PrintWriterGlue writer, System.String segment)
		{
			writer.Write("[");
			writer.Write(segment);
			writer.Write("]");
		}
		
		/// <summary> Prints a formatted timestamp using the current time.
		///
    	/// </summary>
		/// <param name="writer">Writer which will be source of messages.
		///
    	/// </param>
		private void  writeFormattedTimestamp(PrintWriterGlue writer)
		{
			System.DateTime now = System.DateTime.Now;
			writeFormattedTimestamp(writer, ref now);
		}
		
		/// <summary> Prints a formatted timestamp using a time value passed in the when
		/// parameter.
		///
    	/// </summary>
		/// <param name="writer">Writer which will be source of messages.
		/// </param>
		/// <param name="when">Timestamp value to format.
		///
    	/// </param>
		private void  writeFormattedTimestamp(PrintWriterGlue writer, ref System.DateTime when)
		{
            // The formatter is accessed only under the channel lock, so concurrent callers do not
            // share its state at the same time.
            lock (getFeedbackChannelLock())
			{
				if (fTimeFormat != null)
				{
					writer.Write(fTimeFormat.format(when));
				}
			}
		}
		
		/// <summary> Sets the configuration path. Has no effect for this channel.
		///
    	/// </summary>
		/// <param name="configPath">Path to configuration scheme to load.
		///
    	/// </param>
		public void  setConfigPath(System.String configPath)
		{
            //do nothing
		}
		
		/// <summary> Sets the configuration URL. Has no effect for this channel.
		///
    	/// </summary>
		/// <param name="configURL">URL to configuration scheme to load.
		///
    	/// </param>
		public void  setConfigURL(System.Uri configURL)
		{
            //do nothing
		}
		
        /// <summary> Has no effect for this channel.
		///
    	/// </summary>
		/// <seealso cref="SeverityLevel">
		/// </seealso>		
		public void  setRootVerbose()
		{
		}
	}
}
