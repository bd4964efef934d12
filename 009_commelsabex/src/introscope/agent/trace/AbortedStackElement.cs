/*
 * Gives a stack element that does nothing. Every query answers null, zero or false, and every
 * setter or add has an empty body, so code holding an IStackElement can call it without first
 * checking the element for null. One shared object is kept in kInstance and returned by
 * getInstance. All members are virtual, so a subclass can override single answers.
 */
using com.melsabex;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// This class is a variant of the Null Object pattern (aka, Nil, Guard)
	/// 
	/// It is meant to be a "Prototype" container on which "Undefined"
	/// operations may be invoked without returning any state 
	/// </summary>
	public class AbortedStackElement : IStackElement
	{
		/// <summary>
		/// Created once when the type is initialised; the element holds no state, so one object can
		/// be shared wherever it is needed.
		/// </summary>
		public static readonly IStackElement kInstance = new AbortedStackElement();

        public virtual void setNotTop(bool b)
        {
        }

        /// <summary>
        /// Returns null, so a loop that follows getParent until null stops at this element.
        /// </summary>
        public virtual IStackElement getParent()
        {
            return null;
        }

        public virtual ITransactionElement getCursor()
        {
            return null;
        }

        public virtual void setCursor(ITransactionElement cursor)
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
        /// Start and elapsed times are both 0, so any duration read from this element is zero.
        /// </summary>
        public virtual long getWallClockElapsedTime()
        {
            return 0;
        }

        public virtual long getWallClockStartTime()
        {
            return 0;
        }

        /// <summary>
        /// Stores nothing, so isStalled still returns false afterwards; setFinished with isFinished
        /// and setNotTop with isNotTop behave the same way.
        /// </summary>
        public virtual void setStalled()
        {
        }

        public virtual bool isStalled()
        {
            return false;
        }

        public virtual void unsetStalled()
        {
        }

        /// <summary>
        /// A count of zero keeps an index loop from 0 to the count from running.
        /// getStartCursorsIterator below returns null rather than an empty iterator, so its result
        /// must be checked before use.
        /// </summary>
        public virtual int getStartCursorsCount()
        {
            return 0;
        }

        public virtual ITransactionElement getStartCursorAt(int j)
        {
            return null;
        }

        public virtual IteratorGlue getStartCursorsIterator()
        {
            return null;
        }

        public virtual object get_Renamed(string name)
        {
            return null;
        }

        /// <summary>
        /// Drops the value and returns null, as though nothing was stored under the name before;
        /// get_Renamed likewise never finds a value.
        /// </summary>
        public virtual object put(string name, object value_Renamed)
        {
            return null;
        }

        public virtual string getComponentName()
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

        public virtual ITransactionElement getLastFrontendCursor()
        {
            return null;
        }

        public virtual void setLastFrontendCursor(ITransactionElement frontendCursor)
        {
        }

        public virtual void setStartInstancePositionAt(int position, int tracerIndex)
        {
        }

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

        /// <summary>
        /// Returns the same kInstance on every call, which saves an allocation per use.
        /// </summary>
        public static IStackElement getInstance()
        {
            return kInstance;
        }

        public virtual TransactionCollectStatus getTransactionCollectionStatus()
        {
            return null;
        }

        public virtual void setTransactionCollectStatus(TransactionCollectStatus tcs)
        {
        }

        public virtual ITransactionElement getStartTransactionElement()
        {
            return null;
        }

        public virtual void setStartTransactionElement(ITransactionElement element)
        {
        }

        /// <summary>
        /// Returns null, as do the transaction status and start element getters, so callers must
        /// test the result before using it.
        /// </summary>
        public virtual IStallPoint getStallPoint()
        {
            return null;
        }

        public virtual void addAppMapSocketCursor(ITransactionElement cursorElement)
        {
        }

        public virtual IteratorGlue getAppMapSocketCursors()
        {
            return null;
        }

        public virtual void notifyStackElementOfNewCrossCorrelation(object key)
        {
        }

        public virtual bool isFinished()
        {
            return false;
        }

        public virtual void setFinished(bool finished)
        {
        }

		}
};
