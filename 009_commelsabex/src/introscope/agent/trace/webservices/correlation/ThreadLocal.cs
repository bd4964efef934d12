using System;
using System.Runtime.CompilerServices;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.introscope.agent.trace.webservices.correlation
{
    /// <summary>
    /// Wrapper on java.lang.ThreadLocal To support the web service correlation we need to store the next corId in the thread context. This is done
    /// using ThreadLocal.
    /// </summary>
    public class ThreadLocal
    {
        /// <summary>
        /// Per-thread slot name. All static methods share one instance, so there is a single ID
        /// slot per thread.
        /// </summary>
        private const System.String kCorIDKey = "com.melsabex.introscope.webservice.CorID";
        
        private static readonly com.melsabex.introscope.agent.trace.webservices.correlation.ThreadLocal Instance = new com.melsabex.introscope.agent.trace.webservices.correlation.ThreadLocal(kCorIDKey);
        
        /// <summary>
        /// Lower bound of the random part of the corID
        /// </summary>
        private static readonly int kMin = 0;
        
        /// <summary>
        /// Upper bound (exclusive) of the random part of the corID
        /// </summary>
        private static readonly int kMax = 999;
        
        /// <summary>
        /// Random used to get a difference in corID.
        /// </summary>
        private System.Random fRandom;
        
        private readonly NamedThreadLocal fTLSCorID;
        
        private readonly System.Object fLock = new System.Object();
        
        /// <summary> Constructor</summary>
        private ThreadLocal(System.String key)
        {
            fRandom = new System.Random();
            fTLSCorID = new NamedThreadLocal(key);
        }
        
        /// <summary>
        /// Sets an unique CorID
        /// </summary>
        public void setCorID()
        {
            // Ticks are 100 ns, so dividing by 10000 gives milliseconds. For example, stamp
            // 63700000000000 with rand 7 gives "637000000000007". The random part is not padded.
            long stamp = DateTime.Now.Ticks / 10000;
            long rand = getNext();
            System.String corID = stamp + System.Convert.ToString(rand);
            ContextProperty corIDProperty = new ContextProperty(corID);
            setCorID(corIDProperty);
        }
        
        /// <summary>
        /// Sets an CorIDval
        /// </summary>
        /// <param name="o">The corID to be set
        /// </param>
        public void setCorID(ContextProperty o)
        {
            fTLSCorID.setValue(o);
        }
        
        /// <summary>
        /// Gets the CorIDval
        /// </summary>
        /// <returns> the corID
        /// </returns>
        public ContextProperty getCorID()
        {
            return (ContextProperty) fTLSCorID.getValue();
        }
        
        /// <summary> To get random number.
        /// </summary>
        private long getNext()
        {
            System.Int64 rand;
            // The lock is needed because System.Random is shared by all threads and is not safe
            // for concurrent use.
            lock (fLock)
            {
                rand = (long) fRandom.Next(kMin, kMax);
            }
            return rand;

        }
        
        /// <summary> Return the corID from the current thread context</summary>
        public static ContextProperty getCorIDFromCurrentThreadContext()
        {
            return Instance.getCorID();
        }
        
        /// <summary> Inserts the corID in thread context, if its not already there</summary>
        public static void  insertCorIDIntoThreadContext()
        {
            if (getCorIDFromCurrentThreadContext() == null)
            {
                Instance.setCorID();
            }
        }

        /// <summary> Insert a corID into the current thread context.</summary>
        public static void  insertCorIDIntoThreadContext(ContextProperty corID)
        {
            Instance.setCorID(corID);
        }
        
        /// <summary> Removes the corID from the current thread context.</summary>
        public static void  removeCorIDFromThreadContext()
        {
            // Clears the slot by storing null, which makes insertCorIDIntoThreadContext create a
            // new ID on its next call.
            Instance.setCorID((ContextProperty) null);
        }
    }
}
