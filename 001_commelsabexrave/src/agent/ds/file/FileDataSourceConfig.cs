/*
 * Reads a file-monitor datasource XML element into directory scan specs and polling settings, then
 * builds the FileSystemMonitor that polls them. parseConfig resets the per-call state and calls
 * doParse. doParse checks the version attribute, parses a deep clone of the root child by child
 * through parseElement, and keeps that clone for getUpdatedXMLElement when it differs from the
 * input or the version was 7.1. When the clone differs, doParse also adds explanatory comments and
 * a useDigest property to it. FileSetParser stores parsed filesets in fFileSets, and
 * ScanDirectoryParser and include-fileset look them up by name there, so a fileset must come
 * before any element that names it. When fAssumeCurrent is false, updateFilesetElement first
 * rewrites each fileset in place and records its old form in fOldFileSets.
 */
using System;
using System.Xml;
using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.rave.agent.config;
using com.melsabex.rave.agent.config.parser;
using com.melsabex.rave.agent.task;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.rave.agent.ds.file
{
    public class FileDataSourceConfig : ADataSourceConfig, IUpdatingDataSourceConfig
    {

        /// <summary>
        /// These names are matched against a property element's name in parseElement, and a
        /// property with any other name is rejected.
        /// </summary>
        private const /*Java:static final */ String PROP_EXPLODE_ARCHIVE_FILES = "explodeArchiveFiles";

        private const /*Java:static final */ String PROP_DELAY_BETWEEN_ITERATIONS = "delayBetweenIterations";

        private const /*Java:static final */ String PROP_FILES_PER_ITERATION = "filesPerIteration";

        private const /*Java:static final */ String PROP_DELAY_BETWEEN_ARCHIVE_ITERATIONS = "delayBetweenArchiveIterations";

        private const /*Java:static final */ String PROP_ARCHIVE_FILES_PER_ITERATION = "archiveFilesPerIteration";

        private const /*Java:static final */ String PROP_MAX_FILE_SIZE_TO_UPLOAD = "maxFileSizeToUpload";

        private const /*Java:static final */ String PROP_USE_DIGEST = "useDigest";

        /// <summary>
        /// Attribute name handed to PropertyParser's unit-multiplier calls for the delay and size
        /// properties.
        /// </summary>
        private const /*Java:static final */ String UNIT = "unit";

        /// <summary>
        /// Parsed FileSetParser instances keyed by getUniqueIdentifier, which is "file-set:" plus
        /// the fileset name. ScanDirectoryParser and include-fileset resolve names here.
        /// </summary>
        protected internal MapGlue fFileSets = new HashMapGlue();

        //keeps track of the old filesystem so we don't go overboard in updating the settings
        protected internal MapGlue fOldFileSets = new HashMapGlue();

        /// <summary>
        /// Holds the scan specs of enabled scan-directory elements only. It is recreated on each
        /// parseConfig call and handed to the monitor.
        /// </summary>
        protected internal ListGlue fScanDirectories;

        /// <summary>
        /// Starts from the FileDataSourceConfigProps defaults on each parseConfig call, and each
        /// recognised property element overwrites one field. It is null until parseConfig runs, and
        /// getMainTaskSchedule reads it.
        /// </summary>
        private FileDataSourceConfigProps fDataSourceConfigProps;

        //this holds the updated xmlElement if this datasource is not the latest version
        protected internal XmlElement updatedXMLElement;

        /// <summary>
        /// False when the root had no version attribute. While it is false, every fileset element
        /// is rewritten by updateFilesetElement before FileSetParser reads it.
        /// </summary>
        private bool fAssumeCurrent;

        /// <summary>
        /// ScanDirectoryParser reaches this channel through Enclosing_Instance for its debug
        /// output.
        /// </summary>
        private IModuleFeedbackChannel fFeedback;

        public FileDataSourceConfig() : base()
        {
            //need something to make feedback non-null for debug messages during parseConfig()
            fFeedback = new SystemOutFeedbackChannel("ChangeDetector_uninitialized");
        }

        /// <summary>
        /// The feedback is stored before doParse so debug messages during parsing go to it.
        /// Disabled scan-directory elements are never added to fScanDirectories, so a datasource
        /// whose scan-directories all have enabled="false" fails the check below, just as one with
        /// none does.
        /// </summary>
        public /*Java:public */override IPolledDataSource parseConfig(XmlElement dataSourceRoot, IAgent agent, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
        {
            fFeedback = feedback;
            fScanDirectories = new LinkedListGlue();
            fDataSourceConfigProps = new FileDataSourceConfigProps();
            doParse(dataSourceRoot);
            if (fScanDirectories.isEmpty())
            {
                throw new ConfigException("No scan-directory elements defined for this datasource: " + dataSourceRoot.GetAttribute("name"));
            }
            FileSystemMonitor monitor = new FileSystemMonitor(fScanDirectories, fDataSourceConfigProps);
            return monitor;
        }

        public /*Java:public */override Schedule getMainTaskSchedule()
        {
            // The main task repeats every delayBetweenIterations. That is the default 3 when the
            // property is absent, otherwise the property value scaled by its unit multiplier.
            // parseConfig must have run first.
            return Schedule.getRepetetiveSchedule(fDataSourceConfigProps.delayBetweenIterations);
        }

        //split XML parsing from actual configuration to make unit testing easier
        /*Java:protected */protected internal virtual void doParse(XmlElement dataSourceRoot)
        {
            // All parsing and rewriting work on this deep clone, so the caller's element is left
            // as it was and can be compared with the clone afterwards.
            XmlElement clonedElement = (XmlElement)dataSourceRoot.CloneNode(true);
            String version = ElementParserHelper.getOptionalAttribute(dataSourceRoot, "version");
            // Both are reset so a repeated doParse on the same instance does not keep a previous
            // result.
            updatedXMLElement = null;
            fAssumeCurrent = true;

            // A missing version means the old format, so the clone is stamped 8.0 and
            // fAssumeCurrent is cleared to have filesets rewritten. For 7.1 only the version is
            // restamped, and the filesets are parsed as they stand. Any version other than these
            // two and 8.0 throws.
            if (version == null)
            {
                clonedElement.SetAttribute("version", "8.0");
                fAssumeCurrent = false;
            }
            else if (version.Equals("7.1"))
            {
                clonedElement.SetAttribute("version", "8.0");
                // A 7.1 element is marked as updated even before the comparison below.
                updatedXMLElement = clonedElement;
            }
            else if (!version.Equals("8.0"))
            {
                throw new ConfigException("Unknown File Monitor DataSource Config Version: " + version);
            }

            // Child elements are dispatched in document order, which matters because a fileset
            // must precede the scan-directory and include-fileset elements that name it. Text and
            // comment nodes are skipped.
            for (XmlNode child = clonedElement.FirstChild; child != null; child = child.NextSibling)
            {
                if (child is XmlElement)
                {
                    parseElement((XmlElement)child);
                }
            }

            //This is still a bit of a hack...we are just converting the config to a string and comparing for differences
            if (!clonedElement.OuterXml.Equals(dataSourceRoot.OuterXml))
            {
                // This block runs when the clone's serialized form differs from the input, which
                // is always the case when the version attribute was stamped above. It prefixes an
                // explanatory comment and then adds a useDigest property with the value needed.
                XmlText extraTab = clonedElement.OwnerDocument.CreateTextNode("\n\t\t");
                XmlComment comment = clonedElement.OwnerDocument.CreateComment("One or more fileset elements were updated to fit the new schema.  Please refer to the documentation on possible implications for the update");
                XmlNode firstNode = clonedElement.FirstChild;
                if (firstNode != null)
                {
                    // The comment goes before the original first child and the newline text before
                    // the comment, so the element opens with a newline, the comment, and then the
                    // original content.
                    clonedElement.InsertBefore(comment, firstNode);
                    clonedElement.InsertBefore(extraTab, comment);
                }
                else
                {
                    // With no children the comment is appended, and InsertBefore then places the
                    // newline ahead of it.
                    clonedElement.AppendChild(comment);
                    clonedElement.InsertBefore(extraTab, comment);
                }

                XmlElement node = new XmlDocument().CreateElement("property");
                node.SetAttribute("name", PROP_USE_DIGEST);
                node.SetAttribute("value", "needed");

                //we need to do an indexOf=-1 type thing here
                if (firstNode != null)
                {
                    // This walk starts at the original first child and finds where the leading run
                    // of property elements ends, so the new property lands after the last of them.
                    // Example: children [text, property A, text, fileset F] set previous to A and
                    // stop at F, so the property is inserted before the text that follows A. If
                    // the walk reaches the last sibling, the property is appended at the end.
                    bool found = false;
                    XmlNode cur = firstNode;
                    XmlNode previous = null;
                    while (!found)
                    {
                        if (cur is XmlElement)
                        {
                            if (cur.Name.Equals("property"))
                            {
                                // A property that is the last child means only properties and
                                // whitespace came before, so the new property is appended.
                                if (cur.NextSibling == null)
                                {
                                    //this is the last property and we should just append everything
                                    insertUseDigestElement(clonedElement, null);
                                    found = true;
                                }
                                else
                                {
                                    //this might be it...let's keep exploring
                                    previous = cur;
                                    cur = cur.NextSibling;
                                }
                            }
                            else
                            {
                                //we've reached the last property
                                if (previous != null)
                                {
                                    // The new property goes right after the last property seen,
                                    // before whatever node follows it.
                                    cur = previous.NextSibling;
                                }
                                else
                                {
                                    //don't insert anything before our comment
                                    cur = firstNode;
                                    // With no leading property, leading text nodes are skipped so
                                    // the insert goes before the first non-text node. The loop
                                    // stops at a comment or an element.
                                    while (cur is XmlText && cur != null)
                                    {
                                        cur = cur.NextSibling;
                                    }
                                }

                                if (cur == null)
                                {
                                    insertUseDigestElement(clonedElement, null);
                                }
                                else
                                {
                                    insertUseDigestElement(clonedElement, cur);
                                }
                                found = true;
                            }
                        }
                        else
                        {
                            // Text and comment nodes are stepped over. Reaching the last sibling
                            // without meeting a non-property element means the property is
                            // appended.
                            if (cur.NextSibling == null)
                            {
                                //we've reached the last element
                                insertUseDigestElement(clonedElement, null);
                                found = true;
                            }
                            else
                            {
                                cur = cur.NextSibling;
                            }
                        }
                    }
                }
                else
                {
                    // The element had no children before the comment was added, so the property
                    // goes at the end.
                    insertUseDigestElement(clonedElement, null);
                }


                // If neither this line nor the 7.1 branch runs, getUpdatedXMLElement returns null.
                updatedXMLElement = clonedElement;
            }
        }

        /// <summary>
        /// Inserts this sequence before currentNode, or at the end when currentNode is null:
        /// blank-line text, an explanatory comment, newline text, a useDigest property with the
        /// value needed, and more blank-line text. Each InsertBefore anchors on the node placed
        /// just before it, so the nodes end up in that order even though they are added last to
        /// first.
        /// </summary>
        private void insertUseDigestElement(XmlElement clonedElement, XmlNode currentNode)
        {
            XmlText lastTab = clonedElement.OwnerDocument.CreateTextNode("\n\n\t\t");
            XmlComment comment = clonedElement.OwnerDocument.CreateComment("The useDigest property has been added to your config file with the default setting of \"needed\".  Please refer to the documentation for more information.");
            XmlText secondTab = clonedElement.OwnerDocument.CreateTextNode("\n\t\t");
            XmlText firstTab = clonedElement.OwnerDocument.CreateTextNode("\n\n\t\t");
            XmlElement node = clonedElement.OwnerDocument.CreateElement("property");
            node.SetAttribute("name", PROP_USE_DIGEST);
            node.SetAttribute("value", "needed");

            if (currentNode == null)
            {
                clonedElement.AppendChild(firstTab);
            }
            else
            {
                clonedElement.InsertBefore(firstTab, currentNode);
            }

            clonedElement.InsertBefore(node, firstTab);
            clonedElement.InsertBefore(secondTab, node);
            clonedElement.InsertBefore(comment, secondTab);
            clonedElement.InsertBefore(lastTab, comment);
        }

        /// <summary>
        /// Rewrites an old-format fileset in place into the current form. OldFileSetParser first
        /// reads the fileset's exclude, include and include-fileset children and records it in
        /// fOldFileSets. Only after that are the non-comment children removed and replaced, so a
        /// parse exception leaves the element untouched.
        /// </summary>
        private void updateFilesetElement(XmlElement element)
        {
            try
            {
                OldFileSetParser oldFSP = new OldFileSetParser();
                oldFSP.doParse(fOldFileSets, element);

                //strip everthing out except the comments
                XmlNode child = element.FirstChild;
                XmlNode prev;
                // After a node is removed, the cursor steps back to the previous sibling, whose
                // NextSibling is then the node after the removed one. If the removed node was
                // first, the scan restarts at the new FirstChild. Comments are kept and stepped
                // over.
                while (child != null)
                {
                    if (!(child is XmlComment))
                    {
                        prev = child.PreviousSibling;
                        element.RemoveChild(child);

                        if (prev == null)
                        {
                            child = element.FirstChild;
                            continue;
                        }
                        else
                        {
                            child = prev;
                        }
                    }
                    child = child.NextSibling;
                }

                //convert the fileset into appropriate excludes
                // there is no way to convert include patterns 
                String[] includePatterns = oldFSP.fIncludePatterns;
                String[] excludePatterns = oldFSP.fExcludePatterns;
                // Missing arrays are treated as empty so the branches below need only test
                // lengths.
                if (includePatterns == null)
                {
                    includePatterns = new /*Java:String[0]*/String[]
                    {};
                }
                if (excludePatterns == null)
                {
                    excludePatterns = new /*Java:String[0]*/String[]
                    {};
                }

                String newLineAndTab = "\n";
                // Each old exclude pattern becomes an exclude element whose regex comes from
                // GlobToRegularExpression, and every include pattern is nested inside each of
                // those excludes. Example: excludes {*.log, *.tmp} with include {keep.log} give
                // two exclude elements, each holding one include.
                if (excludePatterns.Length > 0)
                {
                    //we can convert this fine...wrap the includeFilter as it is
                    for (int i = 0; i < excludePatterns.Length; i++)
                    {
                        XmlElement el = element.OwnerDocument.CreateElement("exclude");
                        el.SetAttribute("pattern", GlobToRegularExpression.convertGlobPattern(excludePatterns[i]));
                        if (includePatterns.Length > 0)
                        {
                            for (int j = 0; j < includePatterns.Length; j++)
                            {
                                XmlElement includeElement = element.OwnerDocument.CreateElement("include");
                                includeElement.SetAttribute("pattern", GlobToRegularExpression.convertGlobPattern(includePatterns[j]));
                                // These text nodes only indent the rewritten XML and carry no
                                // meaning for FileSetParser, which skips non-element children.
                                el.AppendChild(element.OwnerDocument.CreateTextNode(newLineAndTab + "\t\t\t\t"));
                                el.AppendChild(includeElement);

                            }
                        }
                        el.AppendChild(element.OwnerDocument.CreateTextNode(newLineAndTab + "\t\t\t"));

                        element.AppendChild(element.OwnerDocument.CreateTextNode(newLineAndTab + "\t\t\t"));
                        element.AppendChild(el);
                    }
                }
                else if (includePatterns.Length > 0)
                {
                    //we can't convert this...the user was relying on everything being excluded except for the include patterns
                    XmlComment comment = element.OwnerDocument.CreateComment("Since there are no exclude elements in this fileset, there is no semantic equivalent for the current version.");
                    // Includes alone cannot be expressed in the new format. Explanatory comments
                    // are added and the include patterns survive only as text inside a comment, so
                    // the rewritten fileset has no exclude elements.
                    element.AppendChild(element.OwnerDocument.CreateTextNode(newLineAndTab + "\t\t\t"));
                    element.AppendChild(comment);
                    element.AppendChild(element.OwnerDocument.CreateTextNode(newLineAndTab + "\t\t\t"));
                    comment = element.OwnerDocument.CreateComment("The conversion process will comment out the include elements.");
                    element.AppendChild(comment);

                    //build a comment with all the includes commented out
                    XmlComment fakeOutIncludes = element.OwnerDocument.CreateComment("");
                    StringBuilder fakeOutBuffer = new StringBuilder();
                    if (includePatterns.Length > 0)
                    {
                        for (int i = 0; i < includePatterns.Length; i++)
                        {
                            fakeOutBuffer.Append(newLineAndTab);
                            fakeOutBuffer.Append("\t\t\t\t");
                            fakeOutBuffer.Append("<include pattern=\"");
                            fakeOutBuffer.Append(GlobToRegularExpression.convertGlobPattern(includePatterns[i]));
                            fakeOutBuffer.Append("\" />");
                        }
                    }
                    fakeOutBuffer.Append(newLineAndTab);
                    fakeOutBuffer.Append("\t\t\t");
                    fakeOutIncludes.Data = fakeOutBuffer.ToString();
                    element.AppendChild(element.OwnerDocument.CreateTextNode(newLineAndTab + "\t\t\t"));
                    element.AppendChild(fakeOutIncludes);
                }

                // Adds the final indentation before the fileset's closing tag.
                element.AppendChild(element.OwnerDocument.CreateTextNode(newLineAndTab + "\t\t"));
            }
            catch (ConfigException e1)
            {
                // OldFileSetParser throws this message when an exclude already has child nodes,
                // whitespace text included, which marks the nested exclude/include form. The
                // fileset is then left as it is for FileSetParser, and any other ConfigException
                // propagates.
                if (e1.Message.Equals(OldFileSetParser.EXCLUDE_HAS_SUB_NODES_ERROR))
                {
                    fAssumeCurrent = false;
                    return;
                }
                else
                {
                    throw e1;
                }
            }
        }

        /*Java:private void */private void parseElement(XmlElement element)
        {
            // Handles one child of the datasource root. Any element other than scan-directory,
            // fileset or property throws ConfigException.
            String nodeName = element.Name;

            if (nodeName.Equals("scan-directory"))
            {
                ScanDirectoryParser sdp = new ScanDirectoryParser(this);
                sdp.doParse(fFileSets, fScanDirectories, element);
            }
            else if (nodeName.Equals("fileset"))
            {
                // The fileset is rewritten in place first, so FileSetParser below reads the
                // converted children.
                if (!fAssumeCurrent)
                {
                    updateFilesetElement(element);
                }

                FileSetParser fsp = new FileSetParser();
                fsp.doParse(fFileSets, element);
            }
            else if (nodeName.Equals("property"))
            {
                PropertyParser pp = new PropertyParser(element);
                String name = pp.getName();
                if (PROP_EXPLODE_ARCHIVE_FILES.Equals(name))
                {
                    fDataSourceConfigProps.explodeArchiveFiles = pp.getBooleanValue();
                }
                else if (PROP_DELAY_BETWEEN_ITERATIONS.Equals(name))
                {
                    // The stored value is the integer value multiplied by the time-unit multiplier
                    // that PropertyParser returns for the unit attribute, called with 1 as the
                    // fallback.
                    fDataSourceConfigProps.delayBetweenIterations = pp.getIntValue() * pp.getTimeUnitMultiplier(UNIT, 1);
                }
                else if (PROP_FILES_PER_ITERATION.Equals(name))
                {
                    fDataSourceConfigProps.filesPerIteration = pp.getIntValue();
                }
                else if (PROP_DELAY_BETWEEN_ARCHIVE_ITERATIONS.Equals(name))
                {
                    fDataSourceConfigProps.delayBetweenArchiveIterations = pp.getIntValue() * pp.getTimeUnitMultiplier(UNIT, 1);
                }
                else if (PROP_ARCHIVE_FILES_PER_ITERATION.Equals(name))
                {
                    fDataSourceConfigProps.filesPerArchiveIteration = pp.getIntValue();
                }
                else if (PROP_MAX_FILE_SIZE_TO_UPLOAD.Equals(name))
                {
                    // The size is scaled in the same way, using the data-size multiplier for the
                    // unit attribute.
                    fDataSourceConfigProps.maxFileSizeToUpload = pp.getIntValue() * pp.getDataSizeUnitMultilplier(UNIT, 1);
                }
                else if (PROP_USE_DIGEST.Equals(name))
                {
                    // A missing value attribute leaves useDigest unchanged. The three accepted
                    // words are compared case-insensitively, and any other value throws.
                    String val = pp.getOptionalAttributeValue("value");
                    if (val != null)
                    {
                        // The value needed keeps whatever useDigest already holds. That is
                        // USE_DIGEST_AS_NEEDED after parseConfig, unless an earlier useDigest
                        // property changed it.
                        if (StringGlue.equalsIgnoreCase(val, "needed"))
                        {
                            //the current setting is kept
                        }
                        else if (StringGlue.equalsIgnoreCase(val, "always"))
                        {
                            fDataSourceConfigProps.useDigest = FileDataSourceConfigProps.USE_DIGEST_ALWAYS;
                        }
                        else if (StringGlue.equalsIgnoreCase(val, "never"))
                        {
                            fDataSourceConfigProps.useDigest = FileDataSourceConfigProps.USE_DIGEST_NEVER;
                        }
                        else
                        {
                            throw new ConfigException("Invalid value for property " + name + ": " + val);
                        }
                    }
                }
                else
                {
                    throw new ConfigException("Invalid property " + pp);
                }
            }
            else
            {
                throw new ConfigException("Invalid element: " + nodeName);
            }
        }

        /// <summary>
        /// Returns null unless doParse met version 7.1 or produced a clone that differs from its
        /// input.
        /// </summary>
        public /*Java:public */virtual XmlElement getUpdatedXMLElement()
        {
            return updatedXMLElement;
        }

        public /*Java:public */virtual bool shouldExistingElementBeBackedUp()
        {
            return true;
        }

        public /*Java:public */override String getDataSourceType()
        {
            return "FSMonitor";
        }
        /*Java:private static class */
        private class ScanDirectoryParser
        {
            /// <summary>
            /// ScanDirectoryParser keeps the owning config only to reach its fFeedback channel.
            /// </summary>
            private void InitBlock(FileDataSourceConfig enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public FileDataSourceConfig Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            private FileDataSourceConfig enclosingInstance;
            public ScanDirectoryParser(FileDataSourceConfig enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            /// <summary>
            /// Turns one scan-directory element into a DirectoryScanSpec. recursive and enabled
            /// default to true and fullpath to false. The named fileset must already be in
            /// fileSets. A disabled directory is still parsed and checked, but its spec is not
            /// added to scanDirectories.
            /// </summary>
            public /*Java:public */virtual void doParse(MapGlue fileSets, ListGlue scanDirectories, XmlElement element)
            {
                String chooseFile = ElementParserHelper.getRequiredAttribute(element, "name");
                bool recursive = ElementParserHelper.getBooleanAttribute(element, "recursive", true);
                String fileSetName = ElementParserHelper.getRequiredAttribute(element, "fileset");
                bool enabled = ElementParserHelper.getBooleanAttribute(element, "enabled", true);
                bool fullPath = ElementParserHelper.getBooleanAttribute(element, "fullpath", false);
                Enclosing_Instance.fFeedback.debug("fullpath property is set to : " + fullPath);

                // The key uses the same "file-set:" prefix that FileSetParser.doParse registers
                // under.
                FileSetParser fileSet = (FileSetParser)fileSets.getValue(FileSetParser.getUniqueIdentifier(fileSetName));
                if (fileSet == null)
                {
                    throw new ConfigException("Referenced fileset not defined before scan-directory element: " + fileSetName);
                }

                FileGlue rootDirectory = new FileGlue(chooseFile);

                // Holds the excluded subdirectories, each resolved against the root directory by
                // parseChild.
                HashSetGlue excludeSubDirectoriesSet = new HashSetGlue();

                for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child is XmlElement)
                    {
                        parseChild((XmlElement)child, excludeSubDirectoriesSet, rootDirectory);
                    }
                }

                FileGlue[] excludeSubDirectories = new FileGlue[excludeSubDirectoriesSet.size()];
                excludeSubDirectoriesSet.toArray(excludeSubDirectories);

                DirectoryScanSpec scanSpec = null;
                // fullpath selects a filter whose accept matches exclude patterns against the
                // file's canonical path instead of only its name. Directories are accepted either
                // way.
                if (fullPath)
                {
                    scanSpec = new DirectoryScanSpec(rootDirectory, recursive, fileSet.createFileSetFullPath(), excludeSubDirectories);
                }
                else
                {
                    scanSpec = new DirectoryScanSpec(rootDirectory, recursive, fileSet.createFileSet(), excludeSubDirectories);
                }

                if (enabled)
                {
                    scanDirectories.add(scanSpec);
                }
            }

            /*Java:private void */private void parseChild(XmlElement child, HashSetGlue excludeSubDirectoriesSet, FileGlue rootDirectory)
            {
                String childName = child.Name;
                // Only exclude children are allowed, and each names a subdirectory joined to the
                // root through FileGlue(root, name).
                if (childName.Equals("exclude"))
                {
                    String excludeDir = ElementParserHelper.getRequiredAttribute(child, "name");
                    FileGlue file = new FileGlue(rootDirectory, excludeDir);
                    excludeSubDirectoriesSet.add(file);
                }
                else
                {
                    throw new ConfigException("Unexpected Node: " + childName);
                }
            }
        }

        /// <summary>
        /// Parses a current-format fileset: a name plus exclude patterns, each of which may carry
        /// nested include patterns.
        /// </summary>
        private class FileSetParser
        {
            private String fName;

            private ExcludePattern[] fExcludePatterns;

            /// <summary>
            /// The exclude array is filled only after all children are read, and then the parser
            /// itself is stored in fileSets. This makes it visible only to elements that come after
            /// it, and a fileset that throws is not registered.
            /// </summary>
            public virtual void doParse(MapGlue fileSets, XmlElement element)
            {
                fName = ElementParserHelper.getRequiredAttribute(element, "name");

                HashSetGlue excludeSet = new HashSetGlue();
                for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child is System.Xml.XmlElement)
                    {
                        parseChild((XmlElement)child, excludeSet, fileSets);
                    }
                }


                fExcludePatterns = new ExcludePattern[excludeSet.size()];
                excludeSet.toArray(fExcludePatterns);
                fileSets.put(getUniqueIdentifier(fName), this);
            }

            private void parseChild(XmlElement child, HashSetGlue excludeSet, MapGlue fileSets)
            {
                String childName = child.Name;
                if (childName.Equals("exclude"))
                {
                    String pattern = ElementParserHelper.getRequiredAttribute(child, "pattern", false);
                    ExcludePattern excludePattern = new ExcludePattern(pattern);
                    excludeSet.add(excludePattern);

                    // Only include elements may nest inside an exclude. Text and comment nodes are
                    // ignored.
                    for (XmlNode child2 = child.FirstChild; child2 != null; child2 = child2.NextSibling)
                    {
                        if (child2 is XmlElement)
                        {
                            if (!child2.Name.Equals("include"))
                            {
                                throw new ConfigException("Unexpected or invalid node: " + child2.Name);
                            }
                            String includePattern = ElementParserHelper.getRequiredAttribute((XmlElement)child2, "pattern", false);
                            excludePattern.addIncludePattern(includePattern);
                        }
                    }
                }
                else if (childName.Equals("include-fileset"))
                {
                    String name = child.GetAttribute("name");
                    if (name == null)
                    {
                        throw new ConfigException("Expected File set name for include-fileset");
                    }
                    // Copies the already built ExcludePattern objects of an earlier fileset, so
                    // the included excludes bring their nested includes with them.
                    FileSetParser includedFileSet = (FileSetParser)fileSets.getValue(getUniqueIdentifier(name));
                    if (includedFileSet == null)
                    {
                        throw new ConfigException("Could not find included fileset: " + name);
                    }

                    if (includedFileSet.fExcludePatterns != null)
                    {
                        for (int i = 0; i < includedFileSet.fExcludePatterns.Length; i++)
                        {
                            excludeSet.add(includedFileSet.fExcludePatterns[i]);
                        }
                    }
                }
                else
                {
                    throw new ConfigException("Unexpected Node: " + childName);
                }
            }

            /// <summary>
            /// Each call builds a new filter over the same exclude array. This filter matches on
            /// file names, while createFileSetFullPath matches on canonical paths.
            /// </summary>
            public virtual FilePatternFilter createFileSet()
            {
                return new FilePatternFilter(fExcludePatterns);
            }

            public virtual FilePatternFilter createFileSetFullPath()
            {
                FilePatternFilter filePatternFilter = new FilePatternFilter(fExcludePatterns);
                filePatternFilter.setFullPath(true);
                return filePatternFilter;
            }

            /// <summary>
            /// OldFileSetParser uses the same prefix, but its instances go into fOldFileSets while
            /// these go into fFileSets, so each cast on lookup meets only its own type.
            /// </summary>
            public static String getUniqueIdentifier(String name)
            {
                return "file-set:" + name;
            }
        }

        /// <summary>
        /// Reads a pre-8.0 fileset, where exclude and include are siblings, into plain pattern
        /// strings for updateFilesetElement to convert.
        /// </summary>
        private class OldFileSetParser
        {
            /// <summary>
            /// updateFilesetElement recognises this failure by comparing the exception message with
            /// this text.
            /// </summary>
            public const String EXCLUDE_HAS_SUB_NODES_ERROR = "exclude has sub-nodes!";

            public String fName;

            public String[] fExcludePatterns;

            public String[] fIncludePatterns;

            /// <summary>
            /// The arrays are built and the fileset registered only after every child is parsed, so
            /// a fileset that throws is not stored in fileSets.
            /// </summary>
            public virtual void doParse(MapGlue fileSets, XmlElement element)
            {
                fName = ElementParserHelper.getRequiredAttribute(element, "name");

                HashSetGlue excludeSet = new HashSetGlue();
                HashSetGlue includeSet = new HashSetGlue();
                for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child is System.Xml.XmlElement)
                    {
                        parseChild((XmlElement)child, excludeSet, includeSet, fileSets);
                    }
                }


                fExcludePatterns = new String[excludeSet.size()];
                excludeSet.toArray(fExcludePatterns);
                fIncludePatterns = new String[includeSet.size()];
                includeSet.toArray(fIncludePatterns);
                fileSets.put(getUniqueIdentifier(fName), this);
            }
            private void parseChild(XmlElement child, HashSetGlue excludeSet, HashSetGlue includeSet, MapGlue fileSets)
            {
                String childName = child.Name;
                if (childName.Equals("exclude"))
                {
                    String pattern = child.GetAttribute("pattern");
                    excludeSet.add(pattern);

                    // Any child node counts here, including the whitespace text in an indented
                    // exclude.
                    if (child.ChildNodes.Count > 0)
                    {
                        throw new ConfigException(EXCLUDE_HAS_SUB_NODES_ERROR);
                    }
                }
                else if (childName.Equals("include"))
                {
                    String pattern = child.GetAttribute("pattern");
                    includeSet.add(pattern);
                }
                else if (childName.Equals("include-fileset"))
                {
                    String name = child.GetAttribute("name");
                    if (name == null)
                    {
                        throw new ConfigException("Expected File set name for include-fileset");
                    }
                    // An old-format include-fileset merges both the exclude and the include
                    // patterns of the earlier fileset.
                    OldFileSetParser includedFileSet = (OldFileSetParser)fileSets.getValue(getUniqueIdentifier(name));
                    if (includedFileSet == null)
                    {
                        throw new ConfigException("Could not find included fileset: " + name);
                    }

                    if (includedFileSet.fExcludePatterns != null)
                    {
                        for (int i = 0; i < includedFileSet.fExcludePatterns.Length; i++)
                        {
                            excludeSet.add(includedFileSet.fExcludePatterns[i]);
                        }
                    }
                    if (includedFileSet.fIncludePatterns != null)
                    {
                        for (int i = 0; i < includedFileSet.fIncludePatterns.Length; i++)
                        {
                            includeSet.add(includedFileSet.fIncludePatterns[i]);
                        }
                    }
                }
                else
                {
                    throw new ConfigException("Unexpected Node: " + childName);
                }
            }

            public static String getUniqueIdentifier(String name)
            {
                return "file-set:" + name;
            }
        }
    }
}
