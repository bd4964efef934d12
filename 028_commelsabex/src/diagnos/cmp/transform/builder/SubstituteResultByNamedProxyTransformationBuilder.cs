/*
 * Stores a tracer group builder, a source method name and a substituter name, and turns them into
 * a SubstituteResultByNamedProxyTransformation. Unlike the sealed substitution builders, this
 * class can be subclassed, keeps its accessors private and passes the instrumentation class on. It
 * has no constructor without a builder, though a null builder still works and yields a null tracer
 * group.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public class SubstituteResultByNamedProxyTransformationBuilder : ITransformationBuilder {
        private TracerGroupBuilder tracerGroupBuilder;
        private IMethodName sourceMethod;
        /// <summary>
        /// Passed to the transformation as given, with no check on its value.
        /// </summary>
        private string substituterName;

        public SubstituteResultByNamedProxyTransformationBuilder(TracerGroupBuilder tracerGroupBuilder, IMethodName sourceMethod, string substituterName) {
            this.tracerGroupBuilder = tracerGroupBuilder;
            this.sourceMethod = sourceMethod;
            this.substituterName = substituterName;
        }

        private TracerGroupBuilder getTracerGroupBuilder() {
            return tracerGroupBuilder;
        }

        private IMethodName getSourceMethod() {
            return sourceMethod;
        }

        private string getSubstituterName() {
            return substituterName;
        }

        public virtual ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            TracerGroup traceGroup = null;
            // The lookup happens only when a builder was supplied, so a null builder leaves the
            // group null.
            if (getTracerGroupBuilder() != null) traceGroup = getTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            return new SubstituteResultByNamedProxyTransformation(log, instrumentationClass, traceGroup, getSourceMethod(), getSubstituterName());
        }
    }
}
