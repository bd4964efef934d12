/*
 * Keeps a registry of AsyncLocal<Object> slots, one per string key, so callers can store a value
 * that follows the current async flow without declaring their own AsyncLocal field. The dictionary
 * is static, shared by all threads and guarded by one lock, while each slot's value is seen only
 * by the flow that set it and by flows started from it afterwards.
 */
using com.melsabex.introscope.agent.transactiontrace;
using System;
using System.Collections.Generic;
using System.Threading;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    public class AsyncLocalHelper
    {
        private static Dictionary<string, AsyncLocal<Object>> _asyncLocalDataMap = null;
        /// <summary>
        /// Created lazily with a double check under the same lock the public methods take, so the
        /// dictionary is created only once.
        /// </summary>
        private static Dictionary<string, AsyncLocal<Object>> AsyncLocalDataMap
        {
            get
            {
                if (_asyncLocalDataMap == null)
                {
                    lock (locker)
                    {
                        if (_asyncLocalDataMap == null)
                        {
                            _asyncLocalDataMap = new Dictionary<string, AsyncLocal<Object>>();
                        }
                    }
                }
                return _asyncLocalDataMap;
            }
        }

        private static readonly object locker = new Object();
        /// <summary>
        /// Returns null in three cases: an empty key, an unknown key, or a slot with no value in
        /// this flow. Callers cannot tell these cases apart.
        /// </summary>
        public static Object GetAsyncLocalData(string asyncLocalDataKey)
        {
            if (string.IsNullOrEmpty(asyncLocalDataKey))
            {
                return null;
            }
            Object ret = null;
            lock (locker)
            {
                if (AsyncLocalDataMap.ContainsKey(asyncLocalDataKey)) {
                    AsyncLocal<Object> asyncLocalData = AsyncLocalDataMap[asyncLocalDataKey];
                    ret = asyncLocalData.Value;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reusing an existing slot means the new value is seen only by the current flow and by
        /// flows it starts later, while other flows keep their own value. Null or empty keys are
        /// silently ignored.
        /// </summary>
        public static void SetAsyncLocalData(string asyncLocalDataKey, Object asyncData)
        {
            if (string.IsNullOrEmpty(asyncLocalDataKey))
            {
                return;
            }
            lock (locker)
            {
                if (AsyncLocalDataMap.ContainsKey(asyncLocalDataKey))
                {
                    AsyncLocal<Object> asyncLocalData = AsyncLocalDataMap[asyncLocalDataKey];
                    asyncLocalData.Value = asyncData;
                }
                else
                {
                    AsyncLocal<Object> asyncLocalData = new AsyncLocal<Object>();
                    asyncLocalData.Value = asyncData;
                    AsyncLocalDataMap[asyncLocalDataKey] = asyncLocalData;
                }
            }
        }

        /// <summary>
        /// Clears the value in the current flow, then removes the slot for every flow. A later Set
        /// creates a fresh AsyncLocal whose value starts unset in all contexts.
        /// </summary>
        public static void FreeAsyncLocalData(string asyncLocalDataKey)
        {
            lock (locker)
            {
                if  (AsyncLocalDataMap.ContainsKey(asyncLocalDataKey))
                {
                    AsyncLocal<Object> asyncLocalData = AsyncLocalDataMap[asyncLocalDataKey];
                    asyncLocalData.Value = null;
                    AsyncLocalDataMap.Remove(asyncLocalDataKey);
                }
            }
        }
    }
}
