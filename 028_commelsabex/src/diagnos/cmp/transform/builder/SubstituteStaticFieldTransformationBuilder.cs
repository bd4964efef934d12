/*
 * Records a source static field and its replacement field, with an optional tracer group builder,
 * and produces a SubstituteStaticFieldTransformation from them. The two-argument constructor
 * chains with a null builder. generateTransformation looks up a tracer group in the tracerGroups
 * map only when a builder is present, and otherwise passes null.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public sealed class SubstituteStaticFieldTransformationBuilder : ITransformationBuilder {
        private TracerGroupBuilder fTracerGroupBuilder;
        private FullyQualifiedFieldName fSourceField;
        private FullyQualifiedFieldName fReplacementField;

        public SubstituteStaticFieldTransformationBuilder(FullyQualifiedFieldName sourceField, FullyQualifiedFieldName replacementField)
            : this((TracerGroupBuilder)null, sourceField, replacementField) {
        }

        /// <summary>
        /// tracerGroupBuilder may be null. Both field names are stored unchecked.
        /// </summary>
        public SubstituteStaticFieldTransformationBuilder(TracerGroupBuilder tracerGroupBuilder, FullyQualifiedFieldName sourceField, FullyQualifiedFieldName replacementField) {
            fTracerGroupBuilder = tracerGroupBuilder;
            fSourceField = sourceField;
            fReplacementField = replacementField;
        }

        public TracerGroupBuilder getTracerGroupBuilder() {
            return fTracerGroupBuilder;
        }

        public FullyQualifiedFieldName getSourceField() {
            return fSourceField;
        }

        public FullyQualifiedFieldName getReplacementField() {
            return fReplacementField;
        }

        /// <summary>
        /// instrumentationClass is not forwarded. Only the log, the group or null, and the two
        /// fields reach the transformation.
        /// </summary>
        public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            TracerGroup traceGroup = null;
            if (getTracerGroupBuilder() != null) traceGroup = getTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            return new SubstituteStaticFieldTransformation(log, traceGroup, getSourceField(), getReplacementField());
        }
    }
}
