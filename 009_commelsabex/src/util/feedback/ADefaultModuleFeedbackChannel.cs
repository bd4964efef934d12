/*
 * Wraps a backend logger obtained from NativeFeedbackBackend and gives it a family of level-named
 * log and level-query methods. Construction records an application name and an optional module
 * name, folds them into a space-free category string, and fetches that category's logger into
 * fLogger along with a default Module in fModule. Every public log method ends in log, which calls
 * the overridable logbottleneck; that method checks isLogEnabled and then calls doLog under the
 * channel lock, while logImmediate goes to doLog directly. Each Module resolves to a logger
 * through getActualLogger, which caches the result on the Module itself.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback.backend;
using com.melsabex.wilyassert;

namespace com.melsabex.util.feedback
{
    public abstract class ADefaultModuleFeedbackChannel : IModuleFeedbackChannel
    {
        private class Lock
        {
        }

        private string fApplicationName;
        private Module fModule;
        /// <summary>
        /// Memoized result of getCategory; it is set on the first call and never recomputed.
        /// </summary>
        private string fCategory;
        private string fDynamicModule;
        private object fLogger;

        /// <summary>
        /// Shared with subclasses through getFeedbackChannelLock. Field initializers run before
        /// constructor bodies, so this object already exists when setApplicationName asserts on it.
        /// </summary>
        private Lock fLock = new Lock();

        /// <summary>
        /// Runs once, before the first instance is built or a static member is used, and sets the
        /// process-wide property below to true.
        /// </summary>
        static ADefaultModuleFeedbackChannel()
        {
            SystemGlue.setProperty(
                    "com.melsabex.log4j.defaultInitOverride", BooleanGlue.kTrue.ToString());
        }

        private class LocalStringUtils
        {
            /// <summary>
            /// Returns true for null and for strings made only of whitespace, checking the
            /// characters one by one.
            /// </summary>
            public static bool isEmpty(System.String string_Renamed)
            {
                if (string_Renamed == null)
                    return true;

                int i = string_Renamed.Length;

                for (int j = 0; j < i; j++) if (!System.Char.IsWhiteSpace(string_Renamed[j])) return false;

                return true;
            }

            public static System.String replace(System.String original, System.String source, System.String dest)
            {
                StringBuilder sb;

                sb = new StringBuilder(original.Length + dest.Length);

                // An empty source would match at every position and never advance srcPos, so the
                // original is returned unchanged.
                if (source.Length == 0)
                    return original;

                int srcPos = 0;

                int index;

                // Copies the text between matches and appends dest for each match; for example
                // replace("My App X", " ", "") copies "My", then "App", then the tail "X", and
                // yields "MyAppX".
                while ((index = original.IndexOf(source, srcPos)) >= 0)
                {
                    sb.Append(original.Substring(srcPos, (index) - (srcPos)));
                    sb.Append(dest);
                    // Searching resumes after the match and only in original, so inserted dest
                    // text is never rescanned.
                    srcPos = index + source.Length;
                }

                sb.Append(original.Substring(srcPos));

                return sb.ToString();
            }
        }


        /// <summary> Ugh.  Used only by subclasses.  Don't use elsewhere.</summary>
        ///
        protected internal ADefaultModuleFeedbackChannel(string applicationName)
        {
            // The names must be set before calculateLogger runs, because it derives the category
            // and the logger from them.
            initializeChannel(applicationName, null);
            calculateLogger();
        }

        protected internal ADefaultModuleFeedbackChannel(string applicationName, string moduleName)
        {
            initializeChannel(applicationName, moduleName);
            calculateLogger();
        }

        protected internal ADefaultModuleFeedbackChannel(IModuleFeedbackChannel original, string moduleName)
        {
            // Reuses only the application name of the given channel; the category, logger and
            // default module are computed afresh for the new module name.
            initializeChannel(original.getApplicationName(), moduleName);
            calculateLogger();
        }

        private void initializeChannel(string applicationName, string moduleName)
        {
            setApplicationName(applicationName);
            setModuleName(moduleName);
        }

        public virtual void setApplicationName(string applicationName)
        {
            Assertion.melsabexAssert(fLock != null);
            // Changing the name after construction does not alter the already memoized category or
            // fLogger.
            fApplicationName = applicationName;
        }

        private void setModuleName(string moduleName)
        {
            // Stored as the dynamic module and returned by getModuleName. When non-null, it makes
            // getActualLogger use fLogger for every Module.
            fDynamicModule = moduleName;
        }


        /// <summary> Returns the effective logging level in channel.  If channel has
        /// no specific level, the level of the parent of channel is returned,
        /// recursively, until it finds a level.
        /// 
        /// If the resulting level (that is to say, the "effective" level) is
        /// greater than SeverityLevel.ERROR, then all error messages
        /// will be logged and if the resulting level is greater than
        /// SeverityLevel.TRACE then only trace messages will be logged.
        /// 
        /// For example, setting the threshold to INFO results in
        /// the output of messages with higher severity i.e., error,
        /// warn, and info.  But, it will filter out debug and verbose
        /// messages.
        /// 
        /// A higher severity implies a lower verbosity.
        /// </summary>
        /// <seealso cref="#setLevel">
        /// </seealso>
        public virtual SeverityLevel getEffectiveLevel(Module module)
        {
            // Resolution goes through getActualLogger, so an uncached module is bound to a logger
            // here as a side effect.
            object logger = getActualLogger(module);
            return NativeFeedbackBackend.getNativeFeedbackBackend().getEffectiveLevel(logger);
        }

        /// <summary> Returns the assigned Severity, if any, for this Category.</summary>
        /// <returns>Severity - the assigned Severity, can be null.
        /// </returns>
        public virtual SeverityLevel getLevel(Module module)
        {
            object logger = getActualLogger(module);
            return NativeFeedbackBackend.getNativeFeedbackBackend().getLevel(logger);
        }

        
        /// <summary> Set the level of this Category.
        /// 
        /// This method has the side effect of eliminating any
        /// previously-set log-filter value, in favor of the value given in
        /// the argument.
        /// 
        /// If you want to directly control the threshold at which
        /// messages are printed, use setLevel.
        /// 
        /// If you want to obey any configured filters, use logVerbose in
        /// preference to logImmediate(SeverityLevel.Verbose).
        /// </summary>
        /// <param name="level">The new threshold for printing messages sent to this
        /// 			category.
        /// </param>
        /// <seealso cref="#getLevel">
        /// </seealso>
        public virtual void  setLevel(SeverityLevel level, Module module)
        {
            // Acts on the module's resolved logger. For a channel with a module name this is
            // fLogger itself, so the whole channel changes level.
            object logger = getActualLogger(module);
            NativeFeedbackBackend.getNativeFeedbackBackend().setLevel(logger, level);
        }

        /// <summary>
        /// Subclasses take this same object, so their own state and the base logging path share one
        /// lock.
        /// </summary>
        protected internal object getFeedbackChannelLock()
        {
            return fLock;
        }

        private void  calculateLogger()
        {
            System.String name = getCategory();
            // Expects to run once per instance, from a constructor.
            Assertion.melsabexAssert(fLogger == null);

            // Example: application "My App" with module "Web" gives the category "MyApp.Web", an
            // fModule named "Web" and fLogger for "MyApp.Web". With no module, fModule is named
            // after the category.
            if (name != null)
            {
                if (fDynamicModule != null)
                {
                    fModule = new Module(fDynamicModule);
                }
                else
                {
                    fModule = new Module(name);
                }

                fLogger = NativeFeedbackBackend.getNativeFeedbackBackend().getLoggerByName(name);
            }
            else
            {
                // Reached only when both names are null, and fModule is then left unset.
                fLogger = NativeFeedbackBackend.getNativeFeedbackBackend().getLoggerByName("default");
            }
        }

        private string getCategory()
        {
            if (fCategory == null)
            {
                // Reads the values through getApplicationName and getModuleName, so the inputs are
                // whatever initializeChannel stored.
                System.String applicationName = getApplicationName();
                System.String moduleName = getModuleName();

                // There are four cases. Equal names give the application name alone, and differing
                // names give "app.module". A lone module name or a lone application name is used
                // as is, and two nulls leave the category null.
                if (moduleName != null)
                {
                    if (applicationName != null)
                    {
                        if (applicationName.Equals(moduleName))
                            fCategory = applicationName;
                        else
                            fCategory = applicationName + "." + moduleName;
                    }
                    else
                    {
                        fCategory = moduleName;
                    }
                }
                else
                {
                    fCategory = applicationName;
                }

                if (fCategory != null)
                {
                    // Spaces are stripped, so a name such as "My App" becomes the category
                    // "MyApp".
                    fCategory = LocalStringUtils.replace(fCategory, " ", "");
                }
            }

            return fCategory;
        }

        /// <summary>
        /// Returns the logger that should be used to log messages, given an injected module.  Manages dynamic module functionality.
        /// 
        /// Will return the logger injected with the module if there is one.
        ///
        /// Will return the dynamic module if there is one, and no injected module
        ///
        /// If neither an injected module or a dynamic one is used, the logger for
        /// the class is returned.
        /// </summary>
        protected internal virtual object getActualLogger(Module module)
        {
            // A logger already cached on the Module wins, even if a different channel cached it.
            object logger = module.GetLogger();
            if (logger != null)
            {
                return logger;
            }

            // When the channel has a module name, every Module maps to the channel's own logger,
            // and the Module's name is ignored.
            if (getModuleName() != null)
            {
                logger = fLogger;
            }
            else
            {
                System.String category;

                // Otherwise the logger is a child of the category. A Module named "Db" on the
                // category "MyApp" gives "MyApp.Db", while a Module named "MyApp" gives "MyApp"
                // itself, which is what the default fModule resolves to.
                if (getCategory().Equals(module.getName()))
                {
                    category = module.getName();
                }
                else
                {
                    category = getCategory() + "." + module.getName();
                }
                logger = NativeFeedbackBackend.getNativeFeedbackBackend().getLoggerByName(category);
            }
            // Caching means later calls for this Module skip the name computation and the backend
            // lookup.
            module.SetLogger(logger);
            return logger;
        }

        public string getApplicationName()
        {
            return fApplicationName;
        }

        public string getModuleName()
        {
            return fDynamicModule;
        }

        /// <summary>
        /// The overloads without a Module use fModule, the channel's default module.
        /// </summary>
        public virtual bool isVerboseEnabled()
        {
            return isLogEnabled(SeverityLevel.VERBOSE, fModule);
        }

        public bool isDebugEnabled()
        {
            return isLogEnabled(SeverityLevel.DEBUG, fModule);
        }

        public bool isTraceEnabled()
        {
            return isLogEnabled(SeverityLevel.TRACE, fModule);
        }

        public virtual SeverityLevel getLevel()
        {
            // Reads fLogger directly, bypassing Module resolution.
            return NativeFeedbackBackend.getNativeFeedbackBackend().getLevel(fLogger);
        }

        /// <summary>
        /// Sets the level on fLogger, which also controls every Module whose resolved logger is
        /// fLogger.
        /// </summary>
        public virtual void setLevel(SeverityLevel level)
        {
            NativeFeedbackBackend.getNativeFeedbackBackend().setLevel(fLogger, level);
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

        /// <summary>
        /// Every is*Enabled method ends here, and the backend decides the answer for the resolved
        /// logger.
        /// </summary>
        public virtual bool isLogEnabled(SeverityLevel severity, Module module)
        {
            object logger = getActualLogger(module);
            return NativeFeedbackBackend.getNativeFeedbackBackend().isEnabledFor(logger, severity);
        }

        public void error(string message)
        {
            // Convenience methods without a Module log against fModule; those that take one pass
            // it through to getActualLogger.
            log(SeverityLevel.ERROR, fModule, message);
        }

        public void error(string message, System.Exception t)
        {
            log(SeverityLevel.ERROR, fModule, message, t);
        }

        public void warn(string message)
        {
            log(SeverityLevel.WARN, fModule, message);
        }

        public void warn(string message, System.Exception t)
        {
            log(SeverityLevel.WARN, fModule, message, t);
        }

        public void info(string message)
        {
            log(SeverityLevel.INFO, fModule, message);
        }

        public void info(string message, System.Exception t)
        {
            log(SeverityLevel.INFO, fModule, message, t);
        }

        public void verbose(string message)
        {

            log(SeverityLevel.VERBOSE, fModule, message);
        }

        public void verbose(string message, System.Exception t)
        {

            log(SeverityLevel.VERBOSE, fModule, message, t);
        }

        public void debug(string message)
        {

            log(SeverityLevel.DEBUG, fModule, message);
        }

        public void debug(string message, System.Exception t)
        {

            log(SeverityLevel.DEBUG, fModule, message, t);
        }
        public void log(SeverityLevel severity, String message)
        {
            log(severity, fModule, message);
        }
        public void log(SeverityLevel severity, String message, Exception t)
        {
            log(severity, fModule, message, t);
        }

        /// <summary>
        /// The message is null here, and doLog turns it into a newline before logging.
        /// </summary>
        public void error(System.Exception t)
        {
            log(SeverityLevel.ERROR, fModule, null, t);
        }

        public void verbose(System.Exception t)
        {
            log(SeverityLevel.VERBOSE, fModule, null, t);
        }

        public void debug(System.Exception t)
        {
            log(SeverityLevel.DEBUG, fModule, null, t);
        }
        public void error(Module module, string message)
        {
            log(SeverityLevel.ERROR, module, message);
        }

        public void error(Module module, string message, System.Exception t)
        {
            log(SeverityLevel.ERROR, module, message, t);
        }

        public void warn(Module module, string message)
        {
            log(SeverityLevel.WARN, module, message);
        }

        public void warn(Module module, string message, System.Exception t)
        {
            log(SeverityLevel.WARN, module, message, t);
        }

        public void info(Module module, string message)
        {
            log(SeverityLevel.INFO, module, message);
        }

        public void info(Module module, string message, System.Exception t)
        {
            log(SeverityLevel.INFO, module, message, t);
        }
        public void verbose(Module module, string message)
        {

            log(SeverityLevel.VERBOSE, module, message);
        }

        public void verbose(Module module, string message,
                            System.Exception t)
        {

            log(SeverityLevel.VERBOSE, module, message, t);
        }

        public void debug(Module module, string message)
        {

            log(SeverityLevel.DEBUG, module, message);
        }

        public void debug(Module module, string message,
                          System.Exception t)
        {

            log(SeverityLevel.DEBUG, module, message, t);
        }

        public void trace(string message)
        {
            log(SeverityLevel.TRACE, fModule, message);
        }

        public void trace(Module module, string message)
        {

            log(SeverityLevel.TRACE, module, message);
        }

        public void trace(Module module, string message,
                          System.Exception t)
        {

            log(SeverityLevel.TRACE, module, message, t);
        }
        public void log(SeverityLevel severity, Module module, string message)
        {
            log(severity, module, message, null);
        }

        /// <summary>
        /// Every level-named method funnels here, so overriding logbottleneck changes the handling
        /// of all of them.
        /// </summary>
        public void log(SeverityLevel severity, Module module, string message, System.Exception t)
        {
            logbottleneck(severity, module, message, t);
        }

        public void logImmediate(SeverityLevel severity, Module module, string message)
        {
            logImmediate(severity, module, message, null);
        }

        /// <summary>
        /// Calls doLog directly rather than logbottleneck, so an overriding logbottleneck, such as
        /// a buffering one, does not see these messages.
        /// </summary>
        public void logImmediate(SeverityLevel severity, Module module, string message,
                                 System.Exception t)
        {
            if (isLogEnabled(severity, module))
            {
                // As in logbottleneck, the enabled test runs before the lock is taken.
                lock(getFeedbackChannelLock())
                {
                    doLog(severity, module, message, t, true);
                }
            }
        }

        protected internal virtual void logbottleneck(SeverityLevel severity, Module module, string message, System.Exception t)
        {
            // The enabled test runs outside the lock, and only the write itself is serialized on
            // the channel lock.
            if (isLogEnabled(severity, module))
            {
                lock(getFeedbackChannelLock())
                {
                    doLog(severity, module, message, t, false);
                }
            }
        }

        protected virtual void doLog(SeverityLevel severity, Module module, string message,
                                     System.Exception t, bool forceImmediate)
        {
            // A null message, such as one from error(Exception), is replaced by a newline so that
            // the backend always receives a string.
            if (message == null)
            {
                message = "\n";
            }

            // The logger is resolved again for each write; for a Module already resolved, this is
            // just the cached value.
            object logger = getActualLogger(module);
            NativeFeedbackBackend.getNativeFeedbackBackend().log(logger, severity, message, t);
        }


        /// <summary>
        /// Returns the backend's name for the channel's own logger, not for any module logger.
        /// </summary>
        internal System.String debug_getLog4JCategory()
        {
            return NativeFeedbackBackend.getNativeFeedbackBackend().getName(fLogger);
        }
    }
}
