/*
 * Turns a probe (class, method, descriptor, tracer encoding) into a method tracer. loadTracer and
 * loadParameterizedTracer get a ProbeInformation from ProbeLookup. On a lookup miss, ProbeLookup
 * calls back into createProbeInformation through the nested ProbeInformationCreator. There the
 * encoding is split into pairs of factory class name and parameters, and each pair is built by the
 * loaders created in the constructor. If the active trace reporter supplies a method tracer
 * factory, that factory builds the tracer; otherwise an InvocationData is built from the probe
 * information. The sustainability and intelligent-instrumentation services are optional and arrive
 * later through setters.
 */
using System;
using Assertion=com.melsabex.wilyassert.Assertion;
using DuplicateDynamicClassException=com.melsabex.introscope.agent.extension.DuplicateDynamicClassException;
using ExtensionAdministrator=com.melsabex.introscope.agent.extension.ExtensionAdministrator;
using InvalidDynamicClassException=com.melsabex.introscope.agent.extension.InvalidDynamicClassException;
using DynamicClassLookup=com.melsabex.introscope.agent.extension.DynamicClassLookup;
using ISustainabilityService=com.melsabex.introscope.agent.sustainability.ISustainabilityService;
using ISustainabilityServiceTrace=com.melsabex.introscope.agent.sustainability.ISustainabilityServiceTrace;
using ITraceReporterFramework=com.melsabex.introscope.agent.trace.common.ITraceReporterFramework;
using ICommonTracerFactory=com.melsabex.introscope.agent.trace.common.ICommonTracerFactory;
using AInstrumentationHelper=com.melsabex.introscope.agent.transformer.dynamic.AInstrumentationHelper;
using ThreadGlue=com.melsabex.dotnetglue.java.lang.ThreadGlue;
using ClassGlue=com.melsabex.dotnetglue.java.lang.ClassGlue;
using IPlugin=com.melsabex.util.extension.IPlugin;
using NativeClassSchemaPolicy=com.melsabex.util.classfile.NativeClassSchemaPolicy;
using IMethodSignature=com.melsabex.util.classfile.IMethodSignature;
using NameUtilities=com.melsabex.util.classfile.NameUtilities;
using IModuleFeedbackChannel=com.melsabex.util.feedback.IModuleFeedbackChannel;
using IValidationFeedbackChannel=com.melsabex.util.feedback.IValidationFeedbackChannel;
using AttributeListing=com.melsabex.util.properties.AttributeListing;
using FormattedLocalizableMessage=com.melsabex.util.text.FormattedLocalizableMessage;
using ILocalizableMessage=com.melsabex.util.text.ILocalizableMessage;
using IStringLocalizer=com.melsabex.util.text.IStringLocalizer;
namespace com.melsabex.introscope.agent.trace{
	/// <summary>
	/// Requests from an AgentFactoryThread always receive shared no-op tracers, so the agent's own
	/// factory thread never builds probe information.
	/// </summary>
	public sealed class TracerAdministrator {
		/// <summary>
		/// Volatile so loadTracer on any thread sees the value most recently stored by setService;
		/// null means no sustainability trace is started.
		/// </summary>
		private volatile ISustainabilityService fService;
		private volatile com.melsabex.agent.main.IIntelligentInstrumentationTracerHelper fIntelligentInstrumentationService;
		/// <summary>
		/// Shared zero-length results returned when factory creation fails or yields nothing, so
		/// the create methods never return null.
		/// </summary>
		private static readonly ITracerFactory[] kTracerFactoryEmptyArray;
		private static readonly ICommonTracerFactory[] kCommonTracerFactoryEmptyArray;
		
		private static readonly com.melsabex.dotnetglue.java.lang.reflect.InvocationHandlerGlue sNoOpHandler;
		/// <summary>
		/// Proxy whose every call goes to NoOpInvocationHandler and returns null; handed out to
		/// agent factory threads.
		/// </summary>
		private static readonly IMethodTracer sNoOpMethodTracer;
		private static readonly IParameterizedMethodTracer sNoOpParameterizedTracer;
		
