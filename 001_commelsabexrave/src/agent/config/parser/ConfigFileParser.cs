using System;
using System.Text;
using System.Xml;
using System.IO;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.introscope.agent;
using com.melsabex.rave.agent.ds;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.rave.agent.config.parser
{
    /// <summary>
    /// Class parsing the dteConfig.xml file to create the necessary data sources.
    /// </summary>
    public class ConfigFileParser
    {
        /// <summary>
        /// Version strings for the configuration format; nothing in this class compares against
        /// them.
        /// </summary>
        public const String CURRENT_VERSION = "8.0";
        public const String VERSION_71 = "7.1";
        private const String CHANGE_DETECTOR = "change-detector";
        private const String CLASS = "class";
        private const String NAME = "name";
        private const String DISPLAY_NAME = "displayName";
        private const String DATA_SOURCE_INST = "datasource-instance";
        private const String DATA_SOURCE_TYPE = "datasource-type";
        private const String BATCH_SIZE = "batch-size";
        /// <summary>
        /// When set to "true" or "false" (case ignored), this property decides the path separator
        /// for jarFile paths that do not contain ${path.separator}; any other value is treated as
        /// unset.
        /// </summary>
        private const String assumeWindowsProperty = "introscope.changeDetector.config.assumeWindows";
        
        /// <summary>
        /// Map of the various type of data sources (ie keys are type name (ie) and values are the fully qualified names of the
        /// corresponding classes
        /// </summary>		           
        protected internal HashMapGlue fElementTypeToParserMap;
        
        /// <summary>
        /// Agent
        /// </summary>
        private IAgent fAgent;
        
        /// <summary>
        /// Mechanism to report feedback
        /// </summary>
        private IModuleFeedbackChannel fFeedback;
        
        /// <summary>
        /// Localizer
        /// </summary>
        private IStringLocalizer fLocalizer;
        
        /// <summary>
        /// Container for all the listeners
        /// </summary>
        private IListenerContainer fListenerContainer;
        
        /// <summary>
        /// Names of data source instances already accepted, so that a repeated name is rejected; it
        /// can be seeded through the constructor or through resetParser.
        /// </summary>
        private SetGlue fContexts;
        //map of data source name -> newly generated element. 
        private HashMapGlue fUpdatedDataSourceConfigElements;
        //map of data source name -> newly overriding element. 
        private HashMapGlue fOverridingDataSourceConfigElements;
        //cached DOM document of old (not yet updated) config file. 
        private XmlDocument fCachedDocument;
        /// <summary>
        /// Supplies the default event batch size when a datasource-instance has no batch-size
        /// attribute.
        /// </summary>
        private IAgentConfiguration fConfig;
        
        public ConfigFileParser(IListenerContainer listenerContainer, IAgentConfiguration config, com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer) : this(listenerContainer, config, new com.melsabex.dotnetglue.java.util.HashSetGlue(), agent, feedback, localizer)
        {
        }
        
        /// <summary>
        /// Seeding existingContexts with names from an earlier parse makes a reparse reject those
        /// names as duplicates.
        /// </summary>
        public ConfigFileParser(IListenerContainer listenerContainer, IAgentConfiguration config, com.melsabex.dotnetglue.java.util.HashSetGlue existingContexts, com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer)
        {
            fListenerContainer = listenerContainer;
            fAgent = agent;
            fFeedback = feedback;
            fLocalizer = localizer;
            fElementTypeToParserMap = new HashMapGlue();
            fContexts = existingContexts;
            fUpdatedDataSourceConfigElements = new HashMapGlue();
            fOverridingDataSourceConfigElements = new HashMapGlue();
            fConfig = config;
        }

        /// <summary>
        /// Resets the parser
        /// </summary>
        /// <param name="contexts">updated Map of context information</param>
        public virtual void resetParser(HashSetGlue contexts)
        {
            // Type registrations and pending updated or overriding elements from the last parse
            // are dropped, so nothing stale gets written back after a reparse.
            fElementTypeToParserMap.clear();
            fContexts = contexts;
            fUpdatedDataSourceConfigElements.clear();
            fOverridingDataSourceConfigElements.clear();
            // Until parse succeeds again there is no cached document to rewrite.
            fCachedDocument = null;
        }
        
        /// <summary>
        /// Parses the 'dteConfig.xml' file and creates the necessary data sources.
        /// </summary>
        /// <param name="input">stream whose conrrent we want to parse</param>
        public virtual void parse(Stream input)
        {
			XmlSourceSupport src = new XmlSourceSupport(input);
			
			XmlDocument document;
			try
			{
				XmlDocument dummy = new XmlDocument();
				// Any XML or IO failure is reported and the method returns without parsing
				// anything and without caching a document.
				document = SupportClass.ParseDocument(dummy, src);
			}
			catch (XmlException e)
			{
				fFeedback.error("Fatal error, config file will not be parsed!", e);
				return ;
			}
			catch (/* IO */System.IO.IOException e)
			{
				fFeedback.error("Fatal error, config file will not be parsed!", e);
				return ;
			}
			
			// parseDocument runs before the document is cached, and the cached tree is later the
			// base that updateDocument rewrites.
			parseDocument(document);
			
			fCachedDocument = document;
		}
        
        /// <summary>
        /// Updates the XML document provided.  Typically, the document passed in should be the one that was cached during
        /// ConfigFile.parse(InputStream) and the new or updated document tree should be written back to the config file.
        /// The out parameter is written to in UTF-8 encoding.
        /// </summary>
        /// <param name="out_Renamed">Output stream.</param>
        /// <param name="isOverridingExistingDocument">boolean indicating a full document override is occuring</param>
        private void  updateDocument(System.IO.Stream out_Renamed, bool isOverridingExistingDocument)
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();

            // The system line separator decides whether \n is expanded to \r\n when the document
            // is written; when none is available, \n is kept.
            String feedbackLine = com.melsabex.dotnetglue.java.lang.SystemGlue.getProperty("line.separator");

            if (feedbackLine == null)
            {
                feedbackLine = "\n"; //Default to the UNIX new line character
            }

            // The root element is rebuilt by hand, and updateDocument(XmlDocument, ...) writes
            // only the root's children between these tags.
            buffer.Append("<change-detector>");

            updateDocument(fCachedDocument, isOverridingExistingDocument, buffer);

            buffer.Append("</change-detector>");

            //Replace the new line with whatever is defined in the system
            if (feedbackLine.Equals("\r\n"))
            {
                //System did not want the newlines stripped out so rebuild w/ '\r' in them
                System.String repl = buffer.ToString();
                buffer = new System.Text.StringBuilder();
                int offset = 0;
                // Each \n becomes \r\n, and one more separator is added after the last segment, so
                // the output always ends with a line break. Example: "a\nb" becomes "a\r\nb\r\n".
                while (offset != - 1)
                {
                    int nextIndex = repl.IndexOf('\n', offset);
                    if (nextIndex == - 1)
                    {
                        buffer.Append(repl.Substring(offset));
                        buffer.Append(feedbackLine);
                        offset = - 1;
                    }
                    else
                    {
                        buffer.Append(repl.Substring(offset, (nextIndex) - (offset)));
                        buffer.Append(feedbackLine);
                        offset = nextIndex + 1;
                    }
                }
            }
            // The string goes to bytes through SupportClass helpers and then back, and only
            // sBytes.Length bytes are written.
            sbyte[] sBytes = SupportClass.ToSByteArray(SupportClass.ToByteArray(buffer.ToString()));
            out_Renamed.Write(SupportClass.ToByteArray(sBytes), 0, sBytes.Length);
            // After an override the updated map is kept, so configHasElementsThatNeedOnlyUpdating
            // can still report the elements that need only updating; a normal update clears it.
            if (!isOverridingExistingDocument)
            {
                fUpdatedDataSourceConfigElements.clear();
            }
            // Overriding elements are cleared after either kind of write.
            fOverridingDataSourceConfigElements.clear();
        }
        
        /// <summary> Replaces the XML document entirely with the provided stream. Typically, the document passed in should be a
        /// the one that was cached during ConfigFile.parse(InputStream) and the new or updated document tree should be
        /// written back to the config file.
        /// The out parameter is written to in UTF-8 encoding.
        /// 
        /// </summary>
        /// <param name="out_Renamed">Output stream.
        /// </param>
        public virtual void  overrideDocument(System.IO.Stream out_Renamed)
        {
            updateDocument(out_Renamed, true);
        }
        
        /// <summary> Updates the XML document provided.  Typically, the document passed in should be the one that was cached during
        /// ConfigFile.parse(InputStream) and the new or updated document tree should be written back to the config file.
        /// The out parameter is written to in UTF-8 encoding.
        /// 
        /// </summary>
        /// <param name="out_Renamed">Output stream.
        /// </param>
        public virtual void  updateDocument(System.IO.Stream out_Renamed)
        {
            updateDocument(out_Renamed, false);
        }
        
        /// <summary> Updates the XMLDocument tree model of the old, cached document with any changes for the data source defined in
        /// fUpdatedDataSourceConfigElements.  No checks are made in this method to determine which database are changing. 
        /// Changes are written throughout the document in the appropriate nodes of the document tree.
        /// 
        /// </summary>
        /// <param name="document">Document that contains the input document
        /// </param>
        /// <param name="isOverridingExistingDocument">boolean indicating a full document override is occuring.
        /// </param>
        private void updateDocument(XmlDocument document, bool isOverridingExistingDocument, System.Text.StringBuilder out_Renamed)
        {
            //Get the logical root of the document, which is represented in the document as sibling nodes to the
            //physical root.
            XmlNode root = document.DocumentElement;
            // A cached document whose root element is not change-detector produces no children, so
            // the caller still writes an empty change-detector pair.
            System.String rootName = root.Name;
            if (!CHANGE_DETECTOR.Equals(rootName))
            {
                fFeedback.error("Fatal error, mal-formed rave configuration file!");
                return ;
            }
            root = root.FirstChild;
            for (; root != null; root = root.NextSibling)
            {
                if (root is XmlElement)
                {
                    // Only datasource-instance elements can be swapped for regenerated ones; every
                    // other element is copied unchanged.
                    if (DATA_SOURCE_INST.Equals(root.Name))
                    {
                        updateAndWriteElementIfNeeded((XmlElement)root, isOverridingExistingDocument, out_Renamed);
                    }
                    else
                    {
                        out_Renamed.Append(root.OuterXml);
                    }
                    continue;
                }
                // Comments and text are written through XmlTextWriter so that their escaping is
                // kept; any other node kind is written with ToString.
                if (root is XmlComment || root is XmlText)
                {
                    System.IO.StringWriter writer = new System.IO.StringWriter();
                    XmlTextWriter xmlWriter = new XmlTextWriter(writer);
                    if (root is XmlComment)
                    {
                        ((XmlComment) root).WriteTo(xmlWriter);
                    }
                    else
                    {
                        ((XmlText) root).WriteTo(xmlWriter);
                    }
                    out_Renamed.Append(writer.GetStringBuilder());
                }
                else
                {
                    out_Renamed.Append(root.ToString());
                }
            }
        }
        
        /// <summary> Attempts to update and write an element of the document tree in contexts for the data source to the destination StringBuilder, 
        /// if the element was updated.  This method also performs error checking and resiliency if any parsing errors occur
        /// while attempting to update the document.
        /// 
        /// </summary>
        /// <param name="element">Element which is a data source instance to update in the destination string builder
        /// </param>
        /// <param name="isOverridingExistingDocument">boolean indicating a full document overriding is occuring.
        /// </param>
        private void  updateAndWriteElementIfNeeded(XmlElement element, bool isOverridingExistingDocument, System.Text.StringBuilder out_Renamed)
        {
            System.String name = "<undef>";
            try
            {
                name = ElementParserHelper.getRequiredAttribute(element, NAME);
                // An override replaces only elements from the overriding map; a normal update
                // replaces those from the updated map. Every other instance is copied as it
                // stands.
                HashMapGlue context_Renamed_Const = isOverridingExistingDocument?fOverridingDataSourceConfigElements:fUpdatedDataSourceConfigElements;
                if (context_Renamed_Const.containsKey((System.Object) name))
                {
                    XmlElement newElement = (XmlElement) context_Renamed_Const.getValue((System.Object) name);
                    out_Renamed.Append(newElement.OuterXml);
                }
                else
                {
                    out_Renamed.Append(element.OuterXml);
                }
            }
            catch (ConfigException e)
            {
                // An instance whose name attribute cannot be read is dropped from the written
                // output, not copied.
                fFeedback.error("Could not parse context " + name + "; Context will be ignored!", e);
            }
        }
        
        /// <summary> Returns true if the document needs updating; false otherwise.</summary>
        public virtual bool configNeedsUpdating()
        {
            return !fUpdatedDataSourceConfigElements.isEmpty();
        }
        
        /// Returns true if the document needs overriding; false otherwise.
        public virtual bool configNeedsOverriding()
        {
            return !fOverridingDataSourceConfigElements.isEmpty();
        }
        
        /// <summary>
        /// Returns true if the document needs to have some of its data source elements updated.
        /// </summary>
        public virtual bool configHasElementsThatNeedOnlyUpdating()
        {
            if (fUpdatedDataSourceConfigElements.isEmpty())
            {
                return false;
            }
            // Because an overriding entry is always added with an updated entry of the same name,
            // equal sizes mean every updated element is also overriding. Example: 3 updated and 1
            // overriding gives true.
            return !(fUpdatedDataSourceConfigElements.size() == fOverridingDataSourceConfigElements.size());
        }


        /// <summary>
        /// Parses a given document.
        /// </summary>
        /// <param name="document"> The <code>Document</code> to parse.
        /// </param>
        private void parseDocument(XmlDocument document)
        {
            XmlNode root = document.DocumentElement;
            String rootName = root.Name;
            if (!CHANGE_DETECTOR.Equals(rootName))
            {
                fFeedback.error("Fatal error, mal-formed rave configuration file!");
                return ;
            }

            // first traversal - loading the data source type definitions
            XmlNode element = root.FirstChild;
            // All types are registered in a first pass so that an instance can refer to a type
            // declared later in the file.
            for (; element != null; element = element.NextSibling)
            {
                if ((element is XmlElement) && (DATA_SOURCE_TYPE.Equals(element.Name)))
                {
                    addDataSource((XmlElement) element);
                }
            }

            // second traversal - creating data source instances and running collections 
            element = root.FirstChild;
            for (; element != null; element = element.NextSibling)
            {
                if (element is XmlElement)
                {
                    if (DATA_SOURCE_INST.Equals(element.Name))
                    {
                        parseElement((XmlElement) element);
                    }
                    else if (!DATA_SOURCE_TYPE.Equals(element.Name))
                    {
                        // Only datasource-type and datasource-instance are expected as children;
                        // other elements are reported and skipped.
                        fFeedback.error("Unknown element " + element.Name + " will be skipped!");
                    }
                }
            }
        }

        private void addDataSource(XmlElement element)
        {
            String dsName = null;
            String dsClassName = null;
            String dsJarFile = null;
            try
            {
                // If name or class is missing, the error is reported and loading still goes on
                // with null values.
                dsName = ElementParserHelper.getRequiredAttribute(element, NAME);
                dsClassName = ElementParserHelper.getRequiredAttribute(element, CLASS);
                dsJarFile = ElementParserHelper.getOptionalAttribute(element, "jarFile");
            }
            catch (ConfigException ce)
            {
                fFeedback.error("Could not register data source!", ce);
            }
            Type clazz = null;
            try
            {
                // Without jarFile the class is looked up by name. With jarFile the paths are only
                // resolved and checked as URIs, and the class is still loaded through the parser's
                // own type.
                if (dsJarFile == null)
                {
                    clazz = com.melsabex.dotnetglue.java.lang.ClassGlue.forName(dsClassName);
                    fElementTypeToParserMap.put(dsName, clazz);
                }
                else
                {
                    try
                    {
                        String[] driverURLStrings = getDriverURLStrings(dsJarFile);
                        //verify that all paths are actually files
                        getURLFromStrings(driverURLStrings);
                        // getDriverURLStrings and getURLFromStrings only validate here; their
                        // results are not passed to the loader.
                        ClassLoaderGlue classLoader = new ClassLoaderGlue(typeof(ConfigFileParser));
                        clazz = classLoader.loadClass(dsClassName);
                        // A registration under a name that was already registered replaces the
                        // earlier class.
                        fElementTypeToParserMap.put(dsName, clazz);
                    }
                    catch (PropertyNotFoundException ex)
                    {
                        fFeedback.error("Property in jarFile attribute for data source " + dsName + " could not be resolved.  Data source not registered!");
                        fFeedback.verbose(ex);
                    }
                    catch (UriFormatException ex)
                    {
                        fFeedback.error("Malformed URL Exception caught while creating URLs based on jarFile attribute for data source " + dsName + ".  Data source not registered!");
                        fFeedback.verbose(ex);
                    }
                    catch (System.Security.SecurityException e)
                    {
                        fFeedback.error("Class " + dsClassName + " for data source " + dsName + " could not be loaded due to security permissions. Data souce not registered!");
                        fFeedback.verbose(e);
                    }
                }
            }
            catch (TypeLoadException)
            {
                fFeedback.error("Class " + dsClassName + " for data source " + dsName + " not found. Data souce not registered!");
            }
        }
        
        private void  parseElement(XmlElement element)
        {
            System.String name = "<undef>";
            try
            {
                name = ElementParserHelper.getRequiredAttribute(element, NAME);
                // Duplicate names are rejected before anything is created, and the name is
                // recorded only after setup finishes without a ConfigException.
                if (fContexts.contains((System.Object) name))
                {
                    throw new ConfigException("A context with this name (" + name + ") already exists!");
                }
                if (!isValidDataSourceName(name))
                {
                    throw new ConfigException("Invalid context name.  Context name cannot include the following characters: \\, /, #, ?, \", <, >, |.  Use the displayName attribute if you wish to have a datasource that is identified by a string with one of these elments");
                }
                String displayName = ElementParserHelper.getOptionalAttribute(element, DISPLAY_NAME);
                if (displayName == null)
                {
                    displayName = name;
                }
                System.String context_Renamed = ElementParserHelper.getRequiredAttribute(element, "type");
                // The batch-size attribute overrides the agent-wide EVENT_BATCH_SIZE property.
                int eventBatchSize = ElementParserHelper.getOptionalIntegerAttribute(element, BATCH_SIZE, ((IConfiguration) fConfig).getProperty(IAgentConfiguration_Fields.EVENT_BATCH_SIZE, IAgentConfiguration_Fields.EVENT_BATCH_SIZE_DEF));
                System.Type clazz = (System.Type) fElementTypeToParserMap.getValue((System.Object) context_Renamed);
                if (clazz == null)
                {
                    throw new ConfigException("Datasource type \"" + context_Renamed + "\" for datasource instance \"" + name + "\" is unknown.  Please verify that the correct type is being used and is defined.");
                }
                IDataSourceConfig config;
                try
                {
                    config = (IDataSourceConfig) System.Activator.CreateInstance(clazz);
                }
                catch (System.MethodAccessException iae)
                {
                    throw new ConfigException("Could not create parser: " + clazz.FullName + "\n" + iae);
                }
                catch (System.UnauthorizedAccessException iae)
                {
                    throw new ConfigException("Could not create parser: " + clazz.FullName + "\n" + iae);
                }
                // initConfig reports its own errors and returns, so even when the instance fails
                // to start, its name is still recorded and its updated element is still queued.
                initConfig(config, name, displayName, element, eventBatchSize);
                if (config is IUpdatingDataSourceConfig)
                {
                    XmlElement newElement = ((IUpdatingDataSourceConfig) config).getUpdatedXMLElement();
                    if (newElement != null)
                    {
                        // Every regenerated element is queued for update; it is also queued for
                        // override only when the config does not ask for the existing element to
                        // be backed up.
                        fUpdatedDataSourceConfigElements.put(name, newElement);
                        if (!((IUpdatingDataSourceConfig) config).shouldExistingElementBeBackedUp())
                        {
                            fOverridingDataSourceConfigElements.put(name, newElement);
                        }
                    }
                }
                fContexts.add(name);
            }
            catch (ConfigException e)
            {
                fFeedback.error("Could not parse context " + name + "; Context will be ignored!", e);
            }
        }
        
        /// <summary>
        /// Initialize a given configuration.
        /// In particular:
        /// - parses the config element and create the corresponding agent;
        /// - creates a new context metric;
        /// - registers a corresponding event listener;
        /// - register a corresponding ManagementClient.Task instance.
        /// </summary>
        /// <param name="config">configuration
        /// </param>
        /// <param name="contextName">agent context name
        /// </param>
        /// <param name="contextDisplayName">name displayed in the gui
        /// </param>
        /// <param name="dataSourceRoot">XML element encapsulating the configuration
        /// </param>
        /// <param name="eventBatchSize">how many data source events to collect at once
        /// </param>
        protected internal virtual void  initConfig(IDataSourceConfig config, System.String contextName, System.String contextDisplayName, XmlElement dataSourceRoot, int eventBatchSize)
        {
            IPolledDataSource collection;
            /*
            *  Get the collection.  The collection should not start running
            *  anything, it simply prepares a tasks.
            */
            try
            {
                // parseConfig must only prepare the task and not start it; any exception means the
                // data source is skipped and nothing else is registered.
                collection = config.parseConfig(dataSourceRoot, fAgent, fFeedback, fLocalizer);
            }
            catch (System.Exception e2)
            {
                //Catch all exceptions thrown from init and log them.
                //Don't worry about any resources allocated because we are exiting.
                fFeedback.error("Error while parsing configuration element for " + contextName + "/" + config.getDataSourceType() + ". Data source WILL NOT be run!", e2);
                return ;
            }
            
            IDataSourceListener listener;
            try
            {
                //for text based collections, we won't support batch at this level
                eventBatchSize = config.supportsEventBatching() ? eventBatchSize: 1;
                // The listener is keyed by context name, and the task id is built as type:name.
                // Example: "file:logs".
                listener = fListenerContainer.getListener(contextName, contextDisplayName, config.getDataSourceType(), config.supportsEventDeletion(), eventBatchSize);
                listener.addCollectionTask(collection, config.getMainTaskSchedule(), config.getDataSourceType() + ":" + contextName);
            }
            catch (com.melsabex.rave.agent.ds.exception.StopCollectionException)
            {
                fFeedback.error("Collection " + contextName + "/" + config.getDataSourceType() + " failed to start and will not run!");
            }
        }
        
        /// <summary>
        /// Method that determines whether or not a given data source name is valid
        /// </summary>
        /// <param name="dsName">name of the data source
        /// </param>
        /// <returns> true if the data source name is valid
        /// </returns>
        public static bool isValidDataSourceName(System.String dsName)
        {
            System.Char[] chars = dsName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // These characters are refused in instance names; displayName carries any label
                // that needs them. The exception message in parseElement lists # as refused, but
                // this list does not refuse it, and it does refuse : and @.
                switch (chars[i])
                {
                    
                    case '\"': 
                    case '/': 
                    case ':': 
                    case '<': 
                    case '>': 
                    case '?': 
                    case '@': 
                    case '\\': 
                    case '|': 
                        return false;
                    
                    default: 
                        break;
                    
                }
            }
            return true;
        }
        
        /// <summary> 
        /// Convert the classpath, jar file, or file path into an array of Strings representing the individual jars or files that should
        /// be loaded.
        /// </summary>
        /// <param name="classpath">file path of class path or jar file to be converted
        /// </param>
        /// <returns> array of resulting file paths
        /// </returns>
        public static String[] getDriverURLStrings(System.String classpath)
        {
            bool useOnlyAgentProperties = false;
            // Only when the path contains ${path.separator} are agent properties substituted over
            // the whole string before splitting, and the split then uses the system
            // path.separator.
            if (classpath.IndexOf("${path.separator}") != - 1)
            {
                //if desired, we can use only the path info stored in agent properties because there will always be a literal
                //property substitution -- that is, the "${path.separator}" substitution found in every OS's agent properties
                //file.  thus we can abandon the pathway of using the system properties class needlessly.
                useOnlyAgentProperties = true;
            }
            
            if (useOnlyAgentProperties)
            {
                PropertySubstitutionStringParser ser = new PropertySubstitutionStringParser(classpath, ElementParserHelper.getAgentProps());
                classpath = ser.getPropertySubstitutedString();
            }
            
            System.String splitStr = null;
            if (useOnlyAgentProperties)
            {
                //use literal substitution
                splitStr = com.melsabex.dotnetglue.java.lang.SystemGlue.getProperty("path.separator");
            }
            else
            {
                //we have to manually find the correct useOnlyAgentProperties splitter, however we may not be able to use system properties,
                //since that would break literal substitution mechanism.
                bool isWindows = false;
                bool isNotSet = true;
                // The system property takes precedence over the agent property of the same name.
                System.String helpFromSystem = com.melsabex.dotnetglue.java.lang.SystemGlue.getProperty(assumeWindowsProperty);
                if (helpFromSystem == null)
                {
                    com.melsabex.util.properties.IndexedProperties aprops = ElementParserHelper.getAgentProps();
                    if (aprops != null)
                    {
                        helpFromSystem = aprops.getProperty(assumeWindowsProperty);
                    }
                }
                if (helpFromSystem != null)
                {
                    if (com.melsabex.dotnetglue.java.lang.StringGlue.equalsIgnoreCase(helpFromSystem, "true"))
                    {
                        isWindows = true;
                        isNotSet = false;
                    }
                    else if (com.melsabex.dotnetglue.java.lang.StringGlue.equalsIgnoreCase(helpFromSystem, "false"))
                    {
                        isWindows = false;
                        isNotSet = false;
                    }
                }
                if (isNotSet)
                {
                    // With no explicit setting, a ';' or a '\' anywhere in the path is taken to
                    // mean Windows, so the split is on ';'; otherwise the split is on ':'.
                    if (classpath.IndexOf(';') != - 1 || classpath.IndexOf('\\') != - 1)
                    {
                        // check for tokens particular to windows to guess the appropriate useOnlyAgentProperties splitter
                        isWindows = true;
                    }
                }
                splitStr = isWindows?";":":";
            }
            SupportClass.Tokenizer classpathStrings = new SupportClass.Tokenizer(classpath, splitStr);
            ArrayListGlue list = new ArrayListGlue();
            while (classpathStrings.HasMoreTokens())
            {
                // Each piece gets its own property substitution after the split, so a substituted
                // value that contains the separator is not split again.
                System.String file = classpathStrings.NextToken();
                PropertySubstitutionStringParser strParser = new PropertySubstitutionStringParser(file, ElementParserHelper.getAgentProps());
                file = strParser.getPropertySubstitutedString();
                list.add(file);
            }
            return (String[]) list.toArray(new String[list.size()]);
        }

        /// <summary> 
        /// Convert an array of strings into array of URL objects representing the locations of the files.
        /// </summary>
        /// <param name="urlStrings">file path of one or more files
        /// </param>
        /// <returns> array of URL objects representing the locations of the files in question
        /// </returns>
        /// <exception cref="UriFormatException">Could not form valid URL out of given String
        /// </exception>
        public static Uri[] getURLFromStrings(String[] urlStrings)
        {
            Uri[] driverJARfileURLs = new Uri[urlStrings.Length];
            for (int i = 0; i < driverJARfileURLs.Length; i++)
            {
                // "file:" is only put in front of the path, so a relative or malformed path can
                // raise UriFormatException here.
                driverJARfileURLs[i] = new Uri("file:" + urlStrings[i]);
            }
            return driverJARfileURLs;
        }
    }
}
