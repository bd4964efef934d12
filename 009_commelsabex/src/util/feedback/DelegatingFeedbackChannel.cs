/*
 * Forwards every logging, level and configuration query to a wrapped IModuleFeedbackChannel.
 * Overloads without a Module argument fill in the module given at construction, so callers can log
 * without naming it. Overloads that take a Module pass theirs through unchanged. Nothing is stored
 * or filtered here, so results and side effects are whatever the delegate does, and every method
 * is virtual so subclasses can intercept single calls.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.heartbeat;

namespace com.melsabex.util.feedback
{
	/// <summary> This feedback channel is necessary because in the PAL it's difficult to
	/// get a common hooking point for logging. Many of the implementations
	/// that we wish to hook to just don't have common superclasses or base
	/// interfaces. i.e. log4j, apache commons logging, melsabex.util.feedback.
	/// These all share similar methods for logging, but do not share the
	/// same interface. In most cases we would only need to jump in as the
	/// logging package is initializing and override the levels, but in general
	/// it could be quite useful to mediate a log...
	/// 
	/// <i>Note. I did not hot the getModuleName call up into a utility superclass
	/// for simplicities sake.</i>
	/// 
	/// </summary>
	public class DelegatingFeedbackChannel:IModuleFeedbackChannel
	{
		/// <summary>
		/// Receives every call. It is internal, and CachingDelegatingFeedbackChannel reads it
		/// directly to cast it to wider interfaces.
		/// </summary>
		internal IModuleFeedbackChannel fDelegate;
		/// <summary>
		/// Default module for the overloads that take none; also the only source of getModuleName.
		/// </summary>
		internal Module fModule;
		
		
		/// <summary>
		/// Stores both arguments as given; no call reaches the delegate until a logging or query
		/// method is used.
		/// </summary>
		public DelegatingFeedbackChannel(IModuleFeedbackChannel delegate_Renamed, Module module)
		{
			fDelegate = delegate_Renamed;
			fModule = module;
		}
		
		public virtual void debug(System.String message)
		{
			fDelegate.debug(fModule, message);
		}
		
		public virtual void debug(System.String message, System.Exception t)
		{
			fDelegate.debug(fModule, message, t);
		}
		
		/// <summary>
		/// Exception-only overloads log under the default module with a null message, leaving the
		/// delegate to render the exception alone.
		/// </summary>
		public virtual void debug(System.Exception t)
		{
			fDelegate.debug(fModule, null, t);
		}
		
		
		public virtual void debug(Module module, System.String message)
		{
			fDelegate.debug(module, message);
		}
		
		public virtual void debug(Module module, System.String message, System.Exception t)
		{
			fDelegate.debug(module, message, t);
		}
		
		public virtual void error(System.String message)
		{
			fDelegate.error(fModule, message);
		}
		
		public virtual void error(System.String message, System.Exception t)
		{
			fDelegate.error(fModule, message, t);
		}
		
		public virtual void error(System.Exception t)
		{
			fDelegate.error(fModule, null, t);
		}
		
		public virtual void error(Module module, System.String message)
		{
			fDelegate.error(module, message);
		}
		
		public virtual void error(Module module, System.String message, System.Exception t)
		{
			fDelegate.error(module, message, t);
		}
		
		/// <summary>
		/// Application-wide values such as the name come from the delegate, not from this channel's
		/// module.
		/// </summary>
		public virtual System.String getApplicationName()
		{
			return fDelegate.getApplicationName();
		}
		
		/// <summary>
		/// Level queries take an explicit module, so they can describe modules other than fModule.
		/// </summary>
		public virtual SeverityLevel getEffectiveLevel(Module module)
		{
			return fDelegate.getEffectiveLevel(module);
		}
		
		public virtual SeverityLevel getLevel(Module module)
		{
			return fDelegate.getLevel(module);
		}
		
		/// <summary>
		/// Read from the stored module rather than the delegate, so it reflects fModule's current
		/// name, including any later setName.
		/// </summary>
		public virtual System.String getModuleName()
		{
			return fModule.getName();
		}
		
		public virtual void info(System.String message)
		{
			fDelegate.info(fModule, message);
		}
		
		public virtual void info(System.String message, System.Exception t)
		{
			fDelegate.info(fModule, message, t);
		}
		
		public virtual void info(Module module, System.String message)
		{
			fDelegate.info(module, message);
		}
		
		public virtual void info(Module module, System.String message, System.Exception t)
		{
			fDelegate.info(module, message, t);
		}
		
		/// <summary>
		/// The no-argument checks use fModule. Only debug, trace and verbose have this form here;
		/// error, info and warning checks need a module.
		/// </summary>
		public virtual bool isDebugEnabled()
		{
			return fDelegate.isDebugEnabled(fModule);
		}
		
		public virtual bool isDebugEnabled(Module module)
		{
			return fDelegate.isDebugEnabled(module);
		}
		
		public virtual bool isErrorEnabled(Module module)
		{
			return fDelegate.isErrorEnabled(module);
		}
		
		public virtual bool isInfoEnabled(Module module)
		{
			return fDelegate.isInfoEnabled(module);
		}
		
		public virtual bool isLogEnabled(SeverityLevel severity, Module module)
		{
			return fDelegate.isLogEnabled(severity, module);
		}
		
		public virtual bool isTraceEnabled()
		{
			return fDelegate.isTraceEnabled(fModule);
		}

		public virtual bool isTraceEnabled(Module module)
		{
			return fDelegate.isTraceEnabled(module);
		}
		
		public virtual bool isVerboseEnabled()
		{
			return fDelegate.isVerboseEnabled(fModule);
		}
		
		public virtual bool isVerboseEnabled(Module module)
		{
			return fDelegate.isVerboseEnabled(module);
		}
		
		public virtual bool isWarningEnabled(Module module)
		{
			return fDelegate.isWarningEnabled(module);
		}
		
		/// <summary>
		/// Severity-driven logging: the two-argument forms insert fModule between severity and
		/// message to match the delegate's signature.
		/// </summary>
		public virtual void log(SeverityLevel severity, System.String message)
		{
			fDelegate.log(severity, fModule, message);
		}
		
		public virtual void log(SeverityLevel severity, System.String message, System.Exception t)
		{
			fDelegate.log(severity, fModule, message, t);
		}
		
		public virtual void log(SeverityLevel severity, Module module, System.String message)
		{
			fDelegate.log(severity, module, message);
		}
		
		public virtual void log(SeverityLevel severity, Module module, System.String message, System.Exception t)
		{
			fDelegate.log(severity, module, message, t);
		}
		
		/// <summary>
		/// logImmediate has no default-module form, so callers must name the module.
		/// </summary>
		public virtual void logImmediate(SeverityLevel severity, Module module, System.String message)
		{
			fDelegate.logImmediate(severity, module, message);
		}
		
		public virtual void logImmediate(SeverityLevel severity, Module module, System.String message, System.Exception t)
		{
			fDelegate.logImmediate(severity, module, message, t);
		}
		
		
		/// <summary>
		/// Changes the level inside the delegate, so other channels sharing that delegate see the
		/// change. FeedbackLevelFlag instances keep their cached answer until
		/// LogConfigurationChanged is called.
		/// </summary>
		public virtual void setLevel(SeverityLevel level, Module module)
		{
			fDelegate.setLevel(level, module);
		}
		
		/// <summary>
		/// Trace has no exception-only form and no message-plus-exception form without a module.
		/// </summary>
		public virtual void trace(System.String message)
		{
			fDelegate.trace(fModule, message);
		}

		public virtual void trace(Module module, System.String message)
		{
			fDelegate.trace(module, message);
		}
		
		public virtual void trace(Module module, System.String message, System.Exception t)
		{
			fDelegate.trace(module, message, t);
		}
		
		public virtual void verbose(System.String message)
		{
			fDelegate.verbose(fModule, message);
		}
		
		public virtual void verbose(System.String message, System.Exception t)
		{
			fDelegate.verbose(fModule, message, t);
		}
		
		public virtual void verbose(System.Exception t)
		{
			fDelegate.verbose(fModule, null, t);
		}
		
		public virtual void verbose(Module module, System.String message)
		{
			fDelegate.verbose(module, message);
		}
		
		public virtual void verbose(Module module, System.String message, System.Exception t)
		{
			fDelegate.verbose(module, message, t);
		}
		
		
		/// <summary>
		/// Warnings have no exception-only overload, unlike debug, error and verbose.
		/// </summary>
		public virtual void warn(System.String message)
		{
			fDelegate.warn(fModule, message);
		}
		
		public virtual void warn(System.String message, System.Exception t)
		{
			fDelegate.warn(fModule, message, t);
		}
		

		public virtual void warn(Module module, System.String message)
		{
			fDelegate.warn(module, message);
		}
		

		/// <summary>
		/// The module argument overrides fModule for this call only.
		/// </summary>
		public virtual void warn(Module module, System.String message, System.Exception t)
		{
			fDelegate.warn(module, message, t);
		}
	}
}
