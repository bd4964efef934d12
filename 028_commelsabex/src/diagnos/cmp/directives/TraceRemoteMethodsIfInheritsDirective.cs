/*
 * Directive that registers a remote-method tracer for classes matched by inheritance from a class
 * name given at construction. Applying it adds one MethodTracerBuilder built from an
 * inherited-class matcher over that name, a remote method matcher, the tracer name and the name
 * parameter, tagged with the directive's source and line.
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
    public sealed class TraceRemoteMethodsIfInheritsDirective : ADirective {
        private IClassName fClassName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceRemoteMethodsIfInheritsDirective(string source, int lineNumber, IClassName className,
            TracerName tracerName, string nameParameter) : base(source, lineNumber) {
            fClassName = className;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private IClassName getClassName() {
            return fClassName;
        }

        private TracerName getTracerName() {
            return fTracerName;
        }

        private string getNameParameter() {
            return fNameParameter;
        }

        /// <summary>
        /// A new inherited-class matcher is wrapped around the stored class name on every call, so
        /// each application hands the tracer builder its own matcher instance.
        /// </summary>
        protected internal override void applyToSettings(CompilerSettingsBuilder builder) {
            builder.addTracer(
                new MethodTracerBuilder(getSource(), getLineNumber(),
                    new DGInheritedClassMatcher(getClassName()), new RemoteMethodMatcher(), getTracerName(),
                    getNameParameter()));
        }
    }
}
