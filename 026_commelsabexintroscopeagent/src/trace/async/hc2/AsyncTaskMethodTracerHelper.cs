/*
 * Stores the current async flow's correlation ID as a string in AsyncLocalHelper under one fixed
 * key and moves it to and from CorrelationId objects. SetOrGetCorrelationID chooses the set path
 * when a new async transaction is requested or the probed method's descriptor shows a Task or
 * ValueTask before its parameter list; otherwise it takes the read path. The set path reuses a
 * stored ID unless a new transaction is forced, and otherwise stores a freshly created outgoing
 * ID. FreeCorrelationIDInAsyncLocal removes the slot for every flow.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.dotnetglue;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    public class AsyncTaskMethodTracerHelper
    {
        /// <summary>
        /// Key of the AsyncLocalHelper slot; every read, write and free in this class goes through
        /// it.
        /// </summary>
        private const string kAsyncCorrIdKey = "DX.APM.CorrId";

        /// <summary>
        /// Returns true only when SetCorrelationID stored a new ID. The read path and any caught
        /// exception give false.
        /// </summary>
        public static bool SetOrGetCorrelationID(ProbeIdentification probeID, IModuleFeedbackChannel logger, bool startNewAsyncTxn = false)
        {
            bool ret = false;
            bool isEnableDebugLog = logger != null ? logger.isDebugEnabled() : false;
            
            try
            {
                if (isEnableDebugLog)
                {
                    logger.debug($"In SetOrGetCorrelationID, probe method info: {probeID.getProbeClassName()}::{probeID.getProbeMethodName()}");
                }
                // Example: a descriptor such as "System.Threading.Tasks.Task A::B(Int32)" contains
                // the Task type name before '(' and so takes the set path.
                if (startNewAsyncTxn || AsyncTaskUtil.DoesTracedMethodTurnTask(probeID))
                {
                    ret = SetCorrelationID(logger, startNewAsyncTxn);
                }
                else
                {
                    ret = GetCorrelationID(logger);
                }
            }
            catch (Exception e)
            {
                // Exceptions are swallowed so that tracing never breaks the traced call. Note that
                // logger may be null here.
                logger?.error($"Exception in SetOrGetCorrelationID, error: {e.Message}");
            }

            return ret;
        }
        public static bool SetCorrelationID(IModuleFeedbackChannel logger, bool startNewAsyncTxn = false)
        {
            bool ret = false;
            bool isEnableDebugLog = logger != null ? logger.isDebugEnabled() : false;

            try
            {
                string correlationId = GetAsyncLocalCorrelationId();
                // Example: with "X" already stored and startNewAsyncTxn false, "X" is loaded and
                // the method returns false. With startNewAsyncTxn true, "X" is replaced by a new
                // ID and the method returns true.
                if (correlationId != null && !startNewAsyncTxn) {
                    // The instance is not kept; any effect comes from the CorrelationId
                    // constructor taking the stored string.
                    new CorrelationId(correlationId);
                    if (isEnableDebugLog)
                    {
                        logger.debug($"Read Correlation ID: {correlationId} from AsyncLocal context and set it in new CorrelationId(corrId)");
                    }
                }
                else
                {
                    // The header-stripped outgoing form of a new CorrelationId is what gets
                    // stored, so later reads pass that form back to new CorrelationId(string).
                    correlationId = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
                    SetAsyncLocalCorrelationId(correlationId);
                    if (isEnableDebugLog)
                    {
                        logger.debug($"Get the existing corrId from new CorrelationId().getOutgoingCorrelationIdStrippedForHeader() and set it in AsyncLocal Async. CorrId: {correlationId}");
                    }
                    ret = true;
                }
            }
            catch (Exception e)
            {
                logger.error($"Exception in SetCorrelationID, error: {e.Message}");
            }

            return ret;
        }

        public static bool GetCorrelationID(IModuleFeedbackChannel logger)
        {
            try
            {
                string correlationId = GetAsyncLocalCorrelationId();
                if (correlationId == null)
                {
                    if (logger != null && logger.isTraceEnabled())
                    {
                        logger.trace("Async Correlation ID was not set in the AsyncLocal context.");
                    }
                }
                else
                {
                    new CorrelationId(correlationId);
                    if (logger != null && logger.isDebugEnabled())
                    {
                        logger.debug($"Read Correlation ID: {correlationId} from AsyncLocal context and set it in new CorrelationId(corrId)");
                    }
                }
            }
            catch (Exception e)
            {
                logger.error($"Exception in GetCorrelationID, error: {e.Message}");
            }

            // Always false, even after loading an ID, so SetOrGetCorrelationID reports false on
            // this path.
            return false;
        }

        /// <summary>
        /// Stores the given string as is, without building a CorrelationId. Returns false only when
        /// it is null or empty, in which case nothing is stored.
        /// </summary>
        public static bool UpdateCorrelationIdInAsyncLocal(string rawCorrelationId)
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

        private static string GetAsyncLocalCorrelationId()
        {
            object asyncLoalData = AsyncLocalHelper.GetAsyncLocalData(kAsyncCorrIdKey);

            // Returns null both when nothing is stored and when the stored value is not a string.
            return asyncLoalData as string;
        }

        private static void SetAsyncLocalCorrelationId(string asyncLocalData)
        {   
            AsyncLocalHelper.SetAsyncLocalData(kAsyncCorrIdKey, asyncLocalData);
        }

        /// <summary>
        /// Uses FreeAsyncLocalData, so the slot disappears for all flows; the next SetCorrelationID
        /// call creates a new one.
        /// </summary>
        public static void FreeCorrelationIDInAsyncLocal(IModuleFeedbackChannel logger)
        {
            bool isEnableDebugLog = logger != null ? logger.isDebugEnabled() : false;

            try
            {
                AsyncLocalHelper.FreeAsyncLocalData(kAsyncCorrIdKey);
                if (isEnableDebugLog)
                {
                    logger.debug($"Free correlatgion ID in the Async local.");
                }
            }
            catch (Exception e)
            {
                logger.error($"Exception in ClearCorrelationID, error: {e.Message}");
            }
        }
    }
}
