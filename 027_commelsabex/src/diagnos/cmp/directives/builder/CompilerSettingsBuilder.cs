using System;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.validate;
using com.melsabex.util.classfile;


namespace com.melsabex.diagnos.cmp.directives.builder
{
	/* DO NOT EDIT *************************************
	 * CLASS: CompilerSettingsBuilder
	 * DESC: Representation of a builder for compiler settings.
	 *
	 * RESPONSIBILITY:
	 * Assembles sets of directives from files into settings objects suitable for
	 * handing off to the compiler.
	 * Responsible for:
	 * 	Can load settings from a file of directives.
	 * 	Can generate DGCompilerSettings from the directives.
	 * 	Handling any other directives and instructions.
	 ********************************/
	public class CompilerSettingsBuilder
	{
		// --- Constant data members below this line.
		private const string kDirectivesFileContextPrefix="Using directives specified in ";
		private const string kDirectivesListFileContextPrefix="Using directives list file ";
		public const int kDefaultMinUnsignedOffsetForJumpWidening=25000;
		public const string kUnsignedOffsetForJumpWideningSystemProperty="com.melsabex.introscope.probebuilder.widenJumpOffsetThreshold";

		// --- Field data members below this line.
		private IModuleFeedbackChannel fFeedback;  		 //<IModuleFeedbackChannel>
		private ICompilerLog fLog;  		 //<ICompilerLog>
		private IStringLocalizer fLocalizer;  		 //<IStringLocalizer>
		private ICompilerPersonality fPersonality;  		 //<ICompilerPersonality>
		private string fInstrumentationInfo;  		 //<String>
		private IClassName fTraceClassName;  		 //<IClassName>
		private int fMinOffsetForJumpWidening;  		 //<int>
		private ClassModificationFilterBuilder fFilterBuilder;  		 //<ClassModificationFilterBuilder>
		private TracerClassMapping fTracerMapping;  		 //<TracerClassMapping>
		private MapGlue fTracerGroupBuilders;  		 //<Map>
		private ListGlue fTransformations;  		 //<List>
		private ListGlue fTracers;  		 //<List>

		// Whether or not intelligent instrumentation is enabled
		private bool fIntelligentInstrumentationEnabled;  		 //<boolean>

		// --- Constant data members any other data members below this line.
		private static readonly string[] kNullTracerKeysArray=new string[1];

		public CompilerSettingsBuilder(IModuleFeedbackChannel feedback,ICompilerLog log,IStringLocalizer localizer,ICompilerPersonality personality)//<IModuleFeedbackChannel,ICompilerLog,IStringLocalizer,ICompilerPersonality>
		{
			fFeedback=feedback;
			fLog=log;
			fLocalizer=localizer;
			fPersonality=personality;
			fMinOffsetForJumpWidening=loadMinOffsetForJumpWidening();
			fFilterBuilder=new ClassModificationFilterBuilder(fLog);
			fTracerGroupBuilders=new HashMapGlue();

			// Prepare the tracer mapping.
			fTracerMapping=new TracerClassMapping();

			fTracers=new ArrayListGlue();
			fTransformations=new ArrayListGlue();
		}

		public CompilerSettingsBuilder(IModuleFeedbackChannel feedback,ICompilerLog log,IStringLocalizer localizer,DGCompilerSettings settings)//<IModuleFeedbackChannel,ICompilerLog,IStringLocalizer,DGCompilerSettings>
			: this(feedback, log, localizer, settings.getPersonality())
		{
			applySettings(settings);
		}

		private IModuleFeedbackChannel getModuleFeedback()//<IModuleFeedbackChannel,Object>
		{
			return fFeedback;
		}

		private IStringLocalizer getStringLocalizer()//<IStringLocalizer,Object>
		{
			return fLocalizer;
		}

		public virtual ICompilerPersonality getPersonality()//<ICompilerPersonality,void>
		{
			return fPersonality;
		}

