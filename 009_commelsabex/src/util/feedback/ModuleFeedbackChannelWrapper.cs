/*
 * Adapts an IModuleFeedbackChannel so callers can log without naming a module. Overloads that lack
 * a Module argument insert the module fixed at construction, while overloads that take one forward
 * it untouched. The wrapped channel and that module are set once in the constructor and never
 * change, so every call goes to the same channel. Level queries and setters pass straight through,
 * and getModuleName answers from the stored module instead of asking the wrapped channel.
 */
using System;

namespace com.melsabex.util.feedback
{
    /// <summary>
    /// A module feedback channel which delegates to other feedback implementation. It wraps a given module feedback channel and deduces the module given in its
    /// constructor as the real feedback implementation (set in the constructor) module. It is usefull in cases where we would like to use a module feedback channel
    /// but only one module will log the info.
    /// </summary>
    public class ModuleFeedbackChannelWrapper : IModuleFeedbackChannel
    {

        /// <summary>
        /// Target of every call; each method here forwards to it and adds no buffering or filtering
        /// of its own.
        /// </summary>
        private IModuleFeedbackChannel fWrappedFeedbackChannel;
        /// <summary>
        /// Module put into every overload that has no Module parameter, and the source of
        /// getModuleName.
        /// </summary>
        private Module fModule;

        /// <summary>
        /// Both arguments go through the project's assertion helper before being stored, because
        /// every forwarding method dereferences one or both of them.
        /// </summary>
        public ModuleFeedbackChannelWrapper(IModuleFeedbackChannel feedback, Module module)
        {
            com.melsabex.wilyassert.Assertion.melsabexAssert(feedback != null);
            com.melsabex.wilyassert.Assertion.melsabexAssert(module != null);

            fWrappedFeedbackChannel = feedback;
            fModule = module;
        }

        /// <summary>
        /// Message-only overloads like this one call the Module-taking overload of the wrapped
        /// channel with fModule filled in, e.g. debug(x) becomes debug(fModule, x).
        /// </summary>
        public virtual void debug(string message)
        {
            fWrappedFeedbackChannel.debug(fModule, message);
        }

        public virtual void debug(string message, System.Exception t)
        {
            fWrappedFeedbackChannel.debug(fModule, message, t);
        }

        /// <summary>
        /// The exception's Message becomes the log text, so t must not be null; a null here throws
        /// NullReferenceException before anything is logged.
        /// </summary>
        public virtual void debug(System.Exception t)
        {
            fWrappedFeedbackChannel.debug(fModule, t.Message, t);
        }

        /// <summary>
        /// Overloads that already take a Module forward it as given, so a caller can still log for
        /// another module through this wrapper.
        /// </summary>
        public virtual void debug(Module module, string message)
        {
            fWrappedFeedbackChannel.debug(module, message);
        }

        public virtual void debug(Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.debug(module, message, t);
        }

        public virtual void error(string message)
        {
            fWrappedFeedbackChannel.error(fModule, message);
        }

        public virtual void error(string message, System.Exception t)
        {
            fWrappedFeedbackChannel.error(fModule, message, t);
        }

        /// <summary>
        /// Same pattern as debug(Exception): the logged text is t.Message, with t attached.
        /// </summary>
        public virtual void error(System.Exception t)
        {
            fWrappedFeedbackChannel.error(fModule, t.Message, t);
        }

        public virtual void error(Module module, string message)
        {
            fWrappedFeedbackChannel.error(module, message);
        }

        public virtual void error(Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.error(module, message, t);
        }

        /// <summary>
        /// The application name comes from the wrapped channel, unlike getModuleName below.
        /// </summary>
        public virtual string getApplicationName()
        {
            return fWrappedFeedbackChannel.getApplicationName();
        }

        /// <summary>
        /// Level queries take an explicit Module and are never redirected to fModule.
        /// </summary>
        public virtual SeverityLevel getEffectiveLevel(Module module)
        {
            return fWrappedFeedbackChannel.getEffectiveLevel(module);
        }

        public virtual SeverityLevel getLevel(Module module)
        {
            return fWrappedFeedbackChannel.getLevel(module);
        }

        /// <summary>
        /// Answers from the stored module rather than delegating, so the name reported matches the
        /// module that message-only calls are logged under.
        /// </summary>
        public virtual string getModuleName()
        {
            return fModule.getName();
        }

        public virtual void info(string message)
        {
            fWrappedFeedbackChannel.info(fModule, message);
        }

        public virtual void info(string message, System.Exception t)
        {
            fWrappedFeedbackChannel.info(fModule, message, t);
        }

        public virtual void info(Module module, string message)
        {
            fWrappedFeedbackChannel.info(module, message);
        }

        public virtual void info(Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.info(module, message, t);
        }

