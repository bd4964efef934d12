/*
 * Records stack traces of exceptions thrown or caught in instrumented code into one of two string
 * accumulators. The static entry points hand off to a single shared instance. That instance skips
 * work when the matching metric is shut off, keeps a thread from re-entering tracing, records each
 * exception object only once, and renders the trace through one shared buffer under a lock.
 * Accumulators come lazily from the agent's data accumulator factory and are fetched again
 * whenever the held one reports it has been removed. Failures go to the agent's error handler and
 * are then dropped, except thread interruption and abort, which are rethrown.
 */
using System;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.wilyassert;
using System.IO;

namespace com.melsabex.introscope.agent.exception
{


    public sealed partial class ExceptionProcessor
    {
        /// <summary>
        /// These flag values travel through the tracing path as throwOrCatch.
        /// </summary>
        public const bool kExceptionThrow = true;
        public const bool kExceptionCatch = false;

        private static ExceptionProcessor sExceptionProcessor;

        private static StackTracePrintStream sStackTracePrintStream;
        
        /// <summary>
        /// Holds exceptions already recorded, as keys, so an exception seen again further up the
        /// stack is not recorded twice. The stored value is not used.
        /// </summary>
        private MapGlue fExceptionLoggedTable;
        
        /// <summary>
        /// A per-thread guard so that a thread already inside traceException does not trace again,
        /// for example when work done during tracing raises another instrumented exception.
        /// </summary>
        private ReentrancyHandler fExceptionReentrancyHandler;
        
        private IStringEveryEventDataAccumulator fCatchCollector;
        
        private IStringEveryEventDataAccumulator fThrowCollector;

        /// <summary>
        /// Traces a thrown exception.  This is a helper method used internally by the exception profiling code
        /// Customers (ie. developers of ProbeBuilders) should not call this method.
        /// </summary>
        /// <param name="exception"> </param>
        /// <param name="className"> </param>
        /// <param name="methodName"> </param>
        public static void traceThrownException(Exception exception, string className, string methodName)
        {
            // Interruption and abort pass through so the host thread still sees them. Anything
            // else goes to the agent's error handler, and if that handler throws too, the
            // exception is dropped.
            try
            {
                sExceptionProcessor.reentrancyManagingTraceException(exception, className, methodName, kExceptionThrow);
            }
            catch (ThreadInterruptedException e)
            {
                throw;
            }
            catch (ThreadAbortException e)
            {
                throw;
            }
            catch (Exception internalException)
            {
                try
                {
                    AgentShim.handleError("A problem occurred while tracing a thrown exception", internalException);
                }
                catch (ThreadInterruptedException e)
                {
                    throw;
                }
                catch (ThreadAbortException e)
                {
                    throw;
                }
                catch (Exception swallow)
                {
                    //Only thing to do is swallow -- we don't want the agent reporting problems to impact the app
                }
            }
        } // end method traceThrownException

        /// <summary>
        /// Traces a caught exception.  This is a helper method used internally by the exception profiling code
        /// Customers (ie. developers of ProbeBuilders) should not call this method.
        /// </summary>
        /// <param name="exception"> </param>
        /// <param name="className"> </param>
        /// <param name="methodName"> </param>
        public static void traceCaughtException(Exception exception, string className, string methodName)
        {
            try
            {
                // Handled the same way as traceThrownException, except that the catch flag selects
                // the caught-exceptions accumulator.
                sExceptionProcessor.reentrancyManagingTraceException(exception, className, methodName, kExceptionCatch);
            }
            catch (ThreadInterruptedException e)
            {
                throw;
            }
            catch (ThreadAbortException e)
            {
                throw;
            }
            catch (Exception internalException)
            {
                try
                {
                    AgentShim.handleError("A problem occurred while tracing a thrown exception", internalException);
                }
                catch (ThreadInterruptedException e)
                {
                    throw;
                }
                catch (ThreadAbortException e)
                {
                    throw;
                }
                catch (Exception swallow)
                {
                    //Only thing to do is swallow -- we don't want the agent reporting problems to impact the app
                }
            }
        }