		private int loadMinOffsetForJumpWidening()//<int,Object>
		{
			string unsignedOffsetForJumpWideningValue=null; //<String>
			int result=kDefaultMinUnsignedOffsetForJumpWidening; //<int>
			try
			{
				unsignedOffsetForJumpWideningValue=SystemGlue.getProperty(kUnsignedOffsetForJumpWideningSystemProperty);
			}
			catch (System.Security.SecurityException sx)
			{
				getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Security_Exception_Getting_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(result)));
				getModuleFeedback().verbose(sx);
			}
			
			if(unsignedOffsetForJumpWideningValue!=null)
			{
				try
				{
					result=IntegerGlue.parseInt(unsignedOffsetForJumpWideningValue);
		      
					if(result <= 0)
					{
						result=kDefaultMinUnsignedOffsetForJumpWidening;
						getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Nonpositive_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(result)));
					}
					else
					{
						getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Using_Specified_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(result)));
					}
				}
				catch (FormatException)
				{
					getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Non_Number_Widen_Jump_Offset_Threshold", kUnsignedOffsetForJumpWideningSystemProperty, IntegerGlue.toString(result)));
				}
			}
			return result;
		}

		public virtual string getInstrumentationInfo()//<String,void>
		{
			return fInstrumentationInfo;
		}

		public virtual IClassName getInstrumentationClassName()//<IClassName,void>
		{
			return fTraceClassName;
		}

		public virtual int getMinOffsetForJumpWidening()//<int,void>
		{
			return fMinOffsetForJumpWidening;
		}

		public virtual void applySettings(DirectivesListFile listFile,ICompilerLog log)//<void,DirectivesListFile,ICompilerLog>
		{
			if(log!=null)
			{
				string listFilePath=listFile.getLocation(); //<String>
				log.ICompilerLog_dumpFile(CompilerSettingsBuilder.kDirectivesListFileContextPrefix+listFilePath,listFilePath,listFile.getText());
			}
			
			//Add all files from the directive files list.
			IteratorGlue iter=listFile.getDirectiveFiles(); //<Iterator>
			while(iter.hasNext())
			{
				DirectivesFile directiveFile=(DirectivesFile)iter.next(); //<DirectivesFile>
				applySettings((IDirectiveCollection)directiveFile,log);
			}
		}
		public virtual void applySettings(IDirectiveCollection file,ICompilerLog log)//<void,IDirectiveCollection,ICompilerLog>
		{
			string filePath=file.getName();
			if(log!=null)
			{
				log.ICompilerLog_dumpFile(CompilerSettingsBuilder.kDirectivesFileContextPrefix+filePath,filePath,file.getText());
			}

			IteratorGlue directiveIterator=file.getDirectives(); //<Iterator>
			while(directiveIterator.hasNext())
			{
				IDirective directive=(IDirective)directiveIterator.next(); //<IDirective>
				directive.IDirective_applyToSettings(this);
			}
		}
		public virtual void applySettings(DGCompilerSettings settings)//<void,DGCompilerSettings>
		{
			getFilterBuilder().addClassModificationFilter(settings.getFilter()); // This overwrites the existing one.
			setInstrumentationInfo(settings.getInstrumentationInfo()); // This might overwrite aything already here.
			setMinOffsetForJumpWidening(settings.getMinOffsetForJumpWidening());
			setInstrumentationTraceClass(settings.getInstrumentationTraceClass());
			
			// Transformation.
			IteratorGlue transformationIterator=settings.getTransformationsIterator(); //<Iterator>
			while(transformationIterator.hasNext())
			{
				ITransformation transformation=(ITransformation)transformationIterator.next(); //<ITransformation>
				com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder newBuilder=transformation.generateTransformationBuilder(this); //<com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder>
				addTransformation(newBuilder);		
			}
			
			// Method tracing.
			transformationIterator=settings.getTracersIterator();
			while(transformationIterator.hasNext())
			{
				MethodTracer tracer=(MethodTracer)transformationIterator.next(); //<MethodTracer>
				MethodTracerBuilder newBuilder=new MethodTracerBuilder(this,tracer);	
				addTracer(newBuilder);	
			}
		}
		public virtual void setInstrumentationInfo(string instrumentationInfo)//<void,String>
		{
			fInstrumentationInfo=instrumentationInfo;
		}
		public virtual void setMinOffsetForJumpWidening(int minOffsetForJumpWidening)//<void,int>
		{
			fMinOffsetForJumpWidening=minOffsetForJumpWidening;
		}
		public virtual void setInstrumentationTraceClass(IClassName className)//<void,IClassName>
		{
			fTraceClassName=className;
		}
		public virtual TracerClassMapping getTracerClassMapping()//<TracerClassMapping,void>
		{
			return fTracerMapping;
		}
		public virtual TracerGroupBuilder getTracerGroupBuilder(FlagName tracerGroupName)//<TracerGroupBuilder,FlagName>
		{
			TracerGroupBuilder result=(TracerGroupBuilder)fTracerGroupBuilders.getValue(tracerGroupName);  //Hack to make this work. //<TracerGroupBuilder>
			
			//If we don't have this tracer group, create it.
			if(result==null)
			{
				result=new TracerGroupBuilder(fLog,tracerGroupName);
				fTracerGroupBuilders.put(tracerGroupName,result);
			}
			
			return result;
		}
		public virtual TracerGroupBuilder getTracerGroupBuilder(TracerGroup tracerGroup)//<TracerGroupBuilder,TracerGroup>
		{
			if(tracerGroup==null)
			{
				return null;
			}
			
			TracerGroupBuilder result=(TracerGroupBuilder)fTracerGroupBuilders.getValue(tracerGroup.getName());  //Hack to make this work. //<TracerGroupBuilder>
			
			//If we don't have this tracer group, create it.
			if(result==null)
			{
				result=new TracerGroupBuilder(fLog,tracerGroup);
				fTracerGroupBuilders.put(tracerGroup.getName(),result);
			}
			
			return result;
		}

		/**
		 * Check to see if two instances of the same transformation have been applied. 
		 * If they have, return true.
		 * 
		 * @return boolean indicating whether or not this new transformation
		 * conflicts with an existing one.
		 */
		private bool isDuplicateInstrumentPoint(com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder transformation)//<boolean,com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder>
		{
			if(transformation is com.melsabex.diagnos.cmp.transform.builder.AgentInitializationTransformationBuilder
				&& hasTransformation(typeof(com.melsabex.diagnos.cmp.transform.builder.AgentInitializationTransformationBuilder)))
			{
				if(getModuleFeedback().isDebugEnabled())
				{
					getModuleFeedback().debug("Multiple AgentInitialization transformations applied");
				}
				return true;
			}
			if(transformation is com.melsabex.diagnos.cmp.transform.builder.CatchExceptionTransformationBuilder
				&& hasTransformation(typeof(com.melsabex.diagnos.cmp.transform.builder.CatchExceptionTransformationBuilder)))
			{
				if(getModuleFeedback().isDebugEnabled())
				{
					getModuleFeedback().debug("Multiple CatchException transformations applied");
				}
				return true;
			}
			if(transformation is com.melsabex.diagnos.cmp.transform.builder.ThrowExceptionTransformationBuilder
				&& hasTransformation(typeof(com.melsabex.diagnos.cmp.transform.builder.ThrowExceptionTransformationBuilder)))
			{
				if(getModuleFeedback().isDebugEnabled())
				{
					getModuleFeedback().debug("Multiple ThrowException transformations applied");
				}
				return true;
			}
			return false;
		}

		private bool hasTransformation(System.Type transformationClass)//<boolean,Class>
		{
			IteratorGlue iter=((CollectionGlue)fTransformations).iterator(); //<Iterator>
			while(iter.hasNext())
			{
				com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder transformation=(com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder)iter.next(); //<com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder>
				if(transformation.GetType()==transformationClass)
				{
					return true;
				}
			}
			return false;
		}
		public virtual void addTransformation(com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder transformation)//<void,com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder>
		{
			if(!isDuplicateInstrumentPoint(transformation))
			{
				((CollectionGlue)fTransformations).add(transformation);
				return;
			}
		}
		public virtual void addTracer(MethodTracerBuilder tracer)//<void,MethodTracerBuilder>
		{
			tracer.setTracerClassMapping(fTracerMapping);
			((CollectionGlue)fTracers).add(tracer);
		}
		public virtual ClassModificationFilterBuilder getFilterBuilder()//<ClassModificationFilterBuilder,void>
		{
			return fFilterBuilder;
		}

		private void evaluate()//<void,Object>
		{
			if(fTraceClassName==null)
			{
				throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Missing_Trace_Class","InstrumentTraceClass:",false));
			}
			
			IteratorGlue iter=fTracerGroupBuilders.values().iterator(); //<Iterator>
			while(iter.hasNext())
			{
				TracerGroupBuilder builder=(TracerGroupBuilder)iter.next(); //<TracerGroupBuilder>
				builder.evaluate();
			}
			
			fTracerMapping.IValidatable_validate();
		}
	
		public virtual void validate()//<void,Object>
		{
			generateSettings(new NullCompilerLog());
		}

		public virtual DGCompilerSettings generateSettings(ICompilerLog log)//<DGCompilerSettings,ICompilerLog>
		{
			evaluate();
			
			MapGlue tracerGroups=generateTracerGroups(fTracerGroupBuilders); //<Map>
			
			com.melsabex.diagnos.cmp.transform.ITransformation[] transformations=generateTransformations(log,tracerGroups); //<com.melsabex.diagnos.cmp.transform.ITransformation[]>
			
			MapGlue tracerMap=new HashMapGlue(); //<Map>
			
			MethodTracer[] tracers=generateMethodTracers(tracerGroups,tracerMap);  //<MethodTracer[]>
			
			MethodTracer intelligentInstrumentationTracer=fIntelligentInstrumentationEnabled ? getIntelligentInstrumentationTracer(tracers) : null; //<MethodTracer>
			
			return new DGCompilerSettings(getPersonality(), getFilterBuilder().generateFilter(), getInstrumentationInfo(), getMinOffsetForJumpWidening(), transformations, tracers, tracerMap, getInstrumentationClassName(), tracerGroups, intelligentInstrumentationTracer);
		}
		
		private MethodTracer getIntelligentInstrumentationTracer(MethodTracer[] tracers)//<MethodTracer,MethodTracer[]>
		{
			for(int i=0; i<tracers.Length; i++)//<int>
			{
				MethodTracer tracer=tracers[i]; //<MethodTracer>
				if(StringGlue.equalsIgnoreCase(tracer.getTracerResource(), "IntelligentAllMethodsResource"))
				{
					return tracer;
				}
			}
			return null;
		}

		private MapGlue generateTracerGroups(MapGlue flags)//<Map,Map>
		{
			MapGlue groups=new HashMapGlue(); //<Map>
			
			IteratorGlue flagIterator=((CollectionGlue)flags.entrySet()).iterator(); //<Iterator>
			while(flagIterator.hasNext())
			{
				MapEntryGlue entry=(MapEntryGlue)flagIterator.next(); //<Map.Entry>
				FlagName key=(FlagName)entry.getKey(); //<FlagName>
				TracerGroupBuilder builder=(TracerGroupBuilder)entry.getValue(); //<TracerGroupBuilder>
				TracerGroup group=builder.evaluate(); // May cause recursion - be careful.  No loops.
				
				groups.put(key,group);
			}
			
			return groups;
		}
		private com.melsabex.diagnos.cmp.transform.ITransformation[] generateTransformations(ICompilerLog log,MapGlue tracerGroups)//<com.melsabex.diagnos.cmp.transform.ITransformation[],ICompilerLog,Map>
		{
			ListGlue result=new ArrayListGlue(); //<List>
			
			IteratorGlue iter=((CollectionGlue)fTransformations).iterator(); //<Iterator>
			while(iter.hasNext())
			{
				com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder transformationBuilder=(com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder)iter.next(); //<com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder>
				com.melsabex.diagnos.cmp.transform.ITransformation transformation=transformationBuilder.generateTransformation(log, getInstrumentationClassName(),tracerGroups); //<com.melsabex.diagnos.cmp.transform.ITransformation>
				((CollectionGlue)result).add(transformation);
			}
			return (com.melsabex.diagnos.cmp.transform.ITransformation[])((CollectionGlue)result).toArray(com.melsabex.diagnos.cmp.transform.ITransformation_Fields.kZeroLengthArray);
		}
		private MethodTracer[] generateMethodTracers(MapGlue tracerGroups,MapGlue targetTracerMap)//<MethodTracer[],Map,Map>
		{
			ListGlue result=new ArrayListGlue(); //<List>
			
			IteratorGlue iter=((CollectionGlue)fTracers).iterator(); //<Iterator>
			while(iter.hasNext())
			{
				MethodTracerBuilder tracerBuilder=(MethodTracerBuilder)iter.next(); //<MethodTracerBuilder>
				MethodTracer tracer=tracerBuilder.generateMethodTracer(getInstrumentationClassName(),tracerGroups); //<MethodTracer>
				
				string[] tracerKeys=tracer.getTracerKeys(); //<String[]>
				for(int i=0; i<tracerKeys.Length; i++)//<int>
				{
					ListGlue indexList=(ListGlue)targetTracerMap.getValue(tracerKeys[i]); //<List>
					if(indexList==null)
					{
						indexList=new ArrayListGlue();
						targetTracerMap.put(tracerKeys[i],indexList);
					}
					((CollectionGlue)indexList).add(tracer);
				}
				
				((CollectionGlue)result).add(tracer);
			}
			
			return (MethodTracer[])((CollectionGlue)result).toArray(MethodTracer.kZeroLengthArray);
		}

		public virtual IteratorGlue getTracerIterator()//<Iterator,void>
		{
			return ((CollectionGlue)fTracers).iterator();
		}
	
		internal virtual TracerGroupBuilder[] debug_getFlags()//<TracerGroupBuilder[],Object>
		{
			TracerGroupBuilder[] squishedArray=(TracerGroupBuilder[])fTracerGroupBuilders.values().toArray(TracerGroupBuilder.kZeroLengthArray); //<TracerGroupBuilder[]>
			
			int count=squishedArray.Length; //<int>
			TracerGroupBuilder[] result=new TracerGroupBuilder[count]; //<TracerGroupBuilder[]>
			for(int i=0; i<count; i++)//<int>
			{
				result[i]=squishedArray[i];
			}
			return result;
		}
		internal virtual com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder[] debug_getTransformations()//<com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder[],Object>
		{
			return (com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder[])((CollectionGlue)fTransformations).toArray(com.melsabex.diagnos.cmp.transform.builder.ITransformationBuilder_Fields.kZeroLengthArray);
		}
		internal virtual MethodTracerBuilder[] debug_getTracers()//<MethodTracerBuilder[],Object>
		{
			return (MethodTracerBuilder[])((CollectionGlue)fTracers).toArray(MethodTracerBuilder.kZeroLengthArray);
		}

		public virtual void setIntelligentInstrumentationEnabled(bool bEnabled)//<void,boolean>
		{
			fIntelligentInstrumentationEnabled=bEnabled;
		}
	}
}
