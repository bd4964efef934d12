/*
 * Turns class and method bytecode into instrumented bytecode, driven by compiler settings built
 * from directives files and installed only through setCompilerSettings under a lock on this
 * instance. The constructor must finish in order: confirm the feature is enabled, resolve
 * directives file paths, open the compiler log, create the dynamic services, choose a directive
 * loader, load directives, then register a heartbeat behavior that watches the directives files
 * and the agent profile for changes and reloads. Each transform call reads the current settings,
 * filters bootstrap, unnamed and excluded classes, and compiles with a fresh compiler. The
 * redefine and group methods reload directives first and then hand the work to a class
 * redefinition delegate, which may be set only once.
 */
using System;
using System.IO;
using System.Threading;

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
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.connection;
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

using ClassName = com.melsabex.util.classfile.dotnet.ClassName;
using ExtensionAdministrator = com.melsabex.introscope.agent.@extension.ExtensionAdministrator;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.autoprobe
{

/**
 * Groups together the bytecode transformer methods that specifically apply to
 * the AutoProbe Agent.
 */

public class AutoProbeTransformer : IAutoProbeConfig, IInstrumentationAcceptor, IMethodTransformer,
      IDynamicInstrumentationTransformer, ITransformer, ICompilerLogger, IDynamicInstrumentationFilter,
      ClassCompilerTransformerWrapper, ClassFileTransformer, IGroupInstrumentationService, ITracerProviderService,
      IClassLoaderVerifier {

   /// <summary>
   /// Delay handed to the behavior that waits for a server connection before createLog's
   /// synchronous log is added as a name-change listener.
   /// </summary>
   private const int kSendEnvironmentCycleTime = 30000;
   /// <summary>
   /// Separator for parseFileList, so a property value of "a.pbd, b.pbd" yields the tokens "a.pbd"
   /// and "b.pbd" once each is trimmed.
   /// </summary>
   private const String kListSeparator = ",";
   private const String kDirectivesCheckBehaviorName = "Introscope Directives Check Behavior";

   /// <summary>
   /// Substring looked for in tracer parameters by getDynamicInstrumentationStatusCode, which adds
   /// the export and remove flags only when a tracer's parameters contain both this and the label
   /// marker.
   /// </summary>
   private const String kMethodTracerParameterTemporaryValue = "&temporary=";

   /// <summary>
   /// The label marker for the same check; on its own it does not change the status code.
   /// </summary>
   private const String kMethodTracerParameterLabelValue = "&label=";

   // frequency at which to check for changes to files
   private const long kMultipleOfHeartbeatPeriod = 8;

   /// <summary>
   /// Localization keys for the debug messages written while bootstrap class names are resolved,
   /// with one key for each kind of failure.
   /// </summary>
   private const String kBootstrapGenericError = "Bootstrap_Class_Generic_Error";
   private const String kBootstrapClassLoaded = "Bootstrap_Classes_Loaded";
   private const String kBootstrapClassInstrumentationNameNotValid =
         "Bootstrap_Class_Instrumentation_Name_Not_Valid";
   private const String kBootstrapClassNotFound = "Bootstrap_Class_Not_Found";

   private const int kAllOK = 0;
   private const int kBadList = 1;
   private const int kBadFile = 2;

   /// <summary>
   /// Configuration property watched by LogConfigurationChangeProperty; if its first value is the
   /// string "null" when createLog runs, the log that was opened is replaced by a NullCompilerLog.
   /// </summary>
   private const String kLogConfigurationPropertyName = "introscope.autoprobe.logging";
   /// <summary>
   /// Boolean property that defaults to false and controls whether transform records skipped
   /// bootstrap and filtered classes in the compiler log.
   /// </summary>
   private const String kLogSkippedClassesEnablingProperty = "introscope.autoprobe.logskippedclasses.enabled";
   /// <summary>
   /// Defaults to true; its value is read before the first directives load because loadDirectives
   /// passes it to every CompilerSettingsBuilder.
   /// </summary>
   public const String kIntelligentInstrumentationEnablingProperty =
         "introscope.agent.deep.instrumentation.enabled"; // false to disable

   /** Module for feedback */
   private static readonly Module sModule = new Module("ProbeTransformer");

   /// <summary>
   /// No-op callback used by the overloads of redefineAll and redefineAsynchronously that take no
   /// callback.
   /// </summary>
   private static readonly IClassRedefinitionCallback kEmptyCallback = new EmptyClassRedefinitionCallback();

   /// <summary>
   /// Resolves ThreadLocalClassHelper by name when the transformer type is first initialized,
   /// before any transform call uses it; a TypeLoadException is swallowed so type initialization
   /// still completes.
   /// </summary>
   static AutoProbeTransformer() {
      try {
         ClassGlue.forName(typeof(ThreadLocalClassHelper).FullName);
      }
      catch (TypeLoadException) {
      }
   }

   /// <summary>
   /// Built in the constructor from the resolved directives file list and registered on fHeartbeat
   /// only after the first settings exist.
   /// </summary>
   private DirectivesCheckHeartbeatBehavior fDirCheckBehavior;
   /// <summary>
   /// Configuration heartbeat from the agent; when it is null, no directives check is registered
   /// and directives are never reloaded automatically.
   /// </summary>
   private IntervalHeartbeat fHeartbeat;
   private IModuleFeedbackChannel fFeedback;
   private IStringLocalizer fLocalizer;
   private IAgent fAgent;
   private ICompilerPersonality fPersonality;
   /// <summary>
   /// Method settings cache bound to the real log, used by method transforms and getTracerEncoding;
   /// setCompilerSettings invalidates its spanning cache on every install.
   /// </summary>
   private MethodCompilerSettingsCache fMethodCompilerSettingsCache;
   /// <summary>
   /// Twin cache bound to fNullLog so hasTracerEncoding can evaluate settings without writing log
   /// entries; it is invalidated together with the other cache.
   /// </summary>
   private MethodCompilerSettingsCache fNullMethodCompilerSettingsCache;
   private IVersion fVersion;
   private IResource fResource;
   /// <summary>
   /// Agent indexed properties; they are fetched again after the constructor's first successful
   /// directives load.
   /// </summary>
   private IndexedProperties fProperties;

   /// <summary>
   /// True unless introscope.autoprobe.processUnnamedClasses is set to true; when false, classes
   /// with a null name are transformed under fUnnamedClassPlaceholder.
   /// </summary>
   private bool fSkipUnnamedClasses;
   /// <summary>
   /// Localized name substituted for a null class name when unnamed classes are processed.
   /// </summary>
   private String fUnnamedClassPlaceholder;
   /// <summary>
   /// Main compiler log, usually a CompilerLogCollection so addCompilerLog can attach more
   /// delegates; createLog falls back to a NullCompilerLog when no log file can be opened.
   /// </summary>
   private ICompilerLog fLog;
   private ICompilerLog fNullLog;
   /// <summary>
   /// Loader chosen by chooseLoader; every later load, reload, redefine and dynamic check goes
   /// through it.
   /// </summary>
   private IDirectiveLoader fLoader;

   /// <summary>
   /// Bootstrap transformer picked up by setInstrumentation; executeBootstrapTransform only warns
   /// while it is null.
   /// </summary>
   private IBootstrapTransformer bt;

   // Instance of settings only used by autoprobe's instrumentation methods.
   private volatile DGCompilerSettings fCompilerSettings = null; // Almost read only
   /// <summary>
   /// Builder left by the last full load, which includes the dynamic directives;
   /// addDynamicDirective applies new directives to it while holding a lock on the builder.
   /// </summary>
   private CompilerSettingsBuilder fSettingsBuilder = null;

   /// <summary>
   /// Maps each watched FileGlue to a LongGlue last-modified time; loadDirectives rebuilds it on
   /// every load and the heartbeat compares current times against it.
   /// </summary>
   private HashMapGlue fFileToLastModTimeMap;
   /**
    * Represents the agent profile .properties file
    */
   private FileGlue fAgentPropFile;

   /** time that the agent profile .properties file was last modified */
   private long fAgentPropFileLastModTime;

   /// <summary>
   /// Set at most once by setClassRedefinitionDelegate; every redefine method does nothing but log
   /// while it is null.
   /// </summary>
   private IClassRedefinitionDelegate fClassRedefinitionDelegate;
   private IDynamicDirectivesService fDynamicDirectivesService;
   private IDynamicInstrumentationService fDynamicInstrumentationService;
   private ICodeIntrospectionService fCodeIntrospectionService;
   private IDynamicInstrumentationFilter fFilter;
   /// <summary>
   /// Starts as this instance, whose verify accepts every loader, once the constructor ends;
   /// addClassloaderVerifier replaces it with any non-null verifier.
   /// </summary>
   private volatile IClassLoaderVerifier fClassLoaderVerifier;
   private IIntelligentInstrumentationService fIntelligentInstrumentationService;

   private IRegisteredBehavior fDirCheckRegisteredBehavior;

   /// <summary>
   /// Constructor signature a directive loader extension must expose; the order matches the
   /// initargs array built in getLoaderExtensions.
   /// </summary>
   private static readonly Type[] kParameterTypeList = {typeof(IAgent), typeof(IStringLocalizer), typeof(IResourceReader),
         typeof(String), typeof(String[]), typeof(ICompilerPersonality)};

   /// <summary>
   /// First value of the log configuration property, or null when the set is empty; written only by
   /// LogConfigurationChangeProperty.
   /// </summary>
   private String fLogConfigurationProperty;

   private bool fLogSkippedClasses;

   private LogSkippedClassesEnabledConfigurationProperty fLogSkippedClassesProperty;

   private bool fIntelligentInstrumentationEnabled;

   private IntelligentInstrumentationEnabledConfigurationProperty fIntelligentInstrumentationEnabledProperty;

   /// <summary>
   /// The agent's own class loader; filterBootstrap skips classes from it exactly as it skips
   /// classes with a null loader.
   /// </summary>
   private ClassLoaderGlue fAgentClassLoader;

   /**
    * Default constructor.
    * @param agent
    *
    */
   public AutoProbeTransformer(IAgent agent) {

      // The agent supplies feedback, localizer, heartbeat, resource and properties; the helper
      // methods used below read these fields, so they must be assigned first.
      fAgent = agent;
      fFeedback = agent.IAgent_getModuleFeedback();
      fLocalizer = agent.IAgent_getStringLocalizer();
      fPersonality = NativePersonality.getNativePersonality();
      fHeartbeat = agent.IAgent_getConfigHeartbeat();

      fVersion = new IntroscopeVersion(fLocalizer);
      fResource = agent.IAgent_getConfigurationResource();
      fProperties = agent.IAgent_getIndexedProperties();

      feedbackStartupMessage();
      // Throws ClassFileTransformerShouldNotRunException unless introscope.autoprobe.enable is
      // true, so nothing else is set up for a disabled agent.
      confirmEnabled();
      // Null when the directives file property is missing or empty; otherwise the entries are
      // absolute when the configuration resource is a file.
      String[] directivesFiles = getDirectivesFiles(fProperties);
      String[] dynamicDirectivesFiles = getDynamicDirectivesFiles(fProperties);
      // Built before the null check; with a null list the behavior starts from an empty set, but
      // the throw below stops construction anyway.
      fDirCheckBehavior = new DirectivesCheckHeartbeatBehavior(this, directivesFiles, fProperties);
      if (directivesFiles == null) {
         throw new ClassFileTransformerShouldNotRunException("Null or empty directives file list property in agent profile");
      }

      fSkipUnnamedClasses = shouldSkipUnnamedClasses();
      fUnnamedClassPlaceholder = loadUnnamedClassPlaceholder();
      ConfigurationManager configManager = agent.IAgent_getConfigurationManager();
      // Registered before createLog runs, because createLog reads the fLogConfigurationProperty
      // value that this listener sets.
      configManager.add(new LogConfigurationChangeProperty(this, kLogConfigurationPropertyName, null, fFeedback, sModule,
            agent.IAgent_getStringLocalizer()));

      String siteHome = GetAzureSiteHome();
      String instanceId = System.Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");
      // On Azure with both HOME and WEBSITE_INSTANCE_ID set, the log is based on a per-instance
      // folder; getLogFileName strips directories on the same condition, so the file lands inside
      // it.
      if (!String.IsNullOrEmpty(siteHome) && !String.IsNullOrEmpty(instanceId))
      {
         // Uses the first six characters of the instance id as the folder name, so the id must be
         // at least six characters long or Substring throws ArgumentOutOfRangeException.
         string instanceDir = instanceId.Substring(0, 6);
         // For example HOME "D:\home" with instance id "abcdef99" gives
         // D:\home\LogFiles\SiteExtensions\APM\wily\abcdef\Dummy.log; the file name only anchors
         // relative resolution of the log name.
         siteHome = new System.Text.StringBuilder(siteHome).Append(Path.DirectorySeparatorChar).Append("LogFiles")
             .Append(Path.DirectorySeparatorChar).Append("SiteExtensions").Append(Path.DirectorySeparatorChar)
             .Append("APM").Append(Path.DirectorySeparatorChar).Append("wily").Append(Path.DirectorySeparatorChar)
             .Append(instanceDir).Append(Path.DirectorySeparatorChar).Append("Dummy.log").ToString();
         fLog = createLog(agent, new FileBasedResource(siteHome));
      }
      else
         fLog = createLog(agent);

      fNullLog = new NullCompilerLog();

      // Two caches over the same properties, one writing to the real log and one to the null log;
      // setCompilerSettings invalidates both spanning caches.
      fMethodCompilerSettingsCache = new MethodCompilerSettingsCache(fProperties, fLog);
      fNullMethodCompilerSettingsCache = new MethodCompilerSettingsCache(fProperties, fNullLog);

      // Only a file-based resource gets an fAgentPropFile, and its time is recorded now; a null
      // fAgentPropFile makes the heartbeat skip the agent profile check.
      if (fResource == null) {
         fAgentPropFile = null;
      }
      else if (fResource.IResource_isFileResource()) {
         fAgentPropFile = new FileGlue(fResource.IResource_getLocation());
         fAgentPropFileLastModTime = fAgentPropFile.lastModified();
      }
      else {
         fAgentPropFile = null;
      }

      if (fAgentPropFile == null) {
         if (getFeedback().isDebugEnabled()) {
            getFeedback().debug("Agent properties not set by a config file.");
         }
      }
      else {
         if (getFeedback().isDebugEnabled()) {
            getFeedback().debug("Agent properties set by config file " + fAgentPropFile.getAbsolutePath());
         }
      }

      setupInstrumentationProperties();
      // The services receive this instance; setDynamicDirectivesService exports the dynamic
      // directives first when the service also implements IExportDirectiveCallback.
      setDynamicInstrumentationService(new ADynamicInstrumentationService(fAgent, this, getFeedback()));
      setDynamicDirectivesService(new ADynamicDirectivesService(getAgent(), dynamicDirectivesFiles));
      setCodeIntrospectionService(new ACodeIntrospectionService(this, this, fAgent, getFeedback()));
      // The transformer is its own dynamic instrumentation filter until another filter is added.
      addDynamicInstrumentationFilter(this);

      IDirectiveLoader[] loader = null;
      loader = getLoaderExtensions(agent, directivesFiles);
      // The property is registered and read before loadDirectives, because loadDirectives passes
      // fIntelligentInstrumentationEnabled to the settings builder.
      fIntelligentInstrumentationEnabledProperty = new IntelligentInstrumentationEnabledConfigurationProperty(agent);
      agent.IAgent_getConfigurationManager().add(fIntelligentInstrumentationEnabledProperty, true);
      fIntelligentInstrumentationEnabled = fIntelligentInstrumentationEnabledProperty.isEnabled();

      if (loader != null) {

         // The loader array may contain null slots left by extensions that failed to build;
         // chooseLoader skips them and returns null only when no usable loader remains.
         fLoader = chooseLoader(loader);
         if (fLoader == null) {
            throw new ClassFileTransformerShouldNotRunException("No valid directives loader extension found");
         }

         try {
            // A successful load installs the first compiler settings; a rejected load throws
            // instead of returning false.
            if (loadDirectives(fLoader)) {
               fProperties = fAgent.IAgent_getIndexedProperties();
            }
         }
         catch (FileNotFoundException) {
            // A missing directives file at startup becomes
            // ClassFileTransformerShouldNotRunException, the same signal as every other startup
            // failure.
            throw new ClassFileTransformerShouldNotRunException();
         }
      }
      else {
         throw new ClassFileTransformerShouldNotRunException("No valid directives loader extension found");
      }

      // Registered only after a load has built fFileToLastModTimeMap, which the heartbeat's
      // timestamp check walks.
      registerDirectivesCheckBehavior();
      fClassLoaderVerifier = this;

		// This configuration can be changed to detect if skipped class information should be logged
		fLogSkippedClassesProperty = new LogSkippedClassesEnabledConfigurationProperty(agent);
		// Registered last, so fLogSkippedClasses is false until this line runs.
		configManager.add(fLogSkippedClassesProperty, true);
		fLogSkippedClasses = fLogSkippedClassesProperty.isEnabled();
   }

   /// <summary>
   /// Returns the HOME environment variable only when WilyUtilities.IsAzure is true, and null
   /// otherwise; the callers also require WEBSITE_INSTANCE_ID before they use it.
   /// </summary>
   private static string GetAzureSiteHome()
   {
      string siteHome = null;
      if (WilyUtilities.IsAzure)
      {
         siteHome = System.Environment.GetEnvironmentVariable("HOME");
      }

      return siteHome;
   }

   /**
    * Called in constructor
    */
   private void setupInstrumentationProperties() {

   }

   /**
    * @param loaders
    * @return directive loader with the lowest precedence in given array
    */
   private IDirectiveLoader chooseLoader(IDirectiveLoader[] loaders) {
      // Keeps the first loader with the strictly lowest precedence and skips null slots;
      // precedences [5, null, 2, 2] select index 2, and an empty or all-null array returns null.
      Assertion.wilyAssert(loaders != null);
      IDirectiveLoader loader = null;
      int loaderPrecedence = Int32.MaxValue;
      for (int i = 0; i < loaders.Length; i++) {
         if (loaders[i] == null) {
            continue;
         }
         int precedence = loaders[i].getPrecedence();
         if (precedence < loaderPrecedence) {
            loader = loaders[i];
            loaderPrecedence = precedence;
         }
      }
      return loader;
   }

   /**
    * @param agent
    * @param directivesFiles
    *
    * @return an array of DirectiveLoaders.
    */
   private IDirectiveLoader[] getLoaderExtensions(IAgent agent, String[] directivesFiles) {

      // Builds candidate loaders in three ways: for a test agent the class named by a property,
      // for plugins of type "directiveloader" one loader per plugin, and otherwise a single
      // FallbackDirectiveLoader.
      ExtensionAdministrator ext = agent.IAgent_getExtensionAdministrator();
      IPlugin[] extensions = ext.getAgentPluginsByType("directiveloader");
      IDirectiveLoader[] loaders = null;

      // Every branch passes fResource.IResource_getResourceReader to its loader, so a
      // configuration resource must be present.
      if (agent.isTestAgent()) {
         // for agent tests, allow any extension loader to be used.
         String className = agent.IAgent_getIndexedProperties().getProperty("introscope.autoprobe.test.directivesLoaderClass");

         if (className == null) {
            agent.IAgent_getModuleFeedback().info("No directive loader extensions found, using the default directive loader");
            loaders = new IDirectiveLoader[1];
            // With no loader class configured, a test agent gets a NullDirectiveLoader rather than
            // the FallbackDirectiveLoader used by the non-test default.
            loaders[0] = new NullDirectiveLoader(agent, agent.IAgent_getStringLocalizer(), fResource.IResource_getResourceReader(), (String)null, directivesFiles, fPersonality);
         }
         else {
            Type cls;
            try {

               cls = ClassGlue.forName(className);

               // The named class needs a public constructor that exactly matches this signature;
               // any failure to find, build or cast it falls through to the catch below.
               System.Reflection.ConstructorInfo constructor = ClassGlue.getConstructor(cls, new Type[] {typeof(IAgent), typeof(IStringLocalizer), typeof(IResourceReader), typeof(String), typeof(String[]), typeof(ICompilerPersonality)});
               Object instance = constructor.Invoke(new Object[] {agent, agent.IAgent_getStringLocalizer(),
                     fResource.IResource_getResourceReader(), null, directivesFiles, fPersonality});
               loaders = new IDirectiveLoader[1];
               loaders[0] = (IDirectiveLoader)instance;
            }
            catch (Exception) {
               // Any failure to build the configured class still gives the agent a usable loader,
               // a NullDirectiveLoader.
               agent.IAgent_getModuleFeedback().info("Exception when creating specific classloader, using the default directive loader");
               loaders = new IDirectiveLoader[1];
               loaders[0] = new NullDirectiveLoader(agent, agent.IAgent_getStringLocalizer(), fResource.IResource_getResourceReader(), (String)null, directivesFiles, fPersonality);
            }
         }
      }
      else if (extensions != null && extensions.Length > 0) {
         // If an extension throws while being created, its slot stays null.
         // chooseLoader skips null elements.
         loaders = new IDirectiveLoader[extensions.Length];
         for (int i = 0; i < extensions.Length; i++) {
            try {
              // Each plugin's owning extension supplies its own localizer, built around the
              // agent's localizer, and its source path, which is passed as the loader's path
              // argument.
              IStringLocalizer localizer = extensions[i].IPlugin_getOwningExtension().IExtension_getStringLocalizer(getLocalizer());
               String path = extensions[i].IPlugin_getOwningExtension().IExtension_getSource();

               Object[] initargs = {agent, localizer, fResource.IResource_getResourceReader(), path, directivesFiles,
                  fPersonality};
               // Built through ExtensionUtilities with kParameterTypeList and initargs in the same
               // order; a throw is caught below and leaves this slot null.
               IDirectiveLoader loader = (IDirectiveLoader)ExtensionUtilities.createEntryPointClass(
                     agent.IAgent_getModuleFeedback(), getLocalizer(), extensions[i],
                     typeof(IDirectiveLoader), kParameterTypeList, initargs);
               loaders[i] = loader;
            }
            catch (Exception e) {
               agent.IAgent_getModuleFeedback().error("Exception creating directive loader");
               agent.IAgent_getModuleFeedback().verbose(e);
            }
         }
      }
      else {
         agent.IAgent_getModuleFeedback().info("No directive loader extensions found, using the default directive loader");
         loaders = new IDirectiveLoader[1];
         // Used when the agent is not a test agent and no directive loader plugins are installed.
         loaders[0] = new FallbackDirectiveLoader(agent, agent.IAgent_getStringLocalizer(), fResource.IResource_getResourceReader(), (String)null, directivesFiles, fPersonality);
      }
      return loaders;
   }

   private IVersion getVersion() {
      return fVersion;
   }

   private IModuleFeedbackChannel getFeedback() {
      return fFeedback;
   }

   private IStringLocalizer getLocalizer() {
      return fLocalizer;
   }

   private void feedbackStartupMessage() {
      // Logs the localized product name with the release and build string taken from fVersion.
      getFeedback().info(getLocalizer().IStringLocalizer_getFormattedLocalizedString("FormattedProductNameAndReleaseAndBuildString", getLocalizer()
            .IStringLocalizer_getLocalizedString("Auto_Probe_Printable_Name"), getVersion()
            .IVersion_getReleaseAndBuildString(getLocalizer())));
   }

   private String[] getDynamicDirectivesFiles(IndexedProperties properties) {
      // Ignores the properties and always parses the fixed list "dynamic,persistedprobes", so both
      // entries go through makePaths like the configured directives files.
      return parseFileList("dynamic,persistedprobes");
   }

   /// <summary>
   /// Returns null after logging an error when the property is missing or blank; the constructor
   /// then aborts.
   /// </summary>
   private String[] getDirectivesFiles(IndexedProperties properties) {

      String[] fileList = null;
      String directivesFile = properties.getTrimmedProperty("introscope.autoprobe.directivesFile");

      if (directivesFile == null || directivesFile.Equals("")) {
         getFeedback().error(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Directives_Files_Not_Specified_Error"));
      }
      else {
         fileList = parseFileList(directivesFile);
      }

      return fileList;
   }

   private void confirmEnabled() {
      // Defaults to false, so AutoProbe runs only when the property is set to true explicitly.
      if (!(fProperties.getBooleanProperty("introscope.autoprobe.enable", false))) {
         getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Disabled_By_User_Error",
               "introscope.autoprobe.enable"));
         throw new ClassFileTransformerShouldNotRunException();
      }
   }

   private bool shouldSkipUnnamedClasses() {
      // Returns the inverse of the property: false, meaning process unnamed classes, only when the
      // property is true.
      if (fProperties.getBooleanProperty("introscope.autoprobe.processUnnamedClasses", false)) {
         getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Process_Unnamed_Classes"));
         return false;
      }
      else {
         return true;
      }
   }

   private String loadUnnamedClassPlaceholder() {
      return getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Unnamed_Class_Placeholder");
   }

   private ICompilerLog createLog(IAgent agent) {
      // Resolves the log name against the agent configuration resource; the Azure path in the
      // constructor calls the two-argument form directly.
      return createLog(agent, fResource);
   }

   private ICompilerLog createLog(IAgent agent, IResource fileBasedResource) {
      // HOTFIX - avoid FileNotFound exceptions when attempting to load BF in validateregistrymodule
      if (AInstrumentationHelper.isValidate()) {
         return null;
      }

      // A missing log file property gives a NullCompilerLog, so logging calls elsewhere still have
      // a target.
      String logFileName = getLogFileName();
      if (logFileName == null) {
         return new NullCompilerLog();
      }

      String negotiatedLogFileLocation = null;
      try {
         IResourceWriter resourceWriter = fileBasedResource.IResource_getResourceWriter();
         bool autoNamingEnabled = agent.IAgent_isLogFileAutoNamingEnabled();
         String negotiatedLogFileName = logFileName;
         // Both locations start from the same name; the expected location keeps the undecorated
         // path, while the negotiated one may gain a unique timestamp below.
         String expectedResourceLocation = resourceWriter.IResourceWriter_getResourceLocation(negotiatedLogFileName);
         negotiatedLogFileLocation = resourceWriter.IResourceWriter_getResourceLocation(logFileName);

         // With auto naming on, the file name gains a unique timestamp; if that fails, the warning
         // is logged and the undecorated location is used.
         if (autoNamingEnabled && negotiatedLogFileLocation != null) {
            try {
               negotiatedLogFileLocation = LogFileUtilities
                     .appendUniqueTimestampToLogFileName(negotiatedLogFileLocation);
            }
            catch (IOException ex) {
               getFeedback().warn(
                     getLocalizer().IStringLocalizer_getFormattedLocalizedString(
                           "Auto_Probe_Log_File_Unable_To_Append_Unique_Timestamp_To_Log_File", ex.Message,
                           negotiatedLogFileLocation));
            }
         }

         // The final location is resolved relative to the base resource and its directories are
         // created before the stream is opened.
         IResource logfileResource = FileBasedResource.getRelativeResource(negotiatedLogFileLocation, fileBasedResource);

         LogFileUtilities.ensureLogFilePath(logfileResource.IResource_getLocation());

         Stream logFileStream = resourceWriter.IResourceWriter_getResource(logfileResource.IResource_getLocation());

         DGCompilerLog synchLog = new DGCompilerLog(
	         negotiatedLogFileLocation,
	         expectedResourceLocation,
	         logFileStream,
	         logfileResource.IResource_getLocation(),
	         getLocalizer().IStringLocalizer_getLocalizedString("Introscope_AutoProbe_Long_Name"),
	         getLocalizer(),
	         getFeedback());
         // The synchronous log writes the file and the wrapper queues writes on the agent's shared
         // async queue; the header goes through the wrapper like every other entry.
         ICompilerLog asyncLog = new AsynchCompilerLogWrapper(synchLog, agent.IAgent_getSharedAsyncQueue());

         asyncLog.ICompilerLog_logHeader(getLocalizer().IStringLocalizer_getLocalizedString("Long_Copyright"),
               getVersion().IVersion_getReleaseAndBuildString(getLocalizer()), DGVersion.getVersionString());

         // add naming listener if auto naming is enabled.
         if (autoNamingEnabled) {

            // Constructed with the common heartbeat; its execute adds synchLog as a name-change
            // listener once a server connection exists, so the file name can follow the agent's
            // negotiated name.
            new WaitAndExecuteBehaviorAnonymousInnerClassHelper(synchLog, this, fAgent.IAgent_getCommonHeartbeat(), kSendEnvironmentCycleTime,  "Check Connection for setup AutoProbe log negotiated name listener");
            }

         getFeedback().info(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Log_File_Opened", negotiatedLogFileLocation));

         // Wrapped in a collection so addCompilerLog can attach more delegates later.
         CompilerLogCollection logs = new CompilerLogCollection(asyncLog);
         // A configured value of the string "null" discards the opened log and returns a
         // NullCompilerLog.
         if ((fLogConfigurationProperty != null) && (fLogConfigurationProperty.Equals("null"))) {
            return new NullCompilerLog();
         }
         return logs;
      }
      catch (ALocalizableException e) {
         // The warning names the negotiated location when it was computed, and otherwise the
         // configured file name; either failure path ends with a NullCompilerLog.
         String actualLog = (negotiatedLogFileLocation == null) ? logFileName : negotiatedLogFileLocation;
         String reason = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
         getFeedback().warn(
               getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Log_Creation_Failure_Reason_Attached", actualLog, reason));
      }
      catch (Exception e) {
         String actualLog = (negotiatedLogFileLocation == null) ? logFileName : negotiatedLogFileLocation;
         getFeedback().warn(
               getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Log_Creation_Failure_Reason_Attached", actualLog, e.Message));
         if (getFeedback().isDebugEnabled()) {
            getFeedback().debug(e);
         }
      }
      return new NullCompilerLog();
   }

   private String getLogFileName() {
      String logFileName = fProperties.getTrimmedProperty("introscope.autoprobe.logfile");
      // A missing or blank log file property is warned about and returns null, which createLog
      // turns into a NullCompilerLog.
      if (logFileName == null || logFileName.Equals("")) {
         getFeedback().warn(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Log_File_Not_Specified_Error"));
         return null;
      }

      String HOME = GetAzureSiteHome();
      String siteInstanceID = System.Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");
      // Under the same Azure condition as the constructor, only the file name is kept, so
      // "logs/AutoProbe.log" becomes "AutoProbe.log" inside the per-instance folder.
      if (!String.IsNullOrEmpty(HOME) && !String.IsNullOrEmpty(siteInstanceID))
      {
         // Strip the paths in Azure and use only the file name.
         logFileName = Path.GetFileName(logFileName);
      }

      return logFileName;
   }

   /**
    * Sets the compiler setting of the agent based on instrumentation file
    * contents.
    *
    * @return true if reload successful, false otherwise.
    * @throws FileNotFoundException
    */
   private bool loadDirectives(IDirectiveLoader loader) //throws FileNotFoundException
   {
      // Holds the lock on this across the load and the install; it returns true when settings are
      // installed and throws ClassFileTransformerShouldNotRunException when validation rejects
      // them.
      bool success = false;
      lock (this) {

         DGCompilerSettings compilerSettings = loadDirectives(loader, false, fLog);
         // Validation against the settings already installed can reject a reload; the first
         // install is not validated.
         if (setCompilerSettings(compilerSettings, true)) {
            success = true;
         }
         else {
            throw new ClassFileTransformerShouldNotRunException();
         }
      }
      return success;
   }

    /** Loads directive files and updates fileToLastModification map.
     * @param loader
     * @param onlyStatic just look at static directives, not dynamic injections.
     * @return
     * @throws FileNotFoundException propagated from the loader
     */
   private DGCompilerSettings loadDirectives(IDirectiveLoader loader, bool onlyStatic, ICompilerLog log) //throws FileNotFoundException
   {
      // Locks on this, which is the same lock setCompilerSettings uses; with a null loader it
      // returns null and loads nothing.
      lock (this)
      {
        if (loader != null) {
           try {
              // The required internal directives are fetched first, so a missing required file
              // aborts before the loader runs.
              DirectivesFile requiredDirectivesFile = getRequiredDirectivesFile();

              DirectivesFileList directives = new DirectivesFileList(getFeedback(), log, getLocalizer(), fPersonality);
              loader.loadDirectives(directives);

              // The watch map is built from the loader's files only, before the required,
              // extension and dynamic entries are added, so those additions are not watched for
              // changes.
              generateFileToLastModTimeMap(directives);

              // add the required directives file
              directives.add(requiredDirectivesFile);

              // Extension "directives" folders are added only on Azure, and only when the folder
              // exists.
              if (WilyUtilities.IsAzure)
              {
                 // add any extension directives
                 String[] extensionDirectories = ExtensionAdministrator.getExtensionDirectories(fAgent);
                 foreach (string extensionDir in extensionDirectories)
                 {
                    FileGlue directivesDir = new FileGlue(extensionDir, "directives");

                    if (directivesDir.isDirectory())
                       directives.add(directivesDir.getAbsolutePath());
                 }
              }

              // A static-only load leaves out dynamic directives; a DirectivesException while
              // adding them only warns, so the static directives still load.
              if (!onlyStatic)
              {
                 try {
                   addDynamicDirectives(directives);
                 } catch(DirectivesException) {
                   getFeedback().warn("Cannot load permanent dynamic instrumentation");
                 }
              }

              CompilerSettingsBuilder b = new CompilerSettingsBuilder(getFeedback(), log, getLocalizer(), fPersonality);

              // The whole list is applied to a fresh builder, which then gets the release and
              // build string and the intelligent-instrumentation flag before the settings are
              // generated.
              directives.applyToSettings(b, log);

              b.setInstrumentationInfo(getVersion().IVersion_getReleaseAndBuildString(getLocalizer()));

              b.setIntelligentInstrumentationEnabled(fIntelligentInstrumentationEnabled);

              DGCompilerSettings result = b.generateSettings(log);

              // a static-only load leaves the dynamic directives out, so it keeps no builder
              if (!onlyStatic)
              {
                 // The builder is kept so addDynamicDirective can extend these same settings
                 // later.
                 fSettingsBuilder = b;
              }
              return result;
           }
           catch (InvalidResourceException e) {

              // Except for FileNotFoundException, which is rethrown for the callers to handle,
              // every load failure is logged and converted to
              // ClassFileTransformerShouldNotRunException.
              String message = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());

              getFeedback().error(
                    getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Directives_Files_Loading_Error", message));
              throw new ClassFileTransformerShouldNotRunException();
           }
           catch (FileNotFoundException fnfe) {
              getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Directives_Files_Loading_Error",
                    fnfe.Message));
        getFeedback().debug(fnfe);
              throw fnfe;
           }
           catch (IOException ioe) {
              getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Directives_Files_Loading_Error",
                    ioe.Message));
              throw new ClassFileTransformerShouldNotRunException();
           }
           catch (DGParserException e) {
              String message = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
              // The numeric prefixes written to the invalid-settings log tell the catch blocks
              // apart: 1 for parser errors, 2 for directive errors and 3 for validation or other
              // localizable errors.
              log.ICompilerLog_logInvalidSettings("1 " + message);
              getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Invalid_Directives_Error", message));
              throw new ClassFileTransformerShouldNotRunException();
           }
           catch (DirectivesException e) {
              String message = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
              log.ICompilerLog_logInvalidSettings("2 " + message);
              String directivesError = getLocalizer().IStringLocalizer_getFormattedLocalizedString(
                    "Auto_Probe_Invalid_Directives_Error", message);
              getFeedback().error(directivesError);
              getFeedback().debug(directivesError, e);
              throw new ClassFileTransformerShouldNotRunException();
           }
           catch (ValidationException e) {
              String message = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
              log.ICompilerLog_logInvalidSettings("3 " + message);
              getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Invalid_Directives_Error", message));
              throw new ClassFileTransformerShouldNotRunException();
           }
           catch (ALocalizableException e) {
              String message = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
              log.ICompilerLog_logInvalidSettings("3 " + message);
              getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Invalid_Directives_Error", message));
              throw new ClassFileTransformerShouldNotRunException();
           }
        }
        return null;
      }
   }

   private void addDynamicDirectives(DirectivesFileList directives) {
     // Without a dynamic directives service nothing is added; with one, the service reports each
     // location through the callback, which appends it to the given list.
     if (fDynamicDirectivesService != null) {
      DynamicInstrumentationResult result =
        fDynamicDirectivesService.addDynamicDirectiveCollection(
          getDynamicInstrumentationService(),
          fPersonality.getClassSchemaPolicy(),
          new IDynamicDirectivesServiceCallbackAnonymousInnerClassHelper(directives, this), fFeedback);
      // A failed result is reported through feedback and not thrown, so the caller carries on with
      // whatever was added.
      if (result.isError()) {
        getFeedback().error(result.getException().Message);
      }
    }
  }

  /**
   * Calls the export methods, so that directivesfiles can be exported
   *
   * @param callback
   */
  private void exportDynamicDirectiveFiles(IExportDirectiveCallback callback) {
    // Builds a separate list holding only dynamic directives, then hands every exportable
    // directive in every file to the callback; other directives are ignored.
    DirectivesFileList directives = new DirectivesFileList(getFeedback(), fLog, getLocalizer(), fPersonality);
    addDynamicDirectives(directives);
    DirectivesFile[] files = (DirectivesFile[]) directives.toArray(new DirectivesFile[0]);
    for (int i = 0; i < files.Length; i++) {
      IteratorGlue itr = files[i].getDirectives();
      while (itr.hasNext()) {
        IDirective directive = (IDirective) itr.next();
        if (directive is IExportableDirective) {
          ((IExportableDirective) directive).IExportableDirective_export(callback);
        }
      }
    }
  }

   private DirectivesFile getRequiredDirectivesFile()//throws FileNotFoundException
   {
      // Loaded through InternalDirectivesLoader for the current personality; a null result logs an
      // error and aborts with ClassFileTransformerShouldNotRunException.
      DirectivesFile directivesFile = InternalDirectivesLoader.loadRequiredDirectives(fPersonality);

      if (directivesFile == null) {
         getFeedback().error(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Required_Directives_File_Does_Not_Exist_Error"));
         throw new ClassFileTransformerShouldNotRunException();
      }
      return directivesFile;
   }

   private void generateFileToLastModTimeMap(DirectivesFileList directives) {

      /**
       * This map saves the last modified time for directives and directive
       * list files so that we can detect any changes in the directive loader.
       * The map is initialized by this method after the given compiler
       * settings are created.
       */
      string[] fileArray = getFileNames(directives);

      // The map is replaced on each load; paths that do not exist at load time are not recorded,
      // so their later creation is not noticed by the timestamp check.
      fFileToLastModTimeMap = new HashMapGlue();
      for (int i = 0; i < fileArray.Length; i++) {
         FileGlue file = new FileGlue(fileArray[i]);
         if (file.exists()) {
            long lastModifiedTime = file.lastModified();

            if (fFeedback.isDebugEnabled()) {
               fFeedback.debug("Put File::Timestamp into map: "+file+"::"+lastModifiedTime);
            }
            fFileToLastModTimeMap.put(file, new LongGlue(lastModifiedTime));
         }
      }

      // also add all the folders we found to the file LastMod since we need
      // to restart if new directives are found here
      String[] foldersSelected = fLoader.getDirectiveFiles();
      for (int i = 0; i < foldersSelected.Length; i++) {
         FileGlue file = new FileGlue(foldersSelected[i]);
         if (file.exists() && file.isDirectory()) {
            long lastModifiedTime = file.lastModified();

            if (fFeedback.isDebugEnabled()) {
               fFeedback.debug("Put Folder::Timestamp into map: "+file+"::"+lastModifiedTime);
            }
            fFileToLastModTimeMap.put(file, new LongGlue(lastModifiedTime));
         }
      }
   }

   private String[] getFileNames(DirectivesFileList directivesFileList) {
      // A set removes duplicates, so a file named both directly and inside a list file appears
      // once; the order of the returned array is not defined.
      HashSetGlue fileList = new HashSetGlue();

      String directiveListLocation;
      String fileLocation;

      // treat the directives list as a tree node
      IteratorGlue directivesListIterator = directivesFileList.iterator();
      while (directivesListIterator.hasNext()) {
         Object directivesListElement = directivesListIterator.next();
         // A directives list file contributes its own location and the name of every directives
         // file it holds.
         if (directivesListElement is DirectivesListFile) {
            DirectivesListFile directiveListFile = (DirectivesListFile) directivesListElement;
            fileLocation = directiveListFile.getLocation();
            directiveListLocation = fileLocation;
            fileList.add(fileLocation);
            if (fFeedback.isDebugEnabled()) {
               fFeedback.debug("load directives: found directives list file = " + fileLocation);
            }

            // treat each directives file as a leaf node beneath
            // the directives list and add each one to the list of files
            IteratorGlue directivesFileIterator = directiveListFile.getDirectiveFiles();
            while (directivesFileIterator.hasNext()) {
               DirectivesFile directivesFile = (DirectivesFile) directivesFileIterator.next();
               fileLocation = directivesFile.getName();
               fileList.add(fileLocation);
               if (fFeedback.isDebugEnabled()) {
                  fFeedback.debug("load directives: found directives file = " + fileLocation + " specified in directives list file "
                        + directiveListLocation);
               }
            }
         }
         else if (directivesListElement is DirectivesFile) {
            // directive file is not defined by a directive list file
            // because it was names in the probe properties
            DirectivesFile directivesFile = (DirectivesFile) directivesListElement;
            fileLocation = directivesFile.getName();
            fileList.add(fileLocation);
            if (fFeedback.isDebugEnabled()) {
               fFeedback.debug("load directives: found directives file = " + fileLocation);
            }
         }
         else {
            if (fFeedback.isDebugEnabled()) {
               fFeedback.debug("load directives: found unexpected directives element = " + directivesListElement);
            }
         }
      }
      String[] files = (String[]) fileList.toArray(new String[0]);
      return files;
   }

   private String[] parseFileList(String list) {

      ListGlue fileList = new ArrayListGlue();

      // For example "a.pbd, b.pbd" tokenizes to "a.pbd" and " b.pbd", trimmed to "b.pbd", and
      // makePaths then resolves both against fResource.
      SupportClass.Tokenizer tokenizer = new SupportClass.Tokenizer(list, kListSeparator);
      String nextToken = null;

      while (tokenizer.HasMoreTokens()) {
         nextToken = tokenizer.NextToken();
         nextToken = nextToken.Trim();
         fileList.add(nextToken);
      }

      String[] fileArray = new String[fileList.size()];
      fileList.toArray(fileArray);

      // The array is modified in place; it is left unchanged when the resource is not file-based.
      makePaths(fileArray, fResource);

      return fileArray;
   }

  /**
   * Converts relative paths as absolute paths by using the resource location to compute the absolute path.
   * @requires relativePaths, resource != null
   * @effects tests whether the resource is file-based; if so, for each String path within relativePaths, converts each relative path to an absolute path by using the location of the resource to calculate the absolute path
   * @note currently, this only operates properly on file resources and not on jar archive URLs
   * @modifies relativePaths
   */
   private void makePaths(String[] relativePaths, IResource resource) {

      // Only a file-based resource resolves paths; a relative entry is replaced by the location
      // FileBasedResource.getRelativeResource computes against the resource, and absolute entries
      // are kept.
      if (resource.IResource_isFileResource()) {
          for (int i = 0; i < relativePaths.Length; i++) {
              FileGlue path = new FileGlue(relativePaths[i]);
              if (!path.isAbsolute()) {

                 IResource absoluteResource = FileBasedResource.getRelativeResource(relativePaths[i], resource);

                 String absolutePath = absoluteResource.IResource_getLocation();
                 relativePaths[i] = absolutePath;
              }
          }
      }
   }

  /**
   * Retrieves the profile properties from a property file.
   * @requires #resource != null;
   * @effects retrieves the profile properties from a property file.  throws system exception if an io problem occurs
   * @modifies #propfile
   */
   private IndexedProperties loadProfilePropertiesFromPropertyFile() {

      // Called only by the heartbeat, and only when fAgentPropFile is non-null, so the time read
      // below always has a file.
      if (fResource == null) {
         throw new SystemException("there is no Agent property file to load from");
      }
      else {
         IndexedProperties properties = null;

         try {
            properties = new IndexedProperties();
            // The time is recorded before the contents are read, so a change made during the read
            // is seen on the next check.
            fAgentPropFileLastModTime = fAgentPropFile.lastModified();
            properties.load(fResource.IResource_getContents());
         }
         catch (IOException e) {
            getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Agent_Profile_Loading_Error", e.ToString()));
            getFeedback().verbose(e);
            // IO and system errors are logged as warnings and rethrown as SystemException with the
            // original message.
            throw new SystemException(e.Message);
         }
         catch (SystemException e) {
            getFeedback().warn(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Agent_Profile_Loading_Error", e.ToString()));
            getFeedback().verbose(e);
            throw new SystemException(e.Message);
         }
         return properties;
      }
   }

   //IMethodTransformer
   public sbyte[] transform(bool classLoaderIsAvailable, ClassLoaderGlue loader, String className, Type classBeingRedefined,
         ProtectionDomainGlue protectionDomain, sbyte[] classBytes) {

      // The class being redefined, its loader and the redefinition delegate go into thread-local
      // state for code running during compilation; the state is cleared only after a compile.
      ThreadLocalClassHelper.setInstrumentedClass(classBeingRedefined, loader);
      ThreadLocalClassHelper.setInstrumentationHelper(getClassRedefinitionDelegate());

      sbyte[] result = null;
      // Filters run in order: bootstrap and agent-loader classes, then null names, then the
      // settings filter; a null name that is processed becomes the placeholder without passing the
      // settings filter.
      if (filterBootstrap(classLoaderIsAvailable, loader, className)) {
         if (fLogSkippedClasses) {
             fLog.ICompilerLog_logSkippedBootstrapClass(className);
         }
         return null;
      } else if (className == null) {
         if (filterUnnamedClasses(className)) {
            return null;
         }
         className = fUnnamedClassPlaceholder;
      }
      else if (filterCompilerSettingFilter(className)) {
        if (fLogSkippedClasses) {
            fLog.ICompilerLog_logSkippedClass(className);
        }
        return null;
      }

      fLog.ICompilerLog_logClassTraced(className);
      // Each class gets a new compiler over the current settings, so a reload that lands during a
      // compile affects only later classes.
      IClassCompiler classCompiler = fPersonality.newClassCompiler(getCompilerSettings(), fLog);
      result = transform(className, classBytes, classCompiler);
      ThreadLocalClassHelper.unsetInstrumentedClass();

      return result;
   }

   private bool filterCompilerSettingFilter(String className) {
      // The skip decision comes from the installed settings' filter; the dynamic-instrumentation
      // logging flag only controls whether the skip is written to the log.
      if (getCompilerSettings().getFilter().shouldSkip(className)) {
         if (fLog.ICompilerLog_isLogDynamicInstrEnabled()) {
            fLog.ICompilerLog_logSkippedClass(className);
         }
         return true;
      }
      return false;
   }

   private bool filterUnnamedClasses(String className) {
      if (fSkipUnnamedClasses) {
         if (fLog.ICompilerLog_isLogDynamicInstrEnabled()) {
            // Logs "<Empty class name>" immediately when dynamic instrumentation logging is on,
            // then reports the class as skipped.
            CompilerLogDetails.logImmediately(fLog, "<Empty class name>", null,
                  "Skipping class with null name", 524488);
         }
         return true;
      }
      return false;
   }

   public virtual void setAgentClassLoader(ClassLoaderGlue agentClassLoader) {
      fAgentClassLoader = agentClassLoader;
   }

   private bool filterBootstrap(bool classLoaderIsAvailable, ClassLoaderGlue loader, String className) {
      // The check applies only when loader information is available; then a null loader, meaning
      // bootstrap, or the agent's own loader causes a skip.
      if (classLoaderIsAvailable) {
         if (loader == null || (fAgentClassLoader != null && fAgentClassLoader == loader))
         {
            if (fLog.ICompilerLog_isLogDynamicInstrEnabled()) {
               CompilerLogDetails.logImmediately(fLog, className, null, "Skipping bootstrap class",
                  524488);
            }
            return true;
         }
      }
      return false;
   }

   /**
    * Transforms one class
    *
    * @param className name of class being transformed
    * @param classBytes byte code of class being transformed
    * @param compiler
    *
    * @return bytecode of transformed class or null if not transformed
    */
   public sbyte[] transform(String className, sbyte[] classBytes, IClassCompiler compiler) {

      // Returns the compiled bytes, or null when compilation throws, after logging the failure and
      // dumping the original bytes.
      try {
         // find the methods that require tracing in the class
         return compiler.compileOneClass(className, classBytes);
      }
      catch (DGClassLoadingException ex) {
         logException(className, ex);
         String reason = ex.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
         getFeedback().error(
               getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Exception_While_Instrumenting_Error", className, reason));
         dumpClassFile(className, classBytes);
      }
      catch (DGClassException ex) {
         logException(className, ex);
         String reason = ex.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer());
         getFeedback().error(
               getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Exception_While_Instrumenting_Error", className, reason));
         dumpClassFile(className, classBytes);
      }
      catch (ThreadInterruptedException tie) {
          // Thread interruption and abort are rethrown so the general handler below does not
          // absorb them.
          throw tie;
      }
      catch (ThreadAbortException ex) {
          throw ex;
      }
      catch (Exception t) {
         logException(className, t);
         getFeedback().error(
               getLocalizer().IStringLocalizer_getFormattedLocalizedString("Auto_Probe_Exception_While_Instrumenting_Error", className, t.Message));
         getFeedback().error(t);
         dumpClassFile(className, classBytes);
      }
      return null;
   }

   public virtual void dumpClassFile(String className, sbyte[] classBytes) {
      // Writes nothing unless this system property is set; the value is used as a plain prefix, so
      // it needs a trailing separator.
      String debugDump = SystemGlue.getProperty("introscope.agent.instrumentation.debugdump.path");
      if (debugDump != null) {
         // For example prefix "/tmp/dump/", class "a/b/C" and time 1000 give
         // "/tmp/dump/a.b.C.1000before.class"; write failures are ignored.
         FileGlue dumpFile = new FileGlue(debugDump + className.Replace('/', '.') + "." + SystemGlue.currentTimeMillis() + "before.class");
         try {
            FileStream outputStream = new FileStream(dumpFile.getAbsolutePath(), FileMode.Create);
            SupportClass.WriteOutput(outputStream, classBytes);
            outputStream.Close();
         }
         catch (FileNotFoundException) {
            // Do nothing... specified debugdump path is invalid
         }
         catch (IOException) {
            // Do nothing... could not write to file
         }
      }
   }

   public virtual sbyte[] transform(IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes, Object contextCallback) {

      // The method is skipped when its class, the method itself or the pair is excluded by the
      // current filter, and the skip is logged.
      if (getCompilerSettings().getFilter().shouldSkip(modeledClass) || getCompilerSettings().getFilter().shouldSkip(modeledMethod)
            || getCompilerSettings().getFilter().shouldSkip(modeledClass, modeledMethod)) {

         fLog.ICompilerLog_logSkippedMethod(modeledClass.getClassName(), modeledMethod.getMethodName());
         return null;
      }

      // A new method compiler per call gets the caller's context callback, while the settings
      // cache is shared by all calls.
      IMethodCompiler methodCompiler = fPersonality.newMethodCompiler(getCompilerSettings(), fLog, getFeedback(), getLocalizer(),
            contextCallback);

      return methodCompiler.compileOneMethod(modeledClass, modeledMethod, fMethodCompilerSettingsCache, methodBytes);
   }

   private void logException(String className, Exception t) {
       fLog.ICompilerLog_logException(className, t);
   }

   private void registerDirectivesCheckBehavior() {
      if (fHeartbeat != null) {
         bool multipleOfHeartbeatPeriod = true;
         // The check period is the agent's default harvesting period multiplied by
         // kMultipleOfHeartbeatPeriod, which is 8.
         long delay = KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis * kMultipleOfHeartbeatPeriod;
         fDirCheckRegisteredBehavior = fHeartbeat.addBehavior(fDirCheckBehavior,
               kDirectivesCheckBehaviorName, multipleOfHeartbeatPeriod, delay, false);
         if (getFeedback().isDebugEnabled()) {
            getFeedback().debug("AutoProbeTransformer: registered directives check behavior");
         }
      }
   }

   /** @see com.wily.introscope.agent.transformer.IMethodTransformer#getCompilerLog() */
   public virtual ICompilerLog getCompilerLog() {
      return fLog;
   }

   /** @see IMethodTransformer#getCompilerSettings() */
   public virtual DGCompilerSettings getCompilerSettings() {
      return fCompilerSettings;
   }

   /** set the compiler settings, if the old settings are the same */
   public virtual bool setDGCompilerSettings(DGCompilerSettings oldSettings, DGCompilerSettings newSettings) {

      bool success;
      lock(this) {
         // Compare-and-set on the settings reference: the new settings are installed only if
         // nobody has installed others since the caller read oldSettings.
         if (oldSettings == fCompilerSettings) {
            // directives have not been re-loaded by an agent thread via loadDirectives(true)
            success = setCompilerSettings(newSettings, true);
         }
         else {
            // illegal state
            getFeedback().warn(sModule, "While trying to update compiler settings, the agent detected that the settings have changed.");
            success = false;
         }
      }

      return success;
   }

  //IInstrumentationAcceptor
  public virtual void setInstrumentation(Object instrumentation, OnInstrumentationAcceptedCallback callback) {
     //use extension loader here to load any bootstap transformers.
     AutoProbeExtensionLoader loader = new AutoProbeExtensionLoader(fAgent, this, instrumentation);
     // Loads every AutoProbe extension for this instrumentation object; when several are
     // IBootstrapTransformer, the last one in list order is kept.
     ListGlue ts = loader.loadAllExtensions();
     IteratorGlue itr = ts.iterator();

     while (itr.hasNext()) {
        Object o = itr.next();
        if (o != null && o is IBootstrapTransformer) {
           bt = (IBootstrapTransformer)o;
        }
     }

     // The callback runs even when no bootstrap transformer was found.
     if (callback != null) {
        callback.onInstrumentationAccepted(this);
     }
  }


   /**
    * Sets the non-null DGCompilerSettings atomically only if the new settings
    * has been validated.
    *
    * @param logReload
    *
    * @return true if setting succeeds; false if validation fails
    */
   private bool setCompilerSettings(DGCompilerSettings compilerSettings, bool logReload) {
      lock (this) {
         // Reloaded settings must pass validateReloadedSettings against the installed ones, which
         // may return adjusted settings; an UnsupportedDGCompilerSettingModificationException
         // rejects the reload and keeps the old settings.
         if (fCompilerSettings != null) {
            try {
               compilerSettings = compilerSettings.validateReloadedSettings(getFeedback(), getLocalizer(), fCompilerSettings);
            }
            catch (UnsupportedDGCompilerSettingModificationException) {
               getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Illegal_Directive_Refresh_Info"));
               return false;
            }
         }

         // After the swap, both spanning caches are cleared so no method reuses results computed
         // under the previous settings.
         fCompilerSettings = compilerSettings;
         fMethodCompilerSettingsCache.getMethodSpanningCache().invalidateMethodSpanningCache();
         fNullMethodCompilerSettingsCache.getMethodSpanningCache().invalidateMethodSpanningCache();
         if (logReload) {
            getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Auto_Probe_Directives_Reloaded"));
         }
         return true;
      }
   }

  /** @see com.wily.introscope.autoprobe.IAutoProbeConfig#addCompilerLog(ILog) */
   public virtual void addCompilerLog(ICompilerLog additionalLog) {

      fFeedback.info("Trying to add additional compiler log: " + additionalLog.GetType().FullName);

      // Extra logs can be attached only when the main log is a CompilerLogCollection; a
      // NullCompilerLog or null log just produces a warning.
      if (fLog != null && (fLog is CompilerLogCollection)) {
         try {
            // Each added log gets its own queue instead of the agent's shared queue.
            AsynchExecutionQueue queue = new AsynchExecutionQueue("Database Log Thread", getFeedback(), getLocalizer(), fAgent.IAgent_getAgentThreadFactory(),
                  true);
            AsynchCompilerLogWrapper logWrapper = new AsynchCompilerLogWrapper(additionalLog, queue);
            ((CompilerLogCollection)fLog).addDelegate(logWrapper);
            fFeedback.info("Additional compiler log " + additionalLog.GetType().FullName + " added");
         }
         catch (Exception e) {
            getFeedback().error(e);
            fFeedback.error("Error trying to add additional compiler log: ", e);
         }
      }
      else {
         fFeedback.warn("Cannot add additional compiler log: " + additionalLog.GetType().FullName);
      }

   }

   //IDynamicInstrumentationTransformer and IGroupInstrumentationService

   public virtual void setClassRedefinitionDelegate(IClassRedefinitionDelegate instrumentationDelegate) {
      lock( this ) {
         // The first delegate is kept and later ones only produce a warning.
         if (fClassRedefinitionDelegate == null) {
            fClassRedefinitionDelegate = instrumentationDelegate;
         }
         else {
            fFeedback.warn("Trying to add Dynamic Instumentation Delegate when it is already present");
         }
      }
   }

   //IDynamicInstrumentationTransformer and IGroupInstrumentationService
   public virtual bool redefineClassTree(IClassName className, IClassRedefinitionCallback callback) {
      return redefineClass(className, callback, true);
   }

   //IDynamicInstrumentationTransformer and IGroupInstrumentationService
   public virtual bool redefineClass(IClassName className, IClassRedefinitionCallback callback) {
      return redefineClass(className, callback, false);
   }

   private bool redefineClass(IClassName className, IClassRedefinitionCallback callback, bool isTree) {
      bool success = false;

      // The delegate is published in thread-local state for the duration of the call and cleared
      // after the caught failure paths.
      if (fClassRedefinitionDelegate != null) {
         ThreadLocalClassHelper.setInstrumentationHelper(fClassRedefinitionDelegate);

         try {
            // Directives are reloaded first, and the redefine runs only if that load succeeds. A
            // NotSupportedException from the delegate is treated as success.
            success = loadDirectives( fLoader );

            if (success) {
               try {
                  if (isTree) {
                     success = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineTree(className, callback);
                  }
                  else {
                     success = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefine(className, callback);
                  }
               }
               catch (NotSupportedException) {
                  // A NotSupportedException from the delegate counts as success.
                  success = true;
               }
               catch (Exception e) {
                  getFeedback().error("Unable to redefine class " + className);
                  getFeedback().trace(new Module("AutoProbeTransformer"),
                        "Unable to redefine class " + className, e);
                  success = false;
               }
            }

         }
         catch (FileNotFoundException e) {
            getFeedback().error(
                  "Unable to redefine class " + className);
            getFeedback().trace(new Module("AutoProbeTransformer"),
                  "Unable to redefine class " + className, e);
            success = false;
         }
         catch (ClassFileTransformerShouldNotRunException e) {
            getFeedback().error("Unable to apply Class Redefintion");
            getFeedback().trace(new Module("AutoProbeTransformer"),
                  "Unable to apply Class Redefintion", e);
            success = false;
         }
         ThreadLocalClassHelper.setInstrumentationHelper(null);
      }
      else {
         getFeedback().info("Class Redefinition delegate is null");
      }


      // Only successful redefinitions ask the log to flush.
      if (success) {
         fLog.ICompilerLog_suggestFlush();
      }
      return success;
   }

   public virtual void setDynamicDirectivesService(IDynamicDirectivesService service) {
     // Export runs before the new service is stored in fDynamicDirectivesService; export failures
     // are written to the error console and the service is still stored.
     if (service is IExportDirectiveCallback) {
       try {
         exportDynamicDirectiveFiles((IExportDirectiveCallback) service);
       }
       catch (Exception e) {
         SupportClass.WriteStackTrace(e, Console.Error);
       }
     }
     fDynamicDirectivesService = service;
   }

   /* Methods below are in IDynamicInstrumentationTransformer */

   /** @see IDynamicInstrumentationTransformer#getDynamicInstrumentationService */
   public virtual IDynamicInstrumentationService getDynamicInstrumentationService() {
      return fDynamicInstrumentationService;
   }

   /** @see IDynamicInstrumentationTransformer#setDynamicInstrumentationService */
   public virtual void setDynamicInstrumentationService(IDynamicInstrumentationService service) {
      fDynamicInstrumentationService = service;
   }

  /**
   * callback to the autoprobe loader class to execute a redfinition
   *
   * @param batchInterval time in ms between batches
   * @param batchAmount number of methods in a batch
   * @return true, if redefine was successful
   */
   public virtual bool IClassRedefinitionDelegate_redefineAsynchronously(int batchInterval, int batchAmount) {
      // Uses the no-op callback, so callers without one share the same overload.
      return IClassRedefinitionDelegate_redefineAsynchronously(batchInterval, batchAmount, kEmptyCallback);
   }

   public virtual bool IClassRedefinitionDelegate_redefineAsynchronously(int batchInterval, int batchAmount, IClassRedefinitionCallback callback) {
      bool success = false;
      if (fClassRedefinitionDelegate != null) {
         try {

            success = loadDirectives( fLoader );

            if ( success ) {
               try {
                  // Batching is used only when both values are positive; interval 0 or amount 0
                  // redefines everything in one asynchronous call with a null callback.
                  if (batchInterval > 0 && batchAmount > 0) {
                     success = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAllAsynchronously(batchInterval,
                           batchAmount);
                  }
                  else {
                     success = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAllAsynchronously((IRedefinitionCallback) null);
                  }
               }
               catch (Exception e) {
                  getFeedback().error("Unable to apply Dynamic Instrumentation for all class ");
                  SupportClass.WriteStackTrace(e, Console.Error);
                  success = false;
               }
            }

         }
         catch (FileNotFoundException e) {
            getFeedback().error("Unable to apply Dynamic Instrumentation");

            fFeedback.error(e);
            success = false;
         }
         catch (ClassFileTransformerShouldNotRunException e) {
            getFeedback().error("Unable to apply Dynamic Instrumentation");
            fFeedback.error(e);
            success = false;
         }
      }
      else {
         getFeedback().info("Dynamic Instrumentation delegate is null");
      }


      if (success) {
         fLog.ICompilerLog_suggestFlush();
      }
      return success;
   }

  /**
   * callback to the autoprobe loader class to execute a redfinition
   *
   * @return true, if redefine was successful
   */
   public virtual bool redefineAll() {
     return redefineAll(kEmptyCallback);
   }

   public virtual bool redefineAll(IClassRedefinitionCallback callback) {
     bool success = false;
      if (fClassRedefinitionDelegate != null) {
         ThreadLocalClassHelper.setInstrumentationHelper(fClassRedefinitionDelegate);

         try {

            // Directives are reloaded and installed first, so the delegate redefines classes
            // against current settings; a failed load reports an error and returns false.
            success = loadDirectives( fLoader );

            if ( success ) {
               try {
                  success = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAll( callback );
               }
               catch (Exception e) {
                  getFeedback().error("Unable to apply Dynamic Instrumentation for all class ");
                  SupportClass.WriteStackTrace(e, Console.Error);
                  success = false;
               }
            }

         }
         catch (FileNotFoundException e) {
            getFeedback().error("Unable to apply Dynamic Instrumentation");

            fFeedback.error(e);
            success = false;
         }
         catch (ClassFileTransformerShouldNotRunException e) {
            getFeedback().error("Unable to apply Dynamic Instrumentation");
            fFeedback.error(e);
            success = false;
         }
         ThreadLocalClassHelper.setInstrumentationHelper(null);
      }
      else {
         getFeedback().info("Dynamic Instrumentation delegate is null");
      }

      if (success) {
         fLog.ICompilerLog_suggestFlush();
      }
      return success;
   }

   public virtual bool redefineGroup(IRedefinitionCallback completionCallback, String group, IClassRedefinitionCallback callback) { //can use the completion callback to do something once all the tracers are loaded
     bool success = false;
     if (fClassRedefinitionDelegate != null) {
         ThreadLocalClassHelper.setInstrumentationHelper(fClassRedefinitionDelegate);

         try {
            success = loadDirectives( fLoader );

            if (success ) {
               try {
                  //get the tracergrp of the given group.
                  //create map of class-> methods that should be redefined for the given group
                  //call redefine all with that class list.
                  TracerGroup grp = getCompilerSettings().getTracerGroup(group);
                  if (grp != null) {
                     // The repository narrows the delegate's class list to classes matching the
                     // group and their subtypes.
                     IRedefinedClassRepository repo = new IRedefinedClassRepositoryAnonymousInnerClassHelper(grp, this);
                     success = fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAllAsynchronously(completionCallback, repo, callback);
                  }
                  else {
                     getFeedback().error("Cannot find tracer group " + group);
                     success = false;
                  }
               }
               catch (Exception e) {
                  getFeedback().error("Unable to apply Dynamic Instrumentation for all class ");
                  SupportClass.WriteStackTrace(e, Console.Error);
                  success = false;
               }
            }

         }
         catch (FileNotFoundException e) {
            getFeedback().error("Unable to apply Dynamic Instrumentation");
            fFeedback.error(e);
            success = false;
         }
         catch (ClassFileTransformerShouldNotRunException e) {
            getFeedback().error("Unable to apply Dynamic Instrumentation");
            fFeedback.error(e);
            success = false;
         }
         ThreadLocalClassHelper.setInstrumentationHelper(null);
      }
      else {
         getFeedback().info("Dynamic Instrumentation delegate is null");
      }


      if (success) {
         fLog.ICompilerLog_suggestFlush();
      }
      return success;
   }

   /** @see com.wily.introscope.agent.transformer.dynamic.IDynamicInstrumentationTransformer */
   public virtual IDynamicInstrumentationFilter getDynamicInstrumentationFilter() {
      return fFilter;
   }

   private bool filterRedefine(String className, bool classLoaderIsAvailable, ClassLoaderGlue loader, bool log) {
      // Rejects bootstrap and agent-loader classes first, then applies the name-based checks.
      return filterBootstrap(classLoaderIsAvailable, loader, className) || filterBasedOnClassName(className);
}

   private bool filterBasedOnClassName(String className) {
      // A null name is rejected only when unnamed classes are skipped; a name starting with "["
      // such as "[Foo" is rejected as an array, and the rest go to the settings filter.
      if (className == null && filterUnnamedClasses(className)) {
         return true;
      }
      if (className != null && filterArrayClasses(className)) {
         return true;
      }
      if (className != null && filterCompilerSettingFilter(className)) {
         return true;
      }
      return false;
   }

   private bool filterArrayClasses(String className) {
      return className.StartsWith("[");
   }

   /** @see com.wily.introscope.agent.transformer.dynamic.IDynamicInstrumentationFilter#canRedefine(java.lang.Class) */
   public virtual bool canRedefine(Type cls) {
      String className = cls.FullName;
      ClassLoaderGlue loader = ClassGlue.getClassLoader(cls);

      // The verifier must accept the class loader; a class the filter explicitly marks as
      // instrumentable is then accepted even if filterRedefine would reject it.
      if (fClassLoaderVerifier.verify(loader)) {
         bool classLoaderIsAvailable = true;
         return getCompilerSettings().getFilter().shouldInstrument(className) || !filterRedefine(className, classLoaderIsAvailable, loader, false);

      }
      return false;

   }

   /** @see com.wily.introscope.agent.transformer.dynamic.IDynamicInstrumentationFilter#getInstrumentedClasses() */
   public virtual Type[] getInstrumentedClasses() {
      // Always reports no instrumented classes.
      return new Type[0];
   }

   public virtual void deactivate() {
      // Deactivates the delegate, then runs a full redefinition with the no-op callback, which
      // reloads directives first.
      fClassRedefinitionDelegate.IClassRedefinitionDelegate_deactivate();
      redefineAll();
   }

   public virtual void addDynamicInstrumentationFilter(IDynamicInstrumentationFilter newFilter) {
      fFilter = newFilter;
   }

   /** IDynamicInstrumentationTransformer */
   public virtual IClassRedefinitionDelegate getClassRedefinitionDelegate() {
      return fClassRedefinitionDelegate;
   }

   /** @see com.wily.introscope.agent.transformer.IMethodTransformer#isLikelyToChangeIfRedefined(java.lang.Class) */
   public virtual bool isLikelyToChangeIfRedefined(Type cls) {
      try {
         // A class name that cannot be parsed is treated as likely to change.
         return getCompilerSettings().isLikelyToChange(getCompilerLog(), cls);
      }
      catch (InvalidClassNameException) {
         return true;
      }
   }

   /** @see com.wily.introscope.agent.transformer.IMethodTransformer#hasTracers(java.lang.Class) */
   public virtual bool hasTracers(Type cls) {
      try {
         // A class name that cannot be parsed is treated as having no tracers.
         return getCompilerSettings().hasTracers(getCompilerLog(), cls);
      }
      catch (InvalidClassNameException) {
         return false;
      }
   }

   /** @see com.wily.introscope.agent.transformer.IMethodTransformer#hasTracers(java.lang.Class, java.lang.reflect.Method) */
   public virtual bool hasTracers(IModeledClass cls, IModeledMethod m) {
      try {
         bool result = getCompilerSettings().hasTracers(getCompilerLog(), cls, m);
         // The intelligent instrumentation service is asked only when the settings find no tracer
         // for the method.
         if (fIntelligentInstrumentationService != null && !result)
         {
            result = fIntelligentInstrumentationService.isMethodTraced(cls, m);
         }
         return result;
      }
      catch (InvalidClassNameException) {
         return false;
      }
   }

   public virtual IRedefinedClassRepository getClasses() {
      return fClassRedefinitionDelegate.getRedefinableClassRepository();
   }

   /** IDynamicInstrumentationTransformer */
   public virtual IAgent getAgent() {
      return fAgent;
   }


   /** IGroupInstrumentationService */
   public virtual bool initializeDynamicInstrumentation() {
      // Redefines every class in the delegate's repository of traced classes.
      IRedefinedClassRepository repo = fClassRedefinitionDelegate.getRedefinableTracedClassRepository();
      return fClassRedefinitionDelegate.IClassRedefinitionDelegate_redefineAll(repo);
  }

   /** IGroupInstrumentationService */
   public virtual void getDynamicInstrumentationPBD(com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener listener, String label, bool permanentOnly) {
      // Both a loader and a dynamic directives service are needed; otherwise the listener receives
      // an error result carrying an exception instead of the PBD.
      if (fLoader != null && fDynamicDirectivesService != null) {
        fDynamicDirectivesService.getDynamicInstrumentationPBD(listener, label, permanentOnly,
          getDynamicInstrumentationService(), fPersonality.getClassSchemaPolicy(), fFeedback);
      }
      else {
        // The listener is always answered, even when nothing can be checked.
        DynamicDirectivesResult result = new DynamicDirectivesResult(106);
        result.setException(new Exception("Cannot load directives; unable to check dynamic instrumentation"));
        listener.deliverResult(result);
      }
   }

   /** IGroupInstrumentationService */
   public virtual bool checkDynamicInstrumentationDirective(int directiveId, DynamicInstrumentationResult target) {
     ListGlue exceptions = new ArrayListGlue();
      if (fLoader != null && fDynamicDirectivesService != null) {
         try {
           // A dry run that builds a throwaway list and builder and never installs settings, so a
           // directive can be checked without changing instrumentation.
           DirectivesFileList directives =
                 new DirectivesFileList(getFeedback(), fLog, getLocalizer(), fPersonality);
           DynamicDirectivesResult result = fDynamicDirectivesService.addDynamicInstrumentationDirective(
             directiveId, getDynamicInstrumentationService(), fPersonality.getClassSchemaPolicy(),
             new IDynamicDirectivesServiceCallbackAnonymousInnerClassHelper2(directives, this), fFeedback);
           if (!result.isError()) {
             // This list gets the candidate directive, the loader's files, the required file and
             // any extension directories; unlike loadDirectives, extension folders are added
             // whatever the platform.
             DirectivesFile requiredDirectivesFile = getRequiredDirectivesFile();

             fLoader.loadDirectives(directives);

             // add the required directives file
             directives.add(requiredDirectivesFile);

             // add any extension directives
             String[] extensionDirectories = ExtensionAdministrator.getExtensionDirectories(fAgent);
             foreach (String extensionDir in extensionDirectories)
             {
               FileGlue directivesDir = new FileGlue(extensionDir, "directives");

               if (directivesDir.isDirectory())
                 directives.add(directivesDir.getAbsolutePath());
             }
             CompilerSettingsBuilder b = new CompilerSettingsBuilder(getFeedback(), fLog, getLocalizer(), fPersonality);

             directives.applyToSettings(b, fLog);

             // test serialization (and throw exception in the process)
             b.validate();
           }
           else {
             // A failed service result is recorded like a thrown exception.
             exceptions.add(result.getException());
           }
         }
         catch (DGParserException e) {
            exceptions.add(e);
         }
         catch (IOException e) {
           exceptions.add(e);
         }
         catch (ClassFileTransformerShouldNotRunException e) {
           exceptions.add(e);
         }
         catch (InvalidResourceException e) {
           exceptions.add(e);
         }
         catch (DirectivesException e) {
           exceptions.add(e);
         }
         catch (ValidationException e) {
            exceptions.add(new Exception(e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer())));
         }
      }
      else {
        exceptions.add(new Exception("Cannot load directives; unable to check dynamic instrumentation"));
      }
      // Only the first recorded exception is copied to the target; the method returns true only
      // when none were recorded.
      if (exceptions.size() > 0) {
        target.setException((Exception) exceptions.getValue(0));
      }
      return (exceptions.size() == 0);
   }

   /** IGroupInstrumentationService */
   public virtual IDynamicDirectivesService getDynamicDirectivesService() {
      return fDynamicDirectivesService;
   }

   /** @see com.wily.introscope.agent.transformer.dynamic.IDynamicInstrumentationTransformer */
   public virtual ITracerProviderService getTracerProviderService() {
      return this;
   }

   /** @see com.wily.introscope.agent.transformer.dynamic.IDynamicInstrumentationFilter#canRedefine(com.wily.util.classfile.IClassFile, com.wily.util.classfile.IMethodDefinition, boolean) */
   public virtual bool canRedefine(IModeledClass cls, IModeledMethod m) {
      if (getCompilerSettings().getFilter().shouldSkipDynamicInstrumentation(cls.getClassName().getContainerAndPackageAndNameString())) {
         return false;
      }

      return !filterBasedOnClassName(cls.getClassName().getReflectionFriendlyQualifiedNameString())
            && !getCompilerSettings().getFilter().shouldSkip(cls, m, false);
   }

   private void setCodeIntrospectionService(ICodeIntrospectionService codeIntrospectionService) {
      fCodeIntrospectionService = codeIntrospectionService;
   }

   public virtual ICodeIntrospectionService getCodeIntrospectionService() {
      return fCodeIntrospectionService;
   }

   public virtual int getDynamicInstrumentationStatusCode(bool forceRecomputation) {
      bool isFine = getFeedback().isTraceEnabled(sModule);
      // Starts as undefined and keeps the service's code unless that code is undefined while the
      // service is enabled.
      int status = IDynamicInstrumentConstants_Fields.kValueDIUndefined;
      if (fDynamicInstrumentationService != null) {
         status = fDynamicInstrumentationService.getDynamicInstrumentationStatusCode(forceRecomputation);
         if (isFine) {
            getFeedback().trace("Dynamic Instrumentation status from delegate is " + status);
         }
         if (status == IDynamicInstrumentConstants_Fields.kValueDIUndefined
               && fDynamicInstrumentationService.isEnabled()) {
            // In that case the status becomes kFlagDIActive plus 128, plus the export and remove
            // flags when any tracer's parameters contain both "&label=" and "&temporary=".
            status = IDynamicInstrumentConstants_Fields.kFlagDIActive;
            status += 128;
            IteratorGlue itr = getCompilerSettings().getTracersIterator();
            while (itr.hasNext()) {
               MethodTracer obj = (MethodTracer) itr.next();
               String @params = obj.getTracerParameters();

               if ((@params.IndexOf(kMethodTracerParameterLabelValue) >= 0)
                     && (@params.IndexOf(kMethodTracerParameterTemporaryValue) >= 0)) {
                  if (isFine) {
                     getFeedback().trace("Dynamic Instrumentation status from autoprobe is "
                           + (status + IDynamicInstrumentConstants_Fields.kFlagExportActive + IDynamicInstrumentConstants_Fields.kFlagRemoveActive));
                  }

                  return status + IDynamicInstrumentConstants_Fields.kFlagExportActive + IDynamicInstrumentConstants_Fields.kFlagRemoveActive;
               }
            }
         }
      }
      return status;
   }

   /**
    * @return a map of groups that simply need to be turned on via csi
    */
   public virtual MapGlue getStaticGroups() {
      MapGlue ret = new HashMapGlue();
      try {
         //totally silent load so we don't get a bunch of feedback about missing agent classes
         ret = loadDirectives(fLoader, true, new NullCompilerLog()).getGroupInstrumentableMap();
      }
      catch (ClassFileTransformerShouldNotRunException) {
      }
      catch (FileNotFoundException) {
      }

      return ret;
   }

   public virtual bool hasTracerEncoding(IModeledMethod modeledMethod) {
      //create a RecordingMethodMutator, which has accessors and mutators to test for the encoding, but does not actually affect compilation.
      //pass it to getMethodtracerApplier

      RecordingMethodMutator mm = new RecordingMethodMutator();
      // A RecordingMethodMutator records what would be applied without changing code; the null log
      // and null cache keep this query out of the compiler log.
      new MethodSettingsApplier(getCompilerSettings(), fNullLog,
            fNullMethodCompilerSettingsCache.getMethodSpanningCache(), modeledMethod, mm).apply();

      return mm.getTracerEncoding() != null;
   }

   public virtual TracerEncoding getTracerEncoding(IModeledMethod modeledMethod) {
      RecordingMethodMutator mm = new RecordingMethodMutator();
      try {
         // Unlike hasTracerEncoding, this uses the real log and cache, after telling the log which
         // method is being evaluated.
         getCompilerLog().ICompilerLog_setCurrentMethod(modeledMethod.getModeledClass().getClassName(), modeledMethod.getMethodName());
         new MethodSettingsApplier(getCompilerSettings(), getCompilerLog(),
               fMethodCompilerSettingsCache.getMethodSpanningCache(), modeledMethod, mm).apply();

         if (getFeedback().isDebugEnabled())
         {
            TracerEncoding traceEncoding = mm.getTracerEncoding();
            String methodName = String.Empty;
            String className = String.Empty;
            String encoding = String.Empty;
            if (modeledMethod.getMethodName() != null)
            {
               methodName = modeledMethod.getMethodName().getNameString();
            }
            IModeledClass tempClassName = modeledMethod.getModeledClass();
            if (tempClassName != null && tempClassName.getClassName() != null)
            {
               className = tempClassName.getClassName().getNameString();
            }
            if (traceEncoding != null)
            {
               encoding = traceEncoding.getEncoding();
            }
            String debugString = String.Format("getTracerEncoding, class name: {0}, method name: {1}, traceEncoding: {2}",
                  className, methodName, encoding);
      		// The debug path logs class, method and encoding, using empty strings for missing
      		// parts, and returns the same encoding as the normal path.
      		getFeedback().debug(sModule, debugString);
            return traceEncoding;
         }

         return mm.getTracerEncoding();
      }
      catch (DGClassModificationException) {
      }
      catch (IOException) {
      }

      return null;
   }

   private ListGlue initializeBootstrapClasses() {
      new SocketGlue();
     ListGlue ret = new ArrayListGlue();
      ListGlue rawBootstrapClasses = getCompilerSettings().getFilter().getInstrumentableBootstrapClassesPremain();

      if (rawBootstrapClasses != null) {
         IteratorGlue itr = rawBootstrapClasses.iterator();
         while (itr.hasNext()) {
            String clsString = (String) itr.next();
            try {
               IClassName className = ClassName.getClassName(clsString);
               ClassGlue.forName(className.getReflectionFriendlyQualifiedNameString());
               if (fFeedback.isDebugEnabled()) {
                  fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassLoaded, clsString));
               }
               ret.add(className);
            }
            catch (TypeLoadException) {
               // this class is not instrumentable -- do not do anything
               fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassInstrumentationNameNotValid, clsString));
            }
            catch (InvalidClassNameException) {
               // this class is not instrumentable -- do not do anything
               fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassInstrumentationNameNotValid, clsString));
            }
            catch (ApplicationException) {
               // this class is not instrumentable -- do not do anything
               fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapClassNotFound, clsString));
            }
            catch (Exception t) {
               // this class is not instrumentable -- do not do anything
               fFeedback.debug(sModule, fLocalizer.IStringLocalizer_getFormattedLocalizedString(kBootstrapGenericError, clsString), t);
            }
         }
      }
      return ret;
   }

   public virtual void executeBootstrapTransform() {
      // Runs the premain transform of the bootstrap transformer found by setInstrumentation, with
      // this instance as the transformer.
      if (bt != null) {
         bt.executePremainTransform(getAgent(), this);
      } else {
         getFeedback().warn(sModule, "Unable to execute Bootstrap Transformation. A suitable plugin has not been loaded");
      }
   }

   /** IClassLoaderVerifier */
   public virtual void addClassloaderVerifier(IClassLoaderVerifier c) {
      // A null verifier is ignored; otherwise the last verifier added replaces the previous one.
      if (c != null) {
         fClassLoaderVerifier = c;
      }
   }

   /** @see com.wily.introscope.agent.transformer.dynamic.IClassLoaderVerifier#verify(java.lang.ClassLoader) */
   public virtual bool verify(ClassLoaderGlue loader) {
      //default behavior is to return true - i.e. each agent configuration is interested
      //in all class loaders -- this can be overriden by smart configurations.
      return true;
   }

   public virtual String getName() {
      return "AutoProbe Transformer";
   }

   public virtual IIntelligentInstrumentationService getIntelligentInstrumentationService() {
      return fIntelligentInstrumentationService;
   }

   public virtual void setIntelligentInstrumentationService(IIntelligentInstrumentationService svc) {
      fIntelligentInstrumentationService = svc;
   }

   public virtual bool addDynamicDirective(String directive) {
      try {
         // The single directive is parsed into its own DirectivesFile; a parse failure is caught
         // below and returns false.
         DirectivesFile dfile = new DirectivesFile(fPersonality);
         dfile.IDirectiveHandler_handleDirective(directive);
         DGCompilerSettings settings = null;

         CompilerSettingsBuilder b = fSettingsBuilder;
         // The builder kept from the last full load is locked while the directive is applied and
         // settings are generated, so concurrent calls add their directives one at a time.
         lock (b) {
            dfile.applyDirectivesToSettings(b);
            settings = b.generateSettings(fLog);
         }

         // The directive is passed to ReJITUtils only when validation of the new settings
         // succeeds. On failure this method returns false.
         if (setCompilerSettings(settings, false)) {
            // ReJITUtils is told about the directive only after the new settings pass validation
            // and are installed.
            ReJITUtils.AddDynamicDirective(directive);
         }
         else {
            return false;
         }
      }
      catch (Exception e) {
         fFeedback.error(e);
         return false;
      }

      return true;
   }


   /// <summary>
   /// Redefinition callback whose methods do nothing; kEmptyCallback is its only instance.
   /// </summary>
   internal class EmptyClassRedefinitionCallback : IClassRedefinitionCallback {

      public EmptyClassRedefinitionCallback() {
      }

      public virtual void executeOnRedefinition(Type redefinedClass, MemoryStream stream) {
      }

      public virtual void executeOnUnsupportedOperation(UnsupportedDIOperationException exception, Type candidate,
            MemoryStream stream) {
      }
   }

   /** Keeps the first value of the log configuration property. */
   private class LogConfigurationChangeProperty : StringSetConfigurationProperty {

      private AutoProbeTransformer enclosingInstance;

      internal LogConfigurationChangeProperty(AutoProbeTransformer enclosingInstance, String name, String descriptionKey,
            IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name, descriptionKey, feedback, module, localizer) {
         this.enclosingInstance = enclosingInstance;
      }

      /// <summary>
      /// Keeps one value: the element the set's iterator returns first, or null for a null or empty
      /// set.
      /// </summary>
      public override void set_Renamed(Object value) {
         SetGlue newValue = (SetGlue)value;
         enclosingInstance.fLogConfigurationProperty = ((newValue == null) || (newValue.size() == 0)) ? null : (String)newValue.iterator().next();
      }
   }

   /** Listener class for connecting to Enterprise Manager as soon as possible. */
   private class WaitAndExecuteBehaviorAnonymousInnerClassHelper : WaitAndExecuteBehavior {

      private DGCompilerLog synchLog;
      private AutoProbeTransformer enclosingInstance;

      private void InitBlock(DGCompilerLog synchLog, AutoProbeTransformer enclosingInstance) {
          this.synchLog = synchLog;
          this.enclosingInstance = enclosingInstance;
      }

       public AutoProbeTransformer Enclosing_Instance {
          get {
              return enclosingInstance;
          }

      }

      /// <summary>
      /// Passes a null executable to the base and overrides execute instead; the heartbeat and
      /// delay come from createLog.
      /// </summary>
      internal WaitAndExecuteBehaviorAnonymousInnerClassHelper( DGCompilerLog synchLog, AutoProbeTransformer enclosingInstance, IntervalHeartbeat heartbeat, long delay, String behaviorName): base(heartbeat, delay, behaviorName, (WaitAndExecuteBehavior.Executable)null ) {
          InitBlock(synchLog, enclosingInstance);
      }

      /* @see com.wily.util.heartbeat.WaitAndExecuteBehavior#execute() */
      protected override bool execute() {
         IsengardServerConnectionManager isengardHandler = Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection();
         // Returning false leaves the behavior pending until a connected server is available; then
         // the log is registered as both a name and a negotiated-name change listener.
         if (isengardHandler != null && isengardHandler.getConnectedServer() != null && isengardHandler.getConnectedServer().isConnected()) {
            // connected to EM, behavior complete
            Enclosing_Instance.fAgent.IAgent_addNameChangeListener(synchLog);
            Enclosing_Instance.fAgent.IAgent_addNegotiatedNameChangeListener(synchLog);
            return true;
         }
         return false;
      }
   }


   public sealed class LogConfigurationProperty : StringSetConfigurationProperty {
      private AutoProbeTransformer enclosingInstance;

      private void InitBlock(AutoProbeTransformer enclosingInstance) {
         this.enclosingInstance = enclosingInstance;
      }

      public AutoProbeTransformer Enclosing_Instance {
         get {
            return enclosingInstance;
         }
      }

      public LogConfigurationProperty(AutoProbeTransformer enclosingInstance, String name, String descriptionKey, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name, descriptionKey, feedback, module, localizer) {
         InitBlock(enclosingInstance);
      }
   }


   /// <summary>
   /// Adapter that appends each location reported by the dynamic directives service to the list the
   /// caller owns; getCollection returns that same list.
   /// </summary>
   private class IDynamicDirectivesServiceCallbackAnonymousInnerClassHelper : IDynamicDirectivesServiceCallback {
      private DirectivesFileList directives;
      private AutoProbeTransformer enclosingInstance;
      public AutoProbeTransformer Enclosing_Instance {
         get {
            return enclosingInstance;
         }

      }

      public IDynamicDirectivesServiceCallbackAnonymousInnerClassHelper(DirectivesFileList directives, AutoProbeTransformer enclosingInstance) {
          InitBlock(directives, enclosingInstance);
      }
      private void InitBlock(DirectivesFileList directives, AutoProbeTransformer enclosingInstance) {
          this.directives = directives;
          this.enclosingInstance = enclosingInstance;
      }

      public virtual void addToCollection(String directiveLocationOrFile) {
        directives.add(directiveLocationOrFile);
      }

      public virtual CollectionGlue getCollection() {
        return directives;
      }
    }

   /// <summary>
   /// Repository that narrows the delegate's classes to one tracer group; the result is computed on
   /// first use and cached.
   /// </summary>
   private class IRedefinedClassRepositoryAnonymousInnerClassHelper : IRedefinedClassRepository {
      private TracerGroup tracerGroup;
      private AutoProbeTransformer enclosingInstance;
      internal Type[] filteredClasses = null;

      public IRedefinedClassRepositoryAnonymousInnerClassHelper(TracerGroup tracerGroup, AutoProbeTransformer enclosingInstance) {
          InitBlock(tracerGroup, enclosingInstance);
      }

      private void InitBlock(TracerGroup tracerGroup, AutoProbeTransformer enclosingInstance) {
          this.tracerGroup = tracerGroup;
          this.enclosingInstance = enclosingInstance;
      }

      public AutoProbeTransformer Enclosing_Instance {
         get {
            return enclosingInstance;
         }

      }

      /// <summary>
      /// Later calls return the cached array, so classes loaded after the first call are not
      /// included.
      /// </summary>
      public virtual Type[] getAllClassInVM() {
         if (filteredClasses == null) {
            SetGlue classSet = new HashSetGlue();
            Type[] classes = enclosingInstance.fClassRedefinitionDelegate.getRedefinableClassRepository().getAllClassInVM();

            for (int i = 0; i < classes.Length; i++) {
               Type c = classes[i];
               try {
                  var matcher = tracerGroup.getClassMatcher();
                  String className = c.FullName;
                  // A matching class is added together with every loaded class assignable to it,
                  // so if the group matches Base, a loaded Derived : Base is also redefined.
                  if (matcher.IClassMatcher_matches(ClassName.getClassName(className))) {
                     //class matches a pattern
                     classSet.add(c);
                     for (int j = 0; j < classes.Length; j++) {
                        if (c.IsAssignableFrom(classes[j])) {
                           classSet.add(classes[j]);
                        }
                     }
                  }
               }
               catch (InvalidClassNameException) {
                  //proceed as normal to next class
               }
            }
            filteredClasses = (Type[]) classSet.toArray(new Type[0]);
         }
         return filteredClasses;
      }
   }

   /// <summary>
   /// Same adapter as the first callback helper, used by checkDynamicInstrumentationDirective.
   /// </summary>
   private class IDynamicDirectivesServiceCallbackAnonymousInnerClassHelper2 : IDynamicDirectivesServiceCallback {
      private DirectivesFileList directives;
      private AutoProbeTransformer enclosingInstance;
      public AutoProbeTransformer Enclosing_Instance {
         get {
            return enclosingInstance;
         }

      }

      public IDynamicDirectivesServiceCallbackAnonymousInnerClassHelper2(DirectivesFileList directives, AutoProbeTransformer enclosingInstance) {
          InitBlock(directives, enclosingInstance);
      }
      private void InitBlock(DirectivesFileList directives, AutoProbeTransformer enclosingInstance) {
          this.directives = directives;
          this.enclosingInstance = enclosingInstance;
      }

      public virtual void addToCollection(String directiveLocationOrFile) {
        directives.add(directiveLocationOrFile);
      }

      public virtual CollectionGlue getCollection() {
        return directives;
      }
    }


   private sealed class LogSkippedClassesEnabledConfigurationProperty
	   : BooleanConfigurationProperty {

      /// <summary>
      /// Written by the configuration manager through set_Renamed and read by isEnabled.
      /// </summary>
      internal volatile bool value_Renamed;

      internal LogSkippedClassesEnabledConfigurationProperty(IAgent agent) : base(kLogSkippedClassesEnablingProperty,
    		  BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), sModule, agent.IAgent_getStringLocalizer())
   	  {
   	  }

      /** @return whether skipped classes are logged. */
      public bool isEnabled() {
         return value_Renamed;
      }

      public override void set_Renamed(Object newValue) {
    	  value_Renamed = ((BooleanGlue)newValue).booleanValue();
      }
   }

   private sealed class IntelligentInstrumentationEnabledConfigurationProperty : BooleanConfigurationProperty {

      /// <summary>
      /// Written by the configuration manager; read only by the constructor, before the first
      /// directives load.
      /// </summary>
      internal volatile bool value_Renamed;

      internal IntelligentInstrumentationEnabledConfigurationProperty(IAgent agent) : base(kIntelligentInstrumentationEnablingProperty,
    		  BooleanGlue.kTrue, agent.IAgent_getModuleFeedback(), sModule, agent.IAgent_getStringLocalizer())
   	  {
   	  }

      /** @return whether intelligent instrumentation is enabled. */
      public bool isEnabled() {
         return value_Renamed;
      }

      public override void set_Renamed(Object newValue) {
    	  value_Renamed = ((BooleanGlue)newValue).booleanValue();
      }
   }

   /**
    * Heartbeat runnable to monitor changes to directives.
    */
   private sealed class DirectivesCheckHeartbeatBehavior : ITimestampedRunnable {

      /// <summary>
      /// Results of testAndSetDirectivesList: kOK means the list is unchanged, kChanged means the
      /// list changed and a reload is needed, and kInvalid means the new profile has no list, so
      /// nothing is reloaded.
      /// </summary>
      private const int kOK = 0;
      private const int kChanged = 1;
      private const int kInvalid = 2;

      private AutoProbeTransformer enclosingInstance;

      /// <summary>
      /// Set form of the directives list for comparison regardless of order; the array keeps the
      /// same entries as given.
      /// </summary>
      private SetGlue fDirectivesFiles;
      private String[] fDirectivesFilesArray;

      /// <summary>
      /// Profile properties, replaced each time the agent profile file is reread.
      /// </summary>
      private IndexedProperties fProperties;

      internal DirectivesCheckHeartbeatBehavior(AutoProbeTransformer enclosingInstance, String[] directivesFiles, IndexedProperties properties) {
         this.enclosingInstance = enclosingInstance;
         fDirectivesFilesArray = directivesFiles;
         if (fDirectivesFilesArray != null) {
            fDirectivesFiles = new HashSetGlue(ArraysGlue.asList(fDirectivesFilesArray));
         }
         else {
            fDirectivesFiles = new HashSetGlue();
         }
         fProperties = properties;
      }

      /** Execute the check */
      public void ITimestampedRunnable_execute(long nowInMillis) {

         int result = 0;
         // The directives list is checked first; file timestamps are compared only when the list
         // is unchanged, since a changed list reloads anyway.
         result = testAndSetDirectivesList();

         if (result == kOK) {
            if (testAndSetDirectivesTimestamps()) {
               reloadDirectives();
            }
         }
         else if (result == kChanged) {
            // list has changed - reload directives
            reloadDirectives();
         }
      }

      /// <summary>
      /// Steps run in order: flush persisted probe entries, load and install directives, reload
      /// through ReJITUtils, clear tracer shims, then clear the agent's tracer lookup.
      /// </summary>
      private void reloadDirectives() {
         try {
            //flush out all existing probe def entries
            ProbePersistenceService.FlushDirectives();
            // If the load throws, the later steps are skipped and the error is dropped; because
            // the timestamps were already updated, the next reload waits for another change.
            enclosingInstance.loadDirectives(enclosingInstance.fLoader);

            ReJITUtils.ReloadDirectives(true);

            com.melsabex.introscope.autoprobe.dotnet.PreAgentShim.clearTracerShims();

            enclosingInstance.getAgent().IAgent_clearTracerLookup();
         }
         catch (FileNotFoundException) {
            // lost it ... assume transient - ignore until next change is detected
         }
         catch (ClassFileTransformerShouldNotRunException) {
            // ignore here - should be logged properly in real initialization
         }
      }

      private bool testAndSetDirectivesTimestamps() {

         bool result = false;
         try {
            IteratorGlue itr = enclosingInstance.fFileToLastModTimeMap.keySet().iterator();

            // Stops at the first change found and updates only that entry, which is enough because
            // a reload rebuilds the whole map.
            while (itr.hasNext() && !result) {

               FileGlue file = (FileGlue) itr.next();
               if (file.exists()) {
                  long modTime = file.lastModified();

                  long value = ((NumberGlue)(LongGlue)enclosingInstance.fFileToLastModTimeMap.getValue(file)).longValue();
                  // A time of 0 or any time newer than the stored one counts as modified; an older
                  // time does not.
                  if (modTime == 0 || value < modTime) {

                     if (file.isFile()) {
                        if (enclosingInstance.fFeedback.isDebugEnabled()) {
                           enclosingInstance.fFeedback.debug(sModule, "Reloading directives because file " + file + " has been modified.");
                        }
                     }
                     else {
                        if (enclosingInstance.fFeedback.isDebugEnabled()) {
                           enclosingInstance.fFeedback.debug(sModule, "Reloading directives because folder " + file + " has been modified.");
                        }
                     }
                     result = true;
                     enclosingInstance.fFileToLastModTimeMap.put(file, new LongGlue(modTime));
                  }
               }
               else {
                  // file is missing
                  if (file.isFile()) {
                     if (enclosingInstance.fFeedback.isDebugEnabled()) {
                        enclosingInstance.fFeedback.debug(sModule, "Reloading directives because file " + file + " has been removed.");
                     }
                  }
                  else {
                     if (enclosingInstance.fFeedback.isDebugEnabled()) {
                        enclosingInstance.fFeedback.debug(sModule, "Reloading directives because folder " + file + " has been removed.");
                     }
                  }
                  // A missing path triggers a reload without updating its entry; the rebuilt map
                  // leaves the path out, so it is not reported again.
                  result = true;
               }
            }
         } catch ( ThreadAbortException e ) {
             throw e;
         } catch ( Exception t ) {
            enclosingInstance.getFeedback().error("An exception occurred checking directives files");
            enclosingInstance.getFeedback().debug(t);
         }

         return result;
      }



      private int testAndSetDirectivesList() {

         int result = kOK;

         // Only a file-based agent profile is watched; the check fires when its time is newer than
         // the recorded one.
         if (enclosingInstance.fAgentPropFile != null && enclosingInstance.fAgentPropFileLastModTime < enclosingInstance.fAgentPropFile.lastModified()) {

            if (enclosingInstance.getFeedback().isDebugEnabled()) {
               enclosingInstance.getFeedback().debug("AutoProbeTransformer: noticed change to agent property file");
            }
            enclosingInstance.fAgentPropFileLastModTime = enclosingInstance.fAgentPropFile.lastModified();

            // Rereading the profile also updates the recorded time; an error while reading
            // propagates out of the heartbeat run.
            fProperties = enclosingInstance.loadProfilePropertiesFromPropertyFile();

            String[] directivesFiles = enclosingInstance.getDirectivesFiles(fProperties);

            if (directivesFiles != null) {
               SetGlue fileSet = new HashSetGlue(ArraysGlue.asList(directivesFiles));

               // Lists are compared as sets, so reordering "a.pbd,b.pbd" to "b.pbd,a.pbd" stays
               // kOK while adding or removing an entry gives kChanged.
               if (!(object.Equals(fileSet, fDirectivesFiles))) {
                  // file list property has changed
                  result = kChanged;
                  fDirectivesFiles = fileSet;
                  fDirectivesFilesArray = directivesFiles;
               }
            }
            else {
               // A profile with no directives list keeps the current directives and stored list,
               // and the timestamp check is skipped.
               result = kInvalid;
            }
         }
         return result;
      }
   } // DirectivesCheckHeartbeatBehavior
}
}
