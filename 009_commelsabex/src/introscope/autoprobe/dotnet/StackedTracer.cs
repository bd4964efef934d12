/*
 * Acts as a single tracer that forwards each call to a stack of nested tracers, growing its array
 * as needed. Start, load and push calls go to the tracer on top without removing it. Finish and
 * catch calls pop the top tracer and forward to it, so each begin must be matched by exactly one
 * end. Every forwarded call sets the in-progress flag, reports any exception through
 * PreAgentShim.reportException and clears the flag in a finally block.
 */
using System;

namespace com.melsabex.introscope.autoprobe.dotnet
{
    class StackedTracer : ITracerShim
    {
        private ITracerShim[] fStack;
        /// <summary>
        /// Also the element count: valid tracers occupy slots 0 to fHead minus 1.
        /// </summary>
        private int fHead; // head always points on the unused position
        /// <summary>
        /// Set only for the duration of a forwarded call and reset afterwards, not restored to a
        /// previous value.
        /// </summary>
        private bool fTracingInProgress;

        public StackedTracer()
        {
            fStack = new ITracerShim[10];
            fHead = 0;
            fTracingInProgress = false;
        }
        public bool isTracingInProgress()
        {
            return fTracingInProgress;
        }
        public void setTracingInProgress(bool b)
        {
            fTracingInProgress = b;
        }

        private void increaseStack()
        {
            // Grows by ten slots at a time, so the eleventh push turns a 10-slot array into 20.
            // Only the fHead live entries are copied.
            ITracerShim[] newStack = new ITracerShim[fStack.Length + 10];
            Array.Copy(fStack, newStack, fHead);
            fStack = newStack;
        }

        internal int getCount()
        {
            return fHead;
        }

        public void push(ITracerShim tracer)
        {
            if (fHead == fStack.Length)
                increaseStack();
            fStack[fHead++] = tracer;
        }

        /// <summary>
        /// Returns null on an empty stack. Forwarding methods then raise a NullReferenceException,
        /// which their catch reports instead of throwing.
        /// </summary>
        private ITracerShim peek()
        {
            if (fHead > 0)
                return fStack[fHead - 1];

            return null;
        }
        private ITracerShim pop()
        {
            ITracerShim tracer = null;
            if (fHead > 0)
            {
                tracer = fStack[--fHead];
                // Clears the vacated slot so the stack keeps no reference to a tracer that has
                // finished.
                fStack[fHead] = null;
            }

            return tracer;
        }
        public void loadTrace()
        {
            try
            {
                setTracingInProgress(true);
                peek().loadTrace();
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                // Cleared even when the inner tracer threw, so the flag does not stay set after a
                // failure.
                setTracingInProgress(false);
            }
        }
        public void loadTrace(object calledObject)
        {
            try
            {
                setTracingInProgress(true);
                peek().loadTrace(calledObject);
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }

        public void pushTrace(int index, object param)
        {
            try
            {
                setTracingInProgress(true);
                peek().pushTrace(index, param);
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }

        public void startTrace()
        {
            try
            {
                setTracingInProgress(true);
                peek().startTrace();
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }

        public void finishValueTypeTrace(object calledObject)
        {
            try
            {
                setTracingInProgress(true);
                peek().finishValueTypeTrace(calledObject);
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }

        public void finishTrace()
        {
            try
            {
                setTracingInProgress(true);
                // Pops before forwarding, so the tracer is removed even if its own finishTrace
                // throws.
                pop().finishTrace();
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }

        public void finishTrace(object returnValue)
        {
            try
            {
                setTracingInProgress(true);
                pop().finishTrace(returnValue);
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }

        public void finishTrace(long finishTime)
        {
            try
            {
                setTracingInProgress(true);
                ITracerShim tracer = pop();
                ((MethodTracerShim)tracer).finishTrace(finishTime);
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }
        public void catchTrace(Exception exception)
        {
            try
            {
                setTracingInProgress(true);
                pop().catchTrace(exception);
            }
            catch (Exception e)
            {
                PreAgentShim.reportException(e);
            }
            finally
            {
                setTracingInProgress(false);
            }
        }

        public int getTraceLevel()
        {
            // Unlike the other forwarders this is not wrapped, so an empty stack throws to the
            // caller.
            return peek().getTraceLevel();
        }
    }
}
