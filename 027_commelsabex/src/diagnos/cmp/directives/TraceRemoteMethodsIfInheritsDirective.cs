/*
 * A directive that registers a method tracer for remote methods of classes chosen by a
 * DGInheritedClassMatcher, which is built from the stored class name. Like the CORBA variant, it
 * attaches no tracer group; it passes only the source, line, tracer name and name parameter.
 */
namespace com.melsabex.diagnos.cmp.directives
{
    using System;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.tracer.builder;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.methodmatcher;
    using com.melsabex.util.classfile;

    public sealed class TraceRemoteMethodsIfInheritsDirective : ADirective
    {

        /// <summary>
        /// The class name handed unchanged to the inherited-class matcher on each apply; a new
        /// matcher is built from it every time.
        /// </summary>
        private IClassName fClassName;
        private TracerName fTracerName;
        private System.String fNameParameter;

        public TraceRemoteMethodsIfInheritsDirective(System.String source, int lineNumber, IClassName className, TracerName tracerName, System.String nameParameter) : base(source, lineNumber)
        {
            fClassName = className;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private IClassName getClassName()
        {
            return fClassName;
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
            builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGInheritedClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.RemoteMethodMatcher(), getTracerName(), getNameParameter()));
        }
    }
}
