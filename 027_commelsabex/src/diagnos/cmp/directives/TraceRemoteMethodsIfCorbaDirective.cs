/*
 * A directive that, when applied to a compiler settings builder, registers one method tracer
 * pairing a DGCorbaClassMatcher with a RemoteMethodMatcher and carrying the directive's source,
 * line number, tracer name and name parameter.
 */
namespace com.melsabex.diagnos.cmp.directives
{
    using System;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.tracer.builder;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.methodmatcher;

    public sealed class TraceRemoteMethodsIfCorbaDirective : ADirective
    {

        private TracerName fTracerName;
        private System.String fNameParameter;

        public TraceRemoteMethodsIfCorbaDirective(System.String source, int lineNumber, TracerName tracerName, System.String nameParameter) : base(source, lineNumber)
        {
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private System.String getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(CompilerSettingsBuilder builder)
        {
            // Each call builds fresh matcher instances and passes no tracer group, so the tracer's
            // class selection depends only on the CORBA matcher and not on any flag.
            builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGCorbaClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.RemoteMethodMatcher(), getTracerName(), getNameParameter()));
        }
    }
}
