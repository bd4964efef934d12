/*
 * Supplies an IStackElement with no state: every getter returns null, zero or false, and every
 * setter or mutator ignores its arguments. A shared instance is exposed through kInstance and
 * getInstance. Code handed this element sees no parent, cursor, timing, parameters or transaction
 * status, so it must handle those null and zero results.
 */
using com.melsabex.dotnetglue.java.lang;

using com.melsabex.dotnetglue.java.util;

using com.melsabex.introscope.agent.transactiontrace;

using System;

namespace com.melsabex.introscope.agent.trace
{
	
	public class StartTransactionStackElement:IStackElement
	{
		/// <summary>
		/// One shared instance is enough because the element stores nothing; the implicit public
		/// constructor still allows others.
		/// </summary>
		public static readonly IStackElement kInstance = new StartTransactionStackElement();

        public virtual void setNotTop(bool b)
        {
        }

  

        /// <summary>
        /// Returns null, so a walk up the parent chain ends here.
        /// </summary>
        public virtual IStackElement getParent()
        {
            return null;
        }

        public virtual com.melsabex.introscope.agent.trace.cas.ITransactionElement getCursor()
        {
            return null;
        }

        public virtual void setCursor(com.melsabex.introscope.agent.trace.cas.ITransactionElement cursor)
        {
        }

        public virtual bool hasInvocationThrownException()
        {
            return false;
        }

        public virtual ThreadGlue getMyThread()
        {
            return null;
        }

        /// <summary>
        /// Elapsed, start and finish times are all 0, so any duration computed from this element is
        /// zero.
        /// </summary>
        public virtual long getWallClockElapsedTime()
        {
            return 0;
        }

        public virtual long getWallClockStartTime()
        {
            return 0;
        }

        public virtual void setStalled()
        {
        }

        /// <summary>
        /// Stays false even after setStalled, because setStalled stores nothing.
        /// </summary>
        public virtual bool isStalled()
        {
            return false;
        }

        public virtual void unsetStalled()
        {
        }

        public virtual int getStartCursorsCount()
        {
            return 0;
        }

        public virtual com.melsabex.introscope.agent.trace.cas.ITransactionElement getStartCursorAt(int j)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty iterator, so callers must check before iterating;
        /// getAppMapSocketCursors and getTransactionInstanceList do the same.
        /// </summary>
        public virtual IteratorGlue getStartCursorsIterator()
        {
            return null;
        }

        public virtual System.Object get_Renamed(System.String name)
        {
            return null;
        }

        /// <summary>
        /// Discards the value and returns null, so get_Renamed never returns what was put.
        /// </summary>
        public virtual System.Object put(System.String name, System.Object value_Renamed)
        {
            return null;
        }

        public virtual System.String getComponentName()
        {
            return null;
        }

        public virtual long getWallClockFinishTime()
        {
            return 0;
        }

        public virtual void addParameterCallbacks(MapGlue parameters)
        {
        }

        public virtual MapGlue getParameterCallbacks(MapGlue parameters)
        {
            return null;
        }

        public virtual bool isNotTop()
        {
            return false;
        }

        public virtual void setParameterCallback(IInvocationDataParameterCallback invocationDataCallback)
        {
        }

        public virtual void markStartTransaction()
        {
        }

        public virtual bool hasFrontBoundary()
        {
            return false;
        }

        public virtual com.melsabex.introscope.agent.trace.cas.ITransactionElement getLastFrontendCursor()
        {
            return null;
        }

        public virtual void setLastFrontendCursor(com.melsabex.introscope.agent.trace.cas.ITransactionElement frontendCursor)
        {
        }

        public virtual void setStartInstancePositionAt(int position, int tracerIndex)
        {
        }

        /// <summary>
        /// Every tracer index reports position 0, whatever setStartInstancePositionAt was given.
        /// </summary>
        public virtual int getStartInstancePositionAt(int tracerIndex)
        {
            return 0;
        }

        public virtual ListGlue getTransactionInstanceList()
        {
            return null;
        }

        public virtual bool isTransactionAborted()
        {
            return false;
        }

        public static IStackElement getInstance()
        {
            return kInstance;
        }

        public virtual TransactionCollectStatus getTransactionCollectionStatus()
        {
            // Null rather than a status object, so callers cannot read a collection status from
            // this element.
            return null;
        }

        public virtual void setTransactionCollectStatus(TransactionCollectStatus tcs)
        {
        }

        public virtual com.melsabex.introscope.agent.trace.cas.ITransactionElement getStartTransactionElement()
        {
            return null;
        }

        public virtual void setStartTransactionElement(com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
        {
        }

        public virtual com.melsabex.introscope.agent.trace.cas.IStallPoint getStallPoint()
        {
            return null;
        }

        public virtual void addAppMapSocketCursor(com.melsabex.introscope.agent.trace.cas.ITransactionElement cursorElement)
        {
        }

        public virtual IteratorGlue getAppMapSocketCursors()
        {
            return null;
        }

        public virtual void notifyStackElementOfNewCrossCorrelation(object key)
        {
        }

        /// <summary>
        /// Stays false even after setFinished(true).
        /// </summary>
        public virtual bool isFinished()
        {
            return false;
        }

        public virtual void setFinished(bool finished)
        {
        }
    }
}
