/*
 * Throttles a feedback channel. Every logging call, at any severity, first draws a number from a
 * counter supplied by the caller, and it is forwarded to the delegate only while that number stays
 * below the limit. When the count equals the limit, a notice is sent through the delegate's error
 * method and the abstract doOnMaxError hook runs; from then on calls are dropped.
 * signalSuccessCondition reopens the channel: once the counter has reached the limit, it logs an
 * info record and resets the counter. Level queries, setLevel and the name getters bypass the
 * counter entirely.
 */
using System;
using com.melsabex.util.adt;

namespace com.melsabex.util.feedback
{
    /// <summary>
    /// A feedback channel wrapper which controls the amount of messages logged using a counter. Once the counter reaches the limit (supplied by user) no additional data
    /// is logged until a success condition occurred.
    /// <p>
    /// I.e. if the limit is 1000 log records, then when the thousands error is recorded the wrapper logs it and that is the last error that this feedback will log.
    /// Additional error() calls will not be logged. When a user calls the recordSuccessCondition(module, description) call then the feedback will log the success condition
    /// record (by using the info() call) and resumes normal log operation.
    /// </p>
    /// </summary>
    public abstract class SafeFeedbackWrapper : IModuleFeedbackChannel
    {
        /// <summary>
        /// Subclass hook called from checkMax when the counter's value equals the limit, right
        /// after the limit notice is logged; it receives the limit, not the current count.
        /// </summary>
        public abstract void doOnMaxError(int kMaxReportedErrors);
        /// <summary>
        /// Per-instance limit set in the constructor; the call that brings the counter to this
        /// value is replaced by the limit notice.
        /// </summary>
        private int kMaxReportedErrors;
        /// <summary>
        /// Supplied by the caller rather than created here; checkMax advances it with next(), and
        /// signalSuccessCondition reads it with peek() and clears it with reset().
        /// </summary>
        private IGuaranteedCounter fCounter;
        /// <summary>
        /// Channel that receives every call that passes checkMax, plus the limit notice and the
        /// resume record.
        /// </summary>
        private IModuleFeedbackChannel fDelegate;

        /// <summary>
        /// Stores its arguments without checks; a null delegate or counter surfaces as a
        /// NullReferenceException on the first call that uses it.
        /// </summary>
        public SafeFeedbackWrapper(IModuleFeedbackChannel delegate_Renamed, IGuaranteedCounter agent, int maxErrors)
        {
            fDelegate = delegate_Renamed;
            fCounter = agent;
            kMaxReportedErrors = maxErrors;
        }

        /// <summary>
        /// Enabled checks are answered by the delegate and do not consume a count, so asking
        /// whether to log costs nothing even after the limit is reached.
        /// </summary>
        public virtual bool isVerboseEnabled()
        {
            return fDelegate.isVerboseEnabled();
        }

        public virtual bool isDebugEnabled()
        {
            return fDelegate.isDebugEnabled();
        }

        public virtual bool isTraceEnabled()
        {
            return fDelegate.isTraceEnabled();
        }

        public virtual bool isErrorEnabled(Module module)
        {
            return fDelegate.isErrorEnabled(module);
        }

        public virtual bool isWarningEnabled(Module module)
        {
            return fDelegate.isWarningEnabled(module);
        }

        public virtual bool isInfoEnabled(Module module)
        {
            return fDelegate.isInfoEnabled(module);
        }

        public virtual bool isVerboseEnabled(Module module)
        {
            return fDelegate.isVerboseEnabled(module);
        }

        public virtual bool isDebugEnabled(Module module)
        {
            return fDelegate.isDebugEnabled(module);
        }

        public virtual bool isTraceEnabled(Module module)
        {
            return fDelegate.isTraceEnabled(module);
        }

        public virtual bool isLogEnabled(SeverityLevel severity, Module module)
        {
            return fDelegate.isLogEnabled(severity, module);
        }

        /// <summary>
        /// Every logging overload, including info, debug and trace, goes through checkMax first, so
        /// the limit counts all messages, not only errors; because checkMax advances the counter
        /// before deciding, a dropped call still counts.
        /// </summary>
        public virtual void error(string message)
        {
            if (checkMax())
            {
                fDelegate.error(message);
            }
        }

        public virtual void error(string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.error(message, t);
            }
        }

        public virtual void warn(string message)
        {
            if (checkMax())
            {
                fDelegate.warn(message);
            }
        }

