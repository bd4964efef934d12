/*
 * Adapts an InvocationData to the IStackElement interface. Nearly every member forwards unchanged
 * to the wrapped object, so reads and writes through the wrapper act on the same invocation state
 * as direct calls. The wrapper's own state is only the parent link, which getParent and setParent
 * keep apart from the wrapped data. It never reports itself finished and ignores setFinished.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace
{
    public sealed class WrappedInvocationData : IStackElement
    {
        /// <summary>
        /// Must be non-null: the constructor stores it unchecked and each forwarding member
        /// dereferences it.
        /// </summary>
        private InvocationData fData;
        /// <summary>
        /// Null until setParent is called; kept only in the wrapper and never passed to the wrapped
        /// InvocationData.
        /// </summary>
        private IStackElement fParent;

        public WrappedInvocationData(InvocationData fData)
        {
            this.fData = fData;
        }

        /// <summary>
        /// Returns the wrapped object itself, so changes made through it are visible through the
        /// wrapper and the reverse.
        /// </summary>
        public InvocationData getInvocationData()
        {
            return fData;
        }

        /// <summary>
        /// Cursor additions go straight into the wrapped data; the wrapper keeps no list of its own
        /// and does no copying or checking.
        /// </summary>
        public void addAppMapSocketCursor(ITransactionElement cursorElement)
        {
            fData.addAppMapSocketCursor(cursorElement);
        }

        public void addParameterCallbacks(MapGlue parameters)
        {
            fData.addParameterCallbacks(parameters);
        }

        /// <summary>
        /// Named values live in the wrapped data, so put and get_Renamed on two wrappers around one
        /// InvocationData share the same entries.
        /// </summary>
        public object get_Renamed(string name)
        {
            return fData.get_Renamed(name);
        }

        public IteratorGlue getAppMapSocketCursors()
        {
            return fData.getAppMapSocketCursors();
        }

        public string getComponentName()
        {
            return fData.getComponentName();
        }

        public ITransactionElement getCursor()
        {
            return fData.getCursor();
        }

        public ITransactionElement getLastFrontendCursor()
        {
            return fData.getLastFrontendCursor();
        }

        public ThreadGlue getMyThread()
        {
            return fData.getMyThread();
        }

        public MapGlue getParameterCallbacks(MapGlue parameters)
        {
            return fData.getParameterCallbacks(parameters);
        }

        /// <summary>
        /// Unlike the rest of the interface, the parent comes from this wrapper's field and not
        /// from the wrapped data.
        /// </summary>
        public IStackElement getParent()
        {
            return fParent;
        }

        public void setParent(IStackElement element)
        {
            fParent = element;
        }

        public IStallPoint getStallPoint()
        {
            return fData.getStallPoint();
        }

        public ITransactionElement getStartCursorAt(int j)
        {
            return fData.getStartCursorAt(j);
        }

        public int getStartCursorsCount()
        {
            return fData.getStartCursorsCount();
        }

        public IteratorGlue getStartCursorsIterator()
        {
            return fData.getStartCursorsIterator();
        }

        public int getStartInstancePositionAt(int tracerIndex)
        {
            return fData.getStartInstancePositionAt(tracerIndex);
        }

        public ITransactionElement getStartTransactionElement()
        {
            return fData.getStartTransactionElement();
        }

        public TransactionCollectStatus getTransactionCollectionStatus()
        {
            return fData.getTransactionCollectionStatus();
        }

        public ListGlue getTransactionInstanceList()
        {
            return fData.getTransactionInstanceList();
        }

        /// <summary>
        /// Elapsed, start and finish times are all read from the wrapped data, so they reflect
        /// whatever timing it has recorded.
        /// </summary>
        public long getWallClockElapsedTime()
        {
            return fData.getWallClockElapsedTime();
        }

        public long getWallClockFinishTime()
        {
            return fData.getWallClockFinishTime();
        }

        public long getWallClockStartTime()
        {
            return fData.getWallClockStartTime();
        }

        public bool hasFrontBoundary()
        {
            return fData.hasFrontBoundary();
        }

        public bool hasInvocationThrownException()
        {
            return fData.hasInvocationThrownException();
        }
        /// <summary>
        /// Stall state lives in the wrapped data, so setStalled and unsetStalled change what
        /// isStalled reports for every wrapper around it.
        /// </summary>
        public bool isStalled()
        {
            return fData.isStalled();
        }

        public bool isTransactionAborted()
        {
            return fData.isTransactionAborted();
        }

        public void markStartTransaction()
        {
            fData.markStartTransaction();
        }

        public void notifyStackElementOfNewCrossCorrelation(object key)
        {
            fData.notifyStackElementOfNewCrossCorrelation(key);
        }

        public object put(string name, object value_Renamed)
        {
            return fData.put(name, value_Renamed);
        }

        public void setCursor(ITransactionElement cursor)
        {
            fData.setCursor(cursor);
        }

        public void setLastFrontendCursor(ITransactionElement frontendCursor)
        {
            fData.setLastFrontendCursor(frontendCursor);
        }

        public void setParameterCallback(IInvocationDataParameterCallback invocationDataCallback)
        {
            fData.setParameterCallback(invocationDataCallback);
        }

        public void setStalled()
        {
            fData.setStalled();
        }

        public void setStartInstancePositionAt(int position, int tracerIndex)
        {
            fData.setStartInstancePositionAt(position, tracerIndex);
        }

        public void setStartTransactionElement(ITransactionElement element)
        {
            fData.setStartTransactionElement(element);
        }

        public void setTransactionCollectStatus(TransactionCollectStatus tcs)
        {
            fData.setTransactionCollectStatus(tcs);
        }

        public void unsetStalled()
        {
            fData.unsetStalled();
        }

        /// <summary>
        /// Always false, whatever setFinished received.
        /// </summary>
        public bool isFinished()
        {
            return false;
        }

        public void setFinished(bool finished)
        {
            // Discards the flag; finished state is neither stored here nor forwarded.
            return;
        }
    }
}
