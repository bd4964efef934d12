using System.Collections.Generic;

using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using System;
using System.Web;
using System.Text;
using com.melsabex.util.text;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.common.util;
using Helper = com.melsabex.introscope.agent.common.util.Helper;
using com.melsabex.util.clock;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.feature
{
    /// <summary>
    /// Helper class for VirtualStackFeature. Contains static helper functions for Virtaul Stack AKA Autotrace.
    /// </summary>
    public class VirtualStackFeatureHelper
    {
        /// <summary>
        /// HTTP error code starts from 400. From the list: https://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html
        /// </summary>
        private const int FirstRealHttpError = 400;

        /// <summary>
        /// Helper to create an error message to report Autotrace triggered by abnormal HTTP error code. Mostly like it comes from ASP.Net placeholder.
        /// </summary>
        /// <param name="data"> Generated trace data </param>
        /// <returns>HTTP error code error message if succeed; null if failed to extract error code</returns>
        public static string GetHttpErrorCodeErrorMessage(InvocationData data)
        {
            // A probe with no captured arguments gives nothing to read a status from, so no
            // message is built even if HttpContext holds an error code.
            if (!data.hasInvocationParametersAvailable() || data.getInvocationParameterCount() == 0)
            {
                return null;
            }

            String statusDesc = null;
            // Defaults to 200 so that, when neither source yields a code, the threshold check
            // below returns null.
            IntegerGlue errCode = new IntegerGlue(200);

            // try to get the error code from HttpContext  current
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                HttpResponse response = context.Response;
                if (response != null)
                {
                    int code = response.StatusCode;
                    errCode = new IntegerGlue(code);
                    statusDesc = response.StatusDescription;
                }
            }

            // The first invocation argument, when it exposes Result.StatusCode, overrides the code
            // and description read from HttpContext.Current.
            if (data.getInvocationParameterCount() > 0)
            {
                Object invkParam = data.getInvocationParameterAsObject(0);
                if (invkParam != null)
                {
                    object statusCode = ReflectionUtil.GetProperty(invkParam, "Result", "StatusCode");
                    if (statusCode != null)
                    {
                        // Unboxing cast: a StatusCode that is not a boxed int throws
                        // InvalidCastException here.
                        int errCodeInt = (int)statusCode;
                        errCode = new IntegerGlue(errCodeInt);

                        object statusDescObj = ReflectionUtil.GetProperty(invkParam, "Result", "Value");
                        if (statusDescObj != null && statusDescObj is string)
                        {
                            statusDesc = statusDescObj as string;
                        }
                    }
                }
            }

            // Codes below 400, including the 200 default, are not reported; for example 404 yields
            // "HTTP Error Code 404" and 302 yields null.
            if (errCode.intValue() < VirtualStackFeatureHelper.FirstRealHttpError)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder("HTTP Error Code ");
            sb.Append(errCode.ToString());

            // Append status description if we have one
            if (statusDesc != null)
            {
                sb.Append(": ");
                sb.Append(statusDesc);
            }

            // The composed text is passed through limitSize before it is returned.
            return InvocationData.limitSize(sb.ToString());
        }

        /// <summary>
        /// Helper to comsume expcetion message would emit into different table
        /// </summary>
        /// <param name="error">The expception being caputre. Its type decide how to trace the message..</param>
        /// <param name="isAggregate">To indicate if it is AggregationException</param>
        /// <param name="errorMessageTable">The table containing mapping from "Exception message" to string</param>
        /// <param name="showOuterIfNoInner">Indicate if we want to the outer message if there is no inner exceptions.</param>
        /// <returns>The corresponding error message string</returns>
        public static string GetExceptionMessage(System.Exception error, ref bool isAggregate, ref Dictionary<string, string> errorMessageTable, bool showOuterIfNoInner = false)
        {
            string Message = string.Empty;
            string shortExceptionName = string.Empty;
            List<System.Exception> aggregateExceptionList = new List<System.Exception>();
            // Fills aggregateExceptionList with every inner exception and each one's
            // InnerException chain, in that order.
            bool isAggregateException = IsAggregateException(error, aggregateExceptionList);
            if (isAggregateException)
            {
                StringBuilder msg = new StringBuilder();
                msg.Append(  "Aggregate Error Message: ");
                msg.Append(error.Message);
                StringBuilder showException = new StringBuilder();
                showException.Append("AggregateException");
                int idx = 1;
                foreach (System.Exception e in aggregateExceptionList)
                {
                    // Index starts at 1, so with two inner exceptions the text reads "Aggregate
                    // Error Message: X; message 1: A; message 2: B".
                    string msgBlok = string.Format("; message {0}: {1}", idx, e.Message);
                    msg.Append(msgBlok);

                    string showExceptionBlok = string.Format("; {0}", e.GetType().Name);
                    showException.Append(showExceptionBlok);

                    // Add exception call back stack.
                    string exceptionCallbackStackDesc = string.Format("Exception Stack Trace {0}", idx);
                    if (errorMessageTable != null)
                    {
                        if (e.StackTrace != null)
                        {
                            // Dictionary.Add throws on a duplicate key, so a table passed in
                            // already holding "Exception Stack Trace n" makes this call fail.
                            errorMessageTable.Add(exceptionCallbackStackDesc, e.StackTrace.Trim());
                        }
                        else if (showOuterIfNoInner && error.StackTrace != null)
                        {
                            errorMessageTable.Add(exceptionCallbackStackDesc, error.StackTrace.Trim());
                        }
                    }

                    idx++;
                }
                Message = msg.ToString();
                shortExceptionName = showException.ToString();
            }
            else
            {
                Message = error.Message;
                // For a non-aggregate exception the message text, not the type name, is stored
                // under "Exception".
                shortExceptionName = error.Message;
            }

            if (errorMessageTable != null)
            {
                // Add throws if the caller's table already has these keys, so each call needs a
                // fresh table.
                errorMessageTable.Add("Error Message", Message);
                errorMessageTable.Add("Exception", shortExceptionName);
            }
            isAggregate = isAggregateException;
            return Message;
        }

        /// <summary>
        /// Helper to determine if the type name is AggregateException. isn't explicitly define . NET class
        /// </summary>
        /// <param name="error">The exception being checked.</param>
        /// <returns>True is yes; false otherwise</returns>
        /// <remarks>
        /// To support future other exception types, change this method and the GetExceptionMessage().
        /// </remarks>
        public static bool IsExceptionMatchAggregateException(System.Exception error)
        {
            bool result = false;
            if (error != null)
            {
                string name = error.GetType().Name;
                // Matched by case-insensitive simple type name, so any type named
                // AggregateException qualifies, whatever its namespace.
                if (string.Compare(name, "AggregateException", true) == 0)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Helper to submit the trace data
        /// </summary>
        /// <param name="tcdata">Submit the trace data to Agent.</param>
        /// <param name="invocationData"> Generated trace data </param>
        /// <param name="exception">The exception caused the trace.</param>
        public static void SubmitTransactionComponentData(IAgent agent, TransactionComponentData tcdata, InvocationData invocationData, System.Exception exception)
        {
            agent.IAgent_queueEvent(tcdata);
        }

        /// <summary>
        /// Helper to Harvest TransactionComponentData
        /// </summary>
        /// <param name="agent">To get to TransactionTraceController</param>
        /// <param name="root">Contains TxnTraceId for traces in AggregationExceptions</param>
        /// <param name="invocationData">InvocationData holding the traces collected for AggregationExceptions</param>
        public static void HarvestTransactionComponentData(IAgent agent, TransactionComponentData root, InvocationData invocationData)
        {
            if (invocationData != null && root != null)
            {
                // Only a List of TransactionComponentData stored under this key is harvested; a
                // missing entry or any other type is skipped.
                List<TransactionComponentData> subTcdata = invocationData.get_Renamed(AggregationExceptionErrorReportingKey) as List<TransactionComponentData>;

                if (subTcdata != null)
                {
                    string txnTraceId = root.getParameterValue("TxnTraceId");
                    // Without a TxnTraceId on the root, sub-traces cannot be tied to it, so none
                    // are reported.
                    if (string.IsNullOrEmpty(txnTraceId))
                    {
                        return;
                    }
                    
                    foreach (TransactionComponentData tcdata in subTcdata)
                    {
                        // Set Txn Id for sub component;
                        SetTransactionComponentData(tcdata, "TxnTraceId", txnTraceId);
                        
                        agent.IAgent_getTransactionTraceController().ITransactionTraceListener_reportTransaction(tcdata);
                    }
                }
            }
        }

        /// <summary>
        /// Set the TransactionComponentData prop to a value in a recursive fashion.
        /// </summary>
        /// <param name="tcData">The TransactionComponentData to start recursion based on.</param>
        /// <param name="propName">Prop to set</param>
        /// <param name="propValue">Value to set</param>
        public static void SetTransactionComponentData(TransactionComponentData tcData, string propName, string propValue)
        {
            if (tcData == null)
            {
                return;
            }

            tcData.setParameterValue(propName, propValue);

            int size = tcData.getCalledComponentCount();
            if (size == 0)
            {
                return;
            }
            for (int i = 0; i < size; i++)
            {
                TransactionComponentData subTcData = tcData.getCalledComponent(i);
                
                // Set Txn Id for sub component;
                SetTransactionComponentData(subTcData, propName, propValue);
            }
        }

        /// <summary>
        /// Helper to trace a exception to the AggregatorException's inner exception list.
        /// </summary>
        /// <param name="error">To-be-check Exception.</param>
        /// <param name="aggregateExceptionList">aggregate Exception List.</param>
        /// <returns>The result comes out after looking inside the given exception instance.</returns>
        public static bool IsAggregateException(System.Exception error, System.Collections.Generic.List<System.Exception> aggregateExceptionList)
        {
            bool result = false;

            // A null list makes even a real AggregateException report false.
            if (VirtualStackFeatureHelper.IsExceptionMatchAggregateException(error) && aggregateExceptionList != null)
            {
                result = true;
                object innerExceptionObj = com.melsabex.introscope.agent.common.util.Helper.GetProperty(error, "InnerExceptions");
                System.Collections.ObjectModel.ReadOnlyCollection<Exception> innerException = innerExceptionObj as System.Collections.ObjectModel.ReadOnlyCollection<Exception>;
                if (innerException != null)
                {
                    aggregateExceptionList.AddRange(innerException);

                    // Each inner exception's InnerException chain is flattened after all direct
                    // inner exceptions have been added.
                    foreach (System.Exception e in innerException)
                    {
                        object innerError = Helper.GetProperty(e, "InnerException");
                        while (innerError != null)
                        {
                            aggregateExceptionList.Add((System.Exception)innerError);
                            innerError = Helper.GetProperty(innerError, "InnerException");
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when any MelsabexStartTransactionInstance in data's list refers to this exact
        /// element instance (reference equality).
        /// </summary>
        public static bool IsTransactionElementHasTransactionInstance(ITransactionElement element, InvocationData data)
        {
            bool harvestWithTransactionInstance = false;
            ListGlue transactionInstanceList = data.getTransactionInstanceList();
            int transactionInstanceListSize = transactionInstanceList.size();
            for (int j = 0; j < transactionInstanceListSize; j++)
            {
                MelsabexStartTransactionInstance wtie = transactionInstanceList.getValue(j)
                        as MelsabexStartTransactionInstance;
                if (wtie != null)
                {
                    ITransactionElement otherElement = wtie.getTransactionElement();
                    if (element == otherElement)
                    {
                        harvestWithTransactionInstance = true;
                        break;
                    }
                }
            }
            return harvestWithTransactionInstance;
        }

        /// <summary>
        /// AggregateExceptions produce no snapshot here; only other errors reach
        /// getTransactionSnapshotFromStack.
        /// </summary>
        public static TransactionComponentData getTransactionSnapshotFromStackWithAggregateException(
            IStackElement data, ThreadGlue t, System.Exception error, String errorMessage)
        {
            List<System.Exception> aggregateExceptionList = new List<Exception>();
            bool aggregateException = VirtualStackFeatureHelper.IsAggregateException(error, aggregateExceptionList);
            if (aggregateException)
            {
                // We don't handle AggregateException now.
                return null;
            }
            else
            {
                return getTransactionSnapshotFromStack(data, t, error, errorMessage);
            }
        }

        public static TransactionComponentData getTransactionSnapshotFromStack(IStackElement data, ThreadGlue t, System.Exception error, String errorMessage)
        {
            StackGlue stack = new StackGlue();
            IStackElement stackElement = data;

            // The callback pushes elements while walking up the parents, so the outermost ancestor
            // is popped first and the tree is built root-down.
            StackRecursionHelper.staticSafeRecurseAccessParent(stackElement, new AnonymousClassIStackElementCallbackOnRecursion(stack));

            // Throws if the stack is empty, which happens when every element visited was filtered
            // out by the callback.
            IStackElement se = (IStackElement)stack.pop();
            System.Exception temporaryError = null;
            // Only the element the error was raised on gets the exception; ancestors get the error
            // message alone.
            if (se == data)
            {
                temporaryError = error;
            }
            else
            {
                temporaryError = null;
            }

            TransactionComponentData tcdata = null;
            if (se is InvocationData)
            {
                tcdata = getTransanctionSnapShotFromInvocationData(t, errorMessage, temporaryError, (InvocationData)se);
            }
            else
            {
                tcdata = getTransanctionSnapshotFromStackElement(t, errorMessage, temporaryError, se);
            }

            if (tcdata == null)
            {
                return null;
            }

            TransactionComponentData dataLineage = null;

            // Now find the last node of tc so far
            dataLineage = getLastComponent(tcdata);

            if (dataLineage != null)
            {
                while (!stack.isEmpty())
                {
                    se = (IStackElement)stack.pop();
                    if (se == data)
                    {
                        temporaryError = error;
                    }
                    else
                    {
                        temporaryError = null;
                    }

                    TransactionComponentData tempdata = null;
                    if (se is InvocationData)
                    {
                        tempdata = getTransanctionSnapShotFromInvocationData(t, errorMessage, temporaryError, (InvocationData)se);
                    }
                    else
                    {
                        tempdata = getTransanctionSnapshotFromStackElement(t, errorMessage, temporaryError, se);
                    }

                    if (tempdata != null)
                    {                        
                        dataLineage.tempChildren.add(tempdata);
                        // Children are re-realized after each add because subnodes are arrays
                        // copied from tempChildren.
                        realizeSubcomponent(dataLineage);
                        dataLineage = getLastComponent(tempdata);
                    }
                }
                // Wraps the trace in a business component unless the root already is one, so the
                // wrapper is never applied twice.
                if (!tcdata.getResource().StartsWith("Business Segment"))
                {
                    TransactionComponentData businessComponent = TransactionHarvestHelper.buildBusinessTransactionComponent(tcdata);
                    if (businessComponent != null)
                    {
                        
                        realizeSubcomponent(businessComponent);
                        tcdata = businessComponent;
                    }
                }
                // Set on whichever node ends up as the root, after any business wrapping.
                tcdata.setParameterValue("Trace Type", "ErrorSnapshot");
            }

            return tcdata;
        }

        /// <summary>
        /// Get the last Component with recursion.
        /// </summary>
        /// <param name="root">the first node of the transaction component loop.</param>
        /// <returns>the last node of the transaction component loop.</returns>
        private static TransactionComponentData getLastComponent(TransactionComponentData root)
        {
            TransactionComponentData lastNode = root;
            // Follows only the first subnode at each level, which is enough for the single-child
            // chains built here.
            while (lastNode.getSubNodeCount() > 0)
            {
                lastNode = (TransactionComponentData)lastNode.getSubNode(0);
            }

            return lastNode;
        }

        /// <summary>
        /// Fill the Component parameter with the exception and error message info.
        /// </summary>
        /// <param name="component">To-be-modifed TransactionComponentData.</param>
        /// <param name="data"> Generated trace data </param>
        /// <param name="t">Thread that callbacks the method that triggered the agent to to call this method.</param>
        /// <param name="errorMessage">error cause by a Builder or tracer.</param>
        /// <param name="error">Exception class containing necessary dump info.</param>
        private static void fillComponentParams(TransactionComponentData component, InvocationData data, ThreadGlue t, String errorMessage, System.Exception error)
        {
            HashMapGlue props = new HashMapGlue();
            // The map is attached before it is filled, so every later put shows on the component.
            component.setParameters(props);
            props.put("Method", data.getProbeInformation().getProbeIdentification().getProbeMethodName());
            props.put(IDynamicInstrumentConstants_Fields.kMethodDescriptorKey, data.getProbeInformation().getProbeIdentification().getProbeMethodDescriptor());
            props.put(IDynamicInstrumentConstants_Fields.kClassKey, data.getProbeInformation().getProbeIdentification().getRuntimeFullClassName());
            data.addParameterCallbacks(props);
            IFactoryLevelParameterCallback[] callbacks = data.getProbeInformation().getCallbacks();
            int callbacksLength = callbacks.Length;
            for (int i = 0; i < callbacksLength; i++)
            {
                if (callbacks[i] != null)
                {
                    callbacks[i].IFactoryLevelParameterCallback_addParameters(props);
                }
            }

            // A null thread is treated like a missing thread group: only a debug line, no thread
            // names.
            com.melsabex.dotnetglue.java.lang.ThreadGroupGlue group = t == null ? null : t.getThreadGroup();
            if (group == null)
            {
                try
                {
                    if (AgentShim.getAgent().IAgent_getModuleFeedback().isDebugEnabled())
                    {
                        AgentShim.getAgent().IAgent_getModuleFeedback().debug("Threadgroup for thread is null");
                    }
                }
                catch (AgentNotAvailableException)
                {
                    // Can't do anything since agent is not available.
                }
            }
            else
            {
                String threadName = InvocationData.limitSize(t.getName());
                if (threadName != null)
                {
                    props.put("Thread Name", threadName);
                }

                String groupName = InvocationData.limitSize(group.getName());
                if (groupName != null)
                {
                    props.put("Thread Group Name", groupName);
                }
            }

            if (error != null)
            {
                bool isAggregateException = false;
                Dictionary<string, string> errorMessageTable = new Dictionary<string, string>();
                string eMsg = VirtualStackFeatureHelper.GetExceptionMessage(error, ref isAggregateException, ref errorMessageTable);
                if (isAggregateException)
                {
                    // In this case, the entire trace is regarded as one transaction with multiple nested errors
                    props.put(kAutoTriggerCriterionKey, kErrorSnapshotTracingKey);
                    SharedCrossProcessData crossProcessData = AgentShim.getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
                    String corData = crossProcessData.getCorrelationID();
                    if (!string.IsNullOrEmpty(corData))
                    {
                        props.put("CorCrossProcessData", corData);
                    }
                    foreach (var msg in errorMessageTable)
                    {
                        String errMsg = InvocationData.limitSize(msg.Value);
                        props.put(msg.Key, errMsg);
                    }
                }
                else
                {
                    props.put("Exception", InvocationData.limitSize(eMsg));
                }
                props.put("Trace Type", "ErrorSnapshot");
            }

            // An explicit error message is recorded even without an exception, and either one
            // marks the trace as an error snapshot.
            if (errorMessage != null)
            {
                props.put("Error Message", InvocationData.limitSize(errorMessage));
                props.put("Trace Type", "ErrorSnapshot");
            }
        }

        /// <summary>
        /// Build a TransactionComponentData from the given InvocationData.
        /// </summary>
        /// <param name="t">Thread that callbacks the method that triggered the agent to to call this method.</param>
        /// <param name="errorMessage">error cause by a Builder or tracer.</param>
        /// <param name="error">Exception class containing necessary dump info.</param>
        /// <param name="data"> Generated trace data </param>
        /// <returns>the built TransactionComponentData or null if failed.</returns>
        public static TransactionComponentData getTransanctionSnapShotFromInvocationData(ThreadGlue t, String
                errorMessage, System.Exception error, InvocationData data)
        {
            long wallclockstarttime = data.getWallClockStartTime();
            // Elapsed time runs up to now, since the invocation has not finished when the snapshot
            // is taken.
            long wallclockelapsedtime = MasterClock.currentTimeMillis() - wallclockstarttime;

            TransactionComponentData root = null;
            TransactionComponentData parent = null;
            TransactionComponentData transactionData = null;
            bool isFirstTransactionData = false;
            System.Collections.Generic.List<string> componentNameLst = new System.Collections.Generic.List<string>();

            if (data.getCursor() == null)
            {
                ITracer[] tracers = data.getTracersByType(null);
                // Walked from last to first, so the last matching tracer becomes the root and
                // earlier ones nest below it as a chain.
                for (int i = tracers.Length - 1; i >= 0; i--)
                {
                    if (tracers[i] != null)
                    {
                        BlamePointTracer bpTracer = tracers[i] as BlamePointTracer;
                        if (bpTracer != null)
                        {
                            try
                            {
                                String componentName = bpTracer.getComponentName(data);
                                // Names containing "{" are skipped.
                                if (componentName != null && !componentName.Contains("{"))
                                {
                                    componentNameLst.Add(componentName);
                                    transactionData = TransactionComponentData.createMilliSecTransactionComponentData(componentName, wallclockstarttime, wallclockelapsedtime);
                                    fillComponentParams(transactionData, data, t, errorMessage, error);
                                    transactionData.tempChildren = new ArrayListGlue(4);

                                    if (!isFirstTransactionData)
                                    {
                                        root = transactionData;
                                        parent = root;
                                        isFirstTransactionData = true;
                                    }
                                    else
                                    {
                                        parent.tempChildren.add(transactionData);
                                        parent = transactionData;
                                    }
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
            }
            else
            {
                int startCursorSize = data.getStartCursorsCount();
                for (int i = 0; i < startCursorSize; i++)
                {
                    string componentName = null;
                    ITransactionElement element = data.getStartCursorAt(i);
                    if (element is BlameTransactionElement)
                    {
                        componentName = ((BlameTransactionElement)element).getComponentName();
                    }

                    if (componentName == null)
                    {
                        // Falls back to the name stored at the same cursor index when the element
                        // carries none.
                        componentName = data.getComponentNameAt(i);
                    }
                    if (componentName != null)
                    {
                        transactionData = TransactionComponentData.createMilliSecTransactionComponentData(componentName, wallclockstarttime, wallclockelapsedtime);
                        fillComponentParams(transactionData, data, t, errorMessage, error);
                        transactionData.tempChildren = new ArrayListGlue(4);

                        if (!isFirstTransactionData)
                        {
                            root = transactionData;
                            parent = root;
                            isFirstTransactionData = true;
                        }
                        else
                        {
                            parent.tempChildren.add(transactionData);
                            parent = transactionData;
                        }
                    }
                }
            }
            
            if (root != null)
            {
                // Converts the tempChildren lists into subnode arrays down the whole chain; a null
                // root means no component could be named.
                realizeSubcomponent(root);
            }
            return root;
        }


        /// <summary>
        /// The helper to generate the "generic" trace, usually this function serves as a last resort
        /// for traces that do not have explicit information to make a structured trace.
        /// </summary>
        /// <param name="t">Thread that callbacks the method that triggered the agent to to call this method.</param>
        /// <param name="errorMessage">error cause by a Builder or tracer.</param>
        /// <param name="error">Exception class containing necessary dump info.</param>
        /// <param name="data"> Generated trace data </param>
        /// <returns>The Transaction component containing all the necessary trace info.</returns>
        public static TransactionComponentData getTransanctionSnapshotFromStackElement(ThreadGlue t, String errorMessage, System.Exception error, IStackElement data)
        {
            long wallclockstarttime = data.getWallClockStartTime();
            long wallclockelapsedtime = MasterClock.currentTimeMillis() - wallclockstarttime;

            TransactionComponentData component = TransactionComponentData.createMilliSecTransactionComponentData(data.getComponentName(), wallclockstarttime, wallclockelapsedtime);
            HashMapGlue props = new HashMapGlue();
            component.setParameters(props);
            // data was already dereferenced above, so this check never fails at this point.
            if (data != null)
            {
                VirtualStack.addParameterCallbacks(props, data);
                data.addParameterCallbacks(props);
            }

            if (error != null)
            {
                bool isAggregateException = false;
                Dictionary<string, string> errorMessageTable = new Dictionary<string, string>();
                string eMsg = VirtualStackFeatureHelper.GetExceptionMessage(error, ref isAggregateException, ref errorMessageTable);
                if (isAggregateException)
                {
                    // In this case, the entire trace is regarded as one transaction with multiple nested errors
                    props.put(kAutoTriggerCriterionKey, kErrorSnapshotTracingKey);
                    SharedCrossProcessData crossProcessData = AgentShim.getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
                    String corData = crossProcessData.getCorrelationID();
                    if (!string.IsNullOrEmpty(corData))
                    {
                        props.put("CorCrossProcessData", corData);
                    }
                    foreach (var msg in errorMessageTable)
                    {
                        String errMsg = InvocationData.limitSize(msg.Value);
                        props.put(msg.Key, errMsg);
                    }
                }
                else
                {
                    props.put("Exception", InvocationData.limitSize(eMsg));
                }
                props.put("Trace Type", "ErrorSnapshot");
            }

            if (errorMessage != null)
            {
                props.put("Error Message", InvocationData.limitSize(errorMessage));
                props.put("Trace Type", "ErrorSnapshot");
            }

            // An empty list so callers can append children and realize it later.
            component.tempChildren = new ArrayListGlue(4);

            return component;
        }

        /// <summary>
        /// Converting the subComponent embeddded a componentData (TransactionComponentData) 
        ///     into a ListGlue type being "packed in" that componentData for  tempChildren
        ///     views.
        /// </summary>
        public static void realizeSubcomponent(TransactionComponentData root)
        {
            if (root == null)
            {
                return;
            }
            // Cache listGlue size.
            ListGlue rootChildren = root.tempChildren;
            int size = rootChildren.size();
            if (size == 0)
            {
                // An empty child list maps to the shared kNoCalledComponents value.
                root.setSubNodes(TransactionComponentData.kNoCalledComponents);
            }
            else
            {
                TransactionComponentData[] array = new TransactionComponentData[size];
                // The same array passed to toArray is recursed into, relying on toArray filling it
                // because it has exactly size slots.
                root.setSubNodes((TransactionComponentData[])rootChildren.toArray(array));
                for (int i = 0; i < size; i++)
                {
                    realizeSubcomponent(array[i]);
                }
            }
        }

        private static readonly String AggregationExceptionErrorReportingKey = "AggregationExceptionErrorReportingKey.key";

        /// <summary>
        /// Collects the visited stack elements onto a stack while walking up the parents.
        /// </summary>
        private class AnonymousClassIStackElementCallbackOnRecursion : IStackElementCallbackOnRecursion
        {
            public AnonymousClassIStackElementCallbackOnRecursion(StackGlue stack)
            {
                InitBlock(stack);
            }

            private void InitBlock(StackGlue stack)
            {
                this.stack = stack;
            }

            private StackGlue stack;
            public virtual bool doOnElement(IStackElement pivot)
            {
                // Stall subscribers and wrapped invocation data are left out of the snapshot
                // stack.
                if (!(pivot is INotAnOldModeStallSubscriber) && !(pivot is WrappedInvocationData))
                {
                    stack.push(pivot);
                }
                // Returning false on every element lets the recursion visit every parent.
                return false;
            }
        }

        /// <summary>
        /// Constant var to be used for checking the error snapshot within the auto-trace data extraction to 
        /// extra in case of an AggregateException being intcercepted. 
        /// </summary>
        public const string kAutoTriggerCriterionKey = "Autotrace Trigger Criteria";
        public const string kErrorSnapshotTracingKey = "AggregationException Error Reporting";
    }
}
