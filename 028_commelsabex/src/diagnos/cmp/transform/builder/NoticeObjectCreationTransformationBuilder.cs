/*
 * Holds the settings for an object-creation noticing transformation and builds a
 * NoticeObjectCreationTransformation from them. generateTransformation resolves the main tracer
 * group builder, and the scope builder when set, against the tracerGroups map.
 * getScopeClassMatcher reports which classes the scope covers, and it defaults to all classes when
 * no scope builder was given.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public sealed class NoticeObjectCreationTransformationBuilder : ITransformationBuilder {
        private TracerGroupBuilder fTracerGroup;
        private IClassName fEventNoticingClass;
        /// <summary>
        /// Optional. A null here yields a null scope group and an all-class matcher.
        /// </summary>
        private TracerGroupBuilder fScopeTracerGroup;

        public NoticeObjectCreationTransformationBuilder(TracerGroupBuilder tracerGroup, IClassName eventNoticingClass, TracerGroupBuilder scopeTracerGroup) {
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

        public IClassMatcher getScopeClassMatcher() {
            if (getScopeTracerGroupBuilder() == null) {
                // A new DGAllClassMatcher is created on each call rather than shared.
                return new DGAllClassMatcher();
            } else {
                return getScopeTracerGroupBuilder().getClassMatcher();
            }
        }

        public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            // The main builder is used unchecked, so it has to be non-null; only the scope builder
            // may be absent.
            TracerGroup traceGroup = getTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            TracerGroup scopeTraceGroup = null;
            if (getScopeTracerGroupBuilder() != null) scopeTraceGroup = getScopeTracerGroupBuilder().lookupTracerGroup(tracerGroups);
            return new NoticeObjectCreationTransformation(log, instrumentationClass, traceGroup, getEventNoticingClass(), scopeTraceGroup);
        }
    }
}
