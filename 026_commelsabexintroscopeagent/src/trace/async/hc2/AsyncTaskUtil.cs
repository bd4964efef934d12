using com.melsabex.dotnetglue;
using com.melsabex.introscope.agent.trace.hc2;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    /// <summary>
    /// Type tests for Task and ValueTask, probe-signature checks, and lookups of which tracers are
    /// attached to an invocation.
    /// </summary>
    public class AsyncTaskUtil
    {
        /// <summary>
        /// These are cached lazily without locking. Concurrent first calls may each resolve the
        /// type, but they all resolve the same Type, so the race does no harm.
        /// </summary>
        private static Type sTaskType;
        private static Type sValueTaskType;

        /// <summary>
        /// Find out whether a given object is a Task.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static bool IsObjectTypeTask(object task)
        {
            if (task == null)
            {
                return false;
            }

            // First see whether task's type is a Task type.
            Type type = task.GetType();
            if (sTaskType == null)
            {
                sTaskType = Type.GetType("System.Threading.Tasks.Task");
            }
            if (IsTypeTask(type, sTaskType)){
                return true;
            }

            // Secondly, see whether the base type of task's type is a Task type.
            Type baseType = CoreCompat.GetBaseType(type);
            // Only the immediate base type is checked, not the whole inheritance chain.
            if (IsTypeTask(baseType, sTaskType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the exact type, the generic Task`1 by name, or any full name that contains the
        /// Task namespace prefix. That last check also matches TaskScheduler, TaskFactory and so
        /// on.
        /// </summary>
        private static bool IsTypeTask(Type type, Type taskType)
        {
            if (type == null)
            {
                return false;
            }
            if (type == taskType)
            {
                return true;
            }
            // A closed generic such as Task<int> never equals typeof(Task), so it is matched by
            // its open name "Task`1" instead.
            if (type.Name.Equals("Task`1") && type.Namespace.Equals("System.Threading.Tasks"))
            {
                return true;
            }
            // Sometimes, "Task" later becomes an internal Task method such as "TaskScheduler+SynchronizationContextTaskScheduler".
            // In that case, the above check fails. But the full name has that "System.Threading.Tasks.Task" substring.
            if (type.FullName.Contains("System.Threading.Tasks.Task"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Find out whether a given object is a ValueTask.
        /// </summary>
        /// <param name="valueTask"></param>
        /// <returns></returns>
        public static bool IsObjectTypeValueTask(object valueTask)
        {
            if (valueTask == null)
            {
                return false;
            }

            // First see whether task's type is a Task type.
            Type type = valueTask.GetType();
            if (sValueTaskType == null)
            {
                sValueTaskType = Type.GetType("System.Threading.Tasks.ValueTask");
            }
            if (IsTypeValueTask(type, sValueTaskType))
            {
                return true;
            }
            // Secondly, see whether the base type of the valueTask's type is a Task type.
            Type baseType = CoreCompat.GetBaseType(type);
            if (IsTypeValueTask(baseType, sValueTaskType))
            {
                return true;
            }
            return false;
        }

        private static bool IsTypeValueTask(Type type, Type taskType)
        {
            if (type == null)
            {
                return false;
            }
            if (type == taskType)
            {
                return true;
            }
            // ValueTask<T> is a struct, so it is matched by name rather than through a base type.
            if (type.Name.Equals("ValueTask`1") && type.Namespace.Equals("System.Threading.Tasks"))
            {
                return true;
            }
            // Sometimes, "ValueTask" later becomes an internal Task method such as ""BuildMemberAccessExpression>g__ConstantExpressionIfFieldOrProperty|2_2"
            // In that case, the above check fails. But the full name has that "System.Threading.Tasks.ValueTask" substring.
            if (type.FullName.Contains("System.Threading.Tasks.ValueTask"))
            {
                return true;
            }
            return false;
        }
        public static bool IsTracersContainingAsyncCorrelationTracer(InvocationData data)
        {
            // A null type filter is passed to fetch every tracer attached to the invocation. The
            // same call is used by the two methods below.
            com.melsabex.introscope.agent.trace.ITracer[] tracers = data.getTracersByType(null);
            foreach (com.melsabex.introscope.agent.trace.ITracer tracer in tracers)
            {
                if (tracer is AsyncCorrelationTracer)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsTracersContainingBackendTracer(InvocationData data)
        {
            ITracer[] tracers = data.getTracersByType(null);
            foreach (com.melsabex.introscope.agent.trace.ITracer tracer in tracers)
            {
                if (tracer is BackendTracer)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsTracersContainingAsyncFragmentTracer(InvocationData data)
        {
            ITracer[] tracers = data.getTracersByType(null);
            foreach (com.melsabex.introscope.agent.trace.ITracer tracer in tracers)
            {
                if (tracer is AsyncStateMachineFragmentTracer)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool DoesTracedMethodTurnTask(ProbeIdentification probeID)
        {
            if (probeID == null)
            {
                return false;
            }

            // Get the function name and parameters from the function signature.
            // Example: System.Collections.Generic.SortedDictionary`2+KeyValuePairComparer[Microsoft.Extensions.DiagnosticAdapter.IDiagnosticProcessor, System.Threading.Tasks.Task] System.Collections.Generic.SortedDictionary`2[Microsoft.Extensions.DiagnosticAdapter.IDiagnosticProcessor,System.Threading.Tasks.Task]::Compare(Microsoft.Extensions.DiagnosticAdapter.IDiagnosticProcessor,Microsoft.Extensions.DiagnosticAdapter.IDiagnosticProcessor)
            string descriptor = probeID.getProbeMethodDescriptor();

            // The descriptor must contain '('. Without one, IndexOf returns -1 and Substring
            // throws.
            int indexOfFirstParen = descriptor.IndexOf('(');
            string functionName = descriptor.Substring(0, indexOfFirstParen);

            // Check whether the fuction name contains the Task
            if (functionName.Contains("System.Threading.Tasks.Task") || functionName.Contains("System.Threading.Tasks.ValueTask"))
            {
                return true;
            }
            return false;
        }
    }
}