        static ExceptionProcessor()
        {
            // The shared trace buffer is created before the instance, and the static constructor
            // finishes both before any static entry point can run.
            sStackTracePrintStream = new StackTracePrintStream(new MemoryStream(), 1024);
            sExceptionProcessor = new ExceptionProcessor();
        }

        internal static AgentMetric debug_getThrowMetric()
        {
            Assertion.melsabexAssert(false);
            IStringEveryEventDataAccumulator throwCollector = sExceptionProcessor.getAccumulator(kExceptionThrow);
            Assertion.melsabexAssert(throwCollector != null);
            return throwCollector.IDataAccumulator_getMetric();
        }

        internal static AgentMetric debug_getCatchMetric()
        {
            Assertion.melsabexAssert(false);
            IStringEveryEventDataAccumulator catchCollector = sExceptionProcessor.getAccumulator(kExceptionCatch);
            Assertion.melsabexAssert(catchCollector != null);
            return catchCollector.IDataAccumulator_getMetric();
        }

        /// <summary>
        /// The accumulators stay null until first needed. The logged-exceptions map is wrapped as
        /// synchronized because the static entry points can be called from any thread.
        /// </summary>
        private ExceptionProcessor()
        {
            fExceptionReentrancyHandler = new ReentrancyHandler();
            // remember the exceptions we've logged (useful for logging exceptions up
            // the stack to identify repeats)
            fExceptionLoggedTable = CollectionsGlue.synchronizedMap(new WeakHashMapGlue());
        }

