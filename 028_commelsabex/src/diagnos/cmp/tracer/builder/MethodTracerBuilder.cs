namespace com.melsabex.diagnos.cmp.tracer.builder {
    using System;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.dotnetglue.java.util;
    using com.melsabex.util.classfile;
    using com.melsabex.util.properties;
    using com.melsabex.util.text;
    using com.melsabex.util.validate;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.methodmatcher;

    /// <summary>
    /// class that can be used to build MethodTracer objects.
    /// </summary>
    public class MethodTracerBuilder : IValidatable {

        // never create an array of MethodTracerBuilder objects, use this zero-byte array instead
        public static readonly MethodTracerBuilder[] kZeroLengthArray = new MethodTracerBuilder[0];

        /// <summary>
        /// The ordering used when the tracer class mapping does not define one for this tracer
        /// name.
        /// </summary>
        public const int kDefaultOrdering = 0;
        private String fSourceFile;       // source of tracer
        private int fLineNumber;           // line number in source of tracer
        private TracerGroupBuilder fFlag;
        private IClassMatcher fClassMatcher;
        private IMethodMatcher fMethodMatcher;
        private com.melsabex.diagnos.cmp.directives.TracerName fTracerName;
        private IClassName fTracerClass;   // Used if set, ignores fTracerMapping
        private int fTracerOrdering;   // Used if set, ignores fTracerMapping
        private com.melsabex.util.properties.AttributeListing fTracerParameters;
        private Boolean fNeedsParameterAccess;
        private TracerClassMapping fTracerMapping;

        /// <summary>
        /// Construct a MethodTracerBuilder.
        /// </summary>
        /// <param name="sourceFile"> source of tracer
        /// </param>
        /// <param name="lineNumber"> line number in source of tracer
        /// </param>
        /// <param name="classMatcher"> class matcher
        /// </param>
        /// <param name="methodMatcher"> method matcher
        /// </param>
        /// <param name="tracerName"> someone (e.g., an adapter) has to know this tracer name
        /// </param>
        /// <param name="tracerParameter"> additional (optional) tracer parameters
        /// </param>
        public MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher,
            IMethodMatcher methodMatcher, com.melsabex.diagnos.cmp.directives.TracerName tracerName, String tracerParameter)
            : this(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, tracerParameter, null, null, false) {
        }
        public MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher,
                IMethodMatcher methodMatcher, com.melsabex.diagnos.cmp.directives.TracerName tracerName, String tracerParameter, bool needsParameterAccess)
                : this(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, tracerParameter, null, null, needsParameterAccess) {
        }
        public MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher, IMethodMatcher methodMatcher,
                com.melsabex.diagnos.cmp.directives.TracerName tracerName, String name, TracerGroupBuilder flag)
            : this(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, name, null, flag, false) {
        }
        public MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher, IMethodMatcher methodMatcher,
                com.melsabex.diagnos.cmp.directives.TracerName tracerName, String name, TracerGroupBuilder flag, bool needsParameterAccess)
            : this(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, name, null, flag, needsParameterAccess) {
        }

        /// <summary>
        /// Construct a MethodTracerBuilder for backward compatibility with what was meant to be
        /// a usage of Diagnos for tracing paths.
        /// </summary>
        /// <param name="sourceFile"> source of tracer
        /// </param>
        /// <param name="lineNumber"> line number in source of tracer
        /// </param>
        /// <param name="classMatcher"> class matcher
        /// </param>
        /// <param name="methodMatcher"> method matcher
        /// </param>
        /// <param name="tracerName"> someone has to know this tracer name
        /// </param>
        /// <param name="tracerParameter"> additional (optional) tracer parameters
        /// </param>
        /// <param name="thresholdParameter"> the tracing threshold
        /// </param>
        public MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher, IMethodMatcher methodMatcher,
                com.melsabex.diagnos.cmp.directives.TracerName tracerName, String tracerParameter, String thresholdParameter)
            : this(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, tracerParameter, thresholdParameter, null, false) {
        }
        public MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher, IMethodMatcher methodMatcher,
                com.melsabex.diagnos.cmp.directives.TracerName tracerName, String tracerParameter, String thresholdParameter, TracerGroupBuilder flag)
                : this(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, tracerParameter, thresholdParameter, flag, false) {
        }
        /// <summary>
        /// Name and threshold become the "name" and "threshold" parameters. The tracer class stays
        /// null, so the class and ordering are resolved later through the TracerClassMapping.
        /// </summary>
        public MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher, IMethodMatcher methodMatcher,
                com.melsabex.diagnos.cmp.directives.TracerName tracerName, String tracerParameter, String thresholdParameter, TracerGroupBuilder flag, bool needsParameterAccess)
                : this(sourceFile, lineNumber, classMatcher, methodMatcher, tracerName, (IClassName)null, 0, generateTracerParameters(tracerParameter, thresholdParameter), flag, needsParameterAccess) {
        }

        /// <summary>
        /// Copies the explicit tracer class and ordering, so validation skips the mapping lookup
        /// and the fixed parameters.
        /// </summary>
        public MethodTracerBuilder(CompilerSettingsBuilder builder, MethodTracer tracer)
            : this((String) null, 0, tracer.getClassMatcher(), tracer.getMethodMatcher(), (com.melsabex.diagnos.cmp.directives.TracerName)null,
                tracer.getTracerClass(), tracer.getTracerOrdering(),
                new com.melsabex.util.properties.AttributeListing(tracer.getTracerParameters()), builder.getTracerGroupBuilder(tracer.getTracerGroup()), tracer.needsParameterAccess()) {
        }

        /// <summary>
        /// A non-null tracerClass overrides the mapping for both the class and the ordering. The
        /// mapping starts as null and must be set through setTracerClassMapping before a null-class
        /// builder is validated or read.
        /// </summary>
        protected internal MethodTracerBuilder(String sourceFile, int lineNumber, IClassMatcher classMatcher, IMethodMatcher methodMatcher,
            com.melsabex.diagnos.cmp.directives.TracerName tracerName, IClassName tracerClass, int tracerOrdering, AttributeListing tracerParameters, TracerGroupBuilder flag, bool needsParameterAccess) {
            fSourceFile = sourceFile;
            fLineNumber = lineNumber;
            fFlag = flag;
            fClassMatcher = classMatcher;
            fMethodMatcher = methodMatcher;
            fTracerName = tracerName;
            fTracerClass = tracerClass;
            fTracerOrdering = tracerOrdering;
            fNeedsParameterAccess = needsParameterAccess;
            fTracerParameters = tracerParameters;
            fTracerMapping = null;
        }

        /// <summary>
        /// Generate tracer parameters out of the name and threshold.
        /// This is for tracers that include these parameters.
        /// </summary>
        /// <param name="nameParameter"> the name tracer parameter
        /// </param>
        /// <param name="thresholdParameter"> the threshold tracer parameter
        /// </param>
        /// <returns> AttributeListing the newly generated tracer parameters
        /// </returns>
        protected internal static AttributeListing generateTracerParameters(String nameParameter, String thresholdParameter) {
            AttributeListing attributeListing = new AttributeListing();
            if (nameParameter != null) {
                attributeListing.put("name", nameParameter);
            }

            if (thresholdParameter != null) {
                attributeListing.put("threshold", thresholdParameter);
            }

            return attributeListing;
        }

        public virtual void setTracerClassMapping(TracerClassMapping tracerMapping) {
            fTracerMapping = tracerMapping;
        }

        private TracerClassMapping getTracerClassMapping() {
            return fTracerMapping;
        }

        /// <summary>
        /// Add a tracer parameter. Tracer parameters are display name to value mappings.
        /// </summary>
        /// <param name="attribute"> the attribute name - case is ignored
        /// </param>
        /// <param name="value"> the attribute value
        /// </param>
        public virtual void addParameter(String attribute, String value) {
            // Later calls with the same attribute replace the earlier value. Per the summary
            // above, the attribute name ignores case.
            fTracerParameters.put(attribute, value);
        }

        /// <summary>
        /// Get the specified parameter, or null if not found
        /// </summary>
        /// <param name="attribute"> the parameter name
        /// </param>
        /// <returns> String the parameter value
        /// </returns>
        public virtual String getParameter(String attribute) {
            return fTracerParameters.get_Renamed(attribute);
        }

        public virtual TracerGroupBuilder getFlag() {
            return fFlag;
        }

        public virtual IClassMatcher getClassMatcher() {
            return fClassMatcher;
        }

        public virtual IMethodMatcher getMethodMatcher() {
            return fMethodMatcher;
        }

        public virtual String getTracerParameters() {
            // Serialized on every call, so parameters added after this point, such as those from
            // postValidate, appear in later calls.
            return fTracerParameters.save();
        }

        /// <returns> line number in source of tracer
        /// </returns>
        protected internal virtual int getLineNumber() {
            return fLineNumber;
        }

        /// <returns> source file of tracer
        /// </returns>
        protected internal virtual String getSourceFile() {
            return fSourceFile;
        }

        /// <returns> tracer name of this MethodTracerBuilder
        /// </returns>
        protected internal virtual com.melsabex.diagnos.cmp.directives.TracerName getTracerName() {
            return fTracerName;
        }

        public virtual bool needsParameterAccess() {
            return fNeedsParameterAccess;
        }

        public virtual IClassName getTracerClass() {
            if (fTracerClass != null) {
                return fTracerClass;
            }
            // Throws if no mapping has been set.
            return getTracerClassMapping().getMapping(fTracerName);
        }

        public virtual int getTracerOrdering() {
            if (fTracerClass != null) {
                return fTracerOrdering;
            }
            return getTracerClassMapping().getTracerOrdering(fTracerName, kDefaultOrdering /* dfault */);
        }

        /// <summary>
        /// If we are using the standard mapping of tracer name to tracer class, then
        /// there may be fixed tracer parameters that need to be added.  Let's add them now.
        /// By "fixed", we mean that they are currently fixed in code.
        /// </summary>
        private void addFixedParameters() {
            // Runs only from validation. Each time it runs, the mapping's fixed values overwrite
            // any user values with the same key.
            MapGlue extraTracerParams = getTracerClassMapping().getTracerParameters(fTracerName);
            if (extraTracerParams != null) {
                IteratorGlue x = ((CollectionGlue)extraTracerParams.entrySet()).iterator();
                while (x.hasNext()) {
                    MapEntryGlue entry = (MapEntryGlue)x.next();
                    addParameter((String)entry.getKey(), (String)entry.getValue());
                }
            }
        }

        /// <summary>
        /// Builders with an explicit tracer class skip all checks. Otherwise the tracer name must
        /// be known to the mapping, and the parameters must pass its validator before the fixed
        /// parameters are added.
        /// </summary>
        public void IValidatable_validate() {
            try {
                if (fTracerClass == null) {
                    if (!getTracerClassMapping().hasMapping(fTracerName)) {
                        throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Unknown_Tracer_Class", fTracerName.ToString(), false));
                    }
                    // ask the TracerClassMapping the validator that is meant for this tracer type
                    IMethodTracerValidator validator = getTracerClassMapping().getValidator(fTracerName);
                    validator.IMethodTracerValidator_validateParameters(fTracerParameters);

                    // We may need to add fixed parameters.
                    addFixedParameters();
                }
            } catch (ValidationException vex) {
                // Errors are wrapped with the source file and line when a source is known.
                // Otherwise the original exception is rethrown.
                if (fSourceFile != null) {
                    throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Location_Specific_Wrapper",
                            new LocalizedMessage(fSourceFile), new LocalizedMessage(Convert.ToString(fLineNumber)), vex.getRequiredCondition()));
                }
                throw vex;
            }
        }

        public void IValidatable_validate(int validationConstraintFlags) {
            IValidatable_validate();
        }

        /// <summary>
        /// Do stuff after validation but before the MethodTracer is returned in generateMethodTracer().
        /// This is designed to be overridden by subclasses
        /// </summary>
        public virtual void postValidate() {
            // default does nothing
        }

        public virtual MethodTracer generateMethodTracer(IClassName instrumentationClass, MapGlue tracerGroups) {
            // The steps run in order: validate, then postValidate, then read the parameters. This
            // way the fixed and dynamic parameters end up in the built tracer's parameter string.
            IValidatable_validate();
            postValidate();
            // With no flag, the group is null. Otherwise a group missing from the map also gives
            // null.
            TracerGroup tracerGroup = getFlag() == null ? null : (TracerGroup)tracerGroups.getValue(getFlag().getName());
            String tracerResource = getParameter("name");

            bool isNewBlame = computeNewTracer();

            // Declared old blame holds only when the tracer is not in new mode and "useblame=true"
            // is set. Maybe old blame is false only when "useblame=false" is set explicitly, so an
            // absent value counts as maybe.
            return new MethodTracer(fSourceFile, fLineNumber, instrumentationClass, tracerGroup, getClassMatcher(), getMethodMatcher(), getTracerParameters(),
           needsParameterAccess(), getTracerClass(), getTracerOrdering(), getTracerName(), tracerResource, isNewBlame, !isNewBlame && computeDeclaredBlame(), !computeDeclaredNotBlame());
        }

        private bool computeDeclaredBlame() {
            // Accepts only "true", ignoring case. Any other value, or none, gives false.
            var s = fTracerParameters.get_Renamed("useblame");
            return s != null && StringGlue.equalsIgnoreCase(s, "true");
        }
        private bool computeDeclaredNotBlame() {
            var s = fTracerParameters.get_Renamed("useblame");
            return s != null && StringGlue.equalsIgnoreCase(s, "false");
        }

        private bool computeNewTracer() {
            var s = fTracerParameters.get_Renamed("newmode");
            return s != null && StringGlue.equalsIgnoreCase(s, "true");
        }

        public virtual void setClassMatcher(IClassMatcher classMatcher) {
            fClassMatcher = classMatcher;
        }
    }
}
