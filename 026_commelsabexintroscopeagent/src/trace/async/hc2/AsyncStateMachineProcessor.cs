/*
 * Reads the integer state and the result task of an async state machine by reflection, for tracers
 * whose invocation object is that state machine. GetState and GetTaskFromStateMachine search the
 * machine's public fields once per type and thread. Each turns the field it finds into a compiled
 * getter through ReflectionUtil.GenerateGetter and caches it by the type's full name in a
 * thread-static dictionary, so later calls on that thread skip the search. The task returned by
 * GetTaskFromStateMachine can then go to IsTaskInFinalState and GetExceptionFromTask, which read
 * Status, Exception and InnerException by property name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using com.melsabex.util;
using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;


namespace com.melsabex.introscope.agent.trace.async.hc2
{
    internal static class AsyncStateMachineProcessor
    {
        /// <summary>
        /// Per-thread cache from a state machine type's full name to its compiled state getter. A
        /// [ThreadStatic] initializer runs only on the thread that initializes the class, and other
        /// threads start with null, so all access goes through StateGetters, which creates the
        /// dictionary on first use per thread. Each thread builds its own getters: the same type
        /// seen on two threads is searched and compiled twice.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<String, Func<Object, int>> sStateGetters = new Dictionary<String, Func<Object, int>>();
        static Dictionary<String, Func<Object, int>> StateGetters
        {
            get
            {
                if (sStateGetters == null)
                    sStateGetters = new Dictionary<String, Func<Object, int>>();
                return sStateGetters;
            }
        }

        /// <summary>
        /// Per-thread cache of compiled builder-field getters, keyed and lazily created the same
        /// way as sStateGetters.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<String, Func<Object, Object>> sBuilderGetters = new Dictionary<String, Func<Object, Object>>();
        static Dictionary<String, Func<Object, Object>> BuilderGetters
        {
            get
            {
                if (sBuilderGetters == null)
                    sBuilderGetters = new Dictionary<String, Func<Object, Object>>();
                return sBuilderGetters;
            }
        }

        /// <summary>
        /// Returns the state as an int, or null when the found field's value is not an Int32. On a
        /// cache miss it takes the first public field whose name contains "state". A compiled
        /// getter is cached. If GenerateGetter returns null, the field is read through
        /// FieldInfo.GetValue and nothing is cached, so the search repeats on every call for that
        /// type. The location text only labels the debug output.
        /// </summary>
        internal static int? GetState(InvocationData data, IModuleFeedbackChannel logger, Module module, String location)
        {
            bool bIsDebugEnabled = logger.isDebugEnabled(module);

            Object invocationObject = data.getInvocationObject();
            Type genaredStateMachineType = invocationObject.GetType();

            var theCurrentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            Func<Object, int> getState = null;
            var lookupKey = genaredStateMachineType.FullName;
            FieldInfo stateField = null;

            if (!StateGetters.TryGetValue(lookupKey, out getState))
            {
                FieldInfo[] fields = genaredStateMachineType.GetFields();
                foreach (FieldInfo field in fields)
                {
                    // Contains is case-sensitive, and the loop breaks at the first match, so later
                    // fields whose names contain "state" are never considered.
                    if (field.Name.Contains("state"))
                    {
                        getState = ReflectionUtil.GenerateGetter<int>(field);
                        if (getState != null)
                        {
                            StateGetters[lookupKey] = getState;
                        }
                        else 
                        {
                            stateField = field;
                        }

                        if (bIsDebugEnabled)
                        {
                            var ProperNameAndArgumentsOfProbedMethod = data.getProbeInformation().getProbeIdentification();
                            logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, (field='{3}'), Method={4}"
                                        , theCurrentThreadId, location, genaredStateMachineType.Name, field.Name, ProperNameAndArgumentsOfProbedMethod.getProbeMethodName()));
                        }
                        break;
                    }
                }
            }

            if (getState != null)
            {
                return getState(invocationObject);
            }
            else
            {
                Object value = stateField.GetValue(invocationObject);

                // Checking the boxed value first makes a state field of another type yield null
                // instead of a cast exception.
                if (value is Int32)
                {
                    return (Int32)value;
                }

                if (bIsDebugEnabled)
                {
                    logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, unable to get 'state', fields = {3}"
                        , theCurrentThreadId, location, genaredStateMachineType.Name, genaredStateMachineType.GetFields()));
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the builder's task object, or null when no suitable builder field or task is
        /// found. The builder field needs "builder" in its name and a type whose full name starts
        /// with System.Runtime.CompilerServices.AsyncTaskMethodBuilder, which matches the plain
        /// builder and its generic `1 form. The builder value is then searched for a field named
        /// m_task through ReflectionUtil.GetFieldCached. As in GetState, only a compiled getter is
        /// cached.
        /// </summary>
        internal static Object GetTaskFromStateMachine(InvocationData data, IModuleFeedbackChannel logger, Module module, String location)
        {
            bool bIsDebugEnabled = logger.isDebugEnabled(module);

            Object invocationObject = data.getInvocationObject();
            Type genaredStateMachineType = invocationObject.GetType();

            Object builderObject = null;
            Func<Object, Object> getBuilder = null;
            var lookupKey = genaredStateMachineType.FullName;
            FieldInfo builderField = null;

            if (!BuilderGetters.TryGetValue(lookupKey, out getBuilder))
            {
                FieldInfo[] fields = genaredStateMachineType.GetFields();
                foreach (FieldInfo field in fields)
                {
                    if (field.Name.Contains("builder") && field.FieldType.FullName.StartsWith("System.Runtime.CompilerServices.AsyncTaskMethodBuilder"))
                    {
                        getBuilder = ReflectionUtil.GenerateGetter<Object>(field);
                        if (getBuilder != null)
                        {
                            BuilderGetters[lookupKey] = getBuilder;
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

            // The compiled getter is preferred. builderField is only set when the search ran on
            // this call and GenerateGetter returned null.
            if (getBuilder != null)
            {
                builderObject = getBuilder(invocationObject);
            }
            else if (builderField != null)
            {
                builderObject = builderField.GetValue(invocationObject);
            }

            if (builderObject != null)
            {
                Object taskObject = ReflectionUtil.GetFieldCached(builderObject, "m_task");
                if (taskObject != null)
                {
                    // The extra Status, IsCanceled, IsCompleted and IsFaulted reads are separate
                    // reflection lookups and run only in debug mode.
                    if (bIsDebugEnabled)
                    {
                        var theCurrentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                        logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, {3}"
                            , theCurrentThreadId, location, genaredStateMachineType.Name, taskObject));

                        Type taskType = taskObject.GetType();
                        logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, Status={3}, IsCanceled={4}, IsCompleted={5}, IsFaulted={6}"
                            , theCurrentThreadId, location, genaredStateMachineType.Name
                            , taskType.GetProperty("Status").GetValue(taskObject, null)
                            , taskType.GetProperty("IsCanceled").GetValue(taskObject, null)
                            , taskType.GetProperty("IsCompleted").GetValue(taskObject, null)
                            , taskType.GetProperty("IsFaulted").GetValue(taskObject, null)));
                    }

                    return taskObject;
                }
                else if (bIsDebugEnabled)
                {
                    var theCurrentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                    logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, unable to get 'Task', properties = {3}"
                        , theCurrentThreadId, location, builderObject.GetType().Name, builderObject.GetType().GetProperties()));
                }
            }

            if (bIsDebugEnabled)
            {
                var theCurrentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, unable to get 'builder', fields = {3}"
                    , theCurrentThreadId, location, genaredStateMachineType.Name, genaredStateMachineType.GetFields()));
            }

            return null;
        }

        /// <summary>
        /// Returns true when the task's Status, compared by name, is RanToCompletion, Canceled or
        /// Faulted, the three TaskStatus values a task ends in. A null argument gives false. For
        /// example, a task still Running or WaitingForActivation gives false.
        /// </summary>
        internal static bool IsTaskInFinalState(object taskObject)
        {
            if (null == taskObject)
            {
                return false;
            }
            Type type = taskObject.GetType();
            object taskStatusValue = type.GetProperty("Status").GetValue(taskObject, null);
            return  String.Equals(taskStatusValue.ToString(), "RanToCompletion") 
                || String.Equals(taskStatusValue.ToString(), "Canceled") 
                || String.Equals(taskStatusValue.ToString(), "Faulted");
        }

        /// <summary>
        /// Returns the first inner exception of the task's AggregateException, or null when the
        /// task holds no exception. The invocation object supplies only its type name for the log
        /// lines. taskObject must not be null, because its type is read without a check.
        /// </summary>
        internal static Exception GetExceptionFromTask(InvocationData data, Object taskObject, IModuleFeedbackChannel logger, Module module, String location)
        {
            Object invocationObject = data.getInvocationObject();
            Type invocationObjectType = invocationObject.GetType();

            Type taskType = taskObject.GetType();
            var theCurrentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            Object aggregateexception = taskType.GetProperty("Exception").GetValue(taskObject, null);

            Exception exceptionIntasktask = null;
            if (aggregateexception != null)
            {
                logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, AggregateException={3}"
                    , theCurrentThreadId, location, invocationObjectType.Name, aggregateexception));

                // InnerException is the first wrapped exception; any further ones are not
                // returned.
                exceptionIntasktask = aggregateexception.GetType().GetProperty("InnerException").GetValue(aggregateexception, null) as Exception;
                if (null != exceptionIntasktask)
                {
                    logger.debug(module, String.Format("Thr[{0,2}] - {1} in {2}, InnerException={3}"
                        , theCurrentThreadId, location, invocationObjectType.Name, exceptionIntasktask));
                }
            }

            return exceptionIntasktask;
        }
    }
}
