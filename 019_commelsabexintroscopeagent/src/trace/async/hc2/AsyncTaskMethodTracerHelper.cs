/*
 * Keeps a correlation id as a string in the logical call context under one fixed key, so it can
 * follow a task-returning method's continuations. At a probe's entry, SetOrGetCorrelationID either
 * sets the id, which creates or reuses it, or gets the id, which restores it into a CorrelationId.
 * Other members store a raw id, read it back, or free the slot. All storage goes through
 * AsyncLocalHelper.
 */
using com.melsabex.introscope.agent.transactiontrace;
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using System.Reflection.Emit;
using com.melsabex.introscope.agent.common.util;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using com.melsabex.introscope.agent.IntroscopeAgent;
using com.melsabex.introscope.agent.trace.hc2;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    /// <summary>
    /// Class with helper methods to deal with async method tracing
    /// </summary>
    public class AsyncTaskMethodTracerHelper{

        /// <summary>
        /// Key under which the correlation ID is kept in the logical call context.
        /// </summary>
        private const string kAsyncCorrIdKey = "DX.APM.CorrId";



        #region for NetCore3.0
             /// <summary>
             /// This is a helper method for correlation Id setting on an instrumentd task returning method's entry probe
             /// </summary>
             /// <param name="probeID"></param>
             /// <param name="logger"></param>
             /// <param name="startNewAsyncTxn"></param>
            public static bool SetOrGetCorrelationID(ProbeIdentification probeID, IModuleFeedbackChannel logger, bool startNewAsyncTxn = false)
            {
                // Chooses the set path when a new async transaction is requested or when the
                // probe's descriptor names a Task or ValueTask return type. Every other method
                // takes the get path, which always reports false.
                bool corrIDSet = false;
                bool isLoggerDebugEnabled = logger != null && logger.isDebugEnabled();
                try
                {

                    if (isLoggerDebugEnabled)
                    {
                        logger.debug(string.Format("In SetOrGetCorrelationID, probe method info: {0}::{1}", probeID.getProbeClassName(), probeID.getProbeMethodName()));
                    }
                    // For example, a probe whose descriptor returns System.Threading.Tasks.Task
                    // takes the set path even when startNewAsyncTxn is false.
                    if (startNewAsyncTxn ||  AsyncTaskUtil.DoesTracedMethodTurnTask(probeID))
                    {
                        corrIDSet = SetCorrelationID(logger, startNewAsyncTxn);
                    }
                    else
                    {
                        corrIDSet = GetCorrelationID(logger);
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged, when there is a logger, and reported as false so tracing
                    // never breaks the instrumented call.
                    if (logger != null)
                    {
                        logger.error(string.Format("Exception in SetOrGetCorrelationID, error: {0}", e.Message));
                    }
                }
                return corrIDSet;
            }

       
        /// <summary>
        /// Returns true only when a new id was created and stored. Reusing an existing id returns
        /// false.
        /// </summary>
        public static bool SetCorrelationID(IModuleFeedbackChannel logger, bool startNewAsyncTxn = false )
        {
            bool corrIDSet = false;
            bool isLoggerDebugEnabled = logger != null && logger.isDebugEnabled();
            try
            {
                var corrId = GetAsyncLocalCorrelationId();
                // An id already in the slot is reused unless a new transaction is requested. For
                // example, with an id stored and startNewAsyncTxn false, a CorrelationId is built
                // from that id and the method returns false. With startNewAsyncTxn true, a fresh
                // id replaces it and the method returns true.
                if (corrId != null && !startNewAsyncTxn )
                {
                    new CorrelationId(corrId);
                    if (isLoggerDebugEnabled)
                    {
                        logger.debug(string.Format("Read Correlation ID: {0} from AsyncLocal context and set it in new CorrelationId(corrId)", corrId));
                    }
                }
                else
                {
                    // The fresh id comes from a new CorrelationId's outgoing header form, and that
                    // same string is what later probes read back from the slot.
                    corrId = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
                    SetAsyncLocalCorrelationId(corrId);
                    if (isLoggerDebugEnabled)
                    {
                        logger.debug(string.Format("Get the existing corrId from new CorrelationId().getOutgoingCorrelationIdStrippedForHeader() and set it in AsyncLocal Async. CorrId: {0}", corrId));
                    }
                    corrIDSet = true;
                }
         
            }
            catch (Exception e)
            {
                logger.error(string.Format("Exception in SetCorrelationID, error: {0}", e.Message));
            }
            return corrIDSet;
        }

        /// <summary>
        /// Restores a CorrelationId from the stored string when one exists. It always returns
        /// false, whether or not an id was found.
        /// </summary>
        public static bool GetCorrelationID(IModuleFeedbackChannel logger)
        {
            try
            {
                var asyncCorrelationId = GetAsyncLocalCorrelationId();
                if (asyncCorrelationId == null)
                {
                    // A missing id is logged only at trace level, not as an error.
                    if(logger != null && logger.isTraceEnabled()) {
                        logger.trace("Async Correlation ID was not set in the AsyncLocal context.");
                    }
                }
                else
                {
                    CorrelationId corrId = new CorrelationId(asyncCorrelationId);
                    if (logger != null && logger.isDebugEnabled())
                    {
                        logger.debug(string.Format("Read Correlation ID: {0} from AsyncLocal context and set it in new CorrelationId(corrId)", asyncCorrelationId));
                    }
                }
            }
            catch (Exception e)
            {
                logger.error(string.Format("Exception in GetCorrelationID, error: {0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// This helper method sets the AsyncLocal ThreadCorrelationId for hc2 to use. 
        /// </summary>
        /// <param name="rawCorrelationId"></param>
        public static bool UpdateCorrelationIdInAsyncLocal(String rawCorrelationId)
        {
            if (string.IsNullOrEmpty(rawCorrelationId))
            {
                return false;
            }

            SetAsyncLocalCorrelationId(rawCorrelationId);
            return true;
        }

        public static string GetCorrelationIdFromAsyncLocal()
        {
            return GetAsyncLocalCorrelationId();
        }

        /// <summary>
        /// This get the instrumented CorrelationID from the Sync. local storage to restore in hc2 
        /// </summary>
        /// <returns></returns>
        private static string GetAsyncLocalCorrelationId()
        {
            // The `as` cast turns anything that is not a string into null, so non-string data
            // under this key reads as "no id".
            object asyncLocalData = AsyncLocalHelper.GetAsyncLocalData(kAsyncCorrIdKey);
            return asyncLocalData as string;
        }

        /// <summary>
        /// This is used to serialize and preserve the instrumented CorrelationID for hc2 in Async. local storage 
        /// </summary>
        private static void SetAsyncLocalCorrelationId(string asyncLocalData)
        {
            AsyncLocalHelper.SetAsyncLocalData(kAsyncCorrIdKey, asyncLocalData);
        }

        /// <summary>
        /// This method free the correlation Id
        /// </summary>
        public static void FreeCorrelationIDInAsyncLocal(IModuleFeedbackChannel logger)
        {

            bool isLoggerDebugEnabled = logger != null && logger.isDebugEnabled();
            try
            {
                AsyncLocalHelper.FreeAsyncLocalData(kAsyncCorrIdKey);
                if (isLoggerDebugEnabled)
                {
                    logger.debug(string.Format("Free correlatgion ID in the Async local."));
                }
            }
            catch (Exception e)
            {
                logger.error(string.Format("Exception in ClearCorrelationID, error: {0}", e.Message));
            }
        }
            #endregion
    }
}
