/*
 * Gives the name-formatter code a logger that keeps working when the agent is absent. SPLogger
 * exposes one shared module, a lookup of the current agent and its module feedback channel, and a
 * single ProtectedLogger instance through Logger. Every ProtectedLogger member asks the agent for
 * the channel again, under a lock on the ProtectedLogger instance, and then forwards the call.
 * When no channel comes back, writes are dropped, level checks answer false and getters answer
 * null. Nothing is cached, so logging starts reaching the agent as soon as a lookup succeeds.
 */
using System;
using System.ComponentModel.Design;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using System.Threading;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger
{
    public class SPLogger
    {
        /// <summary>
        /// Module passed with every name-formatter log call. It is built once, during type
        /// initialization, from the kNameFormatterModule constant.
        /// </summary>
        private static Module kModule = new Module(Kconstants_Feilds.kNameFormatterModule);

        /// <summary>
        /// The one wrapper instance handed out by Logger. It holds no channel of its own, only the
        /// lookup logic.
        /// </summary>
        private static ProtectedLogger sLogger = new ProtectedLogger();

        /// <summary>
        /// Implements the feedback channel interface by delegating to the agent's channel. Each
        /// member re-reads FeedbackChannel, so one call may see a different channel, or none,
        /// compared with the call before it. The null check after each read turns an unavailable
        /// agent into a silent no-op instead of a NullReferenceException.
        /// </summary>
        private class ProtectedLogger : IModuleFeedbackChannel
        {
            /// <summary>
            /// Resolves the agent's channel for a single call. It gives null when the lookup throws
            /// AgentNotAvailableException; any other exception from the lookup passes through to
            /// whoever called the logging method.
            /// </summary>
            private IModuleFeedbackChannel FeedbackChannel
            {
                get
                {
                    // The lock on this instance covers only the lookup. It is released before the
                    // caller uses the channel, so the forwarded logging calls themselves run
                    // outside it.
                    Monitor.Enter(this);
                    try
                    {
                        IModuleFeedbackChannel feedbackChannel = null;
                        try
                        {
                            // Goes through SPLogger.AgentLogger each time rather than keeping a
                            // reference, so a channel obtained by one call is not reused by the
                            // next.
                            feedbackChannel = SPLogger.AgentLogger;
                        }
                        catch (AgentNotAvailableException)
                        {

                        }
                        // A null here reaches every caller below, and each of them checks for it
                        // before touching the channel.
                        return feedbackChannel;
                    }
                    finally
                    {
                        // Exit sits in finally to pair with the Enter above, so an exception
                        // escaping the lookup still releases the lock.
                        Monitor.Exit(this);
                    }
                }
            }

            public void setApplicationName(SeverityLevel level, Module module)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.setLevel(level, module);
                }
            }

            /// <summary>
            /// Gives the same result as getApplicationName: the channel's application name, or null
            /// when there is no channel.
            /// </summary>
            public virtual String ApplicationName
            {
                get
                {
                    String result = null;
                    // The channel is read once into a local because each read of FeedbackChannel
                    // takes the lock and looks the agent up again. Using the property twice could
                    // pass the null check and then call a different or null channel.
                    IModuleFeedbackChannel channel = FeedbackChannel;
                    if (null != channel)
                    {
                        result = channel.getApplicationName();
                    }
                    return result;
                }
            }

            /// <summary>
            /// Changes the level the channel keeps for the given module. With no channel the
            /// request is lost; it is not stored for a later channel.
            /// </summary>
            public void setLevel(SeverityLevel level, Module module)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.setLevel(level, module);
                }
            }

            /// <summary>
            /// Returns the channel's level for the module, or null when there is no channel, so
            /// callers must cope with a null SeverityLevel.
            /// </summary>
            public SeverityLevel getLevel(Module module)
            {
                SeverityLevel result = null;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.getLevel(module);
                }
                return result;
            }

            /// <summary>
            /// Works like getLevel but asks the channel for its effective level; it also gives null
            /// when there is no channel.
            /// </summary>
            public SeverityLevel getEffectiveLevel(Module module)
            {
                SeverityLevel result = null;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.getEffectiveLevel(module);
                }
                return result;
            }

            public virtual String getApplicationName()
            {
                String result = null;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.getApplicationName();
                }
                return result;
            }

            /// <summary>
            /// Property form of getModuleName. Both ask the channel for its module name and give
            /// null without one.
            /// </summary>
            public virtual String ModuleName
            {
                get
                {
                    String result = null;
                    IModuleFeedbackChannel channel = FeedbackChannel;
                    if (null != channel)
                    {
                        result = channel.getModuleName();
                    }
                    return result;
                }
            }

            public String getModuleName()
            {
                String result = null;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.getModuleName();
                }
                return result;
            }

            /// <summary>
            /// Level checks default to false. Code that guards a message with one of them therefore
            /// skips building the text while the agent is unavailable.
            /// </summary>
            public virtual bool isVerboseEnabled()
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isVerboseEnabled();
                }
                return result;
            }

            /// <summary>
            /// ANameFormatter and FormatterFactory call this parameterless check before building
            /// their debug text.
            /// </summary>
            public virtual bool isDebugEnabled()
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isDebugEnabled();
                }
                return result;
            }

            public virtual bool isTraceEnabled()
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isDebugEnabled();
                }
                return result;
            }

            /// <summary>
            /// In the per-module checks, the module argument goes to the channel unchanged, and the
            /// answer is false without a channel.
            /// </summary>
            public virtual bool isErrorEnabled(Module module)
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isErrorEnabled(module);
                }
                return result;
            }

            public virtual bool isWarningEnabled(Module module)
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isWarningEnabled(module);
                }
                return result;
            }

            public virtual bool isInfoEnabled(Module module)
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isInfoEnabled(module);
                }
                return result;
            }

            public virtual bool isVerboseEnabled(Module module)
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isVerboseEnabled(module);
                }
                return result;
            }

            public virtual bool isDebugEnabled(Module module)
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isDebugEnabled(module);
                }
                return result;
            }

            public virtual bool isTraceEnabled(Module module)
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isTraceEnabled(module);
                }
                return result;
            }

            /// <summary>
            /// Asks the channel whether the given severity is enabled for the module, and answers
            /// false without a channel.
            /// </summary>
            public virtual bool isLogEnabled(SeverityLevel severityLevel, Module module)
            {
                bool result = false;
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    result = channel.isLogEnabled(severityLevel, module);
                }
                return result;
            }

            /// <summary>
            /// Writes go to the channel only when one is found. Otherwise the message and any
            /// exception are dropped, and no error is raised.
            /// </summary>
            public virtual void error(String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.error(string_Renamed);
                }
            }

            /// <summary>
            /// Passes the exception along with the message so the channel receives both. Nothing is
            /// thrown when the channel is missing.
            /// </summary>
            public virtual void error(String string_Renamed, Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.error(string_Renamed, throwable);
                }
            }

            public virtual void warn(String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.warn(string_Renamed);
                }
            }

            public virtual void warn(String string_Renamed, Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.warn(string_Renamed, throwable);
                }
            }

            /// <summary>
            /// Info-level write without a module; the text reaches the channel unchanged.
            /// </summary>
            public virtual void info(String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.info(string_Renamed);
                }
            }

            public virtual void info(String string_Renamed, Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.info(string_Renamed, throwable);
                }
            }

            public virtual void verbose(String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.verbose(string_Renamed);
                }
            }

            public virtual void verbose(String string_Renamed, Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.verbose(string_Renamed, throwable);
                }
            }

            public virtual void debug(String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.debug(string_Renamed);
                }
            }

            public virtual void debug(String string_Renamed, Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.debug(string_Renamed, throwable);
                }
            }

            /// <summary>
            /// Severity-driven write without a module argument; the level and text reach the
            /// channel unchanged.
            /// </summary>
            public virtual void log(SeverityLevel severityLevel, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.log(severityLevel, string_Renamed);
                }
            }

            public virtual void log(SeverityLevel severityLevel, String string_Renamed, Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.log(severityLevel, string_Renamed, throwable);
                }
            }

            /// <summary>
            /// The exception-only overloads hand the exception itself to the channel and add no
            /// message text here.
            /// </summary>
            public virtual void error(Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.error(throwable);
                }
            }

            public virtual void verbose(Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.verbose(throwable);
                }
            }

            public virtual void debug(Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.debug(throwable);
                }
            }

            /// <summary>
            /// From here on, the overloads pass the module through. ANameFormatter and
            /// FormatterFactory use them to tag their messages with SPLogger.Module.
            /// </summary>
            public virtual void error(Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.error(module, string_Renamed);
                }
            }

            /// <summary>
            /// This is the overload the formatters use in their catch blocks, passing both the
            /// message and the caught exception.
            /// </summary>
            public virtual void error(Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.error(module, string_Renamed, throwable);
                }
            }

            public virtual void warn(Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.warn(module, string_Renamed);
                }
            }

            public virtual void warn(Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.warn(module, string_Renamed, throwable);
                }
            }

            /// <summary>
            /// Module-aware info write; it does nothing when the lookup finds no channel.
            /// </summary>
            public virtual void info(Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.info(module, string_Renamed);
                }
            }

            public virtual void info(Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.info(module, string_Renamed, throwable);
                }
            }

            public virtual void verbose(Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.verbose(module, string_Renamed);
                }
            }

            public virtual void verbose(Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.verbose(module, string_Renamed, throwable);
                }
            }

            /// <summary>
            /// Module-aware debug write. Callers here check isDebugEnabled first, so the message
            /// text is only built when debug is on.
            /// </summary>
            public virtual void debug(Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.debug(module, string_Renamed);
                }
            }

            public virtual void debug(Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.debug(module, string_Renamed, throwable);
                }
            }

            /// <summary>
            /// Module form of trace, forwarded to the channel's trace for that module.
            /// </summary>
            public virtual void trace(Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.trace(module, string_Renamed);
                }
            }

            public virtual void trace(Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.trace(module, string_Renamed, throwable);
                }
            }

            /// <summary>
            /// Lets the caller choose the severity at run time while keeping the module
            /// attribution.
            /// </summary>
            public virtual void log(SeverityLevel severityLevel, Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.log(severityLevel, module, string_Renamed);
                }
            }

            public virtual void log(SeverityLevel severityLevel, Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.log(severityLevel, module, string_Renamed, throwable);
                }
            }

            /// <summary>
            /// Forwards to the channel's logImmediate rather than log; the wrapper adds no queuing
            /// or ordering of its own.
            /// </summary>
            public virtual void logImmediate(SeverityLevel severityLevel, Module module, String string_Renamed)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.logImmediate(severityLevel, module, string_Renamed);
                }
            }

            public virtual void logImmediate(SeverityLevel severityLevel, Module module, String string_Renamed, System.Exception throwable)
            {
                IModuleFeedbackChannel channel = FeedbackChannel;
                if (null != channel)
                {
                    channel.logImmediate(severityLevel, module, string_Renamed, throwable);
                }
            }

            public virtual void trace(String arg0)
            {
            }
        }

        /// <summary>
        /// The shared module for this extension's messages. Pass it to the module overloads so
        /// entries carry the name-formatter module.
        /// </summary>
        public static Module Module
        {
            get
            {
                return kModule;
            }
        }

        /// <summary>
        /// Fetches the agent from AgentShim on every read; nothing is kept here.
        /// </summary>
        public static IAgent Agent
        {
            get
            {
                return AgentShim.getAgent();
            }
        }

        /// <summary>
        /// Asks the current agent for its module feedback channel. Unlike Logger, this property has
        /// no protection: any exception raised while getting the agent or its channel reaches the
        /// caller. ProtectedLogger catches AgentNotAvailableException around this read for that
        /// reason.
        /// </summary>
        public static IModuleFeedbackChannel AgentLogger
        {
            get
            {
                return Agent.IAgent_getModuleFeedback();
            }
        }

        /// <summary>
        /// Entry point for logging: the ProtectedLogger instance, typed as the channel interface,
        /// which tolerates a missing agent.
        /// </summary>
        public static IModuleFeedbackChannel Logger
        {
            get
            {
                return sLogger;
            }
        }

    }
}
