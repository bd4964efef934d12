/*
 * Declares a leveled logging channel with enabled-checks, message and exception logging from error
 * down to trace, severity-parameterized log calls, module-scoped variants, and per-module level
 * getters and setters.
 */
namespace com.melsabex.util.feedback
{
	
	/// <summary> 
	/// <b>NOTE:</b> All methods that take a module as an argument Re-route
	/// to their generic counterparts if (module == null)
	/// </summary>
	public interface IModuleFeedbackChannel
	{
		
		/// <summary>
		/// Generic enabled-checks exist only for verbose, debug and trace; error, warning and info
		/// checks come only in module form.
		/// </summary>
		bool isVerboseEnabled();
		
		bool isDebugEnabled();

		bool isTraceEnabled();
		bool isErrorEnabled(Module module);
		
		bool isWarningEnabled(Module module);
		
		bool isInfoEnabled(Module module);
		
		bool isVerboseEnabled(Module module);
		
		bool isDebugEnabled(Module module);

		bool isTraceEnabled(Module module);
		/// <summary>
		/// Takes the severity as an argument so callers can choose the level at run time instead of
		/// calling a fixed-level check.
		/// </summary>
		bool isLogEnabled(SeverityLevel severity, Module module);
		
		
		
		void error(string message);
		
		void error(string message, System.Exception t);
		
		void warn(string message);
		
		void warn(string message, System.Exception t);
		
		void info(string message);
		
		void info(string message, System.Exception t);
		
		void verbose(string message);
		
		void verbose(string message, System.Exception t);
		
		void debug(string message);

		/// <summary>
		/// Trace has no generic exception overload; logging a trace with an exception goes through
		/// the module form.
		/// </summary>
		void trace(string message);
		
		void debug(string message, System.Exception t);
		void log(SeverityLevel severity, string message);
		void log(SeverityLevel severity, string message, System.Exception t);
		
		/// <summary>
		/// Exception-only overloads are declared for error, verbose and debug.
		/// </summary>
		void error(System.Exception t);
		
		void verbose(System.Exception t);
		
		void debug(System.Exception t);
		void error(Module module, string message);
		
		void error(Module module, string message, System.Exception t);
		
		void warn(Module module, string message);
		
		void warn(Module module, string message, System.Exception t);
		
		void info(Module module, string message);
		
		void info(Module module, string message, System.Exception t);
		
		void verbose(Module module, string message);
		
		void verbose(Module module, string message, System.Exception t);
		
		void debug(Module module, string message);
		
		void debug(Module module, string message, System.Exception t);

		void trace(Module module, string message);
		void trace(Module module, string message, System.Exception t);
		
		void log(SeverityLevel severity, Module module, string message);
		
		void log(SeverityLevel severity, Module module, string message, System.Exception t);
		
		/// <summary>
		/// logImmediate is declared only in module form, with and without an exception.
		/// </summary>
		void logImmediate(SeverityLevel severity, Module module, string message);
		
		void logImmediate(SeverityLevel severity, Module module, string message, System.Exception t);
		
		void setLevel(SeverityLevel level, Module module);
		
		SeverityLevel getLevel(Module module);
		
		SeverityLevel getEffectiveLevel(Module module);
		
		string getApplicationName();
		
		string getModuleName();
	}
}
