/*
 * Turns tracing directives into tracer builders for the compiler settings. Each class passes a
 * source name and line number to the ADirective base, reads them back through getSource and
 * getLineNumber, and keeps its own arguments in private fields. Its applyToSettings override adds
 * exactly one tracer builder to the CompilerSettingsBuilder it receives. Flagged variants borrow
 * the class matcher of the tracer group looked up by flag name and pass that group on. The others
 * build their own exact, inherited or Corba class matcher. Labeled variants also mark their group
 * declared and enabled, build a DynamicMethodTracerBuilder instead, and can export their stored
 * settings through a callback.
 */
using System;
using System.Runtime;
namespace com.melsabex.diagnos.cmp.directives
{
    /// <summary>
    /// Directive to trace all methods of the set of classes
    /// specified by the flag if the specified flag is set.
    /// </summary>
    public sealed class TraceAllMethodsWithThresholdIfFlaggedDirective : ADirective
    {
        /// <summary>
        /// Names the tracer group whose class matcher picks the classes to trace. The lookup
        /// happens in applyToSettings, not at construction, so the group is resolved against
        /// whatever builder is passed at that time.
        /// </summary>
        private FlagName fFlagName;
        private TracerName fTracerName;
        private string fNameParameter;
        /// <summary>
        /// Kept as an int but handed to MethodTracerBuilder as its decimal string, so a threshold
        /// of 250 arrives as "250".
        /// </summary>
        private int fThreshold;

        /// <summary>
        /// Stores each argument exactly as given, with no checks. A null or unexpected value only
        /// shows up when applyToSettings passes it on to the builders.
        /// </summary>
        public TraceAllMethodsWithThresholdIfFlaggedDirective(string source, int lineNumber, FlagName flagName, TracerName tracerName, string nameParameter, int threshold) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
            fThreshold = threshold;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        private int getThreshold()
        {
            return fThreshold;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // The group builder for the flag supplies two things: the class matcher that restricts
            // which classes are traced, and the group reference passed as the last constructor
            // argument. The tracer therefore sees whatever class matcher the group holds at the
            // moment it is read here.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // AllExceptConstructorsMethodMatcher picks the methods. Convert.ToString formats the
            // threshold with the current culture, so 1000 becomes "1000". That string sits between
            // the name parameter and the group builder, which is the argument order shared by
            // every flagged threshold directive in this namespace.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.AllExceptConstructorsMethodMatcher(), getTracerName(), getNameParameter(), Convert.ToString(getThreshold()), tgBuilder));
        }
    }

    /// <summary>
    /// Directive to trace all methods annotated with a specific annotation
    /// of the set classes specified by the flag if the specified flag is set.
    /// </summary>
    public sealed class TraceAnnotatedMethodsIfFlaggedDirective : ADirective
    {
        private FlagName fFlagName;
        /// <summary>
        /// Annotation type name given to AnnotationMethodMatcher to filter methods. It plays no
        /// part in choosing classes, which comes only from the flagged group's class matcher.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fClassName;
        private TracerName fTracerName;
        private string fNameParameter;

        /// <summary>
        /// Same storage pattern as the other directives. The annotation name is stored separately
        /// from the flag, so the two filters can be set independently.
        /// </summary>
        public TraceAnnotatedMethodsIfFlaggedDirective(string source, int lineNumber, FlagName flagName, com.melsabex.util.classfile.IClassName className, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fClassName = className;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // As in the other flagged directives, the group's class matcher limits the classes and
            // the method matcher, here built from the annotation name, limits the methods within
            // them.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // Neither a threshold string nor a trailing true is passed. This is the shorter
            // MethodTracerBuilder overload that ends with the group builder.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.AnnotationMethodMatcher(getClassName()), getTracerName(), getNameParameter(), tgBuilder));
        }
    }

