/*
 * Turns one directive into two conditional tracers. The first watches a named method on exactly
 * one class and uses the directive's own tracer. The second is an anchor on the calling class and
 * method that uses a fixed tracer name. Both tracers share the name parameter, the optional tracer
 * group and the label, and both carry the calling class and method, which ties the target to its
 * caller. The same data can also be exported through a callback.
 */
namespace com.melsabex.diagnos.cmp.directives {
    using System;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.tracer.builder;
    using com.melsabex.util.classfile;
    using com.melsabex.diagnos.cmp.methodmatcher;
    using com.melsabex.diagnos.cmp.classmatcher;

    public sealed class ConditionallyTraceOneMethodExactClassLabeledDirective : ADirective, IExportableDirective {
        /// <summary>
        /// Looked up once when the type initializes; if the lookup throws, the exception is caught
        /// and the field stays null.
        /// </summary>
        private static TracerName /* final */ kConditionalTracerName;

        static ConditionallyTraceOneMethodExactClassLabeledDirective() {
            try {
                kConditionalTracerName = TracerName.getTracerName("ConditionalAnchorTracer");
            } catch (System.Exception) {
            }
        }

        private IClassName fClassName;
        private IMethodName fMethodName;
        private IClassName fCallingSuperClassOrInterfaceName;
        private IMethodName fCallingMethodName;
        private TracerName fTracerName;
        private FlagName fTracerFlag;
        private string fNameParameter;
        private string fLabel;

        /// <summary>
        /// The tracerGroup argument is stored as the flag and may be null; callingClassName is
        /// stored as the calling super-class-or-interface field.
        /// </summary>
        public ConditionallyTraceOneMethodExactClassLabeledDirective(string source, int lineNumber, IClassName className, IMethodName methodName, TracerName tracerName, string nameParameter, string label, FlagName tracerGroup, IClassName callingClassName, IMethodName callingMethodName) : base(source, lineNumber) {
            this.fClassName = className;
            this.fMethodName = methodName;
            this.fTracerName = tracerName;
            this.fNameParameter = nameParameter;
            this.fLabel = label;
            fTracerFlag = tracerGroup;
            fCallingSuperClassOrInterfaceName = callingClassName;
            fCallingMethodName = callingMethodName;
        }

        private IClassName getClassName() {
            return fClassName;
        }

        private IMethodName getMethodName() {
            return fMethodName;
        }

        private IClassName getCallingClassName() {
            return fCallingSuperClassOrInterfaceName;
        }

        private IMethodName getCallingMethodName() {
            return fCallingMethodName;
        }

        private TracerName getTracerName() {
            return fTracerName;
        }

        private string getNameParameter() {
            return fNameParameter;
        }

        private string getLabel() {
            return fLabel;
        }

        protected internal override void applyToSettings(CompilerSettingsBuilder builder) {
            // A group is fetched, declared and enabled only when a flag was given; otherwise null
            // is passed to both tracers.
            TracerGroupBuilder tracerGroup = null;
            if (fTracerFlag != null) {
                tracerGroup = builder.getTracerGroupBuilder(fTracerFlag);
                tracerGroup.setDeclared(true);
                tracerGroup.setEnabled(true);
            }

            // The target tracer matches exactly fClassName together with the named method, and it
            // uses the tracer the directive names.
            builder.addTracer(new DynamicConditionalMethodTracerBuilder(IDirective_getSource(), IDirective_getLineNumber(), new DGExactClassMatcher(getClassName()), new NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), tracerGroup, getLabel(), false, true, fClassName, getCallingClassName(), getCallingMethodName()));

            // The anchor tracer matches the calling class with a dynamic exact matcher and the
            // calling method by name. It passes the calling class both as its own class and as the
            // caller.
            builder.addTracer(new DynamicConditionalMethodTracerBuilder(IDirective_getSource(), IDirective_getLineNumber(), new DGDynamicExactClassMatcher(getCallingClassName()), new NamedMethodMatcher(getCallingMethodName()), kConditionalTracerName, getNameParameter(), tracerGroup, getLabel(), false, true, getCallingClassName(), getCallingClassName(), getCallingMethodName()));
        }

        public /* :IExportableDirective */ void IExportableDirective_export(IExportDirectiveCallback callback) {
            IClassName callingSuperClassOrInterfaceName = getCallingClassName();
            IMethodName callingMethodName = getCallingMethodName();
            // Exports the target, the caller and a literal true; the flag is passed as the group
            // and may be null.
            callback.export(getSource(), fTracerFlag, getClassName(), getMethodName(), getTracerName(), getNameParameter(), getLabel(), true, callingSuperClassOrInterfaceName, callingMethodName);
        }
    }
}
