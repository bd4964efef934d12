/*
 * Reflection and descriptor checks used by async tracing. They test whether an object is a Task or
 * ValueTask, and whether an invocation's tracers include an AsyncCorrelationTracer, a
 * BackendTracer or an AsyncStateMachineFragmentTracer. They also test whether a probe's recorded
 * method descriptor names a Task or ValueTask return type, which SetOrGetCorrelationID uses to
 * choose between setting and reading the correlation id.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Web;

using com.melsabex.introscope.agent;
using System.Runtime.CompilerServices;
using Introscope.enterprisemanager.resolve;
using com.melsabex.util.container;


using System.Linq.Expressions;
using System.Collections.Concurrent;
using com.melsabex.introscope.agent.trace.service.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using System.Linq;
using com.melsabex.introscope.agent.trace.hc2;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    public class AsyncTaskUtil
    {
        /// <summary>
        /// A null object returns false. Otherwise the object's own type is tested first, then the
        /// type CoreCompat.GetBaseType returns for it.
        /// </summary>
        public static bool IsObjectTypeTask(Object task)
        {
            Type taskType = Type.GetType("System.Threading.Tasks.Task");

            if (task == null)
                return false;
            Type objectType = task.GetType();

            if (IsTypeTask(objectType, taskType))
                return true;

            Type baseType = com.melsabex.dotnetglue.CoreCompat.GetBaseType(objectType);

            if (IsTypeTask(baseType, taskType))
                return true;

            return false;
        }

        /// <summary>
        /// A match on any one of three tests is enough: exact equality with the resolved Task type,
        /// the generic Task`1 in System.Threading.Tasks, or a full name containing
        /// System.Threading.Tasks.Task. The last test is a substring match, so a type such as
        /// System.Threading.Tasks.ValueTask also passes.
        /// </summary>
        private static bool IsTypeTask(Type type, Type taskType)
        {
            if (type == null)
                return false;

            if (type == taskType)
                return true;

            if (type.Name.Equals("Task`1") && type.Namespace.Equals("System.Threading.Tasks"))
                return true;

            if (type.FullName.Contains("System.Threading.Tasks.Task"))
                return true;

            return false;
        }

        public static bool IsObjectTypeValueTask(Object valueTask)
        {
            // Type.GetType returns null if this name cannot be resolved. The equality test then
            // never matches, and the name-based tests still apply.
            Type taskType = Type.GetType("System.Threading.Tasks.ValueTask");

            if (valueTask == null)
                return false;

            Type objectType = valueTask.GetType();

            if (IsTypeValueTask(objectType, taskType))
                return true;

            Type baseType = com.melsabex.dotnetglue.CoreCompat.GetBaseType(objectType);

            if (IsTypeValueTask(baseType, taskType))
                return true;

            return false;
        }
        /// <summary>
        /// Uses the same three tests as IsTypeTask, but for ValueTask and ValueTask`1.
        /// </summary>
        private static bool IsTypeValueTask(Type type, Type taskType)
        {
            if (type == null)
                return false;

            if (type == taskType)
                return true;

            if (type.Name.Equals("ValueTask`1") && type.Namespace.Equals("System.Threading.Tasks"))
                return true;

            if (type.FullName.Contains("System.Threading.Tasks.ValueTask"))
                return true;

            return false;
        }

        #region for NetCore3.0
            /// <summary>
            /// Walks every tracer returned by getTracersByType(null) and stops at the first
            /// AsyncCorrelationTracer. The two methods below follow the same pattern for
            /// BackendTracer and AsyncStateMachineFragmentTracer.
            /// </summary>
            public static bool IsTracersContainingAsyncCorrelationTracer(InvocationData data)
            {
 
                var tracers = data.getTracersByType(null);
                foreach(var tr in tracers )
                {
                    if ( tr is AsyncCorrelationTracer )
 
                        return true;
                }
               
                return false;
            }


            public static bool IsTracersContainingBackendTracer(InvocationData data)
            {
                var tracers = data.getTracersByType(null);
                foreach (var tr in tracers)
                {
                    if (tr is BackendTracer)
    
                        return true;
                }

                return false;
            }


            public static bool IsTracersContainingAsyncFragmentTracer(InvocationData data)
            {
                var tracers = data.getTracersByType(null);
                foreach (var tr in tracers)
                {
                    if (tr is AsyncStateMachineFragmentTracer)
     
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Treats the descriptor text before the first '(' as the return type name. For
            /// example, "System.Threading.Tasks.Task(System.Int32)" yields
            /// System.Threading.Tasks.Task and returns true, while "System.Void(System.Int32)"
            /// returns false.
            /// </summary>
            public static bool DoesTracedMethodTurnTask(ProbeIdentification probeID)
            {
                if(probeID == null)
                    return false;
            
                //get the traced method's rrecoded (in the configuration) return type
                string methodDescriptor = probeID.getProbeMethodDescriptor();

                // The descriptor must contain '(': IndexOf would return -1, and Substring would
                // then throw.
                int indexOfOpenBraceForArguments = methodDescriptor.IndexOf('(');
                string returnTypeName = methodDescriptor.Substring(0, indexOfOpenBraceForArguments);

                if( returnTypeName.Contains("System.Threading.Tasks.Task") || returnTypeName.Contains("System.Threading.Tasks.ValueTask"))
                    return true;
                return false;
            }
        #endregion N5
    }
}
