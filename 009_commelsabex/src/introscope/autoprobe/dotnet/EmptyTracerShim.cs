/*
 * A tracer that does nothing: every load, start, push, catch and finish callback has an empty
 * body. The class also acts as its own factory, handing itself out as the shim.
 */
using System;

namespace com.melsabex.introscope.autoprobe.dotnet
{
    class EmptyTracerShim : ITracerShim, IIndividualTracerShimFactory
    {
        public virtual void loadTrace()
        {
        }

        public virtual void loadTrace(Object calledObject)
        {
        }

        public virtual void startTrace()
        {
        }

        public virtual void finishValueTypeTrace(Object calledObject)
        {
        }

        public virtual void finishTrace()
        {
        }

        public virtual void finishTrace(Object returnValue)
        {
        }

        public virtual void catchTrace(Exception exception)
        {
        }

        public virtual void pushTrace(int index, Object param)
        {
        }

        public virtual int getTraceLevel()
        {
            // Reports TraceLevel.None as its level.
            return TraceLevel.None;
        }

        public virtual ITracerShim createTracerShim()
        {
            // Hands back this same instance instead of a new one; it holds no state, so sharing it
            // is harmless.
            return this;
        }

        public virtual ITracerShim createTracerShim(long startTime, long finishTime)
        {
            // Both times are ignored.
            return this;
        }

        public virtual long getWallclockStartTime()
        {
            // No timing is recorded, so the start time is 0.
            return 0;
        }
    }
}
