/*
 * Emulates Java's ThreadLocal with a per-thread HashMapGlue, keyed by the ThreadLocalGlue instance
 * or, for NamedThreadLocal, by its name string. getValue fills an empty slot from initialValue on
 * first read, and null values are stored as a private sentinel and turned back into null on read.
 */
using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.dotnetglue.java.lang
{
    public class ThreadLocalGlue
    {
        /// <summary>
        /// With [ThreadStatic] each thread has its own field and the initializer covers only one
        /// thread, so every accessor checks for null and creates the wrapper when needed.
        /// </summary>
        [ThreadStatic]
        private static ThreadLocalWrapper threadSpecificData = null;

        private static Object fNullSentinal = new Object();

        public ThreadLocalGlue()
        {
            if (threadSpecificData == null)
            {
                threadSpecificData = new ThreadLocalWrapper();
            }
        }

        protected virtual Object initialValue()
        {
            return null;
        }

        protected void setValue(Object key, Object newValue)
        {
            if (threadSpecificData == null)
            {
                threadSpecificData = new ThreadLocalWrapper();
            }

            Object tempNewValue = newValue;
            if (tempNewValue == null)
            {
                // .Net (and Java) hash keys may not be null.
                tempNewValue = fNullSentinal;
            }

            threadSpecificData.wrappedThreadLocal.put(key, tempNewValue);
        }

        public void setValue(Object newValue)
        {
            this.setValue(this, newValue);
        }

        protected Object getValue(Object key)
        {
            Object result = null;

            if (threadSpecificData == null)
            {
                threadSpecificData = new ThreadLocalWrapper();
            }
            // A stored null comes back as the sentinel, so initialValue runs only while the slot
            // has never been set on this thread.
            if (threadSpecificData.wrappedThreadLocal.getValue(key) == null)
            {
                setValue(key, this.initialValue());
            }

            result = threadSpecificData.wrappedThreadLocal.getValue(key);

            if (result == fNullSentinal)
            {
                result = null;
            }

            return result;
        }

        public Object getValue()
        {
            return this.getValue(this);
        }
    }

    internal class ThreadLocalWrapper
    {
        public HashMapGlue wrappedThreadLocal = new HashMapGlue();
        public ThreadLocalWrapper()
        {
        }
    }

    public class NamedThreadLocal : ThreadLocalGlue
    {
        /// <summary>
        /// Two NamedThreadLocal objects with the same name share one slot on each thread.
        /// </summary>
        protected String nameKey = "";

        public NamedThreadLocal(String name)
        {
            nameKey = name;
        }

        /// <summary>
        /// These methods hide the base ones rather than override them, so a call through a
        /// ThreadLocalGlue reference keys by the instance, not by nameKey.
        /// </summary>
        public new void setValue(Object newValue)
        {
            base.setValue(this.nameKey, newValue);
        }

        public new Object getValue()
        {
            return base.getValue(this.nameKey);
        }
    }
}
