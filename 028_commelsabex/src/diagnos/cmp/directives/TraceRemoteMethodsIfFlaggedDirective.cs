/*
 * Directive that registers a remote-method tracer whose class selection comes from a named flag's
 * tracer group rather than a fixed matcher. At apply time it looks up the group builder for the
 * flag. That builder's class matcher and the builder itself go into the method tracer builder,
 * together with a remote method matcher, the tracer name, the name parameter, and the directive's
 * source and line.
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
    public sealed class TraceRemoteMethodsIfFlaggedDirective : ADirective {
        private FlagName fFlagName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceRemoteMethodsIfFlaggedDirective(string source, int lineNumber, FlagName flagName,
            TracerName tracerName, string nameParameter) : base(source, lineNumber) {
            fFlagName = flagName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName() {
            return fFlagName;
        }

        private TracerName getTracerName() {
            return fTracerName;
        }

        private string getNameParameter() {
            return fNameParameter;
        }

        protected internal override void applyToSettings(CompilerSettingsBuilder builder) {
            // The group builder is fetched first because it supplies both the class matcher and
            // the trailing argument to the tracer builder. The class matcher is read once, here,
            // at the moment this directive is applied.
            var flagBuilder = builder.getTracerGroupBuilder(getFlagName());
            builder.addTracer(
                new MethodTracerBuilder(
                    getSource(),
                    getLineNumber(),
                    flagBuilder.getClassMatcher(),
                    new RemoteMethodMatcher(),
                    getTracerName(),
                    getNameParameter(),
                    flagBuilder));
        }
    }
}
