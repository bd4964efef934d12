/*
 * Finds agent extension folders from configuration, builds a broker over them, and answers queries
 * about the loaded extensions and their plugins. The constructor resolves the main extension
 * folder and, on Azure, the "lib" folders of bundle directories, and wraps each folder in a
 * locator with the main one first. The broker then loads extensions of the agent type and of the
 * "Eclipse-Plugin" type, and their release and build are logged. Later calls filter the broker's
 * extensions to the agent type, resolve extension assemblies by name through a cache, and create
 * instances from them.
 */
using System;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.@extension;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.@extension
{
    public sealed class ExtensionAdministrator
    {
        /// <summary>
        /// The extension type used to filter the broker's lists in each query method here.
        /// </summary>
        private const string kAgentExtensionType = "Introscope-Agent";

        private IAgent fAgent;

        private ExtendedFile fAgentExtensionDirectory;

        private ExtendedFile[] fExtensionLibDirectories;

        private IExtensionBroker fBroker;

        /// <summary>
        /// Maps a requested extension name to its assembly. Only successful lookups are stored, and
        /// access is guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<string,System.Reflection.Assembly> fNamedAssemblyCache = new Dictionary<string, System.Reflection.Assembly>();

        public ExtensionAdministrator(IAgent agent, IExtensionLocatorPolicy policy)
        {
            Assertion.melsabexAssert(agent != null);
            fAgent = agent;

            // Both folder searches read the agent's properties and feedback channel through
            // fAgent, which is why fAgent is assigned first.
            fAgentExtensionDirectory = findExtensionDirectory(agent);
            fExtensionLibDirectories = findExtensionLibDirectories(agent);
            // A null folder yields a NullExtensionLocator instead of null, so a missing main
            // folder does not leave the main locator null.
            IExtensionLocator mainLocator = createExtensionLocator(policy, fAgentExtensionDirectory);
            Assertion.melsabexAssert(mainLocator != null);
            List<IExtensionLocator> secondaryLocators = new List<IExtensionLocator>();
            secondaryLocators.Add(mainLocator);
            foreach (var f in fExtensionLibDirectories)
            {
                // A lib folder whose locator cannot be created is logged and skipped, and the
                // other folders are still used.
                try
                {
                    IExtensionLocator secondaryLocator = createExtensionLocator(policy, f);
                    secondaryLocators.Add(secondaryLocator);
                }
                catch (Exception ex)
                {
                    getModuleFeedback().error(ex);
                }
            }

            IExtensionLocator[] availableLocators = secondaryLocators.ToArray();
            // In validation mode the broker also gets the validation feedback channel; otherwise
            // that argument is null. Both branches pass the class loader of this class and the
            // agent's indexed properties.
            if (AInstrumentationHelper.isValidate())
            {
                fBroker = new ExtensionBroker(ClassGlue.getClassLoader(typeof(ExtensionAdministrator)), availableLocators, getModuleFeedback(), getStringLocalizer(), AInstrumentationHelper.getValidationFeedbackChannel(), (agent.IAgent_getIndexedProperties()));
            }
            else
            {
                fBroker = new ExtensionBroker(ClassGlue.getClassLoader(typeof(ExtensionAdministrator)), availableLocators, getModuleFeedback(), getStringLocalizer(), null, (agent.IAgent_getIndexedProperties()));
            }

            ((ExtensionBroker) fBroker).loadExtensions(new string[] { kAgentExtensionType, "Eclipse-Plugin" });

            // This runs after the broker has loaded the "Introscope-Agent" and "Eclipse-Plugin"
            // extensions, so only the loaded extensions of the agent type are logged.
            logExtensionVersions();
        }

        private IAgent getAgent()
        {
            return fAgent;
        }

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return getAgent().IAgent_getModuleFeedback();
        }


        private IStringLocalizer getStringLocalizer()
        {
            return getAgent().IAgent_getStringLocalizer();
        }

        /// <summary>
        /// Finds the extension assembly by name, looks up typeName in it and calls the constructor
        /// that matches args. If the assembly is not found, nothing is created. If creation fails,
        /// including when the type is missing, the error is logged. In both cases null is returned
        /// as T.
        /// </summary>
        public T CreateExtensionInstance<T>(string extensionName, string typeName, params object[] args)
        {
            object instance = null;
            var sourceAssembly = GetExtensionAssemblyByName(extensionName);
            if(sourceAssembly != null)
            {
                var instanceType = sourceAssembly.GetType(typeName);
                try
                {
                    instance = Activator.CreateInstance(instanceType, args);
                }
                catch (Exception ex)
                {
                    getModuleFeedback().error("Failed to create " + extensionName + ":" + typeName, ex);
                }
            }
            return (T)instance;
        }

        private System.Reflection.Assembly GetExtensionAssemblyByName(string name)
        {
            System.Reflection.Assembly assembly = null;
            lock (fNamedAssemblyCache)
            {
                // A miss is not cached, so an unknown name rescans all extensions on every call.
                if(!fNamedAssemblyCache.TryGetValue(name, out assembly))
                {
                    var extensions = fBroker.IExtensionBroker_getExtensions();
                    foreach (var extension in extensions)
                    {
                        var candidateAssembly = extension.IExtension_getAssembly();
                        // Accepts either assembly naming: for name "Foo", an assembly named
                        // "Foo.ext" or "Foo.netcore.ext". The first match in broker order wins.
                        if (candidateAssembly.GetName().Name == name + ".ext"
                            || candidateAssembly.GetName().Name == name + ".netcore.ext")
                        {
                            fNamedAssemblyCache[name] = candidateAssembly;
                            assembly = candidateAssembly;
                            break;
                        }
                    }
                }
            }
            return assembly;
        }

        /// <summary>
        /// Reads "introscope.agent.ext.directory". A missing or empty value gives null. An absolute
        /// path is used as is, and a relative one is resolved against the folder that holds the
        /// configuration file, which works only when the configuration is a file. Any result that
        /// does not exist or is not a directory is logged and turned into null.
        /// </summary>
        private ExtendedFile findExtensionDirectory(IAgent agent)
        {
            IModuleFeedbackChannel moduleFeedback = getModuleFeedback();
            IStringLocalizer stringLocalizer = getStringLocalizer();

            moduleFeedback.info(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Looking_For_Directory_Key", "introscope.agent.ext.directory"));
            string locationSpecifiedInConfiguration = (string) agent.IAgent_getIndexedProperties().getValue("introscope.agent.ext.directory");

            if ((locationSpecifiedInConfiguration == null) || locationSpecifiedInConfiguration.Equals(""))
            {
                moduleFeedback.info(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Property_Not_Configured", "introscope.agent.ext.directory"));
                return null;
            }

            ExtendedFile foundExtensionDirectory = null;

            if (ExtendedFile.isAbsolutePath(locationSpecifiedInConfiguration))
            {
                foundExtensionDirectory = new ExtendedFile(locationSpecifiedInConfiguration);
            }
            else
            {
                com.melsabex.util.resource.IResource configurationResource = agent.IAgent_getConfigurationResource();
                Assertion.melsabexAssert(configurationResource != null);
                if (configurationResource != null)
                {
                    if (configurationResource.IResource_isFileResource())
                    {
                        // For a configuration file at /opt/agent/agent.profile and a setting of
                        // "ext", the folder checked is /opt/agent/ext.
                        foundExtensionDirectory = new ExtendedFile(new FileGlue(configurationResource.IResource_getLocation()).getParent(), locationSpecifiedInConfiguration);
                    }
                    else
                    {
                        // A relative path cannot be resolved against a resource that is not a
                        // file, so the result stays null.
                        moduleFeedback.error(stringLocalizer.IStringLocalizer_getLocalizedString("Agent_Extension_Cannot_Use_Relative_Path_For_System_Resource"));
                    }
                }
            }

            if ((foundExtensionDirectory != null) && (!foundExtensionDirectory.exists()))
            {
                moduleFeedback.error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Directory_Not_Found", foundExtensionDirectory.safeGetCanonicalPath()));
                foundExtensionDirectory = null;
            }

            if ((foundExtensionDirectory != null) && (!foundExtensionDirectory.isDirectory()))
            {
                moduleFeedback.error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Directory_Not_A_Directory", foundExtensionDirectory.safeGetCanonicalPath()));
                foundExtensionDirectory = null;
            }

            if (foundExtensionDirectory != null)
            {
                moduleFeedback.info(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Directory_Found", foundExtensionDirectory.safeGetCanonicalPath()));
            }
           
            return foundExtensionDirectory;
        }

        /// <summary>
        /// Collects the bundle folders to load. An absolute setting is used as is. A relative one
        /// is looked up as "&lt;sibling&gt;/melsabex/&lt;setting&gt;" under every child of the
        /// folder two levels above the configuration file's folder. The result is then filtered by
        /// the comma-separated bundle list, where "*" means all.
        /// </summary>
        public static string[] getExtensionDirectories(IAgent agent)
        {
            // Defaults to "extensions" when the property is not set.
            var propsavail = agent.IAgent_getIndexedProperties().getProperty("introscope.agent.extensions.directory", "extensions");
            var extensionProps = propsavail;

            List<String> scannedPluginsPath = new List<String>();

            if (ExtendedFile.isAbsolutePath(extensionProps))
            {
                agent.IAgent_getModuleFeedback().debug("Scanning " + extensionProps);
                scannedPluginsPath.Add(extensionProps);
            }
            else
            {
                // Example: with the configuration at /a/b/c/agent.profile, the walk climbs from
                // /a/b/c to /a/b to /a. For each entry listed in /a, it checks that entry's
                // "melsabex/extensions" folder.
                var propFile = agent.IAgent_getConfigurationResource().IResource_getLocation();
                var propFileObject = new FileGlue(propFile);
                var melsabexAppServerDir = propFileObject.getParentFile();
                // A path too short to climb that far leaves the directory null, and no folders are
                // scanned.
                if (melsabexAppServerDir != null)
                {
                    melsabexAppServerDir = melsabexAppServerDir.getParentFile();
                }
                if (melsabexAppServerDir != null)
                {
                    melsabexAppServerDir = melsabexAppServerDir.getParentFile();
                }
                if (melsabexAppServerDir != null && melsabexAppServerDir.list() != null)
                {
                    foreach (var aDir in melsabexAppServerDir.list())
                    {
                         agent.IAgent_getModuleFeedback().debug("Scanning root " + aDir);
                         FileGlue ChildOfMelsabexAppServer = new FileGlue(aDir);
                         FileGlue melsabexDir = new FileGlue(ChildOfMelsabexAppServer, "melsabex");
                         FileGlue extensionDir = new FileGlue(melsabexDir, extensionProps);
                         if (extensionDir.isDirectory())
                         {
                             scannedPluginsPath.Add(extensionDir.getAbsolutePath());
                         }

                    }
                }
            }

            // Bundle filter: "*" keeps every entry. Any other value is split on commas without
            // trimming, so "A,B" keeps entries named A and B, while "A, B" looks for a name with a
            // leading space.
            var extbundlesavail = agent.IAgent_getIndexedProperties().getProperty("introscope.agent.extensions.bundles.load", "*");
            var loadAll = extbundlesavail == "*";
            var loadOnlySelected = new List<string>(extbundlesavail.Split(new char[] {','}, StringSplitOptions.None));
            List<string> dll = new List<string>();
            foreach (var directory in scannedPluginsPath)
            {
                agent.IAgent_getModuleFeedback().debug("Scanning " + directory);
                try
                {
                    FileGlue location = new FileGlue(directory);

                    // Each entry of each scanned folder is a candidate bundle, matched by its own
                    // name. A folder that cannot be listed is logged, and the other folders are
                    // still scanned.
                    foreach (var subDir in location.list())
                    {
                        FileGlue curr = new FileGlue(subDir);
                        if (loadAll || loadOnlySelected.Contains(curr.getName()))
                        {
                            agent.IAgent_getModuleFeedback().debug("Added " + subDir);
                            dll.Add(subDir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    agent.IAgent_getModuleFeedback().error(ex);
                }

            }

            // The result holds bundle entries, not the scanned parent folders, and
            // findExtensionLibDirectories looks for "lib" under each entry.
            return dll.ToArray();
        }

        private ExtendedFile[] findExtensionLibDirectories(IAgent agent)
        {
            List<ExtendedFile> determinedDirectories = new List<ExtendedFile>();
            
            // Lib folders are gathered only when running on Azure. Elsewhere the list is empty and
            // only the main locator is used.
            if (MelsabexUtilities.IsAzure)
            {
                // Any failure ends the scan silently and keeps the lib folders found so far.
                try
                {
                    var scannedPluginsPath = getExtensionDirectories(agent);
                    foreach (var extension in scannedPluginsPath)
                    {
                        FileGlue extensionDir = new FileGlue(extension);
                        FileGlue libdir = new FileGlue(extensionDir, "lib");

                        if (libdir.isDirectory())
                        {
                            ExtendedFile fileToAdd = new ExtendedFile(extensionDir, "lib");
                            determinedDirectories.Add(fileToAdd);
                            getModuleFeedback().info("Added lib folder" + fileToAdd.getAbsolutePath());

                        }
                    }

                }
                catch (Exception) { }

            }
            
            return determinedDirectories.ToArray();
        }

        private IExtensionLocator createExtensionLocator(IExtensionLocatorPolicy policy, ExtendedFile extensionDirectory)
        {
            IExtensionLocator locator = null;
            if (extensionDirectory != null)
            {
                locator = policy.createExtensionLocator(getModuleFeedback(), getStringLocalizer(), extensionDirectory);
            }
            else
            {
                locator = new NullExtensionLocator();
            }
            return locator;
        }

        /// <summary>
        /// Returns defaultValue when the extension's attributes lack the key; an empty value is
        /// returned as is.
        /// </summary>
        private string getAttribute(IExtension extension, string attributeName, string defaultValue)
        {
            string attributeValue = extension.IExtension_getAttributes().getValue(attributeName);
            if (attributeValue != null)
            {
                return attributeValue;
            }
            return defaultValue;
        }

        private void logExtensionVersions()
        {
            IExtension[] agentExtensions = fBroker.IExtensionBroker_getFilteredExtensionList(kAgentExtensionType);
            foreach (var ext in agentExtensions)
            {
                string extensionName = ext.IExtension_getName();
                // Missing attributes appear as "<Unknown Release>" or "<Unknown Build>" in the log
                // line.
                string release = getAttribute(ext, "com-melsabex-Release", "<Unknown Release>");
                string build = getAttribute(ext, "com-melsabex-Build", "<Unknown Build>");
                getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Release_And_Build", extensionName, release, build));
            }
        }

        public ExtendedFile getAgentExtensionDirectory()
        {
            return fAgentExtensionDirectory;
        }

        /// <summary>
        /// Returns only plugins of agent-type extensions; EventNoticerLoader calls this with the
        /// "eventnoticer" type.
        /// </summary>
        public IPlugin[] getAgentPluginsByType(string pluginType)
        {
            return fBroker.IExtensionBroker_getFilteredPluginList(kAgentExtensionType, pluginType);
        }

        /// <summary>
        /// Registers each agent extension's class loader with the server connection under its key.
        /// Extensions with a null or empty key are skipped.
        /// </summary>
        public void registerExtensionClassloaders(IsengardServerConnectionManager serverConn)
        {
            var filteredList = fBroker.IExtensionBroker_getFilteredExtensionList(kAgentExtensionType);
            foreach (var ext in filteredList)
            {
                var classloaderKey = ext.IExtension_getClassloaderKey();
                if ((classloaderKey != null) && (classloaderKey.Length > 0))
                {
                    serverConn.registerClassloader(classloaderKey, ext.IExtension_getClassLoader());
                }
            }
        }

        /// <summary>
        /// Applies the same agent-type filter as getAgentPluginsByType but returns the extensions
        /// themselves.
        /// </summary>
        public IExtension[] GetExtensionsFromAssemblyExtensions()
        {
            return fBroker.IExtensionBroker_getFilteredExtensionList(kAgentExtensionType);
        }
    }
}
