/*
 * Extends the dynamic tracer builder with the calling class and method that condition the tracer.
 * The constructor hands everything else to the base and keeps only the two caller names. After
 * validation, postValidate adds the base's dynamic attributes first and then the two calling
 * attributes, so all of them are in the tracer parameters the generated MethodTracer receives.
 */
namespace com.melsabex.diagnos.cmp.tracer.builder {
    using System;
    using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.methodmatcher;
    using com.melsabex.util.classfile;

    public class DynamicConditionalMethodTracerBuilder : DynamicMethodTracerBuilder {
        private IClassName fCallingClassName;

        private IMethodName fCallingMethodName;

        public DynamicConditionalMethodTracerBuilder(String sourceFile, int lineNumber,
            IClassMatcher classMatcher, IMethodMatcher methodMatcher, com.melsabex.diagnos.cmp.directives.TracerName tracerName, String name, TracerGroupBuilder flag, String labelName,
            bool isTemporary, bool isPermanent, IClassName declaringName, IClassName callingClassName, IMethodName callingMethodName)
            : base(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, name, flag, labelName,
               isTemporary, isPermanent, declaringName) {
            fCallingClassName = callingClassName;
            fCallingMethodName = callingMethodName;
        }
        public override void postValidate() {
            // The base call comes first so the declaring class, label, group and tracer-name
            // attributes are set before the calling attributes.
            base.postValidate();
            // Both caller names are dereferenced here, so they must be non-null by the time
            // generateMethodTracer calls postValidate.
            addParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingClassAttribute, getCallingClassName().getReflectionFriendlyQualifiedNameString());
            addParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingMethodAttribute, getCallingMethodName().getNameAndSignatureString());
        }

        public virtual IClassName getCallingClassName() {
            return fCallingClassName;
        }

        public virtual IMethodName getCallingMethodName() {
            return fCallingMethodName;
        }
    }
}
