/*
 * Records a source class and its replacement, with an optional tracer group builder, and turns
 * them into a SubstituteClassTransformation. The two-argument constructor chains with a null
 * builder. In that case no tracer group is looked up and null is passed on.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public sealed class SubstituteClassTransformationBuilder : ITransformationBuilder {
        private TracerGroupBuilder fTracerGroupBuilder;
        private IClassName fSourceClass;
        private IClassName fReplacementClass;

        public SubstituteClassTransformationBuilder(IClassName sourceClass, IClassName replacementClass)
            : this((TracerGroupBuilder)null, sourceClass, replacementClass) {
        }

        /// <summary>
        /// The flag parameter is the tracer group builder and may be null.
        /// </summary>
        public SubstituteClassTransformationBuilder(TracerGroupBuilder flag, IClassName sourceClass, IClassName replacementClass) {
            fTracerGroupBuilder = flag;
            fSourceClass = sourceClass;
            fReplacementClass = replacementClass;
        }

        public TracerGroupBuilder getTracerGroupBuilder() {
            return fTracerGroupBuilder;
        }

        public IClassName getSourceClass() {
            return fSourceClass;
        }

        public IClassName getReplacementClass() {
            return fReplacementClass;
        }

        /// <summary>
        /// The instrumentationClass argument is not passed to this transformation. Only the
        /// looked-up group, or null, goes along with the two class names.
        /// </summary>
        public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            TracerGroup traceGroup = null;
            if (getTracerGroupBuilder() != null) traceGroup = getTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            return new SubstituteClassTransformation(log, traceGroup, getSourceClass(), getReplacementClass());
        }
    }
}