        public virtual void warn(string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.warn(message, t);
            }
        }

        public virtual void info(string message)
        {
            if (checkMax())
            {
                fDelegate.info(message);
            }
        }

        public virtual void info(string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.info(message, t);
            }
        }

        public virtual void verbose(string message)
        {
            if (checkMax())
            {
                fDelegate.verbose(message);
            }
        }

        public virtual void verbose(string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.verbose(message, t);
            }
        }

        public virtual void debug(string message)
        {
            if (checkMax())
            {
                fDelegate.debug(message);
            }
        }

        public virtual void trace(string message)
        {
            if (checkMax())
            {
                fDelegate.trace(message);
            }
        }

        public virtual void debug(string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.debug(message, t);
            }
        }

        /// <summary>
        /// The severity passed in plays no part in throttling; log is gated the same way as the
        /// fixed-level methods.
        /// </summary>
        public virtual void log(SeverityLevel severity, string message)
        {
            if (checkMax())
            {
                fDelegate.log(severity, message);
            }
        }

        public virtual void log(SeverityLevel severity, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.log(severity, message, t);
            }
        }

        public virtual void error(System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.error(t);
            }
        }

        public virtual void verbose(System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.verbose(t);
            }
        }

        public virtual void debug(System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.debug(t);
            }
        }

        public virtual void error(Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.error(module, message);
            }
        }

        public virtual void error(Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.error(module, message, t);
            }
        }

        public virtual void warn(Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.warn(module, message);
            }
        }

        public virtual void warn(Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.warn(module, message, t);
            }
        }

        public virtual void info(Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.info(module, message);
            }
        }

        public virtual void info(Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.info(module, message, t);
            }
        }

        public virtual void verbose(Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.verbose(module, message);
            }
        }

        public virtual void verbose(Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.verbose(module, message, t);
            }
        }

        public virtual void debug(Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.debug(module, message);
            }
        }

        public virtual void debug(Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.debug(module, message, t);
            }
        }

        public virtual void trace(Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.trace(module, message);
            }
        }

        public virtual void trace(Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.trace(module, message, t);
            }
        }

        public virtual void log(SeverityLevel severity, Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.log(severity, module, message);
            }
        }

        public virtual void log(SeverityLevel severity, Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.log(severity, module, message, t);
            }
        }

        /// <summary>
        /// logImmediate is gated by the same counter, so being immediate does not exempt it from
        /// the limit.
        /// </summary>
        public virtual void logImmediate(SeverityLevel severity, Module module, string message)
        {
            if (checkMax())
            {
                fDelegate.logImmediate(severity, module, message);
            }
        }

        public virtual void logImmediate(SeverityLevel severity, Module module, string message, System.Exception t)
        {
            if (checkMax())
            {
                fDelegate.logImmediate(severity, module, message, t);
            }
        }

        /// <summary>
        /// Level changes and the getters below are forwarded without touching the counter.
        /// </summary>
        public virtual void setLevel(SeverityLevel level, Module module)
        {
            fDelegate.setLevel(level, module);
        }

        public virtual SeverityLevel getLevel(Module module)
        {
            return fDelegate.getLevel(module);
        }

        public virtual SeverityLevel getEffectiveLevel(Module module)
        {
            return fDelegate.getEffectiveLevel(module);
        }

        public virtual string getApplicationName()
        {
            return fDelegate.getApplicationName();
        }

        /// <summary>
        /// The module name comes from the delegate; this wrapper holds no module of its own.
        /// </summary>
        public virtual string getModuleName()
        {
            return fDelegate.getModuleName();
        }

        /// <summary>
        /// Records a success message and resumes standard logging if required.
        /// </summary>
        public virtual void signalSuccessCondition(Module module, string message)
        {
            // Acts only once the counter has reached the limit; below it, the success message is
            // discarded and the count is left alone, so earlier calls keep counting toward the
            // limit. For example, with a limit of 3 and a count of 2, nothing is logged or reset.
            if (fCounter.peek() >= kMaxReportedErrors)
            {
                // Sent straight to the delegate's info, so the resume record is neither counted
                // nor suppressed; the reset after it lets counting start over.
                fDelegate.info(module, "A success condition occurred, log can resume: " + message);
                fCounter.reset();
            }
        }

        /// <returns> true if the message should be reported, false if not </returns>
        private bool checkMax()
        {
            // next() is called on every logging attempt, including the ones that end up dropped,
            // so the counter keeps climbing past the limit while calls are suppressed.
            int count = fCounter.next();
            // Trace with a limit of 3, if next() yields 1, 2, 3 and so on: counts 1 and 2 return
            // true and are forwarded; count 3 logs the notice, runs the hook and returns false, so
            // that call's own message is not forwarded; counts 4 and above return false with no
            // notice.
            if (count <= kMaxReportedErrors)
            {
                if (count == kMaxReportedErrors)
                {
                    // The notice goes directly to fDelegate.error, bypassing checkMax, so it is
                    // logged even though it marks the point where logging stops; it is sent once
                    // each time the count equals the limit.
                    fDelegate.error("Reached the limit of " + kMaxReportedErrors + " for reporting. Additional log will not be logged until a success condition will not occur");
                    doOnMaxError(kMaxReportedErrors);
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
