/*
 * Holds the settings for a field-assignment noticing transformation and turns them into a
 * NoticeFieldAssignmentTransformation once tracer groups are known. generateTransformation
 * resolves the main tracer group builder, and the scope builder when present, against the
 * tracerGroups map. It then hands both groups, the log, the instrumentation class and the
 * event-noticing class to the new transformation.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public sealed class NoticeFieldAssignmentTransformationBuilder : ITransformationBuilder {
        private TracerGroupBuilder fTracerGroup;
        private IClassName fEventNoticingClass;
        /// <summary>
        /// May be null, in which case the scope tracer group passed on is null.
        /// </summary>
        private TracerGroupBuilder fScopeTracerGroup;

        public NoticeFieldAssignmentTransformationBuilder(TracerGroupBuilder tracerGroup, IClassName eventNoticingClass, TracerGroupBuilder scopeTracerGroup) {
            fTracerGroup = tracerGroup;
            fEventNoticingClass = eventNoticingClass;
            fScopeTracerGroup = scopeTracerGroup;
        }

        public TracerGroupBuilder getTracerGroupBuilder() {
            return fTracerGroup;
        }

        public IClassName getEventNoticingClass() {
            return fEventNoticingClass;
        }

        public TracerGroupBuilder getScopeTracerGroupBuilder() {
            return fScopeTracerGroup;
        }

        public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            // The main builder is dereferenced without a check, so it has to be non-null.
            TracerGroup traceGroup = getTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            TracerGroup scopeTraceGroup = null;
            if (getScopeTracerGroupBuilder() != null) scopeTraceGroup = getScopeTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            return new NoticeFieldAssignmentTransformation(log, instrumentationClass, traceGroup, getEventNoticingClass(), scopeTraceGroup);
        }
    }
}