        /// <summary>
        /// The no-argument enabled checks ask about fModule, and the overloads with a Module ask
        /// about the given one; isErrorEnabled, isInfoEnabled and isWarningEnabled are defined here
        /// only in the Module form.
        /// </summary>
        public virtual bool isDebugEnabled()
        {
            return fWrappedFeedbackChannel.isDebugEnabled(fModule);
        }

        public virtual bool isDebugEnabled(Module module)
        {
            return fWrappedFeedbackChannel.isDebugEnabled(module);
        }

        public virtual bool isErrorEnabled(Module module)
        {
            return fWrappedFeedbackChannel.isErrorEnabled(module);
        }

        public virtual bool isInfoEnabled(Module module)
        {
            return fWrappedFeedbackChannel.isInfoEnabled(module);
        }

        public virtual bool isLogEnabled(SeverityLevel severity, Module module)
        {
            return fWrappedFeedbackChannel.isLogEnabled(severity, module);
        }

        public virtual bool isTraceEnabled()
        {
            return fWrappedFeedbackChannel.isTraceEnabled(fModule);
        }

        public virtual bool isTraceEnabled(Module module)
        {
            return fWrappedFeedbackChannel.isTraceEnabled(module);
        }

        public virtual bool isVerboseEnabled()
        {
            return fWrappedFeedbackChannel.isVerboseEnabled(fModule);
        }

        public virtual bool isVerboseEnabled(Module module)
        {
            return fWrappedFeedbackChannel.isVerboseEnabled(module);
        }

        public virtual bool isWarningEnabled(Module module)
        {
            return fWrappedFeedbackChannel.isWarningEnabled(module);
        }

        /// <summary>
        /// Severity-driven logging follows the same split: without a Module, the stored module is
        /// inserted before the message.
        /// </summary>
        public virtual void log(SeverityLevel severity, string message)
        {
            fWrappedFeedbackChannel.log(severity, fModule, message);
        }

        public virtual void log(SeverityLevel severity, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.log(severity, fModule, message, t);
        }

        public virtual void log(SeverityLevel severity, Module module, string message)
        {
            fWrappedFeedbackChannel.log(severity, module, message);
        }

        public virtual void log(SeverityLevel severity, Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.log(severity, module, message, t);
        }

        /// <summary>
        /// logImmediate is offered only with an explicit Module and passes straight through;
        /// whatever makes it immediate is up to the wrapped channel.
        /// </summary>
        public virtual void logImmediate(SeverityLevel severity, Module module, string message)
        {
            fWrappedFeedbackChannel.logImmediate(severity, module, message);
        }

        public virtual void logImmediate(SeverityLevel severity, Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.logImmediate(severity, module, message, t);
        }

        /// <summary>
        /// Level changes are forwarded rather than stored here; this wrapper keeps no level of its
        /// own.
        /// </summary>
        public virtual void setLevel(SeverityLevel level, Module module)
        {
            fWrappedFeedbackChannel.setLevel(level, module);
        }

        /// <summary>
        /// trace(string) targets fModule; the two Module overloads below forward the caller's
        /// module.
        /// </summary>
        public virtual void trace(string message)
        {
            fWrappedFeedbackChannel.trace(fModule, message);
        }

        public virtual void trace(Module module, string message)
        {
            fWrappedFeedbackChannel.trace(module, message);
        }

        public virtual void trace(Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.trace(module, message, t);
        }

        public virtual void verbose(string message)
        {
            fWrappedFeedbackChannel.verbose(fModule, message);
        }

        public virtual void verbose(string message, System.Exception t)
        {
            fWrappedFeedbackChannel.verbose(fModule, message, t);
        }

        /// <summary>
        /// As with debug and error, the exception's Message becomes the logged text, so a null t
        /// throws.
        /// </summary>
        public virtual void verbose(System.Exception t)
        {
            fWrappedFeedbackChannel.verbose(fModule, t.Message, t);
        }

        public virtual void verbose(Module module, string message)
        {
            fWrappedFeedbackChannel.verbose(module, message);
        }

        public virtual void verbose(Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.verbose(module, message, t);
        }

        /// <summary>
        /// warn follows the same message-only versus Module split as the other level methods; no
        /// Exception-only warn overload is defined.
        /// </summary>
        public virtual void warn(string message)
        {
            fWrappedFeedbackChannel.warn(fModule, message);
        }

        public virtual void warn(string message, System.Exception t)
        {
            fWrappedFeedbackChannel.warn(fModule, message, t);
        }

        public virtual void warn(Module module, string message)
        {
            fWrappedFeedbackChannel.warn(module, message);
        }

        public virtual void warn(Module module, string message, System.Exception t)
        {
            fWrappedFeedbackChannel.warn(module, message, t);
        }
    }
}
