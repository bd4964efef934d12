/*
 * Records a source method and its replacement method, both fully qualified, with an optional
 * tracer group builder, and produces a SubstituteStaticMethodTransformation. The two-argument
 * constructor chains with a null builder. A tracer group is looked up in the tracerGroups map only
 * when that builder exists, and is otherwise passed as null.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public sealed class SubstituteStaticMethodTransformationBuilder : ITransformationBuilder {
        private TracerGroupBuilder fTracerGroupBuilder;
        private FullyQualifiedMethodName fSourceMethod;
        private FullyQualifiedMethodName fReplacementMethod;

        public SubstituteStaticMethodTransformationBuilder(FullyQualifiedMethodName sourceMethod, FullyQualifiedMethodName replacementMethod)
            : this((TracerGroupBuilder)null, sourceMethod, replacementMethod) {
        }

        /// <summary>
        /// tracerGroupBuilder may be null. Both method names are stored unchecked.
        /// </summary>
        public SubstituteStaticMethodTransformationBuilder(TracerGroupBuilder tracerGroupBuilder, FullyQualifiedMethodName sourceMethod, FullyQualifiedMethodName replacementMethod) {
            fTracerGroupBuilder = tracerGroupBuilder;
            fSourceMethod = sourceMethod;
            fReplacementMethod = replacementMethod;
        }

        public TracerGroupBuilder getTracerGroupBuilder() {
            return fTracerGroupBuilder;
        }

        public FullyQualifiedMethodName getSourceMethod() {
            return fSourceMethod;
        }

        public FullyQualifiedMethodName getReplacementMethod() {
            return fReplacementMethod;
        }

        /// <summary>
        /// instrumentationClass is not forwarded. The transformation gets the log, the group or
        /// null, and the two method names.
        /// </summary>
        public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            TracerGroup traceGroup = null;
            if (getTracerGroupBuilder() != null) traceGroup = getTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            return new SubstituteStaticMethodTransformation(log, traceGroup, getSourceMethod(), getReplacementMethod());
        }
    }
}
