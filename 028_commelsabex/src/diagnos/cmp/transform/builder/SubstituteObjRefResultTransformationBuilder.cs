/*
 * Stores a source method name and a fully qualified substitution method, with an optional tracer
 * group builder, and turns them into a SubstituteObjRefResultTransformation. The shorter
 * constructor chains with a null builder. The tracer group is looked up in the tracerGroups map
 * only when a builder exists, and is otherwise passed on as null.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public sealed class SubstituteObjRefResultTransformationBuilder : ITransformationBuilder {
        private TracerGroupBuilder fTracerGroupBuilder;
        private IMethodName fSourceMethod;
        private FullyQualifiedMethodName fSubstitutionMethod;

        public SubstituteObjRefResultTransformationBuilder(IMethodName sourceMethod, FullyQualifiedMethodName substitutionMethod)
            : this((TracerGroupBuilder)null, sourceMethod, substitutionMethod) {
        }

        /// <summary>
        /// tracerGroupBuilder may be null. The method names are stored as given, with no check.
        /// </summary>
        public SubstituteObjRefResultTransformationBuilder(TracerGroupBuilder tracerGroupBuilder, IMethodName sourceMethod, FullyQualifiedMethodName substitutionMethod) {
            fTracerGroupBuilder = tracerGroupBuilder;
            fSourceMethod = sourceMethod;
            fSubstitutionMethod = substitutionMethod;
        }

        public TracerGroupBuilder getTracerGroupBuilder() {
            return fTracerGroupBuilder;
        }

        public IMethodName getSourceMethod() {
            return fSourceMethod;
        }

        public FullyQualifiedMethodName getSubstitutionMethod() {
            return fSubstitutionMethod;
        }

        /// <summary>
        /// instrumentationClass is not used here. The transformation receives only the log, the
        /// group or null, and the two method names.
        /// </summary>
        public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            TracerGroup traceGroup = null;
            if (getTracerGroupBuilder() != null) traceGroup = getTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            return new SubstituteObjRefResultTransformation(log, traceGroup, getSourceMethod(), getSubstitutionMethod());
        }
    }
}
