/*
 * Reads two things from an async state machine instance (the invocation object of a probed call)
 * by reflection: its integer state, and the Task held inside its method-builder field. Two helpers
 * then test a task's status and pull out its exception. Field accessors are found by scanning
 * public fields by name. They are cached per runtime type name in thread-static dictionaries, so
 * each thread builds its own cache. IsTaskInFinalState and GetExceptionFromTask take a task
 * object, such as the one GetTaskFromStateMachine returns.
 */
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.transaction;
using com.melsabex.util.feedback;
using com.melsabex.util;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    static class AsyncStateMachineProcessor
    {
        /// <summary>
        /// Maps a type's full name to a generated getter for its state field. A ThreadStatic
        /// initializer runs only on the first thread that touches the class, so other threads see
        /// null here. That is why StateGetters creates the dictionary lazily on each thread.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Func<object, int>> sStateGetters = new Dictionary<string, Func<object, int>>();
        private static Dictionary<string, Func<object, int>> StateGetters
        {
            get
            {
                if (sStateGetters == null)
                    sStateGetters = new Dictionary<string, Func<object, int>>();
                return sStateGetters;
            }
        }

        /// <summary>
        /// The same kind of per-thread cache, keyed by type full name, but for getters that return
        /// the builder field's value. BuilderGetters creates it lazily per thread for the same
        /// reason.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Func<object, object>> sBuilderGetters = new Dictionary<string, Func<object, object>>();
        private static Dictionary<string, Func<object, object>> BuilderGetters
        {
            get
            {
                if (sBuilderGetters == null)
                    sBuilderGetters = new Dictionary<string, Func<object, object>>();
                return sBuilderGetters;
            }
        }

        /// <summary>
        /// Returns the state machine's current integer state. It returns null when the direct field
        /// read yields a value that is not an Int32. The location text appears only in debug
        /// messages.
        /// </summary>
        internal static int? GetState(InvocationData data, IModuleFeedbackChannel logger, com.melsabex.util.feedback.Module module, string location)
        {

            bool isDebugLoggingEnabled = logger.isDebugEnabled(module);

            object invoctionObject = data.getInvocationObject();
            Type type = invoctionObject.GetType();

            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Func<object, int> stateGetter = null;
            string sInvoctionClassName = type.FullName;
            FieldInfo stateField = null;
            // On a cache miss, the first public field whose name contains "state" (case-sensitive)
            // is used, and the scan stops there either way.
            if (!StateGetters.TryGetValue(sInvoctionClassName, out stateGetter)) // if cache don't have this entry
            {
                FieldInfo[] fields = type.GetFields();
                foreach (FieldInfo field in fields)
                {
                    if (field.Name.Contains("state"))
                    {
                        stateGetter = ReflectionUtil.GenerateGetter<int>(field);
                        // Only a successfully generated getter is cached. When generation returns
                        // null, the field itself is kept for a direct reflective read, and the
                        // scan runs again on the next call for this type.
                        if (stateGetter != null) StateGetters[sInvoctionClassName] = stateGetter;
                        else
                        {
                            // fall back to previous way of directly reading field values 
                            stateField = field;
                        }
                        // With debug off, the loop breaks here and skips the probe lookup that the
                        // debug message needs.
                        if (!isDebugLoggingEnabled) break;
                        ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
                        logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, (field='{3}'), Method={4}", threadId, location, type.Name, field.Name, probe.getProbeMethodName()));
                        break;
                    }
                }

            }

            // A cache hit skips the field scan entirely, so stateField is set only on a miss where
            // getter generation failed.
            if (stateGetter != null)
            {
                return stateGetter(invoctionObject);
            }
            else
            {
                object value = stateField.GetValue(invoctionObject);
                if (value is Int32)
                {
                    return (int)value;
                }
                else
                {
                    if (isDebugLoggingEnabled)
                        logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, unable to get 'state', fields = {3}", threadId, location, type.Name, type.GetFields()));
                }
            }
            return null;

        }

        /// <summary>
        /// Finds the builder field and returns the Task inside it. Returns null when no matching
        /// field, builder value or task is found.
        /// </summary>
        internal static object GetTaskFromStateMachine(InvocationData data, IModuleFeedbackChannel logger, com.melsabex.util.feedback.Module module, string location)
        {
            bool isDebugLoggingEnabled = logger.isDebugEnabled(module);

            object invoctionObject = data.getInvocationObject();
            Type type = invoctionObject.GetType();

            object builderObject = null;
            Func<object, object> builderGetter = null;
            string sInvoctionClassName = type.FullName;
            FieldInfo builderField = null;
            if (!BuilderGetters.TryGetValue(sInvoctionClassName, out builderGetter)) // if cache don't have this entry
            {
                FieldInfo[] fields = type.GetFields();

                foreach (FieldInfo field in fields)
                {
                    // Both name and type must match. The type prefix accepts
                    // AsyncTaskMethodBuilder and its generic form AsyncTaskMethodBuilder`1, so
                    // builders of other kinds, such as AsyncVoidMethodBuilder, are passed over.
                    if (field.Name.Contains("builder") && field.FieldType.FullName.StartsWith("System.Runtime.CompilerServices.AsyncTaskMethodBuilder"))
                    {
                        builderGetter = ReflectionUtil.GenerateGetter<object>(field);
                        if (builderGetter != null)
                        {
                            BuilderGetters[sInvoctionClassName] = builderGetter;
                            break;
                        }
                        else
                        {
                            builderField = field;
                            break;
                        }
                    }
                }
            }

            // A cached or newly generated getter is used first. Otherwise the uncached field is
            // read directly, and if neither exists, builderObject stays null.
            if (builderGetter != null)
            {
                builderObject = builderGetter(invoctionObject);
            }
            else if (builderField != null)
            {
                builderObject = builderField.GetValue(invoctionObject);
            }

            if (builderObject != null)
            {
                // builderObject is a struct - and invoking a method on the struct copies it. So we'll use reflection
                // to get the Task (which is a referenced object)
                var taskObject = ReflectionUtil.GetFieldCached(builderObject, "m_task");

                // When a task is found, the debug branch reads Status, IsCanceled, IsCompleted and
                // IsFaulted by reflection only for the log line. The task is returned whether or
                // not debug is on.
                if (taskObject != null)
                {
                    if (isDebugLoggingEnabled)
                    {
                        int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                        logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, {3}", threadId, location, type.Name, taskObject));

                        Type taskType = taskObject.GetType();
                        logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, Status={3}, IsCanceled={4}, IsCompleted={5}, IsFaulted={6}",
                              threadId, location, type.Name, 
                              taskType.GetProperty("Status").GetValue(taskObject, null),
                              taskType.GetProperty("IsCanceled").GetValue(taskObject, null),
                              taskType.GetProperty("IsCompleted").GetValue(taskObject, null), 
                              taskType.GetProperty("IsFaulted").GetValue(taskObject, null)));
                    }
                    return taskObject;
                }
                else if (isDebugLoggingEnabled)
                {
                    int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                    logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, unable to get 'Task', properties = {3}", threadId, location, builderObject.GetType().Name, builderObject.GetType().GetProperties())); 
                    
                }
            }
            // Every failure path reaches this point, including the one after the 'Task' message
            // above, so a missing task also logs the 'builder' message.
            if (isDebugLoggingEnabled)
            {
                int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId; logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, unable to get 'builder', fields = {3}", threadId, location, type.Name, type.GetFields())); 
            }
            return null;
        }

        /// <summary>
        /// True only for the three terminal TaskStatus values, compared by name. A null task, or
        /// any other status such as Running or WaitingForActivation, gives false.
        /// </summary>
        internal static bool IsTaskInFinalState(object taskObject)
        {

            if (taskObject == null)
                return false;

            Type taskType = taskObject.GetType();
            Object status = taskType.GetProperty("Status").GetValue(taskObject, null);
            return status.ToString() == "RanToCompletion" 
                || status.ToString() == "Canceled"
                || status.ToString() == "Faulted";
        }

        /// <summary>
        /// Reads Task.Exception, which is an AggregateException when the task faulted, and returns
        /// its InnerException, the first wrapped exception. Returns null when the task has no
        /// exception. taskObject must be non-null, because GetType is called on it.
        /// </summary>
        internal static Exception GetExceptionFromTask(InvocationData data, object taskObject, IModuleFeedbackChannel logger, com.melsabex.util.feedback.Module module, string location)
        {
            object invoctionObject = data.getInvocationObject();
            Type type = invoctionObject.GetType();
            Type taskType = taskObject.GetType();

            int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            object aggrException = taskType.GetProperty("Exception").GetValue(taskObject, null);
            Exception innerException = null;
            if (aggrException != null)
            {
                logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, AggregateException={3}",
                                                       threadId, location, type.Name, aggrException));

                innerException = aggrException.GetType().GetProperty("InnerException").GetValue(aggrException, null) as Exception;
                if (innerException != null)
                {
                    logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, InnerException={3}",
                                                       threadId, location, type.Name, innerException));
                }
            }

            return innerException;
        }

    }
}