		private IAgent fAgent;
		private ProbeLookup fProbeLookup;
		private TracerFactoryLoader fTracerFactoryLoader;
		private NameFormatterLoader fNameFormatterLoader;
		private TraceSupportFactoryLoader fTraceSupportFactoryLoader;
		private TraceReporterFrameworkLoader fTraceReporterLoader;
		/// <summary>
		/// Null when no reporter plugin is enabled; this selects the legacy ITracerFactory path
		/// throughout.
		/// </summary>
		private ITraceReporterFramework fActiveTraceReporter;
		
		/// <summary>
		/// When null, loadTracer falls back to building InvocationData tracers.
		/// </summary>
		private IMethodTracerFactory fActiveMethodTracerFactory;
		private CommonTracerFactoryLoader fCommonTracerFactoryLoader;
		/// <summary>
		/// Maps a method descriptor string to its parsed IMethodSignature; writes happen under a
		/// lock on this map in getClassFileMethodDescriptor.
		/// </summary>
		private com.melsabex.dotnetglue.java.util.MapGlue fMethodDescriptorCache;
		private com.melsabex.introscope.agent.blame.ComponentTracer fComponentTracer;
		/// <summary>
		/// Maps a tracer factory class name to the single probe class for which that factory is not
		/// created. Because there is one value per key, each factory can be skipped for only one
		/// probe class.
		/// </summary>
		private System.Collections.Generic.Dictionary<string,string> fSkipTraceCreationForProbeClass = new System.Collections.Generic.Dictionary<string,string>();
		
		public TracerAdministrator(IAgent agent) {
			fAgent = agent;
			fComponentTracer = agent.IAgent_getComponentTracer();
			fMethodDescriptorCache = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			// The creator is bound to this instance, so lookup misses call back into
			// createProbeInformation, which reads the loader fields set below.
			fProbeLookup = new ProbeLookup(new ProbeInformationCreator(this));
			fTracerFactoryLoader = new TracerFactoryLoader(agent); 
			fNameFormatterLoader = new NameFormatterLoader(agent); 
			fTraceSupportFactoryLoader = new TraceSupportFactoryLoader(agent);
			fTraceReporterLoader = new TraceReporterFrameworkLoader(agent);
			// The reporter loader must be constructed before this read; a null reporter leaves the
			// method tracer factory null as well.
			fActiveTraceReporter = fTraceReporterLoader.getActiveTraceReporter();
			fActiveMethodTracerFactory = fActiveTraceReporter == null?null:fActiveTraceReporter.TracerFactory;
			fCommonTracerFactoryLoader = new CommonTracerFactoryLoader(agent); 
			// Dictionary.Add throws on a duplicate key, so adding a second entry for the same
			// factory name would fail at construction.
			fSkipTraceCreationForProbeClass.Add("com.melsabex.introscope.agent.trace.async.hc2.AsyncStateMachineEnablingTracer","[Microsoft.AspNetCore.Mvc.ViewFeatures]Microsoft.AspNetCore.Mvc.Controller");

		}
		
		private IAgent getAgent() {
			return fAgent;
		}
	
		private IModuleFeedbackChannel getModuleFeedback() {
			return getAgent().IAgent_getModuleFeedback();
		}
		
		private IStringLocalizer getStringLocalizer() {
			return getAgent().IAgent_getStringLocalizer();
		}
	    	
		/// <summary>
		/// Returns OOB TracerReporter. Maybe null
		/// </summary>
		/// <returns></returns>
		public ITraceReporterFramework getTraceReporter() {
			return fActiveTraceReporter;
		}
    	
