/*
 * Holds the names of agent-side methods used by tracer instrumentation, each paired with its JVM
 * method descriptor. Plain, all-parameter, name-only and aggregate tracers each have a loader name
 * and a loader descriptor. Further constants name the start, finish, set-invocation-object,
 * set-parameter, set-return-value and set-thrown-exception calls on the returned tracer
 * interfaces, along with two attribute keys.
 */
using System;
using com.melsabex.wilyassert;
using com.melsabex.util;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.tracer {
    /// <summary>
    /// Abstract with a protected constructor, so it serves only as a holder of constants.
    /// </summary>
    public abstract class KDiagnosTracerConstants {
        public const string kTracerLoaderName = "ProbeBuilderEntryPoint_loadTracer";
        /// <summary>
        /// Takes five arguments in the order String, Object, String, String, String, and returns
        /// the IMethodTracer interface.
        /// </summary>
        public const string kTracerLoaderDescriptor = "(Ljava/lang/String;Ljava/lang/Object;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)Lcom/melsabex/introscope/agent/trace/IMethodTracer;";

        public const string kTracerInterfaceName = "com/melsabex/introscope/agent/trace/IMethodTracer";
        public const string kTracerStartName = "IMethodTracer_startTrace";
        public const string kTracerStartDescriptor = "()V";
        public const string kTracerFinishName = "IMethodTracer_finishTrace";
        public const string kTracerFinishDescriptor = "()V";
        public const string kTracerSetInvocationObjectName = "IMethodTracer_setInvocationObject";
        public const string kTracerSetInvocationObjectDescriptor = "(Ljava/lang/Object;)V";

        public const string kAllParameterTracerLoaderName = "ProbeBuilderEntryPoint_loadParameterizedTracer";
        public const string kAllParameterTracerInterfaceName = "com/melsabex/introscope/agent/trace/IParameterizedMethodTracer";
        /// <summary>
        /// Same shape as the plain loader with one more trailing String, and returns
        /// IParameterizedMethodTracer instead.
        /// </summary>
        public const string kAllParameterTracerLoaderDescriptor = "(Ljava/lang/String;Ljava/lang/Object;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)Lcom/melsabex/introscope/agent/trace/IParameterizedMethodTracer;";
        public const string kTracerSetParameterName = "IParameterizedMethodTracer_setParameter";
        /// <summary>
        /// Prefix and suffix bracket a type descriptor. With Ljava/lang/Object; between them the
        /// result is (ILjava/lang/Object;)V, a method taking an int and an object and returning
        /// void.
        /// </summary>
        public const string kTracerSetParameterDescriptorPrefix = "(I";
        public const string kTracerSetParameterDescriptorSuffix = ")V";
        public const string kTracerSetReturnValueName = "IParameterizedMethodTracer_setReturnValue";
        public const string kTracerSetReturnValueDescriptorPrefix = "(";
        public const string kTracerSetReturnValueDescriptorSuffix = ")V";
        public const string kTracerSetThrownExceptionName = "IParameterizedMethodTracer_setThrownException";
        public const string kTracerSetThrownExceptionDescriptor = "(Ljava/lang/Object;)V";

        /// <summary>
        /// Its descriptor is identical to the plain loader's, so only the method name tells the two
        /// apart.
        /// </summary>
        public const string kNameOnlyTracerLoaderName = "ProbeBuilderEntryPoint_loadNameTracer";
        public const string kNameOnlyTracerLoaderDescriptor = "(Ljava/lang/String;Ljava/lang/Object;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)Lcom/melsabex/introscope/agent/trace/IMethodTracer;";
        public const string kNameAttribute = "name";
        public const string kThresholdAttribute = "threshold";

        /// <summary>
        /// Same name as kTracerLoaderName. The leading int in this descriptor is what tells the two
        /// overloads apart.
        /// </summary>
        public const string kAggregateTracerLoaderName = "ProbeBuilderEntryPoint_loadTracer";
        public const string kAggregateTracerLoaderDescriptor = "(ILjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/Object;Ljava/lang/String;)Lcom/melsabex/introscope/agent/trace/IMethodTracer;";

        /// <summary>
        /// Shares its name with kAllParameterTracerLoaderName. The int-first descriptor
        /// distinguishes the two overloads.
        /// </summary>
        public const string kAggregateAllParameterTracerLoaderName = "ProbeBuilderEntryPoint_loadParameterizedTracer";
        public const string kAggregateAllParameterTracerLoaderDescriptor = "(ILjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/Object;Ljava/lang/String;)Lcom/melsabex/introscope/agent/trace/IParameterizedMethodTracer;";

        public const string kInitializationMethodName = "ProbeBuilderEntryPoint_initializeAgentShim";
        public const string kInitializationMethodDescriptor = "(Ljava/lang/String;)V";

        public const string kProxyConstructorMethodName = "createProxyObject";

        protected KDiagnosTracerConstants() {
        }
    }
}
