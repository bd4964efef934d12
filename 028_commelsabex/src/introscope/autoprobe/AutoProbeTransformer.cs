/*
 * Instruments classes and methods from directive settings, and lets those settings be reloaded and
 * reapplied while the process runs. The constructor reads the agent properties and builds the
 * compiler log. It then picks the directive loader with the smallest precedence value, compiles
 * the directives into the DGCompilerSettings held in fCompilerSettings, and registers a heartbeat
 * behavior that watches the profile and the directive files. Each class load goes through
 * transform, which applies the bootstrap, unnamed-class and settings filters and then compiles the
 * bytes with a class compiler bound to the current settings. The redefine methods reload
 * directives first and only then hand work to the redefinition delegate, which
 * setClassRedefinitionDelegate must have set. Settings are replaced only under a lock on this
 * instance, through setCompilerSettings, which also clears both method-spanning caches.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.classfile;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.probegen;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.autoprobe.loading;
using com.melsabex.introscope.install;
using com.melsabex.introscope.probebuilder;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.@extension;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.resource;
using com.melsabex.util.task;
using com.melsabex.util.text;
using com.melsabex.util.validate;
using com.melsabex.util.version;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.autoprobe
{
	/// <summary> 
	/// This probe builder instruments based on directives that it finds either in the
	/// directives file or in the management module.
	/// </summary>
	public class AutoProbeTransformer:ClassFileTransformer, IAutoProbeConfig, IInstrumentationAcceptor, IMethodTransformer, IDynamicInstrumentationTransformer, ITransformer, ICompilerLogger, IDynamicInstrumentationFilter, ClassCompilerTransformerWrapper, IGroupInstrumentationService, ITracerProviderService, IClassLoaderVerifier
	{
		private const int kSendEnvironmentCycleTime = 30000;
		
		/// <summary>
		/// Callback whose methods do nothing, built in the static constructor; redefineAll() and
		/// the two-argument asynchronous redefinition pass it when the caller supplies no callback.
		/// </summary>
		private static readonly IClassRedefinitionCallback kEmptyCallback;
		
		/// <summary>
		/// Feedback module tag created in the static constructor; both boolean configuration
		/// properties and several debug, trace and warning messages pass it, so it must exist
		/// before any instance is constructed.
		/// </summary>
		private static readonly Module sModule;
		
		/// <summary> List separator character.
		/// 
		/// </summary>
		private const System.String kListSeparator = ",";
		
		
		/// <summary> name of periodic behavior used to check directive files for
		/// modification-since-load.
		/// 
		/// </summary>
		private const System.String kDirectivesCheckBehaviorName = "Introscope Directives Check Behavior";
		
		
		/// <summary> Method tracer parameter string value for temporary tracers
		/// 
		/// </summary>
		private const System.String kMethodTracerParameterTemporaryValue = "&temporary=";
		
		/// <summary> Method tracer parameter string value for labeled tracers
		/// 
		/// </summary>
		private const System.String kMethodTracerParameterLabelValue = "&label=";
		
		
		/// <summary> granularity of directive file modification check, relative to harvesting period.
		/// 
		/// </summary>
		private const long kMultipleOfHeartbeatPeriod = 8;
		
		/// <summary> For use by DirectivesCheckHeartbeatBehavior.
		/// 
		/// </summary>
		private DirectivesCheckHeartbeatBehavior fDirCheckBehavior;
		
		/// <summary> Used for watching directives files for changes.
		/// 
		/// </summary>
		private IntervalHeartbeat fHeartbeat;
		
		/// <summary> Feedback channel of the agent.
		/// 
		/// </summary>
		private IModuleFeedbackChannel fFeedback;
		
		/// <summary> Provides localization for messages.
		/// 
		/// </summary>
		private IStringLocalizer fLocalizer;
		
		/// <summary> Agent instance that is utilizing this transformer.
		/// 
		/// </summary>
		private IAgent fAgent;
		
		/// <summary> Compiler personality.
		/// 
		/// </summary>
		private ICompilerPersonality fPersonality;

		/// <summary> Cache of settings to use to compile methods.
		/// 
		/// </summary>
		private MethodCompilerSettingsCache fMethodCompilerSettingsCache;
		
		/// <summary> Cache of settings to use to compile methods when we don't have a real log.
		/// 
		/// </summary>
		private MethodCompilerSettingsCache fNullMethodCompilerSettingsCache;
		
		/// <summary> Version information used for reporting.
		/// 
		/// </summary>
		private IVersion fVersion;
		
		/// <summary> For looking at the additional user properties.
		/// 
		/// </summary>
		private IResource fResource;
		
		
		/// <summary> Value is a copy of the reference to the profile properties.
		/// 
		/// 
		/// </summary>
		private IndexedProperties fProperties;
		
		/// <summary> Flag indicating whether or not the current agent should skip unnamed classes.
		/// 
		/// </summary>
		private bool fSkipUnnamedClasses;
		
		/// <summary> placholder for a null/unknown class name.
		/// 
		/// </summary>
		private System.String fUnnamedClassPlaceholder;
		
		/// <summary> Log used by the probe builder
		/// 
		/// </summary>
		private ICompilerLog fLog;
		
		/// <summary> Null log used by the probe builder
		/// 
		/// </summary>
		private ICompilerLog fNullLog;
		
		
		/// <summary> Used by the directive checker.
		/// 
		/// </summary>
		private IDirectiveLoader fLoader;
		
		/// <summary> bootstrap class manipulator plug-in
		/// 
		/// </summary>
		private IBootstrapTransformer bt;
		
		
		/// <summary> "Bootstrap_Class_Generic_Error", formats to:
		/// {0} class not able to be processed: {1}
		/// 
		/// </summary>
		private const System.String kBootstrapGenericError = "Bootstrap_Class_Generic_Error";
		
		
		/// <summary>  "Bootstrap_Classes_Loaded", formats to:
		/// {0} class loaded
		/// 
		/// </summary>
		private const System.String kBootstrapClassLoaded = "Bootstrap_Classes_Loaded";
		
		
		/// <summary>  "Bootstrap_Class_Instrumentation_Name_Not_Valid", formats to:
		/// {0} not a valid class name
		/// 
		/// </summary>
		private const System.String kBootstrapClassInstrumentationNameNotValid = "Bootstrap_Class_Instrumentation_Name_Not_Valid";
		
		
		/// <summary>  "Bootstrap_Class_Not_Found", formats to:
		/// {0} class not found in bootstrap
		/// 
		/// </summary>
		private const System.String kBootstrapClassNotFound = "Bootstrap_Class_Not_Found";
		
		
		/// <summary> Current compiler settings.
		/// 
		/// </summary>
		private volatile DGCompilerSettings fCompilerSettings;
		
		/// <summary> Builder of compiler settings.  This is useful for supplementing the
		/// settings that are applied to a class.
		/// 
		/// </summary>
		private CompilerSettingsBuilder fSettingsBuilder;
		
		/// <summary> We keep a map of the modification times for all agent and directives
		/// files.  If the time changes on the file, the directives can be refreshed.
		/// 
		/// </summary>
		private HashMapGlue fFileToLastModTimeMap;
		
		/// <summary> copy of the reference to the agent property file.
		/// 
		/// </summary>
		private FileGlue fAgentPropFile;
		
		/// <summary> 
		/// </summary>
		private long fAgentPropFileLastModTime;
		
		/// <summary> interface to the mechanism to redefine a class file
		/// 
		/// </summary>
		private IClassRedefinitionDelegate fClassRedefinitionDelegate;
		
		/// <summary> Service for the management module to call into this class.
		/// 
		/// </summary>
		private IDynamicDirectivesService fDynamicDirectivesService;
		
		/// <summary> Service for the management module to call into the instrumentation layer
		/// related to tracers
		/// </summary>
		private IDynamicInstrumentationService fDynamicInstrumentationService;
		
		/// <summary> Service for APM to call into the instrumentation layer related to class loading
		/// </summary>
		private ICodeIntrospectionService fCodeIntrospectionService;
		
		/// <summary> Filter that evaluates what classes can be redefined.
		/// 
		/// </summary>
		private IDynamicInstrumentationFilter fFilter;
		
		/// <summary> Verifies that a class loader "should" be looked at for bytecode.
		/// 
		/// </summary>
		private volatile IClassLoaderVerifier fClassLoaderVerifier;
		
		/// <summary> Service that helps us figure out what to do with potentially important class loaders.
		/// 
		/// </summary>
		private IIntelligentInstrumentationService fIntelligentInstrumentationService;
		
		/// <summary> Handle to de-register the directives check behavior.
		/// 
		/// </summary>
		private IRegisteredBehavior fDirCheckRegisteredBehavior;
		
		
		/// <summary>
		/// Status codes; the nested DirectivesCheckHeartbeatBehavior returns kBadList when the
		/// profile names a different set of directive files and kBadFile when the profile names
		/// none at all.
		/// </summary>
		private const int kAllOK = 0;
		private const int kBadList = 1;
		private const int kBadFile = 2;
		
		
		
		/// <summary>
		/// Constructor signature every directiveloader plugin must offer, in this order: agent,
		/// localizer, resource reader, extension source, resolved directive file paths, compiler
		/// personality; the initParams array in getLoaderExtensions follows the same order.
		/// </summary>
		private static readonly System.Type[] kParameterTypeList = new System.Type[]{typeof(IAgent), typeof(IStringLocalizer), typeof(IResourceReader), typeof(System.String), typeof(System.String[]), typeof(ICompilerPersonality)};

		/// <summary>
		/// First value of the hot-configurable introscope.autoprobe.logging set, or null when that
		/// set is null or empty; createLog replaces the log it has just opened with a
		/// NullCompilerLog when this holds the text "null".
		/// </summary>
		private System.String fLogConfigurationProperty;
		
		private const System.String kLogConfigurationPropertyName = "introscope.autoprobe.logging";
		
		private const System.String kLogSkippedClassesEnablingProperty = "introscope.autoprobe.logskippedclasses.enabled";
		
		/// <summary>
		/// Copied from the skipped-classes property at the end of the constructor; transform reads
		/// this field when it decides whether to write skipped classes to the probe builder log.
		/// </summary>
		private bool fLogSkippedClasses;
		
		private LogSkippedClassesEnabledConfigurationProperty fLogSkippedClassesProperty;
		
		/// <summary>
		/// Read from its configuration property before the first directive load, so every settings
		/// builder made by loadDirectives receives it.
		/// </summary>
		private bool fIntelligentInstrumentationEnabled;
		
		private IntelligentInstrumentationEnabledConfigurationProperty fIntelligentInstrumentationEnabledProperty;
		
		public const System.String kIntelligentInstrumentationEnablingProperty = "introscope.agent.deep.instrumentation.enabled";
		
		/// <summary>
		/// The agent's own class loader, set through setAgentClassLoader; filterBootstrap treats
		/// classes defined by this loader like bootstrap classes and skips them.
		/// </summary>
		private ClassLoaderGlue fAgentClassLoader;

		/// <summary> Constructor for this class.
		/// 
		/// </summary>
		/// <param name="agent">
		/// 
		/// </param>
		/// <throws>  Exception (Exception) </throws>
		public AutoProbeTransformer(IAgent agent)
		{
			fAgent = agent;
			fFeedback = agent.IAgent_getModuleFeedback();
			fLocalizer = agent.IAgent_getStringLocalizer();
			// The personality builds every class and method compiler and supplies the class schema
			// policy handed to the dynamic services; it is only assigned here.
			fPersonality = NativePersonality.getNativePersonality();
			fHeartbeat = agent.IAgent_getConfigHeartbeat();
			fVersion = new IntroscopeVersion(fLocalizer);
			fResource = agent.IAgent_getConfigurationResource();
			fProperties = agent.IAgent_getIndexedProperties();
			
			
			// The startup message goes out before confirmEnabled, so it is reported even when auto
			// probing is disabled and the constructor throws right after.
			feedbackStartupMessage();
			confirmEnabled();
			
			// Both lists are resolved to absolute paths against the agent configuration resource
			// by parseFileList; the dynamic list comes from fixed text, not from the profile.
			System.String[] directivesFiles = getDirectivesFiles(fProperties);
			System.String[] dynamicDirectivesFiles = getDynamicDirectivesFiles(fProperties);
			// The check behavior is created before the null test so it keeps the starting file
			// set; it is only registered with the heartbeat after directives have loaded.
			fDirCheckBehavior = new DirectivesCheckHeartbeatBehavior(this, directivesFiles, fProperties);
			
			// getDirectivesFiles returns null when introscope.autoprobe.directivesFile is missing
			// or blank, having already reported the error, and the transformer then refuses to
			// run.
			if (directivesFiles == null)
			{
				throw new ClassFileTransformerShouldNotRunException("Null or empty directives file list property in agent profile");
			}
			
			fSkipUnnamedClasses = shouldSkipUnnamedClasses();
			fUnnamedClassPlaceholder = loadUnnamedClassPlaceholder();
			
			com.melsabex.util.properties.hot.ConfigurationManager  cfgManager = agent.IAgent_getConfigurationManager();
			// Hot property whose set_Renamed stores the first configured value in
			// fLogConfigurationProperty; it is added before createLog runs, and createLog checks
			// that field.
			cfgManager.add(new AnonymousClassStringSetConfigurationProperty(this, kLogConfigurationPropertyName, null, fFeedback, sModule, agent.IAgent_getStringLocalizer()));
			
			// HOME is read only when running on Azure, so both values are non-empty only there;
			// the log is then based on a per-instance folder under HOME\LogFiles\SiteExtensions
			// instead of the configuration resource.
			System.String azureSiteHome = GetAzureSiteHome();
			System.String instanceId = System.Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");
			if (!String.IsNullOrEmpty(azureSiteHome) && !String.IsNullOrEmpty(instanceId)) {
				// The folder name is the first six characters of the instance id, e.g. an id
				// beginning "a1b2c3d4" yields "a1b2c3".
				System.String instanceIdShort = instanceId.Substring(0, 6);
				azureSiteHome = new System.Text.StringBuilder(azureSiteHome).Append(System.IO.Path.DirectorySeparatorChar).Append("LogFiles").
				                                                            Append(System.IO.Path.DirectorySeparatorChar).Append("SiteExtensions").
				                                                            Append(System.IO.Path.DirectorySeparatorChar).Append("APM").
				                                                            Append(System.IO.Path.DirectorySeparatorChar).Append("melsabex").
				                                                            Append(System.IO.Path.DirectorySeparatorChar).Append(instanceIdShort).
				                                                            Append(System.IO.Path.DirectorySeparatorChar).Append("Dummy.log").ToString();
				// The Dummy.log path is only the base resource that createLog resolves the log
				// file name against; getLogFileName strips directories from the configured name on
				// Azure so the log stays under this base.
				fLog = createLog(agent, new FileBasedResource(azureSiteHome));
			} else {
				fLog = createLog(agent);
			}
			// fNullLog and the cache bound to it serve lookups that must not write to the probe
			// builder log, such as hasTracerEncoding.
			fNullLog = new NullCompilerLog();
			// Each cache is bound to one log, hence two; setCompilerSettings invalidates the
			// method-spanning cache of both whenever settings change.
			fMethodCompilerSettingsCache = new MethodCompilerSettingsCache(fProperties, fLog);
			fNullMethodCompilerSettingsCache = new MethodCompilerSettingsCache(fProperties, fNullLog);
			// fAgentPropFile stays null unless the configuration comes from a file; with it null,
			// testAndSetDirectivesList never rereads the profile.
			if (fResource == null)
			{
				fAgentPropFile = null;
			}
			else
			{
				if (fResource.IResource_isFileResource())
				{
					fAgentPropFile = new FileGlue(fResource.IResource_getLocation());
					// Baseline timestamp that testAndSetDirectivesList compares with the file's
					// current modification time.
					fAgentPropFileLastModTime = fAgentPropFile.lastModified();
				}
				else
				{
					fAgentPropFile = null;
				}
			}
			
			
			
			
			
			if (fAgentPropFile == null)
			{
				if (getFeedback().isDebugEnabled())
				{
					getFeedback().debug("Agent properties not set by a config file.");
				}
			}
			else if (getFeedback().isDebugEnabled())
			{
				getFeedback().debug("Agent properties set by config file " + fAgentPropFile.getAbsolutePath());
			}
			
			setupInstrumentationProperties();
			// The services are set before directives load because loadDirectives calls
			// addDynamicDirectives, which reads fDynamicDirectivesService and
			// getDynamicInstrumentationService.
			setDynamicInstrumentationService(new ADynamicInstrumentationService(fAgent, this, getFeedback()));
			setDynamicDirectivesService(new ADynamicDirectivesService(getAgent(), dynamicDirectivesFiles));
			setCodeIntrospectionService(new ACodeIntrospectionService(this, this, fAgent, getFeedback()));
			// This instance is its own redefinition filter until addDynamicInstrumentationFilter
			// replaces it.
			addDynamicInstrumentationFilter(this);
			
			IDirectiveLoader[] loaders = null;
			loaders = getLoaderExtensions(agent, directivesFiles);
			
			//Need to set this before loading the directives and after FeedbackChannels, Log etc have been set
			fIntelligentInstrumentationEnabledProperty = new IntelligentInstrumentationEnabledConfigurationProperty(this, agent);
			// The property is registered and its value read straight away, so the first
			// loadDirectives builds settings with the configured deep instrumentation flag.
			agent.IAgent_getConfigurationManager().add(fIntelligentInstrumentationEnabledProperty, true);
			fIntelligentInstrumentationEnabled = fIntelligentInstrumentationEnabledProperty.isEnabled(); 
			
			if (loaders != null)
			{
				// The loader with the smallest precedence value wins; a null result means every
				// plugin slot failed to build.
				fLoader = chooseLoader(loaders);
				if (fLoader == null)
				{
					throw new ClassFileTransformerShouldNotRunException("No valid directives loader extension found");
				}
				try
				{
					// loadDirectives either returns true or throws, so on return the properties
					// are refreshed from the agent.
					if (loadDirectives(fLoader))
					{
						fProperties = fAgent.IAgent_getIndexedProperties();
					}
				}
				catch (System.IO.FileNotFoundException exc)
				{
					// A missing directives file stops the transformer, the same as every other
					// load failure.
					throw new ClassFileTransformerShouldNotRunException();
				}
			}
			else
			{
				throw new ClassFileTransformerShouldNotRunException("No valid directives loader extension found");
			}
			
			// Registered only after a successful load, so the first check compares against
			// timestamps taken during that load.
			registerDirectivesCheckBehavior();
			
			// Default verifier is this instance, whose verify accepts every loader, until
			// addClassloaderVerifier installs another.
			fClassLoaderVerifier = this;
			
			fLogSkippedClassesProperty = new LogSkippedClassesEnabledConfigurationProperty(this, agent);
			cfgManager.add(fLogSkippedClassesProperty, true);
			fLogSkippedClasses = fLogSkippedClassesProperty.isEnabled();
		}

		/// <summary>
		/// Returns the HOME environment variable when the Azure check is true and null otherwise;
		/// callers treat null or empty as not running there.
		/// </summary>
		private static System.String GetAzureSiteHome() {
			System.String azureSiteHome = null;
			if (MelsabexUtilities.IsAzure) {
				azureSiteHome = System.Environment.GetEnvironmentVariable("HOME");
			}
			
			return azureSiteHome;
		}
		
		private void  setupInstrumentationProperties()
		{
		}
		
		/// <summary> Chooses the loader with the highest priority.
		/// 
		/// </summary>
		/// <param name="loaders">
		/// 
		/// </param>
		private IDirectiveLoader chooseLoader(IDirectiveLoader[] loaders)
		{
			// Picks the non-null loader with the smallest precedence; the strict comparison keeps
			// the earlier one on a tie. E.g. precedences [null, 5, 2, 2] choose index 2. An empty
			// array or one holding only nulls yields null.
			Assertion.melsabexAssert(loaders != null);
			IDirectiveLoader loader = null;
			int priority = System.Int32.MaxValue;
			for (int i = 0; i < loaders.Length; i++)
			{
				if (loaders[i] == null)
				{
					continue;
				}
				int curPrecedence = loaders[i].getPrecedence();
				if (curPrecedence < priority)
				{
					loader = loaders[i];
					priority = curPrecedence;
				}
			}
			return loader;
		}
		
		/// <summary>
		/// Builds candidate loaders one of three ways: a test agent uses the class named by
		/// introscope.autoprobe.test.directivesLoaderClass, falling back to NullDirectiveLoader
		/// when it is unset or fails to construct; otherwise each directiveloader plugin is
		/// instantiated; with no plugins, one FallbackDirectiveLoader is used.
		/// </summary>
		private IDirectiveLoader[] getLoaderExtensions(IAgent agent, System.String[] directivesFiles)
		{
			ExtensionAdministrator extensionAdmin = agent.IAgent_getExtensionAdministrator();
			IPlugin[] dirLoaderPlugins = extensionAdmin.getAgentPluginsByType("directiveloader");
			
			IDirectiveLoader[] loaderArray = null;
			if (agent.isTestAgent())
			{
				System.String className = agent.IAgent_getIndexedProperties().getProperty("introscope.autoprobe.test.directivesLoaderClass");
				if (className == null)
				{
					agent.IAgent_getModuleFeedback().info("No directive loader extensions found, using the default directive loader");
					loaderArray = new IDirectiveLoader[] 
                                                       { 
                                                       		new NullDirectiveLoader(agent, agent.IAgent_getStringLocalizer(), fResource.IResource_getResourceReader(), null, directivesFiles, fPersonality) 
                                                       };
				}
				else
				{
					try
					{
						System.Type loaderClass = ClassGlue.forName(className);
						// The looked-up constructor must take exactly the six parameter types
						// listed in kParameterTypeList; any failure here, including a missing
						// constructor or a bad cast, falls back to the default loader.
						System.Reflection.ConstructorInfo constructor = ClassGlue.getConstructor(loaderClass, 
							new System.Type[]{typeof(IAgent), typeof(IStringLocalizer), typeof(IResourceReader), typeof(System.String), typeof(System.String[]), typeof(ICompilerPersonality)});
						System.Object obj = constructor.Invoke(new System.Object[]{agent, agent.IAgent_getStringLocalizer(),
							fResource.IResource_getResourceReader(), null, directivesFiles, fPersonality});
						loaderArray = new IDirectiveLoader[]{(IDirectiveLoader) obj}; 
					}
					catch (System.Exception any)
					{
						agent.IAgent_getModuleFeedback().info("Exception when creating specific classloader, using the default directive loader");
						loaderArray = new IDirectiveLoader[] 
                                                           { 
                                                                     new NullDirectiveLoader(agent, agent.IAgent_getStringLocalizer(),
					 							                     fResource.IResource_getResourceReader(), null, directivesFiles, fPersonality)
                                                           };
					}
				}
			}
			else if (dirLoaderPlugins != null && dirLoaderPlugins.Length != 0)
			{
				// A plugin that fails to build leaves its slot null; chooseLoader skips null
				// slots.
				loaderArray = new IDirectiveLoader[dirLoaderPlugins.Length];
				
				for (int i = 0; i < dirLoaderPlugins.Length; i++)
				{
					try
					{
						IStringLocalizer localizer = dirLoaderPlugins[i].IPlugin_getOwningExtension().IExtension_getStringLocalizer(getLocalizer());
						// The owning extension's source goes in as the fourth constructor
						// argument; the built-in loaders receive null there.
						System.String source = dirLoaderPlugins[i].IPlugin_getOwningExtension().IExtension_getSource();
						System.Object[] initParams = new System.Object[]{agent, localizer, fResource.IResource_getResourceReader(), source, directivesFiles, fPersonality};
						IDirectiveLoader loader = (IDirectiveLoader) ExtensionUtilities.createEntryPointClass(agent.IAgent_getModuleFeedback(),
						                                                                                      getLocalizer(),
						                                                                                      dirLoaderPlugins[i],
						                                                                                      typeof(IDirectiveLoader), 
						                                                                                      kParameterTypeList, 
						                                                                                      initParams);
						// A plugin whose construction throws is reported and leaves null in its
						// slot, so the array length still equals the plugin count.
						loaderArray[i] = loader;
					}
					catch (System.Exception all)
					{
						agent.IAgent_getModuleFeedback().error("Exception creating directive loader");
						agent.IAgent_getModuleFeedback().verbose(all);
					}
				}
			}
			else
			{
				agent.IAgent_getModuleFeedback().info("No directive loader extensions found, using the default directive loader");
				loaderArray = new IDirectiveLoader[] 
                                                   { 
                                                          new FallbackDirectiveLoader(agent, agent.IAgent_getStringLocalizer(), fResource.IResource_getResourceReader(), null, directivesFiles, fPersonality) 
                                                   };
			}
			return loaderArray;
		}
		
		/// <summary> 
		/// </summary>
		/// <returns> Object to report on build version
		/// </returns>
		private IVersion getVersion()
		{
			return fVersion;
		}
		
		/// <summary> Utility method for accessing the feedback.
		/// 
		/// </summary>
		/// <returns> IModuleFeedback object for this instance.
		/// </returns>
		private IModuleFeedbackChannel getFeedback()
		{
			return fFeedback;
		}
		
		private IStringLocalizer getLocalizer()
		{
			return fLocalizer;
		}
		
		/// <summary> Reports the product name, release and build at startup.
		/// 
		/// </summary>
		private void  feedbackStartupMessage()
		{
			getFeedback().info(getLocalizer().IStringLocalizer_getFormattedLocalizedString("FormattedProductNameAndReleaseAndBuildString", getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Printable_Name"), getVersion().IVersion_getReleaseAndBuildString(getLocalizer())));
		}
		
		/// <summary> Gets the list of dynamic directive files to load.
		/// 
		/// </summary>
		/// <param name="properties">
		/// 
		/// </param>
		private System.String[] getDynamicDirectivesFiles(IndexedProperties properties)
		{
			// The properties argument is not read; the text "dynamic,persistedprobes" is split
			// into two names and resolved like any directive list.
			return parseFileList("dynamic,persistedprobes");
		}
		
		/// <summary> Gets the list of directive files to load.
		/// 
		/// </summary>
		/// <param name="properties">
		/// 
		/// </param>
		private System.String[] getDirectivesFiles(IndexedProperties properties)
		{
			
			System.String[] directivesFiles = null;
			
			// Comma-separated list; e.g. "a.pbl, b.pbd" yields two trimmed entries resolved
			// against the configuration resource. A missing or blank value is reported and yields
			// null.
			System.String file = properties.getTrimmedProperty("introscope.autoprobe.directivesFile");
			if (file == null || file.Equals(""))
			{
				getFeedback().error(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Directives_Files_Not_Specified_Error"));
			}
			else
			{
				directivesFiles = parseFileList(file);
			}
			return directivesFiles;
		}
		
		/// <summary> Throws an exception if auto probing is not enabled.
		/// 
		/// </summary>
		private void  confirmEnabled()
		{
			
			// Auto probing is off unless introscope.autoprobe.enable is explicitly true; an absent
			// property counts as false.
			if (!fProperties.getBooleanProperty("introscope.autoprobe.enable", false))
			{
				getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Disabled_By_User_Error", "introscope.autoprobe.enable"));
				throw new ClassFileTransformerShouldNotRunException();
			}
		}
		
		/// <summary> as this method only ever gets called from the constructor, this method must be final
		/// 
		/// </summary>
		/// <returns>
		/// 
		/// </returns>
		private bool shouldSkipUnnamedClasses()
		{
			// Unnamed classes are skipped unless introscope.autoprobe.processUnnamedClasses is
			// true.
			if (fProperties.getBooleanProperty("introscope.autoprobe.processUnnamedClasses", false))
			{
				getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Process_Unnamed_Classes"));
				return false;
			}
			
			return true;
		}
		
		/// <summary> as this method only ever gets called from the constructor, this method must be final
		/// 
		/// </summary>
		/// <returns>
		/// 
		/// </returns>
		private System.String loadUnnamedClassPlaceholder()
		{
			// The localized text transform uses as the class name when a class arrives without one
			// and unnamed classes are processed.
			return getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Unnamed_Class_Placeholder");
		}
		
		private ICompilerLog createLog(IAgent agent)
		{
			return createLog(agent, fResource);
		}
		
		/// <summary>
		/// Returns null when AInstrumentationHelper.isValidate() is true, a NullCompilerLog when no
		/// log name is configured, creation fails or logging is set to "null", and otherwise a
		/// CompilerLogCollection around an asynchronous wrapper of the file log.
		/// </summary>
		private ICompilerLog createLog(IAgent agent, IResource fileBasedResource)
		{
			if (AInstrumentationHelper.isValidate())
			{
				return null;
			}
			
			System.String logFileName = getLogFileName();
			
			if (logFileName == null)
			{
				return new NullCompilerLog();
			}
			
			System.String altLogFileName = null;
			try
			{
				IResourceWriter writer = fileBasedResource.IResource_getResourceWriter();
				
				bool createLogFileWithCounters = agent.IAgent_isLogFileAutoNamingEnabled();
				
				System.String origLogFileName = logFileName;
				
				// Both names are resolved from the same configured name; only altLogFileName may
				// receive the unique timestamp, so DGCompilerLog is given both the configured and
				// the actual location.
				origLogFileName = writer.IResourceWriter_getResourceLocation(origLogFileName);
				
				altLogFileName = writer.IResourceWriter_getResourceLocation(logFileName);
				
				
				if (createLogFileWithCounters)
				{
					if (altLogFileName != null)
					{
						try
						{
							// With automatic naming, a unique timestamp is appended to the file
							// name; if that throws IOException the plain name is kept and a
							// warning is issued.
							altLogFileName = com.melsabex.util.LogFileUtilities.appendUniqueTimestampToLogFileName(altLogFileName);
						}
						catch (System.IO.IOException exc)
						{
							getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Log_File_Unable_To_Append_Unique_Timestamp_To_Log_File"
								, exc.Message, altLogFileName));
						}
					}
				}
				
				// The log resource is resolved relative to the base resource, and its directory
				// path is ensured before the stream is opened.
				IResource logResource = FileBasedResource.getRelativeResource(altLogFileName, fileBasedResource);
				
				com.melsabex.util.LogFileUtilities.ensureLogFilePath(logResource.IResource_getLocation());
				
				System.IO.Stream logFile = writer.IResourceWriter_getResource(logResource.IResource_getLocation());
				
				DGCompilerLog autoProbeLog = new DGCompilerLog(altLogFileName, origLogFileName, logFile, logResource.IResource_getLocation(), getLocalizer().IStringLocalizer_getLocalizedString("Introscope_AutoProbe_Long_Name"), getLocalizer(), getFeedback());
				
				// Entries pass through the agent's shared async queue; the header is written once
				// through that wrapper right after it is built.
				ICompilerLog log = new AsynchCompilerLogWrapper(autoProbeLog, agent.IAgent_getSharedAsyncQueue());
				log.ICompilerLog_logHeader(getLocalizer().IStringLocalizer_getLocalizedString("Long_Copyright"), getVersion().IVersion_getReleaseAndBuildString(getLocalizer()), DGVersion.getVersionString());
				
				
				// set up the probe instrumentation log to respond to changes in the negotiated name
				if (createLogFileWithCounters)
				{
					// With automatic naming on, this behavior on the common heartbeat runs with
					// the 30000 interval; its execute returns false until a server is connected,
					// then registers the file log for name and negotiated-name changes.
					new AnonymousClassWaitAndExecuteBehavior(autoProbeLog, this, fAgent.IAgent_getCommonHeartbeat(), 
						30000, "Check Connection for setup AutoProbe log negotiated name listener");
				}
				
				getFeedback().info(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Log_File_Opened", altLogFileName));
				
				CompilerLogCollection result = new CompilerLogCollection(log);
				
				
				// The "null" logging value takes effect only here, after the file has been opened
				// and the header queued.
				if (fLogConfigurationProperty != null)
				{
					if (fLogConfigurationProperty.Equals("null"))
					{
						return new NullCompilerLog();
					}
				}
				
				return result;
			}
			catch (ALocalizableException e)
			{
				// Reports the resolved, possibly timestamped, name when it was already computed,
				// else the configured name.
				System.String target = altLogFileName == null?logFileName:altLogFileName;				
				System.String reason = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
				getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Log_Creation_Failure_Reason_Attached", target, reason));
			}
			catch (System.Exception e)
			{
				System.String target = altLogFileName == null?logFileName:altLogFileName;
				getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Log_Creation_Failure_Reason_Attached", target, e.Message));
				if (getFeedback().isDebugEnabled())
					getFeedback().debug(e);
			}
			
			// Every failure path ends with a log that discards entries, so later calls on fLog
			// need no null check outside validate mode.
			return new NullCompilerLog();
		}
		
		/// <summary> Gets the log file name from properties.
		/// 
		/// </summary>
		private System.String getLogFileName()
		{
			
			System.String fileName = fProperties.getTrimmedProperty("introscope.autoprobe.logfile");
			if (fileName == null || fileName.Equals(""))
			{
				getFeedback().warn(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Log_File_Not_Specified_Error"));
				return null;
			}

			System.String azureSiteHome = GetAzureSiteHome();
			System.String instanceId = System.Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");

			// We are running in Azure.  Drop paths specified in the log file name
			// as the process won't have permissions to create files outside the Azure root path
			if (!String.IsNullOrEmpty(azureSiteHome) && !String.IsNullOrEmpty(instanceId)) {
				// On Azure only the file name part is kept, e.g. "logs\\AutoProbe.log" becomes
				// "AutoProbe.log".
				fileName = System.IO.Path.GetFileName (fileName);
			}
			return fileName;
		}
		
		/// <summary> Loads directive files through the given loader and applies the resulting settings.
		/// 
		/// </summary>
		/// <param name="loader">
		/// 
		/// </param>
		/// <throws>  ClassFileTransformerShouldNotRunException </throws>
		/// <throws>  FileNotFoundException </throws>
		private bool loadDirectives(IDirectiveLoader loader)
		{
			// Loads with dynamic directives and the real log, then installs the result; a rejected
			// install throws instead of returning false, so callers see true or an exception.
			lock (this)
			{
				bool result = false;
				
				DGCompilerSettings settings = loadDirectives(loader, false, fLog);
				
				if (setCompilerSettings(settings, true))
				{
					result = true;
				}
				else
				{
					throw new ClassFileTransformerShouldNotRunException();
				}
				return result;
			}
		}
		
		/// <summary> WARNING: be very clear about whether log messages from this method are
		/// accomplished with the local "log" param, or the instance field
		/// fCompilerLog.  This message is CALLED WHILE HOLDING A LOCK ON
		/// fCompilerLog from CompilerLogCollection, so do not attempt to lock
		/// it here!  Instead, always use the "log" param when writing log
		/// messages in this method.
		/// 
		/// </summary>
		/// <param name="loader">
		/// 
		/// </param>
		private DGCompilerSettings loadDirectives(IDirectiveLoader loader, bool onlyStatic, ICompilerLog log)
		{
			// Order of assembly: the loader's files, the timestamp map taken from them, the
			// built-in required directives, on Azure each extension's directives folder, then
			// unless onlyStatic the dynamic directives; all are applied to a fresh builder.
			// Returns null only when loader is null.
			lock (this)
			{
				if (loader != null)
				{
					try
					{
						DirectivesFile requiredDirectiveFile = getRequiredDirectivesFile();
						
						DirectivesFileList directives = new DirectivesFileList(getFeedback(), log, getLocalizer(), fPersonality);
						loader.loadDirectives(directives);
						// The map is built before the required file and the dynamic directives
						// join the list, so only loader-supplied files and folders are watched for
						// changes.
						generateFileToLastModTimeMap(directives);
						directives.add(requiredDirectiveFile);
						
						if (MelsabexUtilities.IsAzure) {
							System.String[] extDirs = ExtensionAdministrator.getExtensionDirectories(fAgent);
							foreach (System.String extDir  in extDirs)
							{
								// each extension directory may hold a directives folder
								FileGlue aDir = new FileGlue(extDir, "directives");
								if (aDir.isDirectory())
									directives.add(aDir.getAbsolutePath());
							}
						}

						// A failure to add dynamic directives is only warned about; the static
						// directives still produce settings.
						if (!onlyStatic)
						{
							try
							{
								addDynamicDirectives(directives);
							}
							catch (DirectivesException ex)
							{
								getFeedback().warn("Cannot load permanent dynamic instrumentation");
							}
						}
						
						CompilerSettingsBuilder settingsBuilder = new CompilerSettingsBuilder(getFeedback(), log, getLocalizer(), fPersonality);
						directives.applyToSettings(settingsBuilder, log);
						settingsBuilder.setInstrumentationInfo(getVersion().IVersion_getReleaseAndBuildString(getLocalizer()));
						// The deep instrumentation flag enters the settings here, so a change to
						// it only shows after the next load.
						settingsBuilder.setIntelligentInstrumentationEnabled(fIntelligentInstrumentationEnabled);
						
						DGCompilerSettings settings = settingsBuilder.generateSettings(log);
						
						// The builder is kept so that addDynamicDirective can layer single
						// directives onto the same state later without reparsing any files. A
						// static-only load leaves out the dynamic directives, so it keeps none.
						if (!onlyStatic)
						{
							fSettingsBuilder = settingsBuilder;
						}
						
						return settings;
					}
					catch (InvalidResourceException exc)
					{
						// Resource and plain IO failures are reported to feedback and stop the
						// transformer.
						System.String reason = exc.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Directives_Files_Loading_Error", reason));
						throw new ClassFileTransformerShouldNotRunException();
					}
					catch (System.IO.FileNotFoundException exc)
					{
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Directives_Files_Loading_Error", exc.Message));
						getFeedback().debug(exc);
						// Rethrown unchanged so callers can tell a missing file apart; this
						// handler precedes the IOException handler because FileNotFoundException
						// derives from IOException.
						throw exc;
					}
					catch (System.IO.IOException exc)
					{
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Directives_Files_Loading_Error", exc.Message));
						throw new ClassFileTransformerShouldNotRunException();
					}
					catch (DGParserException exc)
					{
						// do not join this catch with ALocalizableException catch, we want this sent to the probe builder log
						System.String reason = exc.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
						
						// The prefixes "1 ", "2 " and "3 " in the probe builder log show which
						// handler caught the error; ValidationException and the general
						// localizable handler share "3 ".
						log.ICompilerLog_logInvalidSettings("1 " + reason);
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Invalid_Directives_Error", reason));
						throw new ClassFileTransformerShouldNotRunException();
					}
					catch (DirectivesException exc)
					{
						// do not join this catch with ALocalizableException catch, we want this sent to the probe builder log
						System.String reason = exc.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
						
						log.ICompilerLog_logInvalidSettings("2 " + reason);
						System.String text = getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Invalid_Directives_Error", reason);
						getFeedback().error(text);
						getFeedback().debug(text, exc);
						throw new ClassFileTransformerShouldNotRunException();
					}
					catch (ValidationException exc)
					{
						// do not join this catch with ALocalizableException catch, we want this sent to the probe builder log
						System.String reason = exc.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
						
						log.ICompilerLog_logInvalidSettings("3 " + reason);
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Invalid_Directives_Error", reason));
						throw new ClassFileTransformerShouldNotRunException();
					}
					catch (ALocalizableException exc)
					{
						System.String reason = exc.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
						
						log.ICompilerLog_logInvalidSettings("3 " + reason);
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Invalid_Directives_Error", reason));
						throw new ClassFileTransformerShouldNotRunException();
					}
				}
				// Reached only when loader is null.
				return null;
			}
		}
		
		private void addDynamicDirectives(DirectivesFileList directives)
		{
			if (fDynamicDirectivesService != null)
			{
				// The service reports each dynamic directive file through the callback, which adds
				// it straight into the given list; an error result is only logged, not thrown.
				DynamicInstrumentationResult result = fDynamicDirectivesService.addDynamicDirectiveCollection(getDynamicInstrumentationService(), fPersonality.getClassSchemaPolicy(), new AnonymousClassIDynamicDirectivesServiceCallback(directives, this), fFeedback);
				if (result.isError())
				{
					getFeedback().error(result.getException().Message);
				}
			}
		}
		
		private void  exportDynamicDirectiveFiles(IExportDirectiveCallback callback)
		{
			// Builds a throwaway list that holds only dynamic directives, then lets each directive
			// implementing IExportableDirective write itself to the callback; other directives are
			// passed over.
			DirectivesFileList directiveFilesList = new DirectivesFileList(getFeedback(), fLog, getLocalizer(), fPersonality);
			addDynamicDirectives(directiveFilesList);
			DirectivesFile[] files = (DirectivesFile[]) directiveFilesList.toArray(new DirectivesFile[0]);
			
			for (int i = 0; i < files.Length; i++)
			{
				IteratorGlue it = files[i].getDirectives();
				while (it.hasNext())
				{
					IDirective directive = (IDirective) it.next();
					if (directive is IExportableDirective)
					{
						((IExportableDirective) directive).IExportableDirective_export(callback);
					}
				}
			}
		}
		
		/// <summary> convenience method for the directives check heartbeat behavior, and load
		/// 
		/// </summary>
		/// <returns> the required directives file
		/// 
		/// </returns>
		private DirectivesFile getRequiredDirectivesFile()
		{
			// A missing built-in required directives file is fatal: it is reported and the
			// transformer stops.
			DirectivesFile result = InternalDirectivesLoader.loadRequiredDirectives(fPersonality);
			if (result == null)
			{
				getFeedback().error(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Required_Directives_File_Does_Not_Exist_Error"));
				throw new ClassFileTransformerShouldNotRunException();
			}
			return result;
		}
		
		/// <summary> separate method for easier testing
		/// 
		/// </summary>
		/// <param name="directives">
		/// </param>
		private void generateFileToLastModTimeMap(DirectivesFileList directives)
		{
			// The map is replaced on every load, so only files and folders of the latest load are
			// watched; files that do not exist at load time are left out.
			System.String[] fileNames = getFileNames(directives);
			fFileToLastModTimeMap = new HashMapGlue();
			for (int i = 0; i < fileNames.Length; ++ i)
			{
				FileGlue file = new FileGlue(fileNames[i]);
				if (file.exists())
				{
					long lastModTime = file.lastModified();
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("Put File::Timestamp into map: " + file + "::" + lastModTime.ToString());
					}
					fFileToLastModTimeMap.put(file, new LongGlue(lastModTime));
				}
			}
			// Also add the folders in for extension-specific directive dirs
			System.String[] localExtDirs = fLoader.getDirectiveFiles();
			foreach (System.String aDir in localExtDirs)
			{
				FileGlue dir = new FileGlue(aDir);
				if (dir.exists() && dir.isDirectory())
				{
					long lastModTime = dir.lastModified();
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("Put Folder::Timestamp into map: " + dir + "::" + lastModTime.ToString());
					}
					fFileToLastModTimeMap.put(dir, new LongGlue(lastModTime));
				}
			}
		}
		
		/// <summary> separate method for easier unit testing
		/// 
		/// </summary>
		/// <param name="directivesFileList">
		/// </param>
		/// <returns> array of file names 
		/// 
		/// </returns>
		private System.String[] getFileNames(DirectivesFileList directivesFileList)
		{
			// The set drops duplicate names; a list file contributes its own location and the name
			// of every file it names, while elements of any other type are only logged.
			HashSetGlue fileNamesSet = new HashSetGlue();
			System.String file;
			System.String listFile;
			IteratorGlue it = directivesFileList.iterator();
			while (it.hasNext())
			{
				System.Object obj = it.next();
				if (obj is DirectivesListFile)
				{
					DirectivesListFile listFileDir = (DirectivesListFile) obj;
					file = listFileDir.getLocation();
					listFile = file;
					fileNamesSet.add(file);
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("load directives: found directives list file = " + file);
					}
					IteratorGlue directiveFilesIter = listFileDir.getDirectiveFiles();
					while (directiveFilesIter.hasNext())
					{
						DirectivesFile iterFile = (DirectivesFile) directiveFilesIter.next();
						file = iterFile.getName();
						fileNamesSet.add(file);
						if (fFeedback.isDebugEnabled())
						{
							fFeedback.debug("load directives: found directives file = " + file + " specified in directives list file " + listFile);
						}
					}
				}
				else if (obj is DirectivesFile)
				{
					DirectivesFile directiveFile = (DirectivesFile) obj;
					file = directiveFile.getName();
					fileNamesSet.add(file);
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("load directives: found directives file = " + file);
					}
				}
				else
				{
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("load directives: found unexpected directives element = " + obj);
					}
				}
			}
			return (System.String[]) fileNamesSet.toArray(new System.String[0]);
		}
		
		/// <summary>
		/// Splits on commas and trims each piece; e.g. " a.pbd ,b.pbd" gives "a.pbd" and "b.pbd"
		/// before makePaths resolves them.
		/// </summary>
		private System.String[] parseFileList(System.String list)
		{
			ListGlue fileList = new ArrayListGlue();
			SupportClass.Tokenizer tokenizer = new SupportClass.Tokenizer(list, kListSeparator);
			while (tokenizer.HasMoreTokens())
			{
				System.String fileName = tokenizer.NextToken();
				fileName = fileName.Trim();
				fileList.add(fileName);
			}
			
			System.String[] fileNames = new System.String[fileList.size()];
			fileList.toArray(fileNames);
			
			makePaths(fileNames, fResource);
			
			return fileNames;
		}
		
		private void  makePaths(System.String[] relativePaths, IResource resource)
		{
			// Only a file-based resource rewrites paths: each relative entry is replaced in place
			// by its location resolved against that resource; absolute entries, and every entry of
			// other resources, stay as given.
			if (resource.IResource_isFileResource())
			{
				for (int i = 0; i < relativePaths.Length; i++)
				{
					FileGlue relativePath = new FileGlue(relativePaths[i]);
					// if relativePath is null of an empty String, relativePath is not an absolute path
					if (!relativePath.isAbsolute())
					{
						IResource currResource = FileBasedResource.getRelativeResource(relativePaths[i], resource);
						System.String currLocation = currResource.IResource_getLocation();
						relativePaths[i] = currLocation;
					}
				}
			}
		}
		
		/// <summary> 
		/// </summary>
		/// <returns>
		/// </returns>
		/// <throws>  IOException </throws>
		/// <throws>  FileNotFoundException </throws>
		private IndexedProperties loadProfilePropertiesFromPropertyFile()
		{
			// Reads a fresh property set from the configuration resource and resets
			// fAgentPropFileLastModTime; any IO or system failure is reported and rethrown as
			// SystemException carrying only its message.
			if (fResource != null)
			{
				IndexedProperties profileProperties = null;
				try
				{
					profileProperties = new IndexedProperties();
					// Only testAndSetDirectivesList calls this, after checking that fAgentPropFile
					// is non-null.
					fAgentPropFileLastModTime = fAgentPropFile.lastModified();
					profileProperties.load(fResource.IResource_getContents());
				}
				catch (System.IO.IOException exc)
				{
					getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Agent_Profile_Loading_Error", exc.ToString()));
					getFeedback().verbose(exc);
					throw new System.SystemException(exc.Message);
				}
				catch (System.SystemException exc)
				{
					getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Agent_Profile_Loading_Error", exc.ToString()));
					getFeedback().verbose(exc);
					throw new System.SystemException(exc.Message);
				}
				return profileProperties;
			}
			else
				throw new System.SystemException("there is no Agent property file to load from");
		}
		
		/// <summary> API for clients using the instrumentation routines to transform classes.
		/// 
		/// </summary>
		/// <param name="loader">The defining loader of the class to be transformed,
		/// may be null if the bootstrap loader
		/// </param>
		/// <param name="className">The name of the class in the internal form of fully
		/// qualified class and interface names.
		/// </param>
		/// <param name="classBeingRedefined">If this is called during the redefine class set summary phase
		/// of the addition of the class file transformer this will
		/// the class being redefined, otherwise it will be null.
		/// </param>
		/// <param name="protectionDomain">The protection domain of the class being defined if known
		/// </param>
		/// <param name="classBytes">is the non null runtime given bytes for the class
		/// </param>
		/// <returns> The transformed bytes of the transformed class, or null in the
		/// case that this entity refuses permission to transform this class.
		/// </returns>
		public sbyte[] transform(bool classLoaderIsAvailable, ClassLoaderGlue loader, System.String className, 
			System.Type classBeingRedefined, ProtectionDomainGlue protectionDomain,
			sbyte[] classBytes)
		{
			
			// store the class loader and name
			// we will use these later on in setClassRedefinitionOperations
			// other callbacks will get them from the IModeledClass interface
			// as coded via IModeledClassImpl.setInstrumentationLoader &
			// ThreadLocalClassHelper

			ThreadLocalClassHelper.setInstrumentedClass (classBeingRedefined, loader);
			// Thread-local state lets compiler callbacks further down find the class being
			// redefined, its loader and the redefinition delegate; it is set before any filter
			// runs.
			ThreadLocalClassHelper.setInstrumentationHelper (getClassRedefinitionDelegate ());

			sbyte[] transformed = null;

			// Filters run in order: bootstrap or agent-loader classes, then a missing name, then
			// the settings filter; any hit returns null with no compilation.
			if (filterBootstrap(classLoaderIsAvailable, loader, className))
			{
				if (fLogSkippedClasses)
				{
					fLog.ICompilerLog_logSkippedBootstrapClass(className);
				}
				return null;
			}
			
			if (className == null)
			{
				if (filterUnnamedClasses(className))
				{
					return null;
				}
				
				// With unnamed classes processed, the placeholder stands in so the log and
				// compiler always receive a name.
				className = fUnnamedClassPlaceholder;
			}
			else if (filterCompilerSettingFilter(className))
			{
				if (fLogSkippedClasses)
				{
					fLog.ICompilerLog_logSkippedClass(className);
				}
				return null;
			}
			
			fLog.ICompilerLog_logClassTraced(className);
			// A new class compiler per class, bound to the settings object current at this moment,
			// so a concurrent reload does not change the settings in the middle of a class.
			IClassCompiler classCompiler = fPersonality.newClassCompiler(getCompilerSettings(), fLog);
			transformed = transform(className, classBytes, classCompiler);
			ThreadLocalClassHelper.unsetInstrumentedClass ();

			return transformed;
		}
		
		
		private bool filterCompilerSettingFilter(System.String className)
		{
			// With dynamic-instrumentation logging on, the skip is logged here; transform logs
			// skipped classes separately when fLogSkippedClasses is true.
			if (getCompilerSettings().getFilter().shouldSkip(className))
			{
				if (fLog.ICompilerLog_isLogDynamicInstrEnabled())
				{
					fLog.ICompilerLog_logSkippedClass(className);
				}
				return true;
			}
			return false;
		}

		private bool filterUnnamedClasses(System.String className)
		{
			// The decision rests only on fSkipUnnamedClasses; the argument is not examined.
			if (fSkipUnnamedClasses)
			{
				if (fLog.ICompilerLog_isLogDynamicInstrEnabled())
					CompilerLogDetails.logImmediately(fLog, "<Empty class name>", null, "Skipping class with null name", 524488);
				return true;
			}
			return false;
		}

		public virtual void  setAgentClassLoader(ClassLoaderGlue agentClassLoader)
		{
			fAgentClassLoader = agentClassLoader;
		}

		private bool filterBootstrap(bool classLoaderIsAvailable, ClassLoaderGlue loader, System.String className)
		{
			// Only when a loader is known to be available: a null loader, meaning bootstrap, or
			// the agent's own loader is skipped. With classLoaderIsAvailable false nothing is
			// filtered here.
			if (classLoaderIsAvailable)
			{
				if ((loader == null) || ((fAgentClassLoader != null) && System.Object.ReferenceEquals(fAgentClassLoader, loader)))
				{
					if (fLog.ICompilerLog_isLogDynamicInstrEnabled())
						CompilerLogDetails.logImmediately(fLog, className, null, "Skipping bootstrap class", CompilerLogDetails.kSkipBootstrapClass);
						
					return true;
				}
			}
			
			return false;
		}
		
		public sbyte[] transform(System.String className, sbyte[] classBytes, IClassCompiler compiler)
		{
			
			try
			{
				// Compilation failures are written to the probe builder log and feedback, the
				// original bytes are dumped, and null is returned; thread interruption and abort
				// are rethrown before the general handler can catch them.
				return compiler.compileOneClass(className, classBytes);
			}
			catch (DGClassLoadingException e)
			{
				logException(className, e);
				System.String reason = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
				getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Exception_While_Instrumenting_Error", className, reason));
				dumpClassFile(className, classBytes);
				
			}
			catch (DGClassException e)
			{
				logException(className, e);
				System.String reason = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
				getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Exception_While_Instrumenting_Error", className, reason));
				dumpClassFile(className, classBytes);
			}
			catch (System.Threading.ThreadInterruptedException e)
			{
				// re-throw
				throw e;
			}
			catch (System.Threading.ThreadAbortException e)
			{
				// re-throw
				throw e;
			}
			catch (System.Exception e)
			{
				logException(className, e);
				getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Exception_While_Instrumenting_Error", className, e.Message));
				getFeedback().error(e);
				dumpClassFile(className, classBytes);
			}
			return null;
		}
		
		public virtual void dumpClassFile(string className, sbyte[] classBytes)
		{
			// Acts only when the system property introscope.agent.instrumentation.debugdump.path
			// is set; the path is a plain prefix, e.g. "C:\\dump\\" with class "a/b/C" at time
			// 1000 gives "C:\\dump\\a.b.C.1000before.class". File errors are discarded.
			string debugPath = SystemGlue.getProperty("introscope.agent.instrumentation.debugdump.path");
			if (debugPath != null)
			{
				FileGlue f = new FileGlue(debugPath + className.Replace('/', '.') + "." + SystemGlue.currentTimeMillis().ToString() + "before.class");
				try 
				{
					System.IO.FileStream stream = new System.IO.FileStream(f.getAbsolutePath(), System.IO.FileMode.Create);
					SupportClass.WriteOutput(stream, classBytes);
					stream.Close();
				}
				catch (System.IO.FileNotFoundException e)
				{
				}
				catch (System.IO.IOException e)
				{
				}
			}
		}
		
		public virtual sbyte[] transform(IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes, System.Object contextCallback)
		{
			// A method is skipped when the filter rejects its class, the method alone, or the
			// pair; otherwise a method compiler bound to the current settings compiles it, sharing
			// fMethodCompilerSettingsCache across calls.
			if (getCompilerSettings().getFilter().shouldSkip(modeledClass)
				|| getCompilerSettings().getFilter().shouldSkip(modeledMethod)
				|| getCompilerSettings().getFilter().shouldSkip(modeledClass, modeledMethod))
			{
				fLog.ICompilerLog_logSkippedMethod(modeledClass.getClassName(), modeledMethod.getMethodName());
				return null;
			}
			IMethodCompiler methodCompiler = fPersonality.newMethodCompiler(getCompilerSettings(), fLog, getFeedback(), getLocalizer(), contextCallback);
			return methodCompiler.compileOneMethod(modeledClass, modeledMethod, fMethodCompilerSettingsCache, methodBytes);
		}
		
		private void  logException(System.String className, System.Exception t)
		{
			fLog.ICompilerLog_logException(className, t);
		}
		
		private void registerDirectivesCheckBehavior()
		{
			if (fHeartbeat != null)
			{
				// It's a short-lived behavior that needs to cycle on a period relative to the harvest period
				long heartbeatPeriodMillis = KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis * kMultipleOfHeartbeatPeriod;
				fDirCheckRegisteredBehavior = fHeartbeat.addBehavior(fDirCheckBehavior, kDirectivesCheckBehaviorName, true, heartbeatPeriodMillis, false);
				if (getFeedback().isDebugEnabled())
				{
					getFeedback().debug("AutoProbeTransformer: registered directives check behavior");
				}
			}
		}
		
		/// <summary> 
		/// </summary>
		/// <returns> The compiler log associated with this instance.
		/// </returns>
		public virtual ICompilerLog getCompilerLog()
		{
			return fLog;
		}
		
		/// <summary> 
		/// </summary>
		/// <returns> the current compiler settings for communication to the management
		/// module.
		/// </returns>
		public virtual DGCompilerSettings getCompilerSettings()
		{
			return fCompilerSettings;
		}
		
		public virtual bool setDGCompilerSettings(DGCompilerSettings oldSettings, DGCompilerSettings newSettings)
		{
			// Compare-and-set by reference: the new settings are installed only if oldSettings is
			// still the current object, so two updaters starting from the same snapshot cannot
			// silently overwrite each other.
			lock (this)
			{
				if (oldSettings == fCompilerSettings)
				{
					return setCompilerSettings(newSettings, true);
				}
				else
				{
					getFeedback().warn(sModule, "While trying to update compiler settings, the agent detected that the settings have changed.");
					return false;
				}
			}
		}
		
		public virtual void  setInstrumentation(object instrumentation, OnInstrumentationAcceptedCallback callback)
		{
			// When several loaded extensions implement IBootstrapTransformer, the last one
			// iterated is kept for executeBootstrapTransform; the callback runs after all
			// extensions load.
			AutoProbeExtensionLoader loader = new AutoProbeExtensionLoader(fAgent, this, instrumentation);
			ListGlue loadedExtensions = loader.loadAllExtensions();
			IteratorGlue it = loadedExtensions.iterator();
			while (it.hasNext())
			{
				System.Object ext = it.next();
				if ((ext != null) && ext is IBootstrapTransformer)
				{
					bt = (IBootstrapTransformer) ext;
				}
			}
			
			if (callback != null)
			{
				callback.onInstrumentationAccepted(this);
			}
		}
		
		private bool setCompilerSettings(DGCompilerSettings compilerSettings, bool logReload)
		{
			lock (this)
			{
				// On a reload the new settings are validated against the current ones, and a
				// refused modification keeps the old settings and returns false; the first install
				// skips validation.
				if (fCompilerSettings != null)
				{
					try
					{
						compilerSettings = compilerSettings.validateReloadedSettings(getFeedback(), getLocalizer(), fCompilerSettings);
					}
					catch (UnsupportedDGCompilerSettingModificationException exc)
					{
						getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Illegal_Directive_Refresh_Info"));
						compilerSettings = fCompilerSettings;
						return false;
					}
				}
				
				fCompilerSettings = compilerSettings;
				// Caches are cleared after the new settings are stored, so no method spans derived
				// from the old settings remain.
				fMethodCompilerSettingsCache.getMethodSpanningCache().invalidateMethodSpanningCache();
				fNullMethodCompilerSettingsCache.getMethodSpanningCache().invalidateMethodSpanningCache();
				
				if (logReload)
				{
					getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Directives_Reloaded"));
				}
				
				return true;
			}
		}
		
		public virtual void  addCompilerLog(ICompilerLog additionalLog)
		{
			fFeedback.info("Trying to add additional compiler log: " + additionalLog.GetType().FullName);
			
			// Works only when fLog is a CompilerLogCollection; each added log gets its own new
			// asynchronous queue. A NullCompilerLog, or null in validate mode, leads to the
			// warning.
			if (fLog != null && fLog is CompilerLogCollection)
			{
				try
				{
					AsynchExecutionQueue asynchQueue = new AsynchExecutionQueue("Database Log Thread", getFeedback(), getLocalizer(), fAgent.IAgent_getAgentThreadFactory(), true);
					
					ICompilerLog asyncAdditionalLog = new AsynchCompilerLogWrapper(additionalLog, asynchQueue);
					((CompilerLogCollection) fLog).addDelegate(asyncAdditionalLog);
					
					fFeedback.info("Additional compiler log " + additionalLog.GetType().FullName + " added");
				}
				catch (System.Exception e)
				{
					getFeedback().error(e);
					fFeedback.error("Error trying to add additional compiler log: ", e);
				}
			}
			else
			{
				fFeedback.warn("Cannot add additional compiler log: " + additionalLog.GetType().FullName);
			}
		}
		
		public virtual void  setClassRedefinitionDelegate(IClassRedefinitionDelegate instrumentationDelegate)
		{
			lock (this)
			{
				// The first delegate set stays; later ones are refused with a warning, so it
				// cannot be swapped afterward.
				if (fClassRedefinitionDelegate == null)
				{
					fClassRedefinitionDelegate = instrumentationDelegate;
				}
				else
				{
					fFeedback.warn("Trying to add Dynamic Instumentation Delegate when it is already present");
				}
			}
		}
		
		/// <summary> The process of redefining a class file and calling the appropriate notifications.
		/// 
		/// </summary>
		/// <param name="className">
		/// </param>
		/// <returns> 
		/// </returns>
		public virtual bool redefineClassTree(IClassName className, IClassRedefinitionCallback callback)
		{
			return redefineClass(className, callback, true);
		}
		
		public virtual bool redefineClass(IClassName className, IClassRedefinitionCallback callback)
		{
			return redefineClass(className, callback, false);
		}
		
		/// <summary>
		/// Reloads directives through fLoader, then, if that worked, redefines one class, or with
		/// isTree set the class and its subtypes, through the redefinition delegate. The value
		/// returned is that of the redefinition. When no delegate is set, nothing is redefined and
		/// the call returns false.
		/// </summary>
		private bool redefineClass(IClassName className, IClassRedefinitionCallback callback, bool isTree)
		{
			bool result = false;
			
			if (fClassRedefinitionDelegate != null)
			{
				// The helper is set for the whole operation so compiler callbacks during
				// redefinition can reach the delegate, and reset to null once the handled outcomes
				// are through.
				ThreadLocalClassHelper.setInstrumentationHelper (fClassRedefinitionDelegate);
				try
				{
					result = loadDirectives(fLoader);
					if (result)
					{
						// we need to operate on ALL related "redefinable" classes when re-applying tracers
						// i.e. for subtracing cases - the delegate will find all classes that subtype the given class and redefine them all
						try
						{
							if (isTree)
							{
								result = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineTree(className, callback);
							}
							else
							{
								result = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefine(className, callback);
							}
						}
						catch (System.NotSupportedException en)
						{
							// a tracer may be re-applied to a class that is not
							// currently in the runtime list of modeled classes;
							// the repository lookup then fails and we get this exception
							result = true;
						}
						catch (System.Exception duncaught)
						{
							getFeedback().error("Unable to redefine class " + className);
							getFeedback().trace(new Module("AutoProbeTransformer"), "Unable to redefine class " + className, duncaught);
							result = false;
						}
					}
				}
				catch (System.IO.FileNotFoundException fnfe)
				{
					getFeedback().error("Unable to redefine class " + className);
					getFeedback().trace(new Module("AutoProbeTransformer"), "Unable to redefine class " + className, fnfe);
					result = false;
				}
				catch (ClassFileTransformerShouldNotRunException cftsnre)
				{
					getFeedback().error("Unable to apply Class Redefintion");
					getFeedback().trace(new Module("AutoProbeTransformer"), "Unable to apply Class Redefintion", cftsnre);
					result = false;
				}
				ThreadLocalClassHelper.setInstrumentationHelper((IClassRedefinitionDelegate) null);
			}
			else
			{
				getFeedback().info("Class Redefinition delegate is null");
			}
			
			if (result)
			{
				// A flush is suggested only after a successful operation.
				fLog.ICompilerLog_suggestFlush();
			}
			
			return result;
		}
		
		public virtual void  setDynamicDirectivesService(IDynamicDirectivesService service)
		{
			try
			{
				// A service that can also take exports receives the current dynamic directives
				// before it is stored; export failures only print a stack trace to standard error
				// and do not stop the assignment.
				if (service is IExportDirectiveCallback)
				{
					exportDynamicDirectiveFiles((IExportDirectiveCallback) service);
				}
			}
			catch (System.Exception e)
			{
				SupportClass.WriteStackTrace(e, System.Console.Error);
			}
			fDynamicDirectivesService = service;
		}
		
		public virtual IDynamicInstrumentationService getDynamicInstrumentationService()
		{
			return fDynamicInstrumentationService;
		}
		
		public virtual void  setDynamicInstrumentationService(IDynamicInstrumentationService service)
		{
			fDynamicInstrumentationService = service;
		}
		
		
		/// <summary> in batches, for all classes the runtime knows.
		/// 
		/// </summary>
		/// <param name="batchInterval">
		/// </param>
		/// <param name="batchAmount">
		/// 
		/// </param>
		public virtual bool IClassRedefinitionDelegate_redefineAsynchronously(int batchInterval, int batchAmount)
		{
			return IClassRedefinitionDelegate_redefineAsynchronously(batchInterval, batchAmount, kEmptyCallback);
		}
		
		/// <summary>
		/// Reloads directives, then redefines every class either in batches, when both batch
		/// numbers are positive, or in one asynchronous pass given a null completion callback; e.g.
		/// interval 0 with amount 50 takes the single pass.
		/// </summary>
		public virtual bool IClassRedefinitionDelegate_redefineAsynchronously(int batchInterval, int batchAmount, IClassRedefinitionCallback callback)
		{
			bool result = false;
			if (fClassRedefinitionDelegate != null)
			{
				try
				{
					result = loadDirectives(fLoader);
					
					if (result)
					{
						try
						{
							if (batchInterval > 0 && batchAmount > 0)
							{
								result = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAllAsynchronously(batchInterval, batchAmount);
							}
							else
							{
								result = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAllAsynchronously((IRedefinitionCallback) null);
							}
						}
						catch (System.Exception e)
						{
							getFeedback().error("Unable to apply Dynamic Instrumentation for all class ");
							SupportClass.WriteStackTrace(e, System.Console.Error);
							result = false;
						}
					}
				}
				catch (System.IO.FileNotFoundException fnfe)
				{
					getFeedback().error("Unable to apply Dynamic Instrumentation");
					fFeedback.error(fnfe);
					result = false;
				}
				catch (ClassFileTransformerShouldNotRunException cftsnre)
				{
					getFeedback().error("Unable to apply Dynamic Instrumentation");
					fFeedback.error(cftsnre);
					result = false;
				}
			}
			else
			{
				getFeedback().info("Dynamic Instrumentation delegate is null");
			}
			
			if (result)
			{
				fLog.ICompilerLog_suggestFlush();
			}
			
			return result;
		}
		
		public virtual bool redefineAll()
		{
			return redefineAll(kEmptyCallback);
		}
		
		/// <summary>
		/// Same pattern as redefineClass: reload directives, then, if that succeeded, redefine
		/// every class through the delegate with the given callback.
		/// </summary>
		public virtual bool redefineAll(IClassRedefinitionCallback callback)
		{
			bool result = false;
			if (fClassRedefinitionDelegate != null)
			{
				ThreadLocalClassHelper.setInstrumentationHelper (fClassRedefinitionDelegate);
				try
				{
					result = loadDirectives(fLoader);
					
					if (result)
					{
						try
						{
							result = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAll(callback);
						}
						catch (System.Exception e)
						{
							getFeedback().error("Unable to apply Dynamic Instrumentation for all class ");
							SupportClass.WriteStackTrace(e, System.Console.Error);
							result = false;
						}
					}
				}
				catch (System.IO.FileNotFoundException fnfe)
				{
					getFeedback().error("Unable to apply Dynamic Instrumentation");
					fFeedback.error(fnfe);
					result = false;
				}
				catch (ClassFileTransformerShouldNotRunException cftsnre)
				{
					getFeedback().error("Unable to apply Dynamic Instrumentation");
					fFeedback.error(cftsnre);
					result = false;
				}
				ThreadLocalClassHelper.setInstrumentationHelper((IClassRedefinitionDelegate) null);
			}
			else
			{
				getFeedback().info("Dynamic Instrumentation delegate is null");
			}
			
			if (result)
			{
				fLog.ICompilerLog_suggestFlush();
			}

			return result;
		}
		
		public virtual bool redefineGroup(IRedefinitionCallback completionCallback, System.String group, IClassRedefinitionCallback callback)
		{
			bool result = false;
			if (fClassRedefinitionDelegate != null)
			{
				ThreadLocalClassHelper.setInstrumentationHelper (fClassRedefinitionDelegate);
				try
				{
					result = loadDirectives(fLoader);
					
					if (result)
					{
						try
						{
							// The group is looked up in the settings just reloaded; an unknown
							// name fails with false, and a known one redefines, asynchronously,
							// only the classes the repository below selects.
							TracerGroup tracerGroup = getCompilerSettings().getTracerGroup(group);
							if (tracerGroup != null)
							{
								IRedefinedClassRepository repo = new AnonymousClassIRedefinedClassRepository(tracerGroup, this);
								result = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAllAsynchronously(completionCallback, repo, callback);
							}
							else
							{
								getFeedback().error("Cannot find tracer group " + group);
								result = false;
							}
						}
						catch (System.Exception e)
						{
							getFeedback().error("Unable to apply Dynamic Instrumentation for all class ");
							SupportClass.WriteStackTrace(e, System.Console.Error);
							result = false;
						}
					}
				}
				catch (System.IO.FileNotFoundException fnfe)
				{
					getFeedback().error("Unable to apply Dynamic Instrumentation");
					fFeedback.error(fnfe);
					result = false;
				}
				catch (ClassFileTransformerShouldNotRunException cftsnre)
				{
					getFeedback().error("Unable to apply Dynamic Instrumentation");
					fFeedback.error(cftsnre);
					result = false;
				}
				ThreadLocalClassHelper.setInstrumentationHelper((IClassRedefinitionDelegate) null);
			}
			else
			{
				getFeedback().info("Dynamic Instrumentation delegate is null");
			}
			
			if (result)
			{
				fLog.ICompilerLog_suggestFlush();
			}
			
			return result;
		}
		
		public virtual IDynamicInstrumentationFilter getDynamicInstrumentationFilter()
		{
			return fFilter;
		}
		
		/// <summary> If it is a class we need to look at, we also have to re-visit this method
		/// internally ("shouldInstrument"), as the Filter contract only has a string based interface.
		/// </summary>
		private bool filterRedefine(System.String className, bool classLoaderIsAvailable, ClassLoaderGlue loader, bool log)
		{
			// The bootstrap check runs first, then the name checks; the log argument is not read.
			if (filterBootstrap(classLoaderIsAvailable, loader, className))
			{
				return true;
			}
			
			return filterBasedOnClassName(className);
		}
		
		private bool filterBasedOnClassName(System.String className)
		{
			// A null name is filtered only when unnamed classes are skipped; names starting with
			// "[", e.g. "[Ljava.lang.String;", are always filtered; any other name goes to the
			// settings filter.
			if (className == null && filterUnnamedClasses(className))
			{
				return true;
			}
			
			if (className != null && filterArrayClasses(className))
			{
				return true;
			}
			
			return className != null && filterCompilerSettingFilter(className);
		}
		
		private bool filterArrayClasses(System.String className)
		{
			//arrays are a pain, don't want
			return className.StartsWith("[");
		}
		
		
		public virtual bool canRedefine(System.Type cls)
		{
			// The verifier must accept the loader first; then the class passes when the filter
			// explicitly marks it for instrumentation, which outranks the bootstrap and name
			// filters, or when none of those filters rejects it.
			System.String className = cls.FullName;
			
			ClassLoaderGlue loader = ClassGlue.getClassLoader(cls);
			
			// MAKE FIRST CHECK ABOUT THE CLASS LOADER
			if (fClassLoaderVerifier.verify(loader))
			{
				// MAKE SECOND CHECK ABOUT THE CLASS NAME
				// WE'LL ASSUME THAT ALL CLASSES IN THE EXCLUDED
				// PACKAGES CANNOT BE INSTRUMENTED EITHER
				bool classLoaderIsAvailable = true;
				return getCompilerSettings().getFilter().shouldInstrument(className) || !filterRedefine(className, classLoaderIsAvailable, loader, false);
			}
			
			return false;
		}
		
		
		public virtual System.Type[] getInstrumentedClasses()
		{
			return new System.Type [0];
		}

		public virtual void  deactivate()
		{
			// The delegate is deactivated before redefineAll runs, so the final pass of reloading
			// and redefinition happens with the delegate already deactivated.
			fClassRedefinitionDelegate.IClassRedefinitionDelegate_deactivate();
			redefineAll();
		}
		
		public virtual void  addDynamicInstrumentationFilter(IDynamicInstrumentationFilter newFilter)
		{
			fFilter = newFilter;
		}
		
		public virtual IClassRedefinitionDelegate getClassRedefinitionDelegate()
		{
			return fClassRedefinitionDelegate;
		}
		
		public virtual bool isLikelyToChangeIfRedefined(System.Type cls)
		{
			try
			{
				// An invalid class name answers true here, while both hasTracers overloads answer
				// false for it.
				return getCompilerSettings().isLikelyToChange(getCompilerLog(), cls);
			}
			catch (InvalidClassNameException ine)
			{
				return true;
			}
		}
		
		public virtual bool hasTracers(System.Type cls)
		{
			try
			{
				return getCompilerSettings().hasTracers(getCompilerLog(), cls);
			}
			catch (InvalidClassNameException ine)
			{
				return false;
			}
		}
		
		public virtual bool hasTracers(IModeledClass cls, IModeledMethod m)
		{
			try
			{
				// The settings are asked first; the deep instrumentation service, when present,
				// can only turn a false answer into true.
				bool result = getCompilerSettings().hasTracers(getCompilerLog(), cls, m);
				if ((fIntelligentInstrumentationService != null) && !result)
				{
					result = fIntelligentInstrumentationService.isMethodTraced(cls, m);
				}
				return result;
			}
			catch (InvalidClassNameException ine)
			{
				return false;
			}
		}
		
		public virtual IRedefinedClassRepository getClasses()
		{
			return fClassRedefinitionDelegate.getRedefinableClassRepository();
		}
		
		public virtual IAgent getAgent()
		{
			return fAgent;
		}
		
		public virtual bool initializeDynamicInstrumentation()
		{
			// Redefines only classes the delegate reports as traced, with no directive reload
			// beforehand.
			IRedefinedClassRepository classList = fClassRedefinitionDelegate.getRedefinableTracedClassRepository();
			return fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAll(classList);
		}

		public virtual void getDynamicInstrumentationPBD(IDynamicInstrumentationListener listener, System.String label, bool permanentOnly)
		{
			// Without a loader or dynamic directives service the listener still gets a result,
			// marked service not available.
			if (fLoader != null && fDynamicDirectivesService != null)
			{
				fDynamicDirectivesService.getDynamicInstrumentationPBD(listener, label, permanentOnly, getDynamicInstrumentationService(), fPersonality.getClassSchemaPolicy(), fFeedback);
			}
			else
			{
				DynamicDirectivesResult result = new DynamicDirectivesResult(DynamicInstrumentationResult.kServiceNotAvailable);
				result.setException(new System.Exception("Cannot load directives; unable to check dynamic instrumentation"));
				listener.deliverResult(result);
			}
		}
		
		public virtual bool checkDynamicInstrumentationDirective(int directiveId, DynamicInstrumentationResult target)
		{
			// Dry run: assembles a directive list like loadDirectives does, with the directive of
			// the given id added first, and validates the builder without touching
			// fCompilerSettings or fSettingsBuilder. The first error goes into target; true means
			// no error arose.
			ListGlue directivesExceptionList = new ArrayListGlue();
			if (fLoader != null && fDynamicDirectivesService != null)
			{
				// try to load directives;
				// load into a PBD, then merge into the dynamic set
				try
				{
					DirectivesFileList directives = new DirectivesFileList(getFeedback(), fLog, getLocalizer(), fPersonality);
					DynamicInstrumentationResult result = fDynamicDirectivesService.addDynamicInstrumentationDirective(directiveId, getDynamicInstrumentationService(), fPersonality.getClassSchemaPolicy(), new AnonymousClassIDynamicDirectivesServiceCallback1(directives, this), fFeedback);
					if (!result.isError())
					{
						// got the pcd; now try to load the proper way for loading a compiler settings
						DirectivesFile requiredDirectiveFile = getRequiredDirectivesFile();
						
						fLoader.loadDirectives(directives);
						directives.add(requiredDirectiveFile);
						
						System.String[] extDirs = ExtensionAdministrator.getExtensionDirectories(fAgent);
						foreach (System.String extDir  in extDirs)
						{
							// each extension directory may hold a directives folder
							FileGlue aDir = new FileGlue(extDir, "directives");
							if (aDir.isDirectory())
								directives.add(aDir.getAbsolutePath());
						}
						
						// the settings built here are only validated, never applied
						CompilerSettingsBuilder settingsBuilder = new CompilerSettingsBuilder(getFeedback(), fLog, getLocalizer(), fPersonality);
						directives.applyToSettings(settingsBuilder, fLog);
						settingsBuilder.validate();
					}
					else
					{
						directivesExceptionList.add(result.getException());
					}

				}
				catch (DGParserException exc)
				{
					directivesExceptionList.add(exc);
				}
				catch (System.IO.IOException exc)
				{
					directivesExceptionList.add(exc);
				}
				catch (ClassFileTransformerShouldNotRunException exc)
				{
					directivesExceptionList.add(exc);
				}
				catch (InvalidResourceException exc)
				{
					directivesExceptionList.add(exc);
				}
				catch (DirectivesException exc)
				{
					directivesExceptionList.add(exc);
				}
				catch (ValidationException exc)
				{
					// Validation errors are turned into plain exceptions holding the localized
					// message.
					directivesExceptionList.add(new System.Exception(exc.ILocalizableException_getLocalizableMessage().
						ILocalizableMessage_getLocalizedMessage(getLocalizer())));
				}
			}
			else
			{
				directivesExceptionList.add(new System.Exception("Cannot load directives; unable to check dynamic instrumentation"));
			}
			
			if (directivesExceptionList.size() > 0)
			{
				// Each handler stops the attempt, so at most one error is collected and reported.
				target.setException((System.Exception) directivesExceptionList.getValue(0));
			}
			
			return directivesExceptionList.size() == 0;
		}
		
		public virtual IDynamicDirectivesService getDynamicDirectivesService()
		{
			return fDynamicDirectivesService;
		}
		
		/// <summary> Directly referencing tracer provider impl class, so this makes it easier to
		/// apply as a general piece of advice.
		/// 
		/// </summary>
		/// <returns> 
		/// </returns>
		public virtual ITracerProviderService getTracerProviderService()
		{
			// This instance is its own tracer provider.
			return this;
		}
		
		public virtual bool canRedefine(IModeledClass cls, IModeledMethod m)
		{
			// The dynamic-instrumentation skip list is checked by container, package and name
			// string, the name filters by reflection-friendly name, and the final check passes
			// false to shouldSkip.
			if (getCompilerSettings().getFilter().shouldSkipDynamicInstrumentation(cls.getClassName().getContainerAndPackageAndNameString()))
			{
				return false;
			}
			
			return !filterBasedOnClassName(cls.getClassName().getReflectionFriendlyQualifiedNameString())
				&& !getCompilerSettings().getFilter().shouldSkip(cls, m, false);
		}

		private void setCodeIntrospectionService(ICodeIntrospectionService codeIntrospectionService)
		{
			fCodeIntrospectionService = codeIntrospectionService;
		}
		
		public virtual ICodeIntrospectionService getCodeIntrospectionService()
		{
			return fCodeIntrospectionService;
		}
		
		public virtual int getDynamicInstrumentationStatusCode(bool forceRecomputation)
		{
			// Starts from the dynamic service's code. Only when that is undefined while the
			// service reports enabled does it compute one: the active flag plus 128, and, if any
			// current tracer's parameters contain both "&label=" and "&temporary=", the export and
			// remove flags too.
			bool traceEnabled = getFeedback().isTraceEnabled(sModule);

			int status = IDynamicInstrumentConstants_Fields.kValueDIUndefined;
			if (fDynamicInstrumentationService != null)
			{
				status = fDynamicInstrumentationService.getDynamicInstrumentationStatusCode(forceRecomputation);
				if (traceEnabled)
				{
					getFeedback().trace("Dynamic Instrumentation status from delegate is " + status.ToString());
				}

				if (status == IDynamicInstrumentConstants_Fields.kValueDIUndefined
				   && fDynamicInstrumentationService.isEnabled())
				{
					status = IDynamicInstrumentConstants_Fields.kFlagDIActive;
					status += 128;
					IteratorGlue it = getCompilerSettings().getTracersIterator();
					while (it.hasNext())
					{
						MethodTracer tracer = (MethodTracer)it.next();
						System.String paramStr = tracer.getTracerParameters();
						if (paramStr.IndexOf(kMethodTracerParameterLabelValue) >= 0
							&& paramStr.IndexOf(kMethodTracerParameterTemporaryValue) >= 0)
						{
							if (traceEnabled)
							{
								getFeedback().trace("Dynamic Instrumentation status from autoprobe is " 
								                    + (status + IDynamicInstrumentConstants_Fields.kFlagExportActive 
								                       + IDynamicInstrumentConstants_Fields.kFlagRemoveActive));
							}
							return status + IDynamicInstrumentConstants_Fields.kFlagExportActive
								+ IDynamicInstrumentConstants_Fields.kFlagRemoveActive;
						}
					}
				}
			}

			return status;
		}
		
		public virtual MapGlue getStaticGroups()
		{
			// Loads static directives only, into a log that discards entries, so fSettingsBuilder
			// and the current settings stay untouched; loading does rebuild fFileToLastModTimeMap.
			// A load failure returns an empty map.
			MapGlue mapResult = new HashMapGlue();
			try
			{
				mapResult = loadDirectives(fLoader, true, new NullCompilerLog()).getGroupInstrumentableMap();
			}
			catch (ClassFileTransformerShouldNotRunException cftsnre)
			{
				// swallow exception -- the console will just render "NA"
			}
			catch (System.IO.FileNotFoundException fnfe)
			{
				// swallow exception -- the console will just render "NA"
			}
			return mapResult;
		}
		
		public virtual bool hasTracerEncoding(IModeledMethod modeledMethod)
		{
			// Dry-runs the method's settings through a recording mutator with the discarding log
			// and its own cache, so the check writes nothing to the probe builder log.
			RecordingMethodMutator recorder = new RecordingMethodMutator();
			MethodSettingsApplier mutator = new MethodSettingsApplier(getCompilerSettings(), fNullLog, fNullMethodCompilerSettingsCache.getMethodSpanningCache(), modeledMethod, recorder);
			mutator.apply();
			return recorder.getTracerEncoding() != null;
		}
		
		public virtual TracerEncoding getTracerEncoding(IModeledMethod modeledMethod)
		{
			// Same dry run with the real log and cache, after the log is told which method is
			// current; in debug output missing names print as empty strings. Modification or IO
			// failures yield null.
			RecordingMethodMutator recorder = new RecordingMethodMutator();
			try
			{
				getCompilerLog().ICompilerLog_setCurrentMethod(modeledMethod.getModeledClass().getClassName(), modeledMethod.getMethodName());
				MethodSettingsApplier mutator = new MethodSettingsApplier(getCompilerSettings(), getCompilerLog(), fMethodCompilerSettingsCache.getMethodSpanningCache(), modeledMethod, recorder);
				mutator.apply();
				
				if (getFeedback().isDebugEnabled())
				{
					TracerEncoding encoding = recorder.getTracerEncoding();
					System.String nameString = System.String.Empty;
					System.String classNameString = System.String.Empty;
					System.String encodingString = System.String.Empty;
					if (modeledMethod.getMethodName() != null)
					{
						nameString = modeledMethod.getMethodName().getNameString();
					}
					IModeledClass modeledClass = modeledMethod.getModeledClass();
					if (modeledClass != null && modeledClass.getClassName() != null)
					{
						classNameString = modeledClass.getClassName().getNameString();
					}
					if (encoding != null)
					{
						encodingString = encoding.getEncoding();
					}
					System.String retval = System.String.Format("getTracerEncoding, class name: {0}, method name: {1}, traceEncoding: {2}", classNameString, nameString, encodingString);
					getFeedback().debug(sModule, retval);
					return encoding;
				}
				return recorder.getTracerEncoding();
			}
			catch (DGClassModificationException cme)
			{
				//consume, no logging at this level necessary, we just need the method encoding
			}
			catch (System.IO.IOException ioe)
			{
				//consume, no logging at this level necessary, we just need the method encoding
			}
			return null;
		}
		
		private ListGlue initializeBootstrapClasses()
		{
			// Loads each class named in the premain bootstrap list by its reflection-friendly name
			// and keeps those that load; each failure is logged at debug with a message chosen by
			// exception type and the name is dropped.
			new SocketGlue();
			ListGlue retval = new ArrayListGlue();
			ListGlue instrumentationClasses = getCompilerSettings().getFilter().getInstrumentableBootstrapClassesPremain();
			if (instrumentationClasses != null)
			{
				IteratorGlue instrumentableClasses = instrumentationClasses.iterator();
				while (instrumentableClasses.hasNext())
				{
					System.String aClassName = (System.String) instrumentableClasses.next();
					try
					{
						IClassName currentClassName = ClassName.getClassName(aClassName);
						ClassGlue.forName(currentClassName.getReflectionFriendlyQualifiedNameString());
						if (fFeedback.isDebugEnabled())
						{
							fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassLoaded, aClassName));
						}
						retval.add(currentClassName);
					}
					catch (System.TypeLoadException e)
					{
						fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassInstrumentationNameNotValid, aClassName));
					}
					catch (InvalidClassNameException ine)
					{
						fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassInstrumentationNameNotValid, aClassName));
					}
					catch (System.ApplicationException i)
					{
						fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassNotFound, aClassName));
					}
					catch (System.Exception e)
					{
						fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapGenericError, aClassName), e);
					}
				}
			}
			return retval;
		}
		
		public virtual void executeBootstrapTransform()
		{
			if (bt != null)
			{
				// Runs only with a bootstrap transformer kept by setInstrumentation; otherwise a
				// warning is logged.
				bt.executePremainTransform(getAgent(), this);
			}
			else
			{
				getFeedback().warn(sModule, "Unable to execute Bootstrap Transformation. A suitable plugin has not been loaded");
			}
		}
		
		public virtual void  addClassloaderVerifier(IClassLoaderVerifier c)
		{
			// A null verifier is refused and the current one kept.
			if (c != null)
				fClassLoaderVerifier = c;
		}
		
		/// <summary> Verifies that the given class loader "should" be looked at for bytecode.
		/// 
		/// </summary>
		/// <param name="loader">
		/// </param>
		/// <returns> <code>true</code> if the class loader should be verified
		/// 
		/// </returns>
		public virtual bool verify(ClassLoaderGlue loader)
		{
			return true;
		}
		
		public virtual System.String getName()
		{
			return "AutoProbe Transformer";
		}
		
		public virtual IIntelligentInstrumentationService getIntelligentInstrumentationService()
		{
			return fIntelligentInstrumentationService;
		}
		
		public virtual void  setIntelligentInstrumentationService(IIntelligentInstrumentationService svc)
		{
			fIntelligentInstrumentationService = svc;
		}

		public virtual bool addDynamicDirective(System.String directive)
		{
			// Layers one directive onto the builder kept by the last full load, regenerates
			// settings and installs them without a reload message; only a successful install
			// forwards the directive to ReJITUtils. Any exception is logged and yields false.
			try
			{
				DirectivesFile df = new DirectivesFile(fPersonality);
				df.IDirectiveHandler_handleDirective(directive);
				DGCompilerSettings batchSettings = null;
				// A local copy ensures the lock and the use below refer to the same builder even
				// if a reload replaces fSettingsBuilder meanwhile.
				CompilerSettingsBuilder settingsBuilder = fSettingsBuilder;
				lock (settingsBuilder)
				{
					df.applyDirectivesToSettings(settingsBuilder);
					batchSettings = settingsBuilder.generateSettings(fLog);
				}
				if (setCompilerSettings(batchSettings, false))
				{
					ReJITUtils.AddDynamicDirective(directive);
				}
				else
				{
					return false;
				}
			}
			catch (System.Exception e)
			{
				fFeedback.error(e);
				return false;
			}
			return true;
		}

		static AutoProbeTransformer()
		{
			// sModule is created here, before any instance exists, because the nested property
			// classes pass it to their base. The ThreadLocalClassHelper type is then loaded by
			// name, and a load failure is ignored.
			sModule = new Module("ProbeTransformer");
			try
			{
				ClassGlue.forName(typeof(com.melsabex.introscope.agent.transformer.@dynamic.ThreadLocalClassHelper).FullName);
			}
			catch (System.TypeLoadException e)
			{
			}
			kEmptyCallback = new AnonymousClassIClassRedefinitionCallback();
		}
		
		
		internal class AnonymousClassIClassRedefinitionCallback:IClassRedefinitionCallback
		{
			#region IClassRedefinitionCallback Members
			public virtual void  executeOnRedefinition(System.Type redefinedClass, System.IO.MemoryStream stream)
			{
			}
			
			public virtual void  executeOnUnsupportedOperation(UnsupportedDIOperationException exception, System.Type candidate, System.IO.MemoryStream stream)
			{
			}
			#endregion
		}
		
		
		private class AnonymousClassStringSetConfigurationProperty : com.melsabex.util.properties.hot.StringSetConfigurationProperty
		{

			private AutoProbeTransformer enclosingInstance;
			private void InitBlock(AutoProbeTransformer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			override public void set_Renamed(System.Object value_Renamed)
			{
				SetGlue set = (SetGlue) value_Renamed;
				// A null or empty set clears the field to null; otherwise the first value yielded
				// by the set's iterator is kept.
				Enclosing_Instance.fLogConfigurationProperty = (set == null || set.size() == 0) ? null : (System.String) set.iterator().next();
			}

			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			internal AnonymousClassStringSetConfigurationProperty(AutoProbeTransformer enclosingInstance, System.String Param1, System.String Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5)
				: base(Param1, Param2, Param3, Param4, Param5)
			{
				InitBlock(enclosingInstance);
			}
		}
		
		
		private class AnonymousClassWaitAndExecuteBehavior:WaitAndExecuteBehavior
		{
			private com.melsabex.diagnos.cmp.log.DGCompilerLog synchLog;
			private AutoProbeTransformer enclosingInstance;
			private void InitBlock(com.melsabex.diagnos.cmp.log.DGCompilerLog synchLog, AutoProbeTransformer enclosingInstance)
			{
				this.synchLog = synchLog;
				this.enclosingInstance = enclosingInstance;
			}
			/// <summary>
			/// Returns false until the agent has a connected server; then registers the log for
			/// both name and negotiated-name changes and returns true.
			/// </summary>
			protected internal override bool execute()
			{
				// wait until connected
				com.melsabex.introscope.agent.connection.IsengardServerConnectionManager conn = Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection();
				if (conn != null && conn.getConnectedServer() != null && conn.getConnectedServer().isConnected())
				{
					Enclosing_Instance.fAgent.IAgent_addNameChangeListener(synchLog);
					Enclosing_Instance.fAgent.IAgent_addNegotiatedNameChangeListener(synchLog);
					return true;
				}
				return false;
			}

			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal AnonymousClassWaitAndExecuteBehavior(com.melsabex.diagnos.cmp.log.DGCompilerLog synchLog, AutoProbeTransformer enclosingInstance, com.melsabex.util.heartbeat.IntervalHeartbeat Param1, long Param2, System.String Param3):base(Param1, Param2, Param3, (WaitAndExecuteBehavior.Executable) null)
			{
				InitBlock(synchLog, enclosingInstance);
			}
		}
		
		
		private class AnonymousClassIDynamicDirectivesServiceCallback:com.melsabex.introscope.agent.transformer.@dynamic.IDynamicDirectivesServiceCallback
		{
			/// <summary>
			/// Hands the service the caller's directive list itself, so every file the service adds
			/// lands in that list; used by addDynamicDirectives.
			/// </summary>
			public virtual CollectionGlue getCollection()
			{
				return directives;
			}
			public virtual void  addToCollection(System.String directiveLocationOrFile)
			{
				directives.add(directiveLocationOrFile);
			}
			private com.melsabex.diagnos.cmp.directives.DirectivesFileList directives;
			private AutoProbeTransformer enclosingInstance;
			public AnonymousClassIDynamicDirectivesServiceCallback(com.melsabex.diagnos.cmp.directives.DirectivesFileList directives, AutoProbeTransformer enclosingInstance)
			{
				InitBlock(directives, enclosingInstance);
			}
			private void  InitBlock(com.melsabex.diagnos.cmp.directives.DirectivesFileList directives, AutoProbeTransformer enclosingInstance)
			{
				this.directives = directives;
				this.enclosingInstance = enclosingInstance;
			}
			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}
		
		
		private class AnonymousClassIRedefinedClassRepository:IRedefinedClassRepository
		{
			private com.melsabex.diagnos.cmp.directives.TracerGroup tracerGroup;
			private AutoProbeTransformer enclosingInstance;
			internal System.Type[] filteredClasses;
			/// <summary>
			/// Computed once and cached: each class in the VM whose name the group's matcher
			/// accepts, plus every class assignable to it, e.g. a matched interface brings in its
			/// implementing classes. Each matched class is compared with every class, and names the
			/// matcher cannot parse are passed over.
			/// </summary>
			public virtual System.Type[] getAllClassInVM()
			{
				if (filteredClasses == null)
				{
					SetGlue setFilteredClasses = new HashSetGlue();
					System.Type[] allClassInVM = Enclosing_Instance.fClassRedefinitionDelegate.getRedefinableClassRepository().getAllClassInVM();
					for (int i = 0; i < allClassInVM.Length; i++)
					{
						System.Type curClass = allClassInVM[i];
						try
						{
							if (tracerGroup.getClassMatcher().IClassMatcher_matches(ClassName.getClassName(curClass.FullName)))
							{
								setFilteredClasses.add(curClass);
								for (int j = 0; j < allClassInVM.Length; j++)
								{
									if (curClass.IsAssignableFrom(allClassInVM[j]))
									{
										setFilteredClasses.add(allClassInVM[j]);
									}
								}
							}
						}
						catch (InvalidClassNameException cnf)
						{
							//probably OK at this point
						}
					}
					
					filteredClasses = (System.Type[]) setFilteredClasses.toArray(new System.Type[0]);
				}
				
				return filteredClasses;
			}
			public AnonymousClassIRedefinedClassRepository(com.melsabex.diagnos.cmp.directives.TracerGroup tracerGroup, AutoProbeTransformer enclosingInstance)
			{
				InitBlock(tracerGroup, enclosingInstance);
			}
			private void  InitBlock(com.melsabex.diagnos.cmp.directives.TracerGroup tracerGroup, AutoProbeTransformer enclosingInstance)
			{
				this.tracerGroup = tracerGroup;
				this.enclosingInstance = enclosingInstance;
			}
			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}
		
		
		private class AnonymousClassIDynamicDirectivesServiceCallback1 : com.melsabex.introscope.agent.transformer.@dynamic.IDynamicDirectivesServiceCallback
		{
			/// <summary>
			/// Same shape as the callback above; used by checkDynamicInstrumentationDirective to
			/// gather the checked directive into its dry-run list.
			/// </summary>
			public virtual CollectionGlue getCollection()
			{
				return directives;
			}
			public virtual void  addToCollection(System.String directiveLocationOrFile)
			{
				directives.add(directiveLocationOrFile);
			}
			private com.melsabex.diagnos.cmp.directives.DirectivesFileList directives;
			private AutoProbeTransformer enclosingInstance;
			public AnonymousClassIDynamicDirectivesServiceCallback1(com.melsabex.diagnos.cmp.directives.DirectivesFileList directives, AutoProbeTransformer enclosingInstance)
			{
				InitBlock(directives, enclosingInstance);
			}
			private void  InitBlock(com.melsabex.diagnos.cmp.directives.DirectivesFileList directives, AutoProbeTransformer enclosingInstance)
			{
				this.directives = directives;
				this.enclosingInstance = enclosingInstance;
			}
			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}
		
		
		/// <summary> 
		/// </summary>
		public sealed class LogConfigurationProperty:com.melsabex.util.properties.hot.StringSetConfigurationProperty
		{
			/// <summary>
			/// Only records the enclosing transformer; unlike the private logging property above,
			/// it does not override set_Renamed.
			/// </summary>
			private void  InitBlock(AutoProbeTransformer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AutoProbeTransformer enclosingInstance;
			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public LogConfigurationProperty(AutoProbeTransformer enclosingInstance, System.String name, System.String descriptionKey, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.feedback.Module module, com.melsabex.util.text.IStringLocalizer localizer) : base(name, descriptionKey, feedback, module, localizer)
			{
				InitBlock(enclosingInstance);
			}
		}
		
		private sealed class LogSkippedClassesEnabledConfigurationProperty:BooleanConfigurationProperty
		{
			internal volatile bool value_Renamed;
			public bool isEnabled()
			{
				return value_Renamed;
			}
			/// <summary>
			/// Updates the volatile value, so isEnabled returns the latest setting; the default
			/// passed to the base is false.
			/// </summary>
			public override void  set_Renamed(System.Object newValue)
			{
				value_Renamed = ((BooleanGlue) newValue).booleanValue();
			}
			private void  InitBlock(AutoProbeTransformer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AutoProbeTransformer enclosingInstance;
			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal LogSkippedClassesEnabledConfigurationProperty(AutoProbeTransformer enclosingInstance, IAgent agent):base("introscope.autoprobe.logskippedclasses.enabled", BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), sModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
		}
		
		private sealed class IntelligentInstrumentationEnabledConfigurationProperty:BooleanConfigurationProperty
		{
			internal volatile bool value_Renamed;
			public bool isEnabled()
			{
				return value_Renamed;
			}
			/// <summary>
			/// Same mechanism for the deep instrumentation flag, whose default is true.
			/// </summary>
			public override void  set_Renamed(System.Object newValue)
			{
				value_Renamed = ((BooleanGlue) newValue).booleanValue();
			}
			private void  InitBlock(AutoProbeTransformer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AutoProbeTransformer enclosingInstance;
			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal IntelligentInstrumentationEnabledConfigurationProperty(AutoProbeTransformer enclosingInstance, IAgent agent) : base("introscope.agent.deep.instrumentation.enabled", BooleanGlue.kTrue, agent.IAgent_getModuleFeedback(), sModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
		}
		
		
		
		/// <summary> Used to reload the directives due to check failure.
		/// 
		/// </summary>
		private sealed class DirectivesCheckHeartbeatBehavior:com.melsabex.util.heartbeat.ITimestampedRunnable
		{
			private AutoProbeTransformer enclosingInstance;
			private com.melsabex.util.properties.IndexedProperties fProperties;
			/// <summary>
			/// Each tick first checks the profile's directive list: a changed list reloads at once,
			/// an unchanged profile falls through to the timestamp scan, and a profile naming no
			/// list (kBadFile) reloads nothing.
			/// </summary>
			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				int status = 0;
				
				status = testAndSetDirectivesList();
				if (status == kOK)
				{
					if (testAndSetDirectivesTimestamps())
					{
						reloadDirectives();
					}
				}
				else if (status == kBadList)
				{
					reloadDirectives();
				}
			}
			
			/// <summary>
			/// Order: persisted probes flushed, directives reloaded through the enclosing loader,
			/// then rejit requested and the tracer shims and the agent's tracer lookup cleared so
			/// they are rebuilt from the new settings. A failed load was already reported, so it is
			/// swallowed and the remaining steps are skipped.
			/// </summary>
			private void  reloadDirectives()
			{
				try
				{
					ProbePersistenceService.FlushDirectives();
					Enclosing_Instance.loadDirectives(Enclosing_Instance.fLoader);
					ReJITUtils.ReloadDirectives(true);
					// this only has effect for .NET
					com.melsabex.introscope.autoprobe.dotnet.PreAgentShim.clearTracerShims();
					// the dotnet coreclr probe builders use the tracer,
					// byte-code, and group lookup tables in the agent,
					// so it must be cleared too
					Enclosing_Instance.getAgent().IAgent_clearTracerLookup();
					
				}
				catch (System.IO.FileNotFoundException fnfe)
				{
					// will not happen since this is called from within the transform method
				}
				catch (ClassFileTransformerShouldNotRunException cftsnre)
				{
					// exception would have already been logged to default feedback, log, and management module log
				}
			}
			
			/// <summary>
			/// Stops at the first entry that is newer, reports zero time or has vanished. E.g.
			/// stored 1000 and now 1500 triggers a reload and stores 1500. A vanished entry stays
			/// in the map until the reload rebuilds it.
			/// </summary>
			private bool testAndSetDirectivesTimestamps()
			{
				bool fileChange = false;
				try
				{					
					IteratorGlue it = Enclosing_Instance.fFileToLastModTimeMap.keySet().iterator();
					while (it.hasNext() && !fileChange)
					{
						FileGlue aFile = (FileGlue) it.next();
						if (aFile.exists())
						{
							long currLastModTime = aFile.lastModified();
							long lastModTimeToCheck = ((LongGlue) Enclosing_Instance.fFileToLastModTimeMap.getValue(aFile)).longValue();
							if (currLastModTime == 0 || lastModTimeToCheck < currLastModTime)
							{
								if (aFile.isFile())
								{
									if (Enclosing_Instance.fFeedback.isDebugEnabled())
									{
										Enclosing_Instance.fFeedback.debug(sModule, "Reloading directives because file " + aFile + " has been modified.");
									}
								}
								else
								{
									if (Enclosing_Instance.fFeedback.isDebugEnabled())
									{
										Enclosing_Instance.fFeedback.debug(sModule, "Reloading directives because folder " + aFile + " has been modified.");
									}
								}
								fileChange = true;
								
								// need to put in list in case it has changed
								Enclosing_Instance.fFileToLastModTimeMap.put(aFile, new LongGlue(currLastModTime));
							}
						}
						else
						{
							if (aFile.isFile())
							{
								if (Enclosing_Instance.fFeedback.isDebugEnabled())
								{
									Enclosing_Instance.fFeedback.debug(sModule, "Reloading directives because file " + aFile + " has been removed.");
								}
							}
							else
							{
								if (Enclosing_Instance.fFeedback.isDebugEnabled())
								{
									Enclosing_Instance.fFeedback.debug(sModule, "Reloading directives because folder " + aFile + " has been removed.");
								}
							}
							fileChange = true;
						}
					}
				}
				catch (System.Threading.ThreadAbortException tae)
				{
					// must be passed up in case the shutdown hook for the agent is trying to abort all threads!
					throw tae;
				}
				catch (System.Exception any)
				{
					// Other failures are reported and consumed, so the next period tries again;
					// thread abort is rethrown first.
					Enclosing_Instance.getFeedback().error("An exception occurred checking directives files");
					Enclosing_Instance.getFeedback().debug(any);
					// logged to the feedback channel, so just consume and attempt continued execution on the next period
				}
				
				return fileChange;
			}
			
			/// <summary>
			/// Acts only when the profile file is newer than the recorded time: the time is reset
			/// first, the profile is reread and its directive list parsed. A new list differing
			/// from the stored set replaces both set and array and asks for a reload.
			/// </summary>
			private int testAndSetDirectivesList()
			{
				int retval = kOK;
				
				if (Enclosing_Instance.fAgentPropFile != null && Enclosing_Instance.fAgentPropFileLastModTime < Enclosing_Instance.fAgentPropFile.lastModified())
				{
					if (Enclosing_Instance.getFeedback().isDebugEnabled())
						Enclosing_Instance.getFeedback().debug("AutoProbeTransformer: noticed change to agent property file");
					
					//reset the time settings in any case
					Enclosing_Instance.fAgentPropFileLastModTime = Enclosing_Instance.fAgentPropFile.lastModified();
					
					fProperties = Enclosing_Instance.loadProfilePropertiesFromPropertyFile();
					
					System.String[] newDirectivesFiles = Enclosing_Instance.getDirectivesFiles(fProperties);
					if (newDirectivesFiles != null)
					{
						SetGlue setNewDirectivesFiles = new HashSetGlue(com.melsabex.dotnetglue.java.util.ArraysGlue.asList(newDirectivesFiles));
						if (!System.Object.Equals(setNewDirectivesFiles, fDirectivesFiles))
						{
							// if there was a change to the arguments to the tracers, better modify the pbd
							retval = kBadList;
							fDirectivesFiles = setNewDirectivesFiles;
							fDirectivesFilesArray = newDirectivesFiles;
						}
					}
					else
					{
						// do not reset any settings
						retval = kBadFile;
					}
					
				}
				return retval;
			}

			private SetGlue fDirectivesFiles;
			private System.String[] fDirectivesFilesArray;
			private const int kOK = 0;
			private const int kChanged = 1;
			private const int kInvalid = 2;
			/// <summary>
			/// A null list becomes an empty set, so the first comparison with a valid profile list
			/// counts as a change.
			/// </summary>
			internal DirectivesCheckHeartbeatBehavior(AutoProbeTransformer enclosingInstance, System.String[] directivesFiles, com.melsabex.util.properties.IndexedProperties properties)
			{
				InitBlock(enclosingInstance);
				fDirectivesFilesArray = directivesFiles;
				if (fDirectivesFilesArray != null)
				{
					com.melsabex.dotnetglue.java.util.SetGlue setDirectivesFiles = new com.melsabex.dotnetglue.java.util.HashSetGlue(com.melsabex.dotnetglue.java.util.ArraysGlue.asList(fDirectivesFilesArray));
					fDirectivesFiles = setDirectivesFiles;
				}
				else
				{
					fDirectivesFiles = new com.melsabex.dotnetglue.java.util.HashSetGlue();
				}
				fProperties = properties;
			}

			private void InitBlock(AutoProbeTransformer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			public AutoProbeTransformer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}
	}
}