		//--
		// Name formatting support
		//--
		public void registerNameFormatter(string nameFormatterName, Type nameFormatterClass, IStringLocalizer nameFormatterLocalizer) {
			fNameFormatterLoader.register(nameFormatterName, nameFormatterClass, nameFormatterLocalizer);
		}
    	
		/// <summary>
		/// Swaps in a fresh lookup, dropping all cached ProbeInformation, so the next request
		/// rebuilds factories from its encoding.
		/// </summary>
		public void clearTracerLookup() {
			fProbeLookup = new ProbeLookup(new ProbeInformationCreator(this));
		}
    	
		public INameFormatter loadNameFormatter(string nameFormatterName) {
			return fNameFormatterLoader.loadNameFormatter(nameFormatterName);
		}
    	
		public ITraceSupportFactory loadTraceSupport(string tracerSupportName, string parameters) {
			// Stays null and is returned only when the loader throws, after the failure is logged
			// at verbose level.
			ITraceSupportFactory result = null;
			try {
				return fTraceSupportFactoryLoader.createTracerSupportFactory(tracerSupportName, parameters);
			} catch (System.Exception e) {
				getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Factory_Creation_Error_Message", tracerSupportName)); 
				getModuleFeedback().verbose(e); 
			}
			return result;
		}
    	
