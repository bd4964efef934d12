/*
 * Collects compiler instrumentation settings piece by piece, from directive files or from an
 * existing DGCompilerSettings, and then produces a finished DGCompilerSettings. Directives receive
 * this builder and call its setters and add methods. Transformation and tracer builders build up
 * in lists, tracer group builders in a map keyed by group name, and tracer class mappings in one
 * shared TracerClassMapping that every added tracer receives. generateSettings first validates: a
 * trace class must be set, every group must evaluate, and the mappings must be consistent. It then
 * builds the groups, then the transformations and tracers, which both need the finished group map.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.personality;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.validate;

namespace com.melsabex.diagnos.cmp.directives.builder
{
    

    using Type = System.Type;

    

    public class CompilerSettingsBuilder
	{
		

		private IModuleFeedbackChannel fFeedback;
		private ICompilerLog fLog;
		private IStringLocalizer fLocalizer;
		private ICompilerPersonality fPersonality;
		private string fInstrumentationInfo;
		private IClassName fTraceClassName;
		/// <summary>
		/// Starts from the system property or the default, and is replaced by
		/// setMinOffsetForJumpWidening, including when applySettings copies another settings
		/// object.
		/// </summary>
		private int fMinOffsetForJumpWidening;
		private ClassModificationFilterBuilder fFilterBuilder;
		private TracerClassMapping fTracerMapping;
		/// <summary>
		/// Maps FlagName to TracerGroupBuilder and holds one builder per name, created on first
		/// lookup by getTracerGroupBuilder.
		/// </summary>
		private MapGlue fTracerGroupBuilders;
		/// <summary>
		/// Transformation builders in the order they were added; addTransformation keeps at most
		/// one each of the AgentInitialization, CatchException and ThrowException builder types.
		/// </summary>
		private ListGlue fTransformations;
		/// <summary>
		/// MethodTracerBuilder entries in the order they were added; each one has been given
		/// fTracerMapping by addTracer.
		/// </summary>
		private ListGlue fTracers;
        /// <summary>
        /// False unless setIntelligentInstrumentationEnabled is called; when true, generateSettings
        /// also picks out one tracer by its resource name.
        /// </summary>
        private bool fIntelligentInstrumentationEnabled;

        private const string kDirectivesFileContextPrefix = "Using directives specified in ";

        private const string kDirectivesListFileContextPrefix = "Using directives list file ";

		

		/// <summary>
		/// fFeedback and fLocalizer must be assigned before loadMinOffsetForJumpWidening runs,
		/// because that method reports through both of them.
		/// </summary>
		public CompilerSettingsBuilder(IModuleFeedbackChannel feedback, ICompilerLog log, IStringLocalizer localizer, ICompilerPersonality personality)
		{
			fFeedback = feedback;
			fLog = log;
			fLocalizer = localizer;
			fPersonality = personality;

			fMinOffsetForJumpWidening = loadMinOffsetForJumpWidening();
			fFilterBuilder = new ClassModificationFilterBuilder(fLog);
			fTracerGroupBuilders = new HashMapGlue();
			fTracerMapping = new TracerClassMapping();
			fTracers = new ArrayListGlue();
			fTransformations = new ArrayListGlue();
		}

		/// <summary>
		/// The threshold copied from settings overwrites the one the chained constructor read from
		/// the system property.
		/// </summary>
		public CompilerSettingsBuilder(IModuleFeedbackChannel feedback, ICompilerLog log, IStringLocalizer localizer, DGCompilerSettings settings):this(feedback, log, localizer, settings.getPersonality())
		{
            applySettings(settings);
        }

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return fFeedback;
        }

        private IStringLocalizer getStringLocalizer()
        {
            return fLocalizer;
        }

        public virtual ICompilerPersonality getPersonality()
        {
            return fPersonality;
        }

        public const int kDefaultMinUnsignedOffsetForJumpWidening = 25000;

        public const string kUnsignedOffsetForJumpWideningSystemProperty = "com.melsabex.introscope.probebuilder.widenJumpOffsetThreshold";

        /// <summary>
        /// Returns the property value only if it parses to a positive int, and otherwise the
        /// default of 25000. For example, "30000" logs info and returns 30000, "0" or "-5" logs a
        /// warning and returns 25000, and "abc" logs a warning and returns 25000. A
        /// SecurityException leaves threshold null, so the default is returned after the warning.
        /// </summary>
        private int loadMinOffsetForJumpWidening()
        {
            string threshold = null;
            int limit = kDefaultMinUnsignedOffsetForJumpWidening;
            try
            {
                threshold = SystemGlue.getProperty(kUnsignedOffsetForJumpWideningSystemProperty);
            }
            catch (System.Security.SecurityException ex)
            {
                getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Security_Exception_Getting_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(limit)));
                getModuleFeedback().verbose(ex);
            }

            if (threshold != null)
            {
                try
                {
                    limit = IntegerGlue.parseInt(threshold);
                    if (limit <= 0)
                    {
                        limit = kDefaultMinUnsignedOffsetForJumpWidening;
                        getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Nonpositive_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(limit)));
                    }
                    else
                    {
                        getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Using_Specified_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(limit)));
                    }
                }
                catch (System.FormatException)
                {
                    getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Non_Number_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(limit)));
                }
            }
            return limit;
        }			

		public virtual string getInstrumentationInfo()
		{
			return fInstrumentationInfo;
		}

		public virtual IClassName getInstrumentationClassName()
		{
			return fTraceClassName;
		}

		public virtual int getMinOffsetForJumpWidening()
		{
			return fMinOffsetForJumpWidening;
		}

		#region Parameterized with State

        private static readonly string[] kNullTracerKeysArray = new string[1];

		/// <summary>
		/// The log is optional, and the dump is skipped when it is null. The files are applied in
		/// iterator order, so setters called by later files overwrite values from earlier ones.
		/// Each element must be a DirectivesFile, or the cast throws.
		/// </summary>
		public virtual void applySettings(DirectivesListFile listFile, ICompilerLog log)
		{
			if (log != null)
			{
				string location = listFile.getLocation();
				log.ICompilerLog_dumpFile(kDirectivesListFileContextPrefix + location, location, listFile.getText());
			}

			IteratorGlue it = listFile.getDirectiveFiles();
			while (it.hasNext())
			{
				DirectivesFile file = (DirectivesFile) it.next();
				applySettings(file, log);
			}
		}

		/// <summary>
		/// Each directive calls back into this builder, so directive order decides which setter
		/// value ends up winning.
		/// </summary>
		public virtual void applySettings(IDirectiveCollection file, ICompilerLog log)
		{
			string name = file.getName();
			if (log != null)
			{
				log.ICompilerLog_dumpFile(kDirectivesFileContextPrefix + name, name, file.getText());
			}

			IteratorGlue it = file.getDirectives();
			while (it.hasNext())
			{
				IDirective d = (IDirective) it.next();
				d.IDirective_applyToSettings(this);
			}
		}
        #endregion

        /// <summary>
        /// Transformations pass through addTransformation, so duplicates of the three
        /// single-instance types are dropped. Each tracer gets a new MethodTracerBuilder and the
        /// shared mapping.
        /// </summary>
        public virtual void applySettings(DGCompilerSettings settings)
        {
            this.getFilterBuilder().addClassModificationFilter(settings.getFilter());
            this.setInstrumentationInfo(settings.getInstrumentationInfo());
            this.setMinOffsetForJumpWidening(settings.getMinOffsetForJumpWidening());
            this.setInstrumentationTraceClass(settings.getInstrumentationTraceClass());

            IteratorGlue it = settings.getTransformationsIterator();
            while (it.hasNext())
            {
                ITransformation transformation = (ITransformation)it.next();
                ITransformationBuilder transformationBuilder = transformation.generateTransformationBuilder(this);
                
                this.addTransformation(transformationBuilder);
            }

            it = settings.getTracersIterator();
            while (it.hasNext())
            {
                MethodTracer mt = (MethodTracer)it.next();
                MethodTracerBuilder mtBuilder = new MethodTracerBuilder(this, mt);
                this.addTracer(mtBuilder);
            }
        }

        public virtual void setInstrumentationInfo(string instrumentationInfo)
		{
			fInstrumentationInfo = instrumentationInfo;
		}

		public virtual void setMinOffsetForJumpWidening(int minOffsetForJumpWidening)
		{
			fMinOffsetForJumpWidening = minOffsetForJumpWidening;
		}

		public virtual void setInstrumentationTraceClass(IClassName className)
		{
			fTraceClassName = className;
		}

		/// <summary>
		/// Returns the live shared instance; mappings that directives add to it are seen by every
		/// tracer builder.
		/// </summary>
		public virtual TracerClassMapping getTracerClassMapping()
		{
			return fTracerMapping;
		}

		/// <summary>
		/// Get-or-create: directives that name the same group build up a single builder.
		/// </summary>
		public virtual TracerGroupBuilder getTracerGroupBuilder(FlagName tracerGroupName)
		{
			TracerGroupBuilder ret = (TracerGroupBuilder) fTracerGroupBuilders.getValue(tracerGroupName);
			if (ret == null)
			{
				ret = new TracerGroupBuilder(fLog, tracerGroupName);
				fTracerGroupBuilders.put(tracerGroupName, ret);
			}
			return ret;
		}

		/// <summary>
		/// Keyed by the group's name, so this method and the FlagName overload share entries. If
		/// the name is already present, the given group is ignored and the existing builder is
		/// returned.
		/// </summary>
		public virtual TracerGroupBuilder getTracerGroupBuilder(TracerGroup tracerGroup)
		{
			if (tracerGroup == null)
			{
				return null;
			}

			TracerGroupBuilder ret = (TracerGroupBuilder) fTracerGroupBuilders.getValue(tracerGroup.getName());
			if (ret == null)
			{
				ret = new TracerGroupBuilder(fLog, tracerGroup);
				fTracerGroupBuilders.put(tracerGroup.getName(), ret);
			}
			return ret;
		}

		/// <summary>
		/// Only these three types are limited to one instance. The earlier instance must have
		/// exactly the same runtime type, because hasTransformation compares types with ==.
		/// </summary>
		private bool isDuplicateInstrumentPoint(ITransformationBuilder transformation)
		{
			if (transformation is AgentInitializationTransformationBuilder && hasTransformation(typeof(AgentInitializationTransformationBuilder)))
			{
				if (getModuleFeedback().isDebugEnabled())
				{
					getModuleFeedback().debug("Multiple AgentInitialization transformations applied");
				}
				return true;
			}

			if (transformation is CatchExceptionTransformationBuilder && hasTransformation(typeof(CatchExceptionTransformationBuilder)))
			{
				if (getModuleFeedback().isDebugEnabled())
				{
					getModuleFeedback().debug("Multiple CatchException transformations applied");
				}
				return true;
			}

			if (transformation is ThrowExceptionTransformationBuilder && hasTransformation(typeof(ThrowExceptionTransformationBuilder)))
			{
				if (getModuleFeedback().isDebugEnabled())
				{
					getModuleFeedback().debug("Multiple ThrowException transformations applied");
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares exact runtime types, so a subclass does not match its base class.
		/// </summary>
		private bool hasTransformation(Type transformationClass)
		{
			IteratorGlue it = fTransformations.iterator();
			while (it.hasNext())
			{
				ITransformationBuilder tb = (ITransformationBuilder) it.next();
				if (tb.GetType() == transformationClass)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A rejected duplicate is dropped with only a debug message, so the first instance added
		/// is the one kept.
		/// </summary>
		public virtual void addTransformation(ITransformationBuilder transformation)
		{
			if (!isDuplicateInstrumentPoint(transformation))
			{
				fTransformations.add(transformation);
			}
		}

		/// <summary>
		/// The shared mapping is attached before the tracer is stored, so every tracer resolves
		/// names against the same TracerClassMapping.
		/// </summary>
		public virtual void addTracer(MethodTracerBuilder tracer)
		{
			tracer.setTracerClassMapping(fTracerMapping);
			fTracers.add(tracer);
		}

		public virtual ClassModificationFilterBuilder getFilterBuilder()
		{
			return fFilterBuilder;
		}

		/// <summary>
		/// Throws if no trace class is set. Every group builder is evaluated, and any exception
		/// from it propagates. The mapping is then validated, which also loads the validator
		/// classes.
		/// </summary>
		private void evaluate()
		{
			if (fTraceClassName == null)
			{
				throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Missing_Trace_Class", "InstrumentTraceClass:", false));
			}

			IteratorGlue it = fTracerGroupBuilders.values().iterator();
			while (it.hasNext())
			{
				TracerGroupBuilder tgb = (TracerGroupBuilder) it.next();
				tgb.evaluate();
			}
			fTracerMapping.IValidatable_validate();
		}

		/// <summary>
		/// Runs a full generation with a NullCompilerLog and discards the result; only the
		/// exceptions matter.
		/// </summary>
		public virtual void validate()
		{
			generateSettings(new NullCompilerLog());
		}

        /// <summary>
        /// Group builders are evaluated twice: once in evaluate and again in generateTracerGroups.
        /// methodTracerTargetMap is filled as a side effect of generateMethodTracers.
        /// </summary>
        public virtual DGCompilerSettings generateSettings(ICompilerLog log)
		{
			evaluate();

			MapGlue tracerGroups = generateTracerGroups(fTracerGroupBuilders);
			ITransformation[] transformations = generateTransformations(log, tracerGroups);
			MapGlue methodTracerTargetMap = new HashMapGlue();
			MethodTracer[] tracers = generateMethodTracers(tracerGroups, methodTracerTargetMap);
            // Null when the flag is off or when no tracer matches.
            MethodTracer intelligentTracer = this.fIntelligentInstrumentationEnabled ? getIntelligentInstrumentationTracer(tracers) : null;
			
            return new DGCompilerSettings(getPersonality(), getFilterBuilder().generateFilter(),
            getInstrumentationInfo(), getMinOffsetForJumpWidening(), transformations, tracers, 
            methodTracerTargetMap, getInstrumentationClassName(), tracerGroups, intelligentTracer);
		}

        /// <summary>
        /// Returns the first tracer whose resource equals the name, ignoring case.
        /// </summary>
        private MethodTracer getIntelligentInstrumentationTracer(MethodTracer[] tracers)
        {
            for (int i = 0; i < tracers.Length; i++)
            {
                MethodTracer tracer = tracers[i];
                if (StringGlue.equalsIgnoreCase(tracer.getTracerResource(), "IntelligentAllMethodsResource"))
                {
                    return tracer;
                }
            }

            return null;
        }

		/// <summary>
		/// The result has the same FlagName keys as the builder map, with each value replaced by
		/// its evaluated TracerGroup.
		/// </summary>
		private MapGlue generateTracerGroups(MapGlue flags)
		{
			MapGlue ret = new HashMapGlue();
			IteratorGlue it = flags.entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue kvEntry = (MapEntryGlue) it.next();
				FlagName flagName = (FlagName) kvEntry.getKey();
				TracerGroupBuilder flagBuilder = (TracerGroupBuilder) kvEntry.getValue();
				TracerGroup flag = flagBuilder.evaluate();
				ret.put(flagName, flag);
			}
			return ret;
		}

        private ITransformation[] generateTransformations(ICompilerLog log, MapGlue tracerGroups)
		{
			ListGlue transformations = new ArrayListGlue();
			IteratorGlue it = fTransformations.iterator();
			while (it.hasNext())
			{
				ITransformationBuilder transformationBuilder = (ITransformationBuilder) it.next();
				ITransformation transformation = transformationBuilder.generateTransformation(log, getInstrumentationClassName(), tracerGroups);
				transformations.add(transformation);
			}
			// The typed zero-length array fixes the element type of the returned array.
			return (ITransformation[])transformations.toArray(ITransformation_Fields.kZeroLengthArray);
		}

		/// <summary>
		/// Fills targetTracerMap from each tracer key to the tracers that use it, in builder order.
		/// For example, if tracer A has keys {k1, k2} and tracer B has {k1}, the map becomes k1→[A,
		/// B] and k2→[A].
		/// </summary>
		private MethodTracer[] generateMethodTracers(MapGlue tracerGroups, MapGlue targetTracerMap)
		{
			ListGlue tracers = new ArrayListGlue();
			IteratorGlue it = fTracers.iterator();
			while (it.hasNext())
			{
				MethodTracerBuilder tracerBuilder = (MethodTracerBuilder) it.next();
				MethodTracer tracer = tracerBuilder.generateMethodTracer(getInstrumentationClassName(), tracerGroups);
				string[] tracerTargets = tracer.getTracerKeys();
				for (int i = 0; i < tracerTargets.Length; i++)
				{
					ListGlue targets = (ListGlue) targetTracerMap.getValue(tracerTargets[i]);
					if (targets == null)
					{
						targets = new ArrayListGlue();
						targetTracerMap.put(tracerTargets[i], targets);
					}
					targets.add(tracer);
				}
				tracers.add(tracer);
			}
			return (MethodTracer[])tracers.toArray(MethodTracer.kZeroLengthArray);
		}

		/// <summary>
		/// Iterates over the live list, not a copy.
		/// </summary>
		public virtual IteratorGlue getTracerIterator()
		{
			return fTracers.iterator();
		}

		/// <summary>
		/// Returns a snapshot of the group builders for inspection.
		/// </summary>
		internal virtual TracerGroupBuilder[] debug_getFlags()
		{
			return (TracerGroupBuilder[])fTracerGroupBuilders.values().toArray(TracerGroupBuilder.kZeroLengthArray);
		}

		internal virtual ITransformationBuilder[] debug_getTransformations()
		{
			return (ITransformationBuilder[])fTransformations.toArray(ITransformationBuilder_Fields.kZeroLengthArray);
		}
		
		internal virtual MethodTracerBuilder[] debug_getTracers()
		{
			return (MethodTracerBuilder[])fTracers.toArray(MethodTracerBuilder.kZeroLengthArray);
		}

        /// <summary>
        /// Takes effect only if called before generateSettings.
        /// </summary>
        public virtual void setIntelligentInstrumentationEnabled(bool bEnabled)
        {
            fIntelligentInstrumentationEnabled = bEnabled;
        }
    }
}
