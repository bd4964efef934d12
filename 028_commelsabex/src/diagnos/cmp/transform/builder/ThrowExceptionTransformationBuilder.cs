/*
 * Builds a ThrowExceptionTransformation from the log and instrumentation class alone. It holds no
 * state and ignores the tracerGroups map.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.transform.builder {
    public sealed class ThrowExceptionTransformationBuilder : ITransformationBuilder {
        public ThrowExceptionTransformationBuilder() {
        }

        /// <summary>
        /// Each call returns a new transformation.
        /// </summary>
        public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups) {
            return new ThrowExceptionTransformation(log, instrumentationClass);
        }
    }
}
