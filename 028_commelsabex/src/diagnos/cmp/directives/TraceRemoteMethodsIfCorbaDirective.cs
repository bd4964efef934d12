/*
 * Directive that, when applied to a compiler settings builder, registers one method tracer. The
 * tracer pairs a CORBA class matcher with a remote method matcher. It carries the directive's
 * source and line number, along with the tracer name and name parameter fixed at construction. No
 * tracer group builder is handed to the tracer builder, so the tracer is not tied to any flag.
 */
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.cmp.directives {
    public sealed class TraceRemoteMethodsIfCorbaDirective : ADirective {
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceRemoteMethodsIfCorbaDirective(string source, int lineNumber, TracerName tracerName,
            string nameParameter) : base(source, lineNumber) {
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private TracerName getTracerName() {
            return fTracerName;
        }

        private string getNameParameter() {
            return fNameParameter;
        }

        /// <summary>
        /// Each call builds fresh matcher instances and a new MethodTracerBuilder, then passes it
        /// to the settings builder's addTracer.
        /// </summary>
        protected internal override void applyToSettings(CompilerSettingsBuilder builder) {
            builder.addTracer(
                new MethodTracerBuilder(getSource(), getLineNumber(),
                    new DGCorbaClassMatcher(), new RemoteMethodMatcher(), getTracerName(),
                    getNameParameter()));
        }
    }
}
