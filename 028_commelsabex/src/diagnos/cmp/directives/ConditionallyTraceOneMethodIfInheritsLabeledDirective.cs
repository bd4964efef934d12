/*
 * Turns one directive into two conditional tracers, the same way as the exact-class directive. The
 * difference is that the target method is matched on classes selected by
 * DGDeepInheritedClassMatcher for the given super class or interface. The second tracer anchors on
 * the calling class and method with a fixed tracer name. Both tracers share the name parameter,
 * the optional tracer group and the label, and both carry the calling class and method. The same
 * data can also be exported through a callback.
 */
namespace com.melsabex.diagnos.cmp.directives {
    using System;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.tracer.builder;
    using com.melsabex.util.classfile;
    using com.melsabex.diagnos.cmp.methodmatcher;
    using com.melsabex.diagnos.cmp.classmatcher;

    public sealed class ConditionallyTraceOneMethodIfInheritsLabeledDirective : ADirective, IExportableDirective {
        /// <summary>
        /// Looked up once when the type initializes; if the lookup throws, the exception is caught
        /// and the field stays null.
        /// </summary>
        private static TracerName /* final */ kConditionalTracerName;

        static ConditionallyTraceOneMethodIfInheritsLabeledDirective() {
            try {
                kConditionalTracerName = TracerName.getTracerName("ConditionalAnchorTracer");
            } catch (System.Exception) {
            }
        }

        private IClassName fSuperClassOrInterfaceName;
        private IMethodName fMethodName;
        private IClassName fCallingSuperClassOrInterfaceName;
        private IMethodName fCallingMethodName;
        private TracerName fTracerName;
        private FlagName fTracerFlag;
        private string fNameParameter;
        private string fLabel;

        /// <summary>
        /// The className argument becomes the super class or interface to match through
        /// inheritance, and tracerGroup is stored as the flag, which may be null.
        /// </summary>
        public ConditionallyTraceOneMethodIfInheritsLabeledDirective(string source, int lineNumber, IClassName className, IMethodName methodName, TracerName tracerName, string nameParameter, string label, FlagName tracerGroup, IClassName callingClassName, IMethodName callingMethodName) : base(source, lineNumber) {
            this.fSuperClassOrInterfaceName = className;
            this.fMethodName = methodName;
            this.fTracerName = tracerName;
            this.fNameParameter = nameParameter;
            this.fLabel = label;
            fTracerFlag = tracerGroup;
            fCallingSuperClassOrInterfaceName = callingClassName;
            fCallingMethodName = callingMethodName;
        }

        private IClassName getClassName() {
            return fSuperClassOrInterfaceName;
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
            // A group is fetched, declared and enabled only when a flag was given; otherwise both
            // tracers receive null.
            TracerGroupBuilder tracerGroup = null;
            if (fTracerFlag != null) {
                tracerGroup = builder.getTracerGroupBuilder(fTracerFlag);
                tracerGroup.setDeclared(true);
                tracerGroup.setEnabled(true);
            }

            // The target tracer selects classes with DGDeepInheritedClassMatcher on the declared
            // super class or interface, and that declared name is also passed as the tracer's
            // class.
            builder.addTracer(new DynamicConditionalMethodTracerBuilder(IDirective_getSource(), IDirective_getLineNumber(), new DGDeepInheritedClassMatcher(getClassName()), new NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), tracerGroup, getLabel(), false, true, fSuperClassOrInterfaceName, getCallingClassName(), getCallingMethodName()));

            // The anchor is built exactly as in the exact-class directive: a dynamic exact matcher
            // on the calling class, the calling method by name, and the fixed anchor tracer name.
            builder.addTracer(new DynamicConditionalMethodTracerBuilder(IDirective_getSource(), IDirective_getLineNumber(), new DGDynamicExactClassMatcher(getCallingClassName()), new NamedMethodMatcher(getCallingMethodName()), kConditionalTracerName, getNameParameter(), tracerGroup, getLabel(), false, true, getCallingClassName(), getCallingClassName(), getCallingMethodName()));
        }

        /// <summary>
        /// The calling class and method are exported as well, so the export carries the caller
        /// condition.
        /// </summary>
        public /* :IExportableDirective */ void IExportableDirective_export(IExportDirectiveCallback callback) {
            // Passes the declared super class or interface as the class argument, together with a
            // literal true and the flag, which may be null.
            callback.export(getSource(), fTracerFlag, getClassName(), getMethodName(), getTracerName(), getNameParameter(), getLabel(), true, getCallingClassName(), getCallingMethodName());
        }
    }
}