        /// <summary>
        /// This is double-checked: the getter tests without the lock, and this method tests again
        /// under the instance lock, so concurrent callers fetch a replacement only once. If the
        /// factory call fails, the error is reported and the field keeps its previous value, which
        /// may be null or removed.
        /// </summary>
        private void createThrowCollector()
        {
            lock (this)
            {
                if ((fThrowCollector == null) || (fThrowCollector.isRemoved()))
                {
                    try
                    {
                        DataAccumulatorFactory dataAccumulatorFactory = AgentShim.getAgent().IAgent_getDataAccumulatorFactory();
                        fThrowCollector = dataAccumulatorFactory.safeGetThrownExceptionDataAccumulator(KMetricNameConstants.kThrownExceptionsLog);
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw;
                    }
                    catch (ThreadAbortException e)
                    {
                        throw;
                    }
                    catch (Exception internalException)
                    {
                        try
                        {
                            AgentShim.handleError("A problem occurred while creating the accumulator for thrown exceptions", internalException);
                        }
                        catch (ThreadInterruptedException e)
                        {
                            throw;
                        }
                        catch (ThreadAbortException e)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like createThrowCollector, for the caught-exceptions accumulator, with the same
        /// locking and error handling.
        /// </summary>
        private void createCatchCollector()
        {
            lock (this)
            {
                if ((fCatchCollector == null) || (fCatchCollector.isRemoved()))
                {
                    try
                    {
                        DataAccumulatorFactory dataAccumulatorFactory = AgentShim.getAgent().IAgent_getDataAccumulatorFactory();
                        fCatchCollector = dataAccumulatorFactory.safeGetCaughtExceptionDataAccumulator(KMetricNameConstants.kCaughtExceptionsLog);
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw;
                    }
                    catch (ThreadAbortException e)
                    {
                        throw;
                    }
                    catch (Exception internalException)
                    {
                        // We really want to be very sure that there are no
                        // exceptions thrown up from this point.
                        try
                        {
                            AgentShim.handleError("A problem occurred while creating the accumulator for caught exceptions", internalException);
                        }
                        catch (ThreadInterruptedException e)
                        {
                            throw;
                        }
                        catch (ThreadAbortException e)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null if creation failed, so callers must check the result, as traceException
        /// does.
        /// </summary>
        private IStringEveryEventDataAccumulator getThrowCollector()
        {
            if ((fThrowCollector == null) || (fThrowCollector.isRemoved()))
            {
                createThrowCollector();
            }
            return fThrowCollector;
        }

        private IStringEveryEventDataAccumulator getCatchCollector()
        {
            if ((fCatchCollector == null) || (fCatchCollector.isRemoved()))
            {
                createCatchCollector();
            }
            return fCatchCollector;
        }

        /// <summary>
        /// Picks by flag: true (kExceptionThrow) gives the thrown-exceptions accumulator, and false
        /// (kExceptionCatch) gives the caught one.
        /// </summary>
        private IStringEveryEventDataAccumulator getAccumulator(bool throwOrCatch)
        {
            if (throwOrCatch)
                return getThrowCollector();
            return getCatchCollector();
        }

        private ReentrancyHandler getExceptionReentrancyHandler()
        {
            return fExceptionReentrancyHandler;
        }

        public void reentrancyManagingTraceException(Exception theException, string className, string methodName, bool throwOrCatch)
        {
            // The shut-off check runs outside the try, so a failure there reaches the static entry
            // point's handler instead of being swallowed here.
            if (!isShutoff(throwOrCatch))
            {
                ThreadGlue thisThread = ThreadGlue.currentThread();
                // When entry is refused, the thread is already tracing. Nothing is recorded and
                // leave is skipped, because only a granted entry must be released.
                bool reentrancyAllowed = getExceptionReentrancyHandler().allowsEntry(thisThread);
                try
                {
                    if (reentrancyAllowed)
                    {
                        traceException(theException, className, methodName, throwOrCatch);
                    }
                }
                catch (ThreadInterruptedException e)
                {
                    throw;
                }
                catch (ThreadAbortException e)
                {
                    throw;
                }
                catch (Exception internalException)
                {
                }
                finally
                {
                    // Releasing in finally means the guard is released even when tracing throws.
                    if (reentrancyAllowed)
                    {
                        getExceptionReentrancyHandler().leave(thisThread);
                    }
                }
            }
        }


        private bool isShutoff(bool throwOrCatch)
        {
            return AgentShim.getAgentShim().IAgentShim_isMetricShutOff((getAccumulator(throwOrCatch)).IDataAccumulator_getMetric());
        }

        private void traceException(Exception theException, string className, string methodName, bool throwOrCatch)
        {
            // Only the first sighting of an exception object is recorded. An exception caught and
            // rethrown through, say, three frames produces one trace entry, not three. Thrown and
            // caught events share this map, so an exception that is thrown and then caught is
            // recorded only once, in the accumulator of whichever event came first.
            if (fExceptionLoggedTable.getValue(theException) == null)
            {
                // See if we need to clean up here
                if (fExceptionLoggedTable.size() > 100)
                {
                    fExceptionLoggedTable.clear();
                }
                fExceptionLoggedTable.put(theException, "");

                string theMessage = getStackTrace(theException);

                // The accumulator may be null when its creation failed, and the rendered trace is
                // then dropped.
                var collector = getAccumulator(throwOrCatch);
                if (collector != null)
                {
                    collector.IStringEveryEventDataAccumulator_addString(theMessage);
                }
            }
        }

        /// <summary>
        /// Convenience method that gets the stack dump.
        /// </summary>
        /// <param name="e"> standard Exception object </param>
        /// <returns> stack trace string </returns>
        private string getStackTrace(Exception e)
        {
            string theMessage;
            // One static buffer serves every caller, so the lock covers the reset, the write and
            // the read. Without it, two threads could interleave their traces.
            lock (sStackTracePrintStream)
            {
                sStackTracePrintStream.reset();
                SupportClass.WriteStackTrace(e, sStackTracePrintStream);
                theMessage = sStackTracePrintStream.getString();
            }
            return theMessage;
        }
    }
}
