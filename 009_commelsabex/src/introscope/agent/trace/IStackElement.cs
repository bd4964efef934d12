/*
 * Declares a per-invocation stack element: a parent link, the owning thread, wall-clock times, a
 * stall flag, string-keyed values, parameter callbacks, transaction cursors with collection
 * status, AppMap socket cursors and a finished flag.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;

namespace com.melsabex.introscope.agent.trace
{
    public interface IStackElement
    {
        /// <summary>
        /// The parent has this same interface type, so elements link into a chain.
        /// </summary>
        IStackElement getParent();
        ITransactionElement getCursor();
        void setCursor(ITransactionElement cursor);
        bool hasInvocationThrownException();
        ThreadGlue getMyThread();
        long getWallClockElapsedTime();
        long getWallClockStartTime();
        /// <summary>
        /// Stall state is a set/unset pair with no argument, read back through isStalled.
        /// </summary>
        void setStalled();
        bool isStalled();
        void unsetStalled();
        /// <summary>
        /// Start cursors can be read by count and index or through an iterator.
        /// </summary>
        int getStartCursorsCount();
        ITransactionElement getStartCursorAt(int j);
        IteratorGlue getStartCursorsIterator();
        /// <summary>
        /// get_Renamed and put make a string-keyed object store, and put returns an object.
        /// </summary>
        object get_Renamed(string name);
        object put(string name, object value);
        string getComponentName();
        long getWallClockFinishTime();
        void addParameterCallbacks(MapGlue parameters);
        MapGlue getParameterCallbacks(MapGlue parameters);
        void setParameterCallback(IInvocationDataParameterCallback invocationDataCallback);
        void markStartTransaction();
        bool hasFrontBoundary();
        ITransactionElement getLastFrontendCursor();
        ITransactionElement getStartTransactionElement();
        void setStartTransactionElement(ITransactionElement element);
        void setLastFrontendCursor(ITransactionElement frontendCursor);
        /// <summary>
        /// Start instance positions are stored and read by tracerIndex, and setting one needs both
        /// the position and that index.
        /// </summary>
        void setStartInstancePositionAt(int position, int tracerIndex);
        int getStartInstancePositionAt(int tracerIndex);
        ListGlue getTransactionInstanceList();
        bool isTransactionAborted();
        TransactionCollectStatus getTransactionCollectionStatus();
        void setTransactionCollectStatus(TransactionCollectStatus tcs);
        IStallPoint getStallPoint();
        void addAppMapSocketCursor(ITransactionElement cursorElement);
        IteratorGlue getAppMapSocketCursors();
        void notifyStackElementOfNewCrossCorrelation(object key);
        void setFinished(bool finished);
        bool isFinished();
    }
}