    /// <summary>
    /// Directive to trace methods annotated with a specific annotation whose
    /// parameterized signature also matches against an arbitrary parameter
    /// specification and having a return type that also matches against a
    /// single arbitrary return type specification of the set classes
    /// specified by the flag if the specified flag is set.
    /// </summary>
    public sealed class TraceAnnotatedMethodsWithParametersIfFlaggedDirective : ADirective
    {
        private FlagName fFlagName;
        /// <summary>
        /// Annotation name used only by AnnotationMethodMatcher, exactly as in
        /// TraceAnnotatedMethodsIfFlaggedDirective.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fClassName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceAnnotatedMethodsWithParametersIfFlaggedDirective(string source, int lineNumber, FlagName flagName, com.melsabex.util.classfile.IClassName className, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fClassName = className;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // The flag is resolved at apply time, the same way as in every flagged directive here.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // Identical to TraceAnnotatedMethodsIfFlaggedDirective apart from the final true
            // argument. That argument is the only thing separating the two, so a change to one
            // usually has to be mirrored in the other.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.AnnotationMethodMatcher(getClassName()), getTracerName(), getNameParameter(), tgBuilder, true));
        }
    }

    /// <summary>
    /// Directive to trace all complex methods of the set of classes
    /// specified by the flag if the specified flag is set.
    /// </summary>
    public sealed class TraceComplexMethodsIfFlaggedDirective : ADirective
    {
        /// <summary>
        /// Tracer group key. Its class matcher, not anything stored in this directive, decides
        /// which classes are considered.
        /// </summary>
        private FlagName fFlagName;
        private TracerName fTracerName;
        private string fNameParameter;

        /// <summary>
        /// Only the flag, tracer name and name parameter are stored; the method selection needs no
        /// input of its own.
        /// </summary>
        public TraceComplexMethodsIfFlaggedDirective(string source, int lineNumber, FlagName flagName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // The group builder is fetched once and used twice: for its class matcher and as the
            // group argument.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // ComplexMethodMatcher is created with no arguments, so which methods count as complex
            // depends on no value held by this directive.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.ComplexMethodMatcher(), getTracerName(), getNameParameter(), tgBuilder));
        }
    }

    /// <summary>
    /// Directive to trace all complex methods whose parameterized signature
    /// also matches against an arbitrary parameter specification and having
    /// a return type that also matches against a single arbitrary return
    /// type specification of the set of classes specified by the flag if
    /// the specified flag is set.
    /// </summary>
    public class TraceComplexMethodsWithParametersIfFlaggedDirective : ADirective
    {
        /// <summary>
        /// Tracer group key, resolved in applyToSettings like the other flagged directives.
        /// </summary>
        private FlagName fFlagName;
        private TracerName fTracerName;
        private string fNameParameter;

        /// <summary>
        /// Same arguments as TraceComplexMethodsIfFlaggedDirective. The two classes differ only in
        /// what applyToSettings passes.
        /// </summary>
        public TraceComplexMethodsWithParametersIfFlaggedDirective(string source, int lineNumber, FlagName flagName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // Unlike its neighbours, this class is not sealed, so a subclass may override
            // applyToSettings and change how the group is used.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // Differs from TraceComplexMethodsIfFlaggedDirective only by the trailing true after
            // the group builder.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.ComplexMethodMatcher(), getTracerName(), getNameParameter(), tgBuilder, true));
        }
    }

    /// <summary>
    /// Directive to trace all complex methods of the set of classes
    /// specified by the flag if the specified flag is set.
    /// </summary>
    public sealed class TraceComplexMethodsWithThresholdIfFlaggedDirective : ADirective
    {
        private FlagName fFlagName;
        private TracerName fTracerName;
        private string fNameParameter;
        /// <summary>
        /// Threshold kept as an int and turned into a string only when the tracer builder is
        /// created.
        /// </summary>
        private int fThreshold;

        public TraceComplexMethodsWithThresholdIfFlaggedDirective(string source, int lineNumber, FlagName flagName, TracerName tracerName, string nameParameter, int threshold) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
            fThreshold = threshold;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        private int getThreshold()
        {
            return fThreshold;
        }

        /// <summary>
        /// The tracer group's class matcher selects the classes, and tgBuilder itself is also passed
        /// to MethodTracerBuilder here, as the flagged threshold directives for all methods and for
        /// one method do.
        /// </summary>
        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // Matches TraceComplexMethodsIfFlaggedDirective except for the threshold string
            // inserted before tgBuilder. For example, a threshold of 75 is passed as "75".
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.ComplexMethodMatcher(), getTracerName(), getNameParameter(), Convert.ToString(getThreshold()), tgBuilder));
        }
    }

    /// <summary>
    /// Directive to trace methods whose name match a glob pattern whose
    /// parameterized signature also matches against an arbitrary parameter
    /// specification and having a return type that also matches against a
    /// single arbitrary return type specification of the set classes
    /// specified by the flag if the specified flag is set.
    /// </summary>
    public sealed class TraceMatchingMethodsWithParametersIfFlaggedDirective : ADirective
    {
        private FlagName fFlagName;
        /// <summary>
        /// Glob pattern given unchanged to GlobMethodMatcher. Unlike the other fields it has no f
        /// prefix, so the constructor assigns it through this.methodPattern because the parameter
        /// has the same name.
        /// </summary>
        private string methodPattern;
        private TracerName fTracerName;
        private string fNameParameter;

        /// <summary>
        /// The method pattern is stored as a plain string and is not checked or compiled here. Any
        /// malformed pattern is handled, if at all, by GlobMethodMatcher when applyToSettings runs.
        /// </summary>
        public TraceMatchingMethodsWithParametersIfFlaggedDirective(string source, int lineNumber, FlagName flagName, string methodPattern, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fFlagName = flagName;
            this.methodPattern = methodPattern;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private string getMethodPattern()
        {
            return methodPattern;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // The flag picks the classes through the group's matcher, and the glob pattern then
            // filters methods by name inside those classes.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // Uses the same overload as the other "WithParameters" flagged directives: group
            // builder followed by true.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.GlobMethodMatcher(getMethodPattern()), getTracerName(), getNameParameter(), tgBuilder, true));
        }
    }

    /// <summary>
    /// Directive to trace one method of all of the classes which match
    /// the specified exact class name.
    /// </summary>
    public sealed class TraceOneMethodExactClassDirective : ADirective
    {
        /// <summary>
        /// Exact class name used to build DGExactClassMatcher when settings are applied.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fClassName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        /// <summary>
        /// No flag is taken, so this directive is tied to no tracer group at all.
        /// </summary>
        public TraceOneMethodExactClassDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fClassName = className;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // No tracer group is looked up, so applying this directive neither reads nor changes
            // any group. This uses the shortest MethodTracerBuilder overload, which ends with the
            // name parameter and has no group, threshold or trailing flag.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGExactClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter()));
        }
    }

    /// <summary>
    /// Directive to trace one method of all of the classes which match
    /// the specified exact class name.
    /// </summary>
    public sealed class TraceOneMethodExactClassLabeledDirective : ADirective, IExportableDirective
    {
        private com.melsabex.util.classfile.IClassName fClassName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        /// <summary>
        /// Optional group flag. When it is null, applyToSettings hands a null group builder to the
        /// tracer, and export forwards null as the flag.
        /// </summary>
        private FlagName fTracerFlag;
        private string fNameParameter;
        /// <summary>
        /// Label passed both to DynamicMethodTracerBuilder and to the export callback.
        /// </summary>
        private string fLabel;

        /// <summary>
        /// The label parameter comes before tracerGroup in the signature, while the fields are
        /// assigned in a different order. Callers must follow the signature's order, since label
        /// and tracerGroup have different types but the string parameters nameParameter and label
        /// could be swapped without a compile error.
        /// </summary>
        public TraceOneMethodExactClassLabeledDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter, string label, FlagName tracerGroup) : base(source, lineNumber)
        {
            fClassName = className;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
            fLabel = label;
            fTracerFlag = tracerGroup;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        private string getLabel()
        {
            return fLabel;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // Starts as null so that a directive without a flag hands no group to the tracer
            // builder.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = null;

            // The group is looked up only when a flag is present, and is marked declared and
            // enabled before the tracer builder receives it. A flagless directive leaves every
            // group untouched.
            if (fTracerFlag != null)
            {
                tgBuilder = builder.getTracerGroupBuilder(fTracerFlag);
                tgBuilder.setDeclared(true);
                tgBuilder.setEnabled(true);
            }

            // DynamicMethodTracerBuilder takes the label, then false and true, then fClassName
            // itself. The class name therefore reaches both the exact class matcher and the
            // builder directly.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.DynamicMethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGExactClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), tgBuilder, getLabel(), false, true, fClassName));
        }

        /// <summary>
        /// Export reads only the stored fields, never anything built in applyToSettings. Its result
        /// is the same whether or not the settings were applied first. The fixed true, null and
        /// null fill the callback's trailing parameters.
        /// </summary>
        public void IExportableDirective_export(IExportDirectiveCallback callback)
        {
            callback.export(getSource(), fTracerFlag, getClassName(), getMethodName(), getTracerName(), getNameParameter(), getLabel(), true, null, null);
        }
    }

    /// <summary>
    /// Directive to trace one method of the class implementing the Corba interface.
    /// This is a special version of TraceOneMethodExactClassDirective only used to support the comm.
    /// </summary>
    public sealed class TraceOneMethodIfCorbaDirective : ADirective
    {
        /// <summary>
        /// Only a method name is stored; the classes are chosen entirely by DGCorbaClassMatcher.
        /// </summary>
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceOneMethodIfCorbaDirective(string source, int lineNumber, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // DGCorbaClassMatcher is built without arguments, so only the method name and tracer
            // settings vary between instances of this directive.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGCorbaClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter()));
        }
    }

    /// <summary>
    /// Directive to trace one method of the set of classes
    /// specified by the flag if the specified flag is set.
    /// </summary>
    public sealed class TraceOneMethodIfFlaggedDirective : ADirective
    {
        /// <summary>
        /// Tracer group key whose class matcher limits the search for the named method.
        /// </summary>
        private FlagName fFlagName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceOneMethodIfFlaggedDirective(string source, int lineNumber, FlagName flagName, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // Resolves the group for the flag at apply time and reuses it for both the class
            // matcher and the group argument.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // NamedMethodMatcher picks the single method by name within the group's classes. No
            // threshold and no trailing true are passed.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), tgBuilder));
        }
    }

    /// <summary>
    /// Directive to trace one method of all of the classes which inherit
    /// from the specified class name.
    /// </summary>
    public sealed class TraceOneMethodIfInheritsDirective : ADirective
    {
        /// <summary>
        /// Name of the class whose subclasses are matched, via DGInheritedClassMatcher.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fClassName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceOneMethodIfInheritsDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fClassName = className;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // DGInheritedClassMatcher is built from the class name. The labeled variant below uses
            // DGDeepInheritedClassMatcher instead, so the two may select different class sets for
            // the same name.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGInheritedClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter()));
        }
    }

    /// <summary>
    /// Directive to trace one method of all of the classes which inherit
    /// from the specified class or interface name.
    /// </summary>
    public sealed class TraceOneMethodIfInheritsLabeledDirective : ADirective, IExportableDirective
    {
        /// <summary>
        /// Class or interface name. getClassName returns it, and it is also passed raw as the last
        /// DynamicMethodTracerBuilder argument.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fSuperClassOrInterfaceName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        /// <summary>
        /// Optional group flag. When it is null, no group is touched and both the tracer and the
        /// export receive null.
        /// </summary>
        private FlagName fTracerFlag;
        private string fNameParameter;
        private string fLabel;

        /// <summary>
        /// As in the exact-class labeled directive, label precedes tracerGroup in the parameter
        /// list, and both nameParameter and label are strings, so their order must be kept at call
        /// sites.
        /// </summary>
        public TraceOneMethodIfInheritsLabeledDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter, string label, FlagName tracerGroup) : base(source, lineNumber)
        {
            fSuperClassOrInterfaceName = className;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
            fLabel = label;
            fTracerFlag = tracerGroup;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fSuperClassOrInterfaceName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        private string getLabel()
        {
            return fLabel;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // Stays null unless a flag was given, in which case it holds the group marked declared
            // and enabled below.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = null;

            // Setting declared and enabled happens before the tracer builder is created, so the
            // builder always receives the group already in that state when a flag exists.
            if (fTracerFlag != null)
            {
                tgBuilder = builder.getTracerGroupBuilder(fTracerFlag);
                tgBuilder.setDeclared(true);
                tgBuilder.setEnabled(true);
            }

            // Apart from the class matcher (DGDeepInheritedClassMatcher here, DGExactClassMatcher
            // in the exact-class labeled directive), the arguments follow the same order as that
            // directive.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.DynamicMethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGDeepInheritedClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), tgBuilder, getLabel(), false, true, fSuperClassOrInterfaceName));
        }

        /// <summary>
        /// Exports the same fields and fixed trailing values as
        /// TraceOneMethodExactClassLabeledDirective, reading stored state only.
        /// </summary>
        public void IExportableDirective_export(IExportDirectiveCallback callback)
        {
            callback.export(getSource(), fTracerFlag, getClassName(), getMethodName(), getTracerName(), getNameParameter(), getLabel(), true, null, null);
        }
    }

    /// <summary>
    /// Directive to trace one method of all of the classes which match
    /// the specified exact class name and whose parameterized signature
    /// also matches against an arbitrary parameter specification and
    /// having a return type that also matches against a single arbitrary
    /// return type specification.
    /// </summary>
    public sealed class TraceOneMethodWithParametersExactClassDirective : ADirective
    {
        /// <summary>
        /// Exact class name for DGExactClassMatcher.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fClassName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceOneMethodWithParametersExactClassDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fClassName = className;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // Same as TraceOneMethodExactClassDirective apart from the trailing true after the
            // name parameter.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGExactClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), true));
        }
    }

    /// <summary>
    /// Directive to trace one method of the class implementing the Corba interface.
    /// This is a special version of TraceOneMethodWithParametersExactClassDirective
    /// only used for the comm and with the ability to distinguish between remote
    /// and local dispatching in order to avoid getting duplicate trace statements.
    /// </summary>
    public sealed class TraceOneMethodWithParametersIfCorbaDirective : ADirective
    {
        /// <summary>
        /// Method name only; the Corba class matcher needs no class name.
        /// </summary>
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceOneMethodWithParametersIfCorbaDirective(string source, int lineNumber, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // Identical to TraceOneMethodIfCorbaDirective except for the trailing true. No group,
            // threshold or other option distinguishes them in this code.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGCorbaClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), true));
        }
    }

    /// <summary>
    /// Directive to trace one method of the set of classes specified by
    /// the flag and whose parameterized signature
    /// also matches against an arbitrary parameter specification and
    /// having a return type that also matches against a single arbitrary
    /// return type specification if the specified flag is set.
    /// </summary>
    public sealed class TraceOneMethodWithParametersIfFlaggedDirective : ADirective
    {
        /// <summary>
        /// Tracer group key resolved at apply time.
        /// </summary>
        private FlagName fFlagName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceOneMethodWithParametersIfFlaggedDirective(string source, int lineNumber, FlagName flagName, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // The group for the flag supplies the class matcher and is passed on as the group
            // argument.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // Same as TraceOneMethodIfFlaggedDirective apart from the trailing true after the
            // group builder.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), tgBuilder, true));
        }
    }

    /// <summary>
    /// Directive to trace one method of all of the classes which inherit
    /// from the specified class name and whose parameterized signature
    /// also matches against an arbitrary parameter specification and
    /// having a return type that also matches against a single arbitrary
    /// return type specification.
    /// </summary>
    public sealed class TraceOneMethodWithParametersIfInheritsDirective : ADirective
    {
        /// <summary>
        /// Class name given to DGInheritedClassMatcher, matching the non-labeled inherits directive
        /// rather than the deep variant.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fClassName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceOneMethodWithParametersIfInheritsDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fClassName = className;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // Same as TraceOneMethodIfInheritsDirective plus the trailing true.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGInheritedClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), true));
        }
    }

    /// <summary>
    /// Directive to trace one method of all of the classes which match
    /// the specified exact class name and threshold.
    /// </summary>
    public sealed class TraceOneMethodWithThresholdExactClassDirective : ADirective
    {
        private com.melsabex.util.classfile.IClassName fClassName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;
        /// <summary>
        /// Threshold stored as an int and converted to its decimal string only in applyToSettings.
        /// </summary>
        private int fThreshold;

        public TraceOneMethodWithThresholdExactClassDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter, int threshold) : base(source, lineNumber)
        {
            fClassName = className;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
            fThreshold = threshold;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        private int getThreshold()
        {
            return fThreshold;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // No group builder follows the threshold string here, unlike the flagged threshold
            // directives, so this tracer belongs to no tracer group. For example, a threshold of
            // 40 is passed as "40" right after the name parameter.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGExactClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), Convert.ToString(getThreshold())));
        }
    }

    /// <summary>
    /// Directive to trace one method of the set of classes specified by
    /// the flag with a threshold if the specified flag is set.
    /// </summary>
    public sealed class TraceOneMethodWithThresholdIfFlaggedDirective : ADirective
    {
        private FlagName fFlagName;
        private com.melsabex.util.classfile.IMethodName fMethodName;
        private TracerName fTracerName;
        private string fNameParameter;
        /// <summary>
        /// Threshold for the flagged single-method tracer, converted to a string at apply time.
        /// </summary>
        private int fThreshold;

        public TraceOneMethodWithThresholdIfFlaggedDirective(string source, int lineNumber, FlagName flagName, com.melsabex.util.classfile.IMethodName methodName, TracerName tracerName, string nameParameter, int threshold) : base(source, lineNumber)
        {
            fFlagName = flagName;
            fMethodName = methodName;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
            fThreshold = threshold;
        }

        private FlagName getFlagName()
        {
            return fFlagName;
        }

        private com.melsabex.util.classfile.IMethodName getMethodName()
        {
            return fMethodName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        private int getThreshold()
        {
            return fThreshold;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // The group for the flag supplies the class matcher, and the same object is passed
            // last.
            com.melsabex.diagnos.cmp.directives.builder.TracerGroupBuilder tgBuilder = builder.getTracerGroupBuilder(getFlagName());

            // Same argument order as the other flagged threshold directives: name parameter,
            // threshold string, then the group builder.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), tgBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.NamedMethodMatcher(getMethodName()), getTracerName(), getNameParameter(), Convert.ToString(getThreshold()), tgBuilder));
        }
    }

    /// <summary>
    /// Directive to trace remote methods of all of the classes which match
    /// the specified exact class name.
    /// </summary>
    public sealed class TraceRemoteMethodsExactClassDirective : ADirective
    {
        /// <summary>
        /// Exact class name; the methods are chosen by RemoteMethodMatcher.
        /// </summary>
        private com.melsabex.util.classfile.IClassName fClassName;
        private TracerName fTracerName;
        private string fNameParameter;

        public TraceRemoteMethodsExactClassDirective(string source, int lineNumber, com.melsabex.util.classfile.IClassName className, TracerName tracerName, string nameParameter) : base(source, lineNumber)
        {
            fClassName = className;
            fTracerName = tracerName;
            fNameParameter = nameParameter;
        }

        private com.melsabex.util.classfile.IClassName getClassName()
        {
            return fClassName;
        }

        private TracerName getTracerName()
        {
            return fTracerName;
        }

        private string getNameParameter()
        {
            return fNameParameter;
        }

        protected internal override void applyToSettings(com.melsabex.diagnos.cmp.directives.builder.CompilerSettingsBuilder builder)
        {
            // RemoteMethodMatcher takes no arguments, so the exact class name is the only
            // selection input this directive supplies. No tracer group is looked up or changed.
            builder.addTracer(new com.melsabex.diagnos.cmp.tracer.builder.MethodTracerBuilder(getSource(), getLineNumber(), new com.melsabex.diagnos.cmp.classmatcher.DGExactClassMatcher(getClassName()), new com.melsabex.diagnos.cmp.methodmatcher.RemoteMethodMatcher(), getTracerName(), getNameParameter()));
        }
    }
}
