/*
 * Builds method tracers for dynamically declared instrumentation and adds declaring-class,
 * dynamic, label, group, tracer-name and temporary attributes in postValidate. One constructor
 * takes the parts of a new declaration. The other rebuilds a builder from an existing MethodTracer
 * as permanent and unlabeled, reading the declaring class from its class matcher.
 */
namespace com.melsabex.diagnos.cmp.tracer.builder {
    using System;
    using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.methodmatcher;
    using com.melsabex.util.classfile;


    public class DynamicMethodTracerBuilder : MethodTracerBuilder {
        private IClassName fDeclaringClassName;
        private bool fTemporary;
        private bool fPermanent;
        private String fLabel;

        /// <summary>
        /// The name becomes the "name" parameter with a null threshold and no parameter-access
        /// need, and the tracer class stays null, so validation resolves the class through the
        /// tracer class mapping.
        /// </summary>
        public DynamicMethodTracerBuilder(String sourceFile, int lineNumber,
                IClassMatcher classMatcher, IMethodMatcher methodMatcher, com.melsabex.diagnos.cmp.directives.TracerName tracerName, String name,
                TracerGroupBuilder flag, String labelName,
                bool isTemporary, bool isPermanent, IClassName declaringName)
                : base(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, name, (String) null, flag, false) {

            fLabel = labelName;
            fTemporary = isTemporary;
            fPermanent = isPermanent;
            fDeclaringClassName = declaringName;
        }
        public DynamicMethodTracerBuilder(CompilerSettingsBuilder builder, MethodTracer tracer)
            : base((String)null, 0, tracer.getClassMatcher(), tracer.getMethodMatcher(), (com.melsabex.diagnos.cmp.directives.TracerName)null, tracer.getTracerClass(), tracer.getTracerOrdering(), new com.melsabex.util.properties.AttributeListing(tracer.getTracerParameters()), builder.getTracerGroupBuilder(tracer.getTracerGroup()), tracer.needsParameterAccess()) {
            fLabel = null;
            fTemporary = false;
            fPermanent = true;
            // The cast requires the tracer's class matcher to implement IDynamicClassMatcher; any
            // other matcher throws InvalidCastException here.
            fDeclaringClassName = ((IDynamicClassMatcher)tracer.getClassMatcher()).getClassName();
        }

        public override void postValidate() {
            if (fDeclaringClassName != null) {
                addParameter(IDynamicInstrumentationTracerConstants_Fields.kDeclaringClassAttribute, fDeclaringClassName.getReflectionFriendlyQualifiedNameString());
            }
            // The dynamic flag is the inverse of permanence: a permanent tracer gets "false" and a
            // non-permanent one gets "true".
            addParameter(IDynamicInstrumentationTracerConstants_Fields.kIsDynamicAttribute, fPermanent ? "false" : "true");
            addParameter(IDynamicInstrumentationTracerConstants_Fields.kLabelAttribute, fLabel);
            // Both a group builder and a tracer name must be present, because each is dereferenced
            // here.
            addParameter(IDynamicInstrumentationTracerConstants_Fields.kGroupNameAttribute, getFlag().getName().getName());
            addParameter(IDynamicInstrumentationTracerConstants_Fields.kTracerNameAttribute, getTracerName().getName());
            addParameter(IDynamicInstrumentationTracerConstants_Fields.kIsTemporaryAttribute, fTemporary ? "true" : "false");
        }
    }
}