		//---
		// Dynamic trace support
		//--
		public void registerTracer(string tracerFactoryName, Type tracerFactoryClass, IStringLocalizer tracerFactoryLocalizer) {
			fTracerFactoryLoader.register(tracerFactoryName, tracerFactoryClass, tracerFactoryLocalizer);
		}
		/**
		* Creates a tracer for the probe specified. This method should return in
		* finite time even when the tracerEncoding string is mal-formed; This method
		* should return a correct tracer object in the happy path case when
		* tracer name and parameters encoded in the probe actually resolve to
		* (otherwise deployed) tracer factories; in all other cases a null object is
		* allowed to be returned.
		* 
		* if tracedObject is provided, it may be used to refine class lookups (for
		* tracer, probe mapping, etc.)
		*/
		public IMethodTracer loadTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding) {
			
			// With a sustainability service, a sustainability trace is started first. It is
			// attached only on the legacy InvocationData path.
			if (fService != null) {
				ISustainabilityServiceTrace sustainabilityTrace = fService.startSustainabilityTrace();
           
				// The check compares exact runtime types, so a thread whose class only derives
				// from AgentFactoryThread is not matched.
				if (ThreadGlue.currentThread().GetType().Equals(typeof(AgentFactoryThread))) {
					return sNoOpMethodTracer;
				}
           
				// May be a cached entry, or a new one built through createProbeInformation on a
				// lookup miss.
				ProbeInformation probeInfo = getProbeInformation(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
				
				// determine if method tracer factory is legacy or OOB
				if (fActiveMethodTracerFactory != null) {
					// OOB method tracer factory is active
					IMethodTracer t = fActiveMethodTracerFactory.loadTracer(probeInfo, probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
					// The tracer is started here, so callers receive a tracer that is already
					// running.
					t.IMethodTracer_startTrace();
					return t;
				}  else {
					// backward compat: legacy legacy tracerEngines
					InvocationData s = getExternalTracer(probeInfo, tracedObject);
					// The descriptor is parsed once and cached, then used to size the slot that
					// holds the method's return value.
					s.allocateSpaceForReturnValue(getClassFileMethodDescriptor(probeMethodDescriptor));
					if (sustainabilityTrace != null) {
						s.setSustainabilityTrace(sustainabilityTrace);
					}
					if (fIntelligentInstrumentationService != null) {
						// The probe hash code is passed along so the service can relate this
						// invocation to its probe.
						s.setIntelligentInstrumentationService(fIntelligentInstrumentationService, probeHashCode);
					}
					s.IMethodTracer_startTrace();
               
					return s;
				}
			}
			// Same steps as above without a sustainability service, so no sustainability trace is
			// attached.
			if (ThreadGlue.currentThread().GetType().Equals(typeof(AgentFactoryThread))) {
				return sNoOpMethodTracer;
			}
           
			ProbeInformation probeInfo2 = getProbeInformation(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
			// determine if method tracer factory is legacy or OOB
			if (fActiveMethodTracerFactory != null) {
				// OOB method tracer factory is active
				IMethodTracer t = fActiveMethodTracerFactory.loadTracer(probeInfo2, probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
				t.IMethodTracer_startTrace();
				return t;
			}  else {
				//backward compat: legacy legacy tracerEngines
				InvocationData s = getExternalTracer(probeInfo2, tracedObject);
				s.allocateSpaceForReturnValue(getClassFileMethodDescriptor(probeMethodDescriptor));
				if (fIntelligentInstrumentationService != null) {
					s.setIntelligentInstrumentationService(fIntelligentInstrumentationService, probeHashCode);
				}
				s.IMethodTracer_startTrace();
             
				return s;
			}
		}
    	
		/// <summary>
		/// Clock-delegate variant. It consults neither the sustainability nor the
		/// intelligent-instrumentation service. Its legacy path builds InvocationData directly
		/// instead of asking ProbeInformation.
		/// </summary>
		public IMethodTracer loadTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding, IWallClockDelegate delegateClock) {
			if (ThreadGlue.currentThread().GetType().Equals(typeof(AgentFactoryThread))) {
				return sNoOpMethodTracer;
			}
           
			ProbeInformation probeInfo = getProbeInformation(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
			
			// determine if method tracer factory is legacy or OOB
			if (fActiveMethodTracerFactory != null) {
				// OOB method tracer factory is active
				IMethodTracer t = fActiveMethodTracerFactory.loadTracer(probeInfo, probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding, delegateClock);
				t.IMethodTracer_startTrace();
				return t;
			}  else {
				//backward compat: legacy legacy tracerEngines
				InvocationData s = getExternalTracer(probeInfo, tracedObject, delegateClock);
				s.allocateSpaceForReturnValue(getClassFileMethodDescriptor(probeMethodDescriptor));
				s.IMethodTracer_startTrace();
           
				return s;
			}
		}
    	
		//-- Parameterized trace support
		public IParameterizedMethodTracer loadParameterizedTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding) {
			// Unlike loadTracer, nothing here calls IMethodTracer_startTrace. The legacy path
			// reserves space for parameters rather than for a return value.
			if (fService != null) {
				ISustainabilityServiceTrace sustainabilityTrace = fService.startSustainabilityTrace();
           
				if (ThreadGlue.currentThread().GetType().Equals(typeof(AgentFactoryThread))) {
					return sNoOpParameterizedTracer;
				}
				ProbeInformation probeInfo = getProbeInformation(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
				
				// determine if method tracer factory is legacy or OOB
				if (fActiveMethodTracerFactory != null) {
					// OOB method parameterized tracer factory is active
					return fActiveMethodTracerFactory.loadParameterizedTracer(probeInfo, probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
				}  else {
					//backward compat: legacy legacy tracerEngines
					InvocationData s = getExternalTracer(probeInfo, tracedObject);
					s.allocateSpaceForParameters(getClassFileMethodDescriptor(probeMethodDescriptor));
					
					if (sustainabilityTrace != null) {
						s.setSustainabilityTrace(sustainabilityTrace);
					}
					if (fIntelligentInstrumentationService != null) {
						s.setIntelligentInstrumentationService(fIntelligentInstrumentationService, probeHashCode);
					}
					
					return s;
				}
           }
			// Without a sustainability service, the same flow runs with no sustainability trace
			// attached.
			if (ThreadGlue.currentThread().GetType().Equals(typeof(AgentFactoryThread))) {
				return sNoOpParameterizedTracer;
			}
			ProbeInformation probeInfo2 = getProbeInformation(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
			// determine if method tracer factory is legacy or OOB
			if (fActiveMethodTracerFactory != null) {
				// OOB method parameterized tracer factory is active
				return fActiveMethodTracerFactory.loadParameterizedTracer(probeInfo2, probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
			}  else {
				//backward compat: legacy legacy tracerEngines
				InvocationData s = getExternalTracer(probeInfo2, tracedObject);
				s.allocateSpaceForParameters(getClassFileMethodDescriptor(probeMethodDescriptor));
				if (fIntelligentInstrumentationService != null) {
					s.setIntelligentInstrumentationService(fIntelligentInstrumentationService, probeHashCode);
				}
				return s;
			}
		}
    	
		/// <summary>
		/// For a probe on a base class hit through a subclass instance, this returns the subclass
		/// name. With no instance, it returns the probe class name.
		/// </summary>
		private string getRuntimeFullClassName(string probeClassName, object tracedObject) {
			if (tracedObject != null) {
				return NameUtilities.getFullClassName(tracedObject);
			}
    		
			return probeClassName;
		}
		
		private ProbeInformation getProbeInformation(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding) {
			string runtimeFullClassName = getRuntimeFullClassName(probeClassName, tracedObject);

			// Both the declared probe class and the runtime class are passed, so the lookup can
			// tell apart instances of different classes that hit the same probe.
			return fProbeLookup.getProbeInformation(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, tracedObject, tracerEncoding);
		}
    	
		// raw tracer factory builder; these tracerFactories have to be further virtualized by the TracerEngine, if appropriate
		// this method creates the tracerfactories based upon the configured tracer factories and creates the ProbeInformation object
		private ProbeInformation createProbeInformation(string probeClassName, string probeMethodName, string probeMethodDescriptor, string runtimeFullClassName, object tracedObject, string tracerEncoding) {
			ProbeIdentification identification = new ProbeIdentification(probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName);
			Type configuredTracerFactoryType = getConfiguredTracerType();
			if (configuredTracerFactoryType == typeof(ICommonTracerFactory)) {
				ICommonTracerFactory[] tracerFactories = createCommonTracerFactories(tracerEncoding, identification, tracedObject);
				return new ProbeInformation(fAgent, identification, tracerFactories);
			} else {
				ITracerFactory[] tracerFactories = createTracerFactories(tracerEncoding, identification, tracedObject);
				return new ProbeInformation(fAgent, identification, tracerFactories);
			}
		}
		
		private Type getConfiguredTracerType() {
			// Default when no reporter is active.
			Type result = typeof(ITracerFactory);
			if (fActiveTraceReporter != null) {
				result = fActiveTraceReporter.TracerFactoryType;
			}
			return result;
		}
    	
		private ITracerFactory[] createTracerFactories(string tracerEncoding, ProbeIdentification identification, object tracedObject) {
			try {
				// The encoding alternates factory class name and parameters separated by commas.
				// For example, "A,p1,B,p2" gives 4 tokens and so 2 factories; tokens are consumed
				// in pairs.
				SupportClass.Tokenizer tracerEncodingTokenizer = new SupportClass.Tokenizer(tracerEncoding, ",");
				Assertion.melsabexAssert((tracerEncodingTokenizer.Count & 1) == 0);
				int numTracerFactories = tracerEncodingTokenizer.Count; 
					    		
				Assertion.melsabexAssert((numTracerFactories & 1) == 0);
				// Integer division: with an odd token count, if the assertion lets execution
				// continue, the last unpaired token is ignored.
				ITracerFactory[] tracerFactories = new ITracerFactory[numTracerFactories / 2];
				IMetricNameFormatListener[] metricNameFmtListeners = null;
				bool hasMetricNameFmtListeners = false;
				int activeTracerFactoryCount = 0;
				
				// initialize each tracer in order of appearance of token
				for (int i = 0; i < tracerFactories.Length; ++i) {
					string tracerClass = tracerEncodingTokenizer.NextToken();
					string tracerParameters = tracerEncodingTokenizer.NextToken();
					// A failure leaves this slot null and does not stop the remaining factories
					// from being created.
					try {
						if (IsSkipTraceCreationForProbeClass(tracerClass, identification)) {
							tracerFactories[i] = null;
						} else {
							tracerFactories[i] = fTracerFactoryLoader.createTracerFactory(tracerClass, tracerParameters, identification, tracedObject);
							// Counts only successful creations, which the null-removal step below
							// relies on.
							activeTracerFactoryCount++; // identify all non-null factories
						}
					} catch (System.Exception e) {
						// it's ok to throw away the warning for plugins, such missing plugins 
						// are checked on subsequent plugin-specific factory containers
						if (fCommonTracerFactoryLoader.findPluginType(tracerClass) == null) {
							getModuleFeedback().error(e);
						}
					}
					
					// NOTE: only legacy tracer factories can support IMetricNameFormatListener component
					if (tracerFactories[i] != null && tracerFactories[i] is IMetricNameFormatListener) {
						hasMetricNameFmtListeners = true;
						if (metricNameFmtListeners == null) {
							metricNameFmtListeners = new IMetricNameFormatListener[numTracerFactories / 2];
						}
						metricNameFmtListeners[i] = ((IMetricNameFormatListener) tracerFactories[i]);
					}
				}

				// Each listener factory is added to every other non-null factory. For example,
				// with [A(listener), B, C], both B and C receive A, and A does not receive itself.
				if (hasMetricNameFmtListeners) {
					for (int i = 0; i < metricNameFmtListeners.Length; ++i) {
						if (metricNameFmtListeners[i] != null) {
							for (int j = 0; j < tracerFactories.Length; ++j) {
								if (j != i && tracerFactories[j] != null) {
									tracerFactories[j].ITracerFactory_addMetricNameFormatListener(metricNameFmtListeners[i]);
								}
							}
						}
					}
				}
				
				if (activeTracerFactoryCount < tracerFactories.Length) {
					// remove nulls from array
					ITracerFactory[] a = new ITracerFactory[activeTracerFactoryCount];
					int m = 0;
					for (int i = 0; i < tracerFactories.Length; i++) {
						ITracerFactory itracerfactory = tracerFactories[i];
						if (itracerfactory == null) {
							++m;
						} else {
							a[i - m] = itracerfactory;
						}
					} 
					tracerFactories = a;
				} 
				return tracerFactories;
			} catch (System.Exception exception) {
				getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
						"Agent_Tracer_Factory_Creation_Error_Message", tracerEncoding));
				getModuleFeedback().verbose(exception);
				SupportClass.WriteStackTrace(exception, System.Console.Error);
			}
			return kTracerFactoryEmptyArray;
		}

    	
		private ICommonTracerFactory[] createCommonTracerFactories(string tracerEncoding, ProbeIdentification identification, object tracedObject) {
			try {
				SupportClass.Tokenizer tracerEncodingTokenizer = new SupportClass.Tokenizer(tracerEncoding, ",");
				Assertion.melsabexAssert((tracerEncodingTokenizer.Count & 1) == 0);
				int numTracerFactories = tracerEncodingTokenizer.Count;

				Assertion.melsabexAssert((numTracerFactories & 1) == 0);
				int actualNumTracerFactories = numTracerFactories / 2;
				System.Collections.Generic.List<ICommonTracerFactory> allFactories = new System.Collections.Generic.List<ICommonTracerFactory>();
				
				// initialize each tracer in order of appearance of token
				for (int i = 0; i < actualNumTracerFactories; ++i) {
					string tracerClass = tracerEncodingTokenizer.NextToken();
					string tracerParameters = tracerEncodingTokenizer.NextToken();
					
					if (!IsSkipTraceCreationForProbeClass(tracerClass,identification)) {
					
					   ICommonTracerFactory aTracerFactory = createCommonTracerFactory(tracerClass, tracerParameters, identification, tracedObject);
					   if (aTracerFactory != null) {
						   allFactories.Add(aTracerFactory);
					   }
					}
				}
				
				int activeTracerFactoryCount = allFactories.Count;
				// An empty result returns the shared empty array instead of allocating a new one.
				if (activeTracerFactoryCount > 0) {
					return allFactories.ToArray();
				}
				return kCommonTracerFactoryEmptyArray;
			} catch (System.Exception exception) {
				getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
						"Agent_Tracer_Factory_Creation_Error_Message", tracerEncoding));
				getModuleFeedback().verbose(exception);
				SupportClass.WriteStackTrace(exception, System.Console.Error);
			}
			return kCommonTracerFactoryEmptyArray;
		}
		
		/// <summary>
		/// Tries the common loader first, then the legacy loader. A legacy factory is kept only if
		/// it also implements ICommonTracerFactory. Failures are logged at debug level only, and
		/// null means neither loader produced a usable factory.
		/// </summary>
		private ICommonTracerFactory createCommonTracerFactory(string factoryClassName, string parameters, ProbeIdentification probeId, object tracedObject) {

			ICommonTracerFactory ctf = null;
			try {
				ctf = fCommonTracerFactoryLoader.createTracerFactory(factoryClassName, parameters,
						probeId, tracedObject);
			} catch (System.Exception e) {
				// it's ok to throw away the warning for plugins, such missing plugins are checked on subsequent legacy factory containers
				getModuleFeedback().debug(e);
			}

			if (ctf == null) {
				try {
					ctf = fTracerFactoryLoader.createTracerFactory(factoryClassName, parameters,
							probeId, tracedObject) as ICommonTracerFactory;
					if(ctf!=null) {
						AttributeListing agentTracerParams = new AttributeListing();
						// Parameters are parsed again here, because the common interface receives
						// them through its Parameters property rather than through the
						// constructor.
						agentTracerParams.load(parameters);
						ctf.ICommonTracerFactory_Parameters = agentTracerParams;
					}
				} catch (System.Exception e) {
					getModuleFeedback().debug(e);
				}
			}
			return ctf;
		}
		
		//--
		// External/Hierarchical/backward-compat trace support
		//--

		private InvocationData getExternalTracer(ProbeInformation probeInfo, object tracedObject) {
			// The old-mode flag comes from the component tracer captured at construction.
			return probeInfo.getExternalTracer(getAgent(), tracedObject, fComponentTracer.isAgentOldMode());
		}
    	
		private InvocationData getExternalTracer(ProbeInformation probeInfo, object tracedObject, IWallClockDelegate delegateClock) {
			// Unlike the overload above, this builds the InvocationData directly. It sets the
			// clock delegate, marks it as having no frontend tracer, and prepares it for
			// transaction elements from the old-mode flag and whether the probe has a sandwich.
			InvocationData t = new InvocationData(getAgent(), probeInfo, tracedObject, false, delegateClock);
			t.setContainsFrontendTracer(false);
			t.initializeForTransactionElements(getAgent().IAgent_getComponentTracer().isAgentOldMode(), probeInfo.hasSandwich());
			return t;
		}
		
		//--
		// MethodDescriptor support
		//--
		private IMethodSignature getClassFileMethodDescriptor(string probeMethodDescriptor) {
			// Double-checked lookup. The first read takes no lock, and the second read inside the
			// lock ensures only one thread parses and stores a given descriptor.
			IMethodSignature descriptor = (IMethodSignature) fMethodDescriptorCache.getValue(probeMethodDescriptor);
			if (descriptor == null) {
				lock (fMethodDescriptorCache) {
					descriptor = (IMethodSignature) fMethodDescriptorCache.getValue(probeMethodDescriptor);
					if (descriptor == null) {
						try {
							descriptor = NativeClassSchemaPolicy.getNativeClassSchemaPolicy().getMethodSignature(probeMethodDescriptor);
							fMethodDescriptorCache.put(probeMethodDescriptor, descriptor);
						} catch (com.melsabex.util.classfile.InvalidMethodDescriptorException) {
							Assertion.melsabexFail("Tracing invalid descriptor: " + probeMethodDescriptor);
						}
					}
				}
			}
			return descriptor;
		}

		//--
		static TracerAdministrator() {
			// Static state built once and shared by all instances: the two empty arrays and the
			// two no-op tracers handed to agent factory threads.
			kTracerFactoryEmptyArray = new ITracerFactory[0];
			kCommonTracerFactoryEmptyArray = new ICommonTracerFactory[0];
			sNoOpHandler = new NoOpInvocationHandler();
			sNoOpParameterizedTracer = new EmptyMethodTracer();
			sNoOpMethodTracer =  ((IMethodTracer) com.melsabex.dotnetglue.java.lang.reflect.ProxyGlue.newProxyInstance(ClassGlue.getClassLoader(typeof(IMethodTracer)), new System.Type[]{typeof(IMethodTracer)}, sNoOpHandler));
		}
		
		/// <summary>
		/// Adapter that gives ProbeLookup access to the private createProbeInformation of the
		/// owning administrator.
		/// </summary>
		private class ProbeInformationCreator : IProbeInformationCreator {
			private void  InitBlock(TracerAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private TracerAdministrator enclosingInstance;
			public TracerAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public ProbeInformationCreator(TracerAdministrator enclosingInstance) {
				InitBlock(enclosingInstance);
			}
			public ProbeInformation IProbeInformationCreator_createProbeInformation(string probeClassName, string probeMethodName, string probeMethodDescriptor, string runtimeFullClassName, object tracedObject, string tracerEncoding) {
				return Enclosing_Instance.createProbeInformation(probeClassName, probeMethodName, probeMethodDescriptor, runtimeFullClassName, tracedObject, tracerEncoding);
			}
		}
		private class NoOpInvocationHandler : com.melsabex.dotnetglue.java.lang.reflect.InvocationHandlerGlue {
			/// <summary>
			/// Every method called on the no-op proxy ends here and gets null back.
			/// </summary>
			public  object invoke(object proxy, System.Reflection.MethodInfo method, object[] args) {
				return null;
			}
		}
		
		/// <summary>
		/// Takes effect on the next loadTracer or loadParameterizedTracer call; passing null turns
		/// sustainability tracing off again.
		/// </summary>
		public void setService(com.melsabex.introscope.agent.sustainability.ISustainabilityService sustainabilityService) {
			fService = sustainabilityService;
		}
		
		public void setIntelligentInstrumentationService(com.melsabex.agent.main.IIntelligentInstrumentationTracerHelper service) {
			fIntelligentInstrumentationService = service;
		}
		
		public com.melsabex.agent.main.IIntelligentInstrumentationTracerHelper getIntelligentInstrumentationService() {
			return fIntelligentInstrumentationService;
		}
		/// <summary>
		/// Evaluate a table of tracing implementations we want to skip
		/// </summary>
		/// <param name="factoryClassName">The tracerfactory we are trying to get an instance of</param>
		/// <param name="identification">Information about the class/methodbeing traced</param>
		/// <returns></returns>
		private bool IsSkipTraceCreationForProbeClass(string factoryClassName,ProbeIdentification identification)
		{
			if (  fSkipTraceCreationForProbeClass.ContainsKey(factoryClassName))
			{
				string probeClassName = fSkipTraceCreationForProbeClass[factoryClassName];
			
				if ( probeClassName.Equals( identification.getProbeClassName()))
				{
					return true;
				}
			}
			return false;
		}
	}
}
