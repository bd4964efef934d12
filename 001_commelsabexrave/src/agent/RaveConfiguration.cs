/*
 * Builds the agent's settings once, in the constructor, and keeps them for later getters. Each
 * setting is read first from a system property and otherwise from the core agent's indexed
 * properties. Property references in it are then substituted, and a relative path is anchored at
 * the directory holding the agent's configuration resource. The constructor resolves, in order,
 * the profile file, the profile directory, the root parent directory (checked and created), the
 * agent ID and the EPA flag, so the root directory is the parent directory plus the ID. With no
 * configured ID, an ID file in the root parent directory is reused, or one is claimed through a
 * temporary file so that agents starting at the same time agree on a single file.
 */
using System;
using System.Configuration;
using System.Text;
using System.IO;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.api;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.util.resource;
using com.melsabex.util.feedback;
using com.melsabex.rave.agent.api;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.rave.agent {
/// <summary>
/// Settings are resolved eagerly by the constructor, except the wait-time, wait-count and reconnect
/// values, which are looked up again on every call.
/// </summary>
public class RaveConfiguration : IAgentConfiguration {
    
    /// <summary>
    /// Receives every warning, error and debug message; nested AgentIDFileNameFilter instances get
    /// the same channel.
    /// </summary>
    private IModuleFeedbackChannel feedback;
    public static readonly String PARAM_PROFILE_FILE_NAME = "introscope.changeDetector.profile";
    public static readonly String PARAM_PROFILE_DIR = "introscope.changeDetector.profileDir";
    public static readonly String PARAM_AGENT_ROOT_NAME = "introscope.changeDetector.rootDir";
    public static readonly String PARAM_RAVE_AGENT_NAME = "introscope.changeDetector.agentName";
    public static readonly String PARAM_RAVE_AGENT_ID = "introscope.changeDetector.agentID";
    public static readonly String PARAM_RAVE_EPA_AGENT_ENABLE = "introscope.changeDetector.enableEPA";
    public static readonly String PARAM_ENABLE_CD = "introscope.changeDetector.enable";
    private static readonly String PARAM_ISENGARD_STARTUP_WAIT_TIME = "introscope.changeDetector.isengardStartupWaitTimeInSec";
    private static readonly String PARAM_ISENGARD_STARTUP_WAIT_COUNT = "introscope.changeDetector.isengardStartupWaitCount";

    private static readonly String PARAM_WAIT_TM_BTWN_RECONNECTS = "introscope.changeDetector.waitTimeBetweenReconnectInSec";

    /// <summary>
    /// File name suffixes for claimed and in-progress ID files; AgentIDFileNameFilter uses them
    /// both in its name pattern and to work out the ID length.
    /// </summary>
    public const String CHANGE_DETECTOR_AUTO_ID_EXTENSION = ".id";
    public const String CHANGE_DETECTOR_AUTO_ID_TMP_EXTENSION = ".tmp";
    /// <summary>
    /// The generated part of an auto ID must consist of hex digits only, otherwise the filter will
    /// not find the file again.
    /// </summary>
    public const String CHANGE_DETECTOR_AUTO_ID_REGEXP = "[a-fA-F0-9]+";

    private String dataSourcesProfileFileName;
    private String dataSourcesProfileDir;
    private String raveRootDirName;
    private String raveAgentID;
    /// <summary>
    /// Defaults to true when the property is absent; any text other than the true/false constants
    /// gives false.
    /// </summary>
    private Boolean enableEPAAgent;

    /// <summary>
    /// Fallback source for every lookup in getPropertyFromConfigOrParam, and the source for
    /// property substitution.
    /// </summary>
    private IndexedProperties agentProps;
    /// <summary>
    /// Used both as the default root directory name and as the default profile directory name under
    /// the configuration resource's directory.
    /// </summary>
    private const String RAVE_ROOT_DIR_NAME = "change_detector";
    private const String RAVE_PROFILE_DIR_NAME = "changeDetector_profiles";
    private const String PARAM_PREFIX = "introscope.changeDetector.";

    /// <summary>
    /// The steps run in a fixed order: agentProps must be set before the first property lookup, and
    /// the root parent directory must exist before the ID is resolved, because the auto ID logic
    /// lists and creates files in it; failures there surface as ConfigurationException.
    /// </summary>
    internal RaveConfiguration(IModuleFeedbackChannel feedback, IAgent coreAgent) {
        this.feedback = feedback;

        // Must come before getPropertyFromConfigOrParam is first called, since that method falls
        // back to these properties.
        this.agentProps = coreAgent.IAgent_getIndexedProperties();
        //resolve data sources profile file name.
        String dataSourcesProfileFileName =
                         getPropertyFromConfigOrParam(PARAM_PROFILE_FILE_NAME);
        // If substitution fails, the raw configured value is kept and only a warning is logged.
        if (dataSourcesProfileFileName != null) {
            try {
                PropertySubstitutionStringParser profileFileParser;
                profileFileParser = new PropertySubstitutionStringParser(dataSourcesProfileFileName,
                                    agentProps, true);
                dataSourcesProfileFileName = profileFileParser.getPropertySubstitutedString();
            } catch (PropertyNotFoundException e) {
                feedback.warn("Error while substituting property in data sources profile file name property");
                feedback.verbose(e);
            } catch (ArgumentException e) {
                feedback.warn("Error while substituting property in data sources profile file name property");
                feedback.verbose(e);
            }
        } else {
            // The default name is relative, so the test below always anchors it at the
            // configuration directory.
            dataSourcesProfileFileName = "ChangeDetector-config.xml";
            feedback.warn("ChangeDetector data source configuration file not specified.  " +
                       "The default 'ChangeDetector-config.xml' will be used.");
        }
        // A path counts as relative when it has at least two characters, does not start with a
        // separator or '/', and has no drive colon second; for example "cfg\cd.xml" is anchored,
        // while "C:\cfg\cd.xml" and "/opt/cd.xml" are kept as they are.
        if (dataSourcesProfileFileName != null && dataSourcesProfileFileName.Length > 1 && dataSourcesProfileFileName[0] != Path.DirectorySeparatorChar
            && dataSourcesProfileFileName[0] != '/'
            && dataSourcesProfileFileName[1] != ':')
        {
            IResource location = coreAgent.IAgent_getConfigurationResource();

            Uri loc = null;

            try
            {
                loc = location.IResource_getURL();
            }
            catch (UriFormatException e)
            {
                String errStr = "Failed retrieving ChangeDetector root location!";
                feedback.error(errStr, e);
            }

            // Takes the directory of the configuration resource's URL path; URL escapes such as
            // %20 are decoded afterwards, and the relative name is appended after a separator.
            String parentDirStr = new FileGlue(loc.PathAndQuery).getParentFile().getAbsolutePath();
            parentDirStr= Uri.UnescapeDataString(parentDirStr);
            StringBuilder parentDirBuf = new StringBuilder(parentDirStr).
                Append(Path.DirectorySeparatorChar).Append(dataSourcesProfileFileName);
            dataSourcesProfileFileName = parentDirBuf.ToString();

        }
       
        this.dataSourcesProfileFileName = dataSourcesProfileFileName;
        // May be null when no profile directory is configured and the default one does not exist.
        String dataSourcesProfileDir = resolveRaveProfileDirName(coreAgent, agentProps);
        this.dataSourcesProfileDir = dataSourcesProfileDir;

        // Resolve RAVE agent name and root dir name

        String raveRootParentDirName = resolveRaveRootParentDirName(coreAgent, agentProps);
        try {
            // The parent directory must exist before ID files are listed or written in it; an
            // IOException is rethrown as ConfigurationException so construction fails.
            RaveUtil.checkCreateMandatoryDirectory(raveRootParentDirName, feedback);
        } catch (System.IO.IOException e) {
            throw new ConfigurationException(e.Message);
        }
        this.raveAgentID = resolveRaveAgentID(raveRootParentDirName);

        // The parent name always ends with a separator, so plain concatenation gives
        // "<parent><id><separator>".
        String raveRootDirName = raveRootParentDirName + this.raveAgentID + Path.DirectorySeparatorChar;
        this.raveRootDirName = raveRootDirName;

        // Missing gives true; an unrecognised value gives false with a warning.
        this.enableEPAAgent = getPropertyFromConfigOrParamWithDefault(PARAM_RAVE_EPA_AGENT_ENABLE, true);
    }

    /// <summary>
    /// The ID comes from PARAM_RAVE_AGENT_ID, or else from the deprecated PARAM_RAVE_AGENT_NAME
    /// with a warning. A blank value switches to an automatic ID taken from the files in the root
    /// parent directory. A configured value instead gets the application name appended, is
    /// substituted and is then validated.
    /// </summary>
    private String resolveRaveAgentID(String raveRootParentDirName) {
        String raveAgentID = getPropertyFromConfigOrParam(PARAM_RAVE_AGENT_ID);
        {
            if (raveAgentID == null) {
                raveAgentID = getPropertyFromConfigOrParam(PARAM_RAVE_AGENT_NAME);
                if (raveAgentID != null) {
                    feedback.warn("The property " + PARAM_RAVE_AGENT_NAME + " has been deprecated. " +
                                  "Please use " + PARAM_RAVE_AGENT_ID + " instead. " +
                                  "The next release of the product will not " +
                                  "support " + PARAM_RAVE_AGENT_NAME + ".");
                }
            }
        }
        
        if (raveAgentID != null) {
            // Trimming makes an all-whitespace value count as empty, which leads to automatic ID
            // generation.
            raveAgentID = raveAgentID.Trim();
        }

        if (raveAgentID == null || raveAgentID.Length == 0) {
            raveAgentID = readOrCreateNewAutoID(raveRootParentDirName);
        } else {
            try {
                String pattern = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
                char[] cpattern = pattern.ToCharArray();
                // The app domain's friendly name has '/' replaced by '_' and is cut after its last
                // ASCII letter; for example "Site1/Root-42" becomes "Site1_Root". The same
                // derivation appears in the filter, in createIDAtomically and in the profile
                // directory resolution, so the results must stay identical.
                String applicationName = AppDomain.CurrentDomain.FriendlyName;
                applicationName = applicationName.Replace('/', '_');
                int ind = applicationName.LastIndexOfAny(cpattern);
                if (ind > -1)
                    applicationName = applicationName.Substring(0, (ind + 1));
                // A configured "web_" in that domain becomes "web_Site1_Root" before substitution.
                raveAgentID = raveAgentID + applicationName;
                // If substitution fails, the combined but unsubstituted ID is kept and still
                // validated below.
                PropertySubstitutionStringParser agentNameParser = new PropertySubstitutionStringParser(raveAgentID, agentProps);
                raveAgentID = agentNameParser.getPropertySubstitutedString();
            } catch (PropertyNotFoundException e) {
                feedback.warn("Error while substituting property in agent id property, agent id will be " + raveAgentID);
                feedback.verbose(e);
            } catch (ArgumentException e) {
                feedback.warn("Error while substituting property in agent id property, agent id will be " + raveAgentID);
                feedback.verbose(e);
            }
            // Only configured IDs are validated; automatic IDs are built from the constant prefix,
            // the application name and a generated key.
            checkValidRaveAgentID(raveAgentID);
        }
        
        feedback.info("ChangeDetector agent ID is " + raveAgentID);
        return raveAgentID;
    }

    /// <summary>
    /// Accepts a file in two steps. Its name must match "&lt;auto ID prefix&gt;&lt;application
    /// name&gt;_&lt;hex digits&gt;&lt;extension&gt;" for the current app domain, and its first
    /// bytes must repeat the name without the extension, which is how files written by
    /// createIDTmpFile can be told apart from other files.
    /// </summary>
    public sealed class AgentIDFileNameFilter: FilenameFilterGlue {
            
        private PatternGlue regExp;
        private String extension;
        private IModuleFeedbackChannel feedback;

        public AgentIDFileNameFilter(String extension, IModuleFeedbackChannel feedback)
            
        { 
            this.extension = extension;
            this.feedback = feedback;
                String pattern = com.melsabex.rave.agent.api.IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_AUTO_ID;
                String patternname = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
                char[] cpattern = patternname.ToCharArray();
                String applicationName = AppDomain.CurrentDomain.FriendlyName;
                applicationName = applicationName.Replace('/', '_');
                int ind = applicationName.LastIndexOfAny(cpattern);
                if (ind > -1)
                    applicationName = applicationName.Substring(0, (ind + 1));
                // The literal prefix is escaped so that characters such as '.' in the application
                // name match literally; the hex pattern and the extension are appended after
                // escaping.
                pattern = System.Text.RegularExpressions.Regex.Escape(pattern + applicationName + "_");
            this.regExp = new PatternGlue(pattern + CHANGE_DETECTOR_AUTO_ID_REGEXP + extension); 
        }

        /// <summary>
        /// The cheap name match runs first, and the file is opened only for names that pass it.
        /// </summary>
        public bool accept(FileGlue parentDir, String name) {                   
            return regExp.getRegex().IsMatch(name) && checkValidIDFile(parentDir, name);
        }

        /// <summary>
        /// Returns false for a short file, a mismatched byte, or a file that cannot be opened or
        /// read, logging a warning on I/O failures. For "P_app_1f.tmp" (12 characters, extension
        /// 4), it reads 8 bytes and compares them with "P_app_1f".
        /// </summary>
        private bool checkValidIDFile(FileGlue parentDir, String name) {
            
            FileGlue file = new FileGlue(parentDir, name);
            FileStream inputS = null;
            try {
                
                // This is reached only after the name matched the pattern, so the name is longer
                // than the extension and the size is positive.
                sbyte[] idBytes = new sbyte[name.Length - extension.Length];
                inputS = new FileStream(file.getAbsolutePath(), FileMode.Open, FileAccess.Read);
                int ret = SupportClass.ReadInput(inputS, idBytes, 0, idBytes.Length);
                if (ret < idBytes.Length) {
                    //file smaller than agent id, doesn't seem to be a valid ID file!
                    return false;
                }
                
                // Holds the whole name, but the loop compares only the first ret bytes, which at
                // this point equals the ID length.
                sbyte[] id = SupportClass.ToSByteArray(System.Text.Encoding.GetEncoding("ASCII").GetBytes(name));
                    
                for (int i = 0; i < ret; i++) {
                    if (id[i] != idBytes[i]) {
                        return false;
                    }
                }  
                
                return true;
            
            } catch (FileNotFoundException e) {
                feedback.warn("Failed to open tentative ChangeDetector agent extension ID file " 
                               + file.getAbsolutePath() +  ". Ignoring file...");
            
            } catch (System.IO.IOException e) {
                feedback.warn("File " + file.getAbsolutePath() +  " doesn't seem to be a" + 
                               " ChangeDetector agent extension ID file. Ignoring file...");
            } finally {
                // Closing is attempted even after an early return; a close failure is only logged.
                if (inputS != null) {
                    try {
                        inputS.Close();
                    } catch (System.IO.IOException e) {
                        feedback.warn("Failed closing tentative ChangeDetector agent extension ID file " 
                               + file.getAbsolutePath() +  ". Ignoring failure...");
                    }
                }
            }
            return false;
        }
    }   

    /// <summary>
    /// Zero matching ".id" files leads to creating a new ID. Exactly one file gives the ID from its
    /// name with ".id" stripped. More than one throws, because the ID is then ambiguous and must be
    /// configured.
    /// </summary>
    private String readOrCreateNewAutoID(String rootParentDirName) {
        
        String id = null;
        
        FileGlue raveRootParent = new FileGlue (rootParentDirName);
        
        FileGlue[] idFiles = raveRootParent.listFiles(new AgentIDFileNameFilter(CHANGE_DETECTOR_AUTO_ID_EXTENSION, feedback));

        if (idFiles.Length > 1) {
            throw new ConfigurationException("Found more than one ChangeDetector agent ID file in " 
                + raveRootParent.getAbsolutePath() +". Can't determine ID automatically, ID must be provided via configuration!");
        } else if (idFiles.Length == 1) {
            
            //File contents are irrelevant, the file name has the ID
            id = idFiles[0].getName().Substring(0, idFiles[0].getName().Length - CHANGE_DETECTOR_AUTO_ID_EXTENSION.Length);
        } 
        
        //if empty folder or ID couldn't be found in folder
        if (idFiles.Length == 0) {
            
            id = createIDAtomically(raveRootParent);
        }  
        
        return id;

    }

    /// <summary>
    /// Builds one temporary ID, "&lt;auto ID prefix&gt;&lt;application name&gt;_&lt;generated
    /// key&gt;", and tries to claim it up to three times through createIDFileAtomically. It returns
    /// the first non-null result and throws ConfigurationException after three failures.
    /// </summary>
    private String createIDAtomically(FileGlue raveRootParent) {
        
            //First we need to generate a temporary id that we can use for
            //the temp name file. We can't use the final id, since if the 
            //agent was started twice in parallel it would be possible for
            //both agents to generate the same id. This way eventually
            //only one wins and the other(s) retry.
               String pattern = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
               char[] cpattern = pattern.ToCharArray();
               String applicationName = AppDomain.CurrentDomain.FriendlyName;
               applicationName = applicationName.Replace('/', '_');
               int ind = applicationName.LastIndexOfAny(cpattern);
               if (ind > -1)
                   applicationName = applicationName.Substring(0, (ind + 1));
               String tmpId = IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_AUTO_ID + applicationName + "_";
               // The same temporary ID is reused on every attempt, so a retry rewrites the same
               // .tmp file name.
               String tmpRaveAgentID = tmpId + GUIDGenerator.getInstance().generateKey();


            
            
            int count = 0;
            // The post-increment runs the body for count 1, 2 and 3; only the second and third
            // attempts are preceded by a pause.
            while (count++ < 3) {
                if (count > 1) {
                    //several agents seem to be up, sleep for some random(0-9) seconds
                    int secs = new RandomGlue().nextInt(10);
                    feedback.info("Found more than one tmp file while attempting to automatically create a " 
                                    + "ChangeDetector agent ID, retrying after " + secs + " seconds...");    
                    try
                    {
                        ThreadGlue.sleep(secs * 1000);
                    }
                    catch (System.Threading.ThreadInterruptedException e)
                    {
                        // An interrupt only shortens the pause; the next attempt still runs.
                        feedback.info("Thread shouldn't have been interupted, ignoring...", e);
                    }
                }
                
                String tmpID = createIDFileAtomically(raveRootParent, tmpRaveAgentID);
                if (tmpID != null) {
                    return tmpID;
                }
            }
            
            feedback.error("Failed automatically generating ChangeDetector agent ID. " 
                               + "This might have been caused by stale files with the prefix '" 
                            + IRaveAgentServerConstants_Fields.CHANGE_DETECTOR_AUTO_ID + "' and extension '.tmp' " 
                               + "lying in the directory '" + raveRootParent.getAbsolutePath()
                               + "'. If so, delete these files and retry.");
            throw new ConfigurationException("Failed auto generating ChangeDetector agent ID.");
    }    
    
    /// <summary>
    /// Writes this agent's .tmp file and then lists all valid .tmp files for this application. More
    /// than one means a competitor is present: the own file is deleted and null asks for a retry.
    /// Exactly one must be the own file. The method then renames it into the .id file if none
    /// exists, or deletes it and adopts the existing ID. Zero listed files also gives null.
    /// </summary>
    protected internal virtual String createIDFileAtomically(FileGlue raveRootParent, String tmpRaveAgentID) {
        FileGlue tmpFile = createIDTmpFile(raveRootParent, tmpRaveAgentID);

        //now check if another process made it there first...
        FileGlue[] idTmpFiles = raveRootParent.listFiles(new AgentIDFileNameFilter(CHANGE_DETECTOR_AUTO_ID_TMP_EXTENSION, feedback));
        if (idTmpFiles.Length > 1) {
            //someone got here before us, retry
            if (!tmpFile.delete()) {
                feedback.error("Failed deleting file " + tmpFile.getAbsolutePath() 
                    + ". This error will be ignored and the file left behind, but it must be manually deleted.");
            }           
            
        } else if (idTmpFiles.Length == 1) {
            

            // The single surviving .tmp file has to be the one just written; any other name means
            // the own file vanished, which is treated as fatal rather than retried.
            if (!idTmpFiles[0].getName().Equals(tmpFile.getName())) {
                throw new ConfigurationException("Tmp file " 
                    + tmpFile.getAbsolutePath() + "inadvertedly deleted!");
            }
            
            //if the tmp file has survived then we got the ID, now let's 
            //create the ID file and delete the temp file
            idTmpFiles = raveRootParent.listFiles(new AgentIDFileNameFilter(CHANGE_DETECTOR_AUTO_ID_EXTENSION, feedback));
            
            //double check to make sure the id file doesn't exist
            if (idTmpFiles.Length == 0) {
                // The file content (the ID plus a newline) stays valid after the rename, because
                // the ID filter compares only the name without its extension.
                tmpFile.renameTo(new FileGlue(raveRootParent, tmpRaveAgentID + CHANGE_DETECTOR_AUTO_ID_EXTENSION));
            } else {
                if (!tmpFile.delete()) {
                    feedback.error("Failed deleting file " + tmpFile.getAbsolutePath() 
                        + ". This error will be ignored and the file left behind, but it must be manually deleted.");
                }

                if (idTmpFiles.Length > 1) {
                    throw new ConfigurationException("Found more than one ChangeDetector agent ID file in " 
                        + raveRootParent.getAbsolutePath()
                            +". Can't determine ID automatically, ID must be provided via configuration!");
                }
                // Adopts the other process's ID, for example "P_app_1f.id" gives "P_app_1f".
                tmpRaveAgentID = idTmpFiles[0].getName().Substring(0, (idTmpFiles[0].getName().Length 
                                    - CHANGE_DETECTOR_AUTO_ID_EXTENSION.Length));
            }
            
            return tmpRaveAgentID;
        }
        
        return null;
    }


    /// <summary>
    /// FileMode.Create overwrites a leftover file with the same name. The file receives the ID's
    /// ASCII bytes plus a newline, which is the content checkValidIDFile expects. Any creation,
    /// write or close failure is logged and rethrown as ConfigurationException.
    /// </summary>
    internal FileGlue createIDTmpFile(FileGlue raveRootParent, String id) {
        
        FileStream outputS = null;
        FileGlue tmpFile = new FileGlue(raveRootParent, id + CHANGE_DETECTOR_AUTO_ID_TMP_EXTENSION);
                
        try {
            outputS = new FileStream(tmpFile.getAbsolutePath(), FileMode.Create);
            SupportClass.WriteOutput(outputS, SupportClass.ToSByteArray(System.Text.Encoding.GetEncoding("ASCII").GetBytes(id)));
            outputS.WriteByte((byte) '\n');
            
        } catch (FileNotFoundException e) {
            String msgState = "Failed creating ChangeDetector agent ID file " + tmpFile.getAbsolutePath();
            feedback.error(msgState, e);
            throw new ConfigurationException(msgState);
        }
        catch(System.NotSupportedException e)
        {
            String msgState = "Failed creating ChangeDetector agent ID file " + tmpFile.getAbsolutePath();
            feedback.error(msgState, e);
            throw new ConfigurationException(msgState);
        }
        catch(IOException e) {
            String msgState = "Failed creating ChangeDetector agent ID file " + tmpFile.getAbsolutePath();
            feedback.error(msgState, e);
            throw new ConfigurationException(msgState);
        } finally 
        {
            try {
                if (outputS != null) {
                    outputS.Close();
                }
            } catch(IOException e) {
                String msgState = "Failed closing ChangeDetector agent ID file " + tmpFile.getAbsolutePath();
                feedback.error(msgState, e);
                throw new ConfigurationException(msgState);
            }
        }        
        return tmpFile;
    }


    /// <summary>
    /// Accepts only ASCII letters, digits, '_', '-' and '.'; the first other character throws
    /// ConfigurationException. For example "web_Site1_Root" passes, while "web Site1" fails at the
    /// space.
    /// </summary>
    private void checkValidRaveAgentID(String raveAgentName) {
        for (int i = 0; i < raveAgentName.Length; i++) 
        {
            char c = raveAgentName[i];
    	    if (c < 'a' || c > 'z') 
            {
                if (c < 'A' || c > 'Z') 
                {
                    if (c < '0' || c > '9') 
                    {
                        if (c != '_' && c != '-' && c != '.') 
                        {
                            throw new ConfigurationException("Invalid ChangeDetector agent ID! The ChangeDetector agent ID must be a combination of alphanumeric characters and the characters '_' and '-'");
                        }
                    }
                }
            }
        }
    }


    internal virtual String getDataSourceProfileFileName() {
        return dataSourcesProfileFileName;
    }

    internal virtual String getDataSourceProfileDir() {
        return dataSourcesProfileDir;
    }


    internal virtual String getRaveRootDirName() {
        return raveRootDirName;
    }

    internal virtual String getRaveAgentID() {
        return raveAgentID;
    }

    /// <summary>
    /// The value is read again on each call; the default of 30 applies when the property is missing
    /// or is not an integer.
    /// </summary>
    internal virtual int getIsengardWaitTimeInSec() {
        return getPropertyFromConfigOrParamWithDefault(PARAM_ISENGARD_STARTUP_WAIT_TIME, 30);
    }

    /// <summary>
    /// Default 20, applied the same way when the property is missing or invalid.
    /// </summary>
    internal virtual int getIsengardWaitCount() {
        return getPropertyFromConfigOrParamWithDefault(PARAM_ISENGARD_STARTUP_WAIT_COUNT, 20);
    }

    internal virtual bool isEPAAgentEnabled() {
        return enableEPAAgent;
    }

    /// <summary>
    /// Default 15 seconds, re-read on every call.
    /// </summary>
    internal virtual int getWaitTimeBetweenConnectsInSec() {
        return getPropertyFromConfigOrParamWithDefault(PARAM_WAIT_TM_BTWN_RECONNECTS, 15);
    }

    /// <summary>
    /// A configured value is substituted, may be narrowed from a comma-separated list to the entry
    /// for this app domain, and is anchored if relative. A missing or blank value falls back to the
    /// "change_detector" directory next to the configuration resource, which is used only if it
    /// exists. Null is returned when there is no configuration resource or the default directory is
    /// missing; a non-null result always ends with a separator.
    /// </summary>
    private String resolveRaveProfileDirName(IAgent coreAgent, IndexedProperties agentProps) {
        StringBuilder rootDir = null;
        String raveProfileDirPath = getPropertyFromConfigOrParam(PARAM_PROFILE_DIR);
        if (raveProfileDirPath != null) {
            try {
                PropertySubstitutionStringParser rootDirPathParser;
                rootDirPathParser = new PropertySubstitutionStringParser(raveProfileDirPath,
                                    agentProps, true);
                raveProfileDirPath = rootDirPathParser.getPropertySubstitutedString();
            } catch (PropertyNotFoundException e) {
                feedback.warn("Error while substituting property in data sources profile directory property");
                feedback.verbose(e);
            } catch (ArgumentException e) {
                feedback.warn("Error while substituting property in data sources profile directory property");
                feedback.verbose(e);
            }
            // Code added To Get the CD Config path where you split tht property in the autoexec file and will check for 
            //the application name take that value only.
            String copyValue = raveProfileDirPath;
            // Only a list with a comma goes through per-application selection; a single path is
            // used directly.
            String[] pathValues = copyValue.Split(new char[] { ',' });
            if (pathValues != null && pathValues.Length > 1)
            {
                // The application name is derived exactly as in resolveRaveAgentID, so that an
                // entry's last folder can be compared with it.
                String pattern = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
                char[] cpattern = pattern.ToCharArray();
                String applicationName = AppDomain.CurrentDomain.FriendlyName;
                applicationName = applicationName.Replace('/', '_');
                int ind1 = applicationName.LastIndexOfAny(cpattern);
                if (ind1 > -1)
                    applicationName = applicationName.Substring(0, (ind1 + 1));
                
                bool isPathFound = false;
                // Each entry's last folder (split on '\' only, ignoring one trailing '\') is
                // matched case-insensitively as a substring of the application name. For
                // "C:\cfg\Site1\,C:\cfg\Other" and app "Site1_Root", the first entry yields
                // "Site1", is found in "site1_root" and is chosen. Later matches only log an error
                // and do not replace the first one.
                foreach (String eachValue in pathValues)
                {
                    if (eachValue.Trim() != "")
                    {
                        int finalPath = eachValue.LastIndexOf('\\');
                        if (finalPath == eachValue.Length - 1)
                        {
                            // When the entry ends in '\', the search moves to the backslash before
                            // it, so "C:\cfg\Site1\" still yields the folder "Site1\".
                            finalPath = eachValue.Length > 1 ? eachValue.LastIndexOf('\\', eachValue.Length - 2) : -1;
                        }
                        if (finalPath == -1)
                        { 
                            finalPath = 0; 
                        }
                        String pathName = eachValue.Substring(finalPath + 1);
                        if (pathName != null && pathName.Length > 0)
                        {
                            if (pathName.LastIndexOf('\\') == (pathName.Length - 1))
                            {
                                pathName = pathName.Substring(0, pathName.Length - 1);
                            }
                            String lowerApp = applicationName.ToLower();
                            if (lowerApp.IndexOf(pathName.ToLower()) > -1)
                            {
                                if (isPathFound)
                                {
                                    feedback.error("Found more than one configuration folder for application:" + applicationName);
                                }
                                else
                                {
                                    feedback.info("Using configuration folder:" + eachValue + " for " + applicationName);
                                    isPathFound = true;
                                    raveProfileDirPath = eachValue.Trim();
                                }
                            }
                        }
                    }
                }

                // With no match, the whole comma-separated string stays as the path and only an
                // error is logged.
                if(!isPathFound)
                {
                  feedback.error("No ChangeDetector config file folder specified for AppDomain :" + applicationName);
                }
            } 
          
            

            //fix for checking if the given path is a full path.
            if (raveProfileDirPath != null && raveProfileDirPath.Length > 1 && raveProfileDirPath[0] != Path.DirectorySeparatorChar
             && raveProfileDirPath[0] != '/'
             && raveProfileDirPath[1] != ':') {
                IResource location = coreAgent.IAgent_getConfigurationResource();

                Uri loc = null;

                try
                {
                    loc = location.IResource_getURL();
                }
                catch (UriFormatException e)
                {
                    String errStr = "Failed retrieving ChangeDetector root location!";
                    feedback.error(errStr, e);
                }

                String parentDirStr = new FileGlue(loc.PathAndQuery).getParentFile().getAbsolutePath();
                parentDirStr= Uri.UnescapeDataString(parentDirStr);
                StringBuilder parentDirBuf = new StringBuilder(parentDirStr).
                    Append(Path.DirectorySeparatorChar).Append(raveProfileDirPath);
                raveProfileDirPath = parentDirBuf.ToString();

            }

            rootDir = new StringBuilder(raveProfileDirPath);
            // A blank result is not an error; the default lookup below takes over.
            if (rootDir.Length == 0)
            {
                feedback.warn("Value for ChangeDetector profile directory is blank, will use default if it exists.");
            }
        }

        if (rootDir == null || rootDir.Length == 0) {
            IResource location = coreAgent.IAgent_getConfigurationResource();

            // Without a configuration resource, no directory can be derived, so null tells the
            // caller there is no profile directory.
            if (location == null)
            {
                return null;
            }
            Uri loc = null;

            try
            {
                loc = location.IResource_getURL();
            }
            catch (UriFormatException e)
            {
                String errStr = "Failed retrieving ChangeDetector root location!";
                feedback.error(errStr, e);
            }

            String parentDirStr = new FileGlue(loc.PathAndQuery).getParentFile().getAbsolutePath();
            parentDirStr= Uri.UnescapeDataString(parentDirStr);
            rootDir = new StringBuilder(parentDirStr).
                Append(Path.DirectorySeparatorChar).Append(RAVE_ROOT_DIR_NAME).Append(Path.DirectorySeparatorChar);
            FileGlue rootDirF = new FileGlue(rootDir.ToString());
            // The default directory is used only if it already exists; unlike the root directory,
            // it is never created.
            if (!(rootDirF.exists()))
            {
                return null;
            }
        }

        // A trailing separator is guaranteed so that callers can append file names directly.
        if (rootDir[rootDir.Length-1] != Path.DirectorySeparatorChar) {
            rootDir.Append(Path.DirectorySeparatorChar);
        }

        return rootDir.ToString();
    }

    /// <summary>
    /// An unset or blank value falls back to "change_detector". A relative name (by
    /// FileGlue.isAbsolute) is placed under the configuration resource's directory, and a trailing
    /// separator is added. For example, an unset value gives "&lt;config
    /// directory&gt;\change_detector\".
    /// </summary>
    private String resolveRaveRootParentDirName(IAgent coreAgent, IndexedProperties agentProps) {
        String raveRootDirName = getPropertyFromConfigOrParam(PARAM_AGENT_ROOT_NAME);
        if (raveRootDirName != null) {
            try {
                PropertySubstitutionStringParser rootDirNameParser;
                rootDirNameParser = new PropertySubstitutionStringParser(raveRootDirName,
                                    agentProps, true);
                raveRootDirName = rootDirNameParser.getPropertySubstitutedString();
            } catch (PropertyNotFoundException e) {
                feedback.warn("Error while substituting property in root directory property");
                feedback.verbose(e);
            } catch (ArgumentException e) {
                feedback.warn("Error while substituting property in root directory property");
                feedback.verbose(e);
            }
            if (raveRootDirName == null || raveRootDirName.Length == 0) {
                feedback.warn("Value for ChangeDetector root directory is blank, will use default.");
                raveRootDirName = RAVE_ROOT_DIR_NAME;
            }
        } else {
            raveRootDirName = RAVE_ROOT_DIR_NAME;
        }
        
        StringBuilder rootDirPath = null;
        FileGlue rootDirF = new FileGlue(raveRootDirName);
        // This uses FileGlue.isAbsolute, unlike the character test used for the profile paths.
        if (!rootDirF.isAbsolute()) {
            // Agent's work DIR is really long and therefore changing the root dir to be outside the agent's dir.
            IResource location = coreAgent.IAgent_getConfigurationResource();
            Uri loc = null;
			String error;
            try
            {
                loc = location.IResource_getURL();
            }
            catch (UriFormatException e)
            {
                error = "Failed retrieving ChangeDetector root location!";
                feedback.error(error, e);
                // Unlike the profile lookups, a URL failure here stops construction, since the
                // root directory is required.
                throw new ConfigurationException(error + e.Message);
            }

            String parentDirStr = new FileGlue(loc.PathAndQuery).getParentFile().getAbsolutePath();
            parentDirStr= Uri.UnescapeDataString(parentDirStr);
            rootDirPath = new StringBuilder(parentDirStr).
                Append(Path.DirectorySeparatorChar).Append(raveRootDirName).Append(Path.DirectorySeparatorChar);
            feedback.info("ChangeDetector agent root dir is " + rootDirPath);
        } else {
            // its absolute no need to prepend the agent working directory.
            rootDirPath = new StringBuilder(raveRootDirName);
        }

        if (rootDirPath[rootDirPath.Length -1] != Path.DirectorySeparatorChar) {
            rootDirPath.Append(Path.DirectorySeparatorChar);
        }

        return rootDirPath.ToString();
    }



    /// <summary>
    /// Only null counts as missing; an empty string is returned as it is.
    /// </summary>
    private String getMandatoryPropertyFromConfigOrParam(String propName) {
        String prop = getPropertyFromConfigOrParam(propName);
        if (prop == null) {
            String errMsg = "Mandatory property '" + propName + "' not specified! " + "This property must be specified in the configuration file!";
            feedback.error(errMsg);
            throw new ConfigurationException(errMsg);
        }
        return prop;
    }

    /// <summary>
    /// The value is compared case-insensitively with the text of the true and false constants. A
    /// missing property returns defaultValue, but any other text returns false even when the
    /// default is true; for example "yes" gives false with a warning.
    /// </summary>
    private bool getPropertyFromConfigOrParamWithDefault(String propName, bool defaultValue) {
        String stringProp = getPropertyFromConfigOrParam(propName);
        if (stringProp == null) {
            return defaultValue;
        }
    
        if (StringGlue.equalsIgnoreCase(BooleanGlue.kTrue.ToString(), stringProp)) {
            return true;
        } else if (StringGlue.equalsIgnoreCase(BooleanGlue.kFalse.ToString(), stringProp)) {
            return false;
        } else {
            feedback.warn("Invalid value for boolean property '" + propName + "'. Must be either 'true' or 'false'," + " defaulting to false.");
        }
        return false;
    }

    /// <summary>
    /// A missing property returns defaultValue, and so does text that IntegerGlue.parseInt rejects
    /// with a FormatException, after a warning.
    /// </summary>
    private int getPropertyFromConfigOrParamWithDefault(String propName, int defaultValue) {
        String stringProp = getPropertyFromConfigOrParam(propName);
        if (stringProp == null) {
            return defaultValue;
        }

        try {
            return IntegerGlue.parseInt(stringProp);
        } catch (FormatException e) {
            feedback.warn("Invalid value for integer property '" + propName +
                                "'. Default value of " + defaultValue + 
                                " will be used instead.");
        }
        
        return defaultValue;
    }

    /// <summary>
    /// A system property of the same name overrides the agent properties; the result is null when
    /// neither source has the name. Every lookup is logged at debug level together with its value.
    /// </summary>
    private String getPropertyFromConfigOrParam(String propName) {

        String propValue = SystemGlue.getProperty(propName);
        
        
        if (propValue != null) {
            //JProp based properties override the property built into the .properties file
            feedback.debug("Using ChangeDetector configuration property (" + propName + ") specified in system property!");
        } else {
            propValue = (String) agentProps.getValue(propName);
        }

        feedback.debug("Property Name: '" + propName + "'" + "; Value: '" + propValue + "'");

        return propValue;

    }

    
    /**
      This method provides any property requested from the Rave module.
      @param propertyname The name of the property that is requested 
      @return The value of the configuration property or null if it does not exist anywhere
    */
    public virtual String getProperty(String propertyName) {
        // Public lookups go through the same system-property-then-agent-properties order as
        // internal ones.
        return getPropertyFromConfigOrParam(propertyName);
    }

    /// <summary>
    /// The integer and boolean overloads follow the defaulting rules of
    /// getPropertyFromConfigOrParamWithDefault.
    /// </summary>
    public virtual int getProperty(String propertyName, int defaultValue) {
        return getPropertyFromConfigOrParamWithDefault(propertyName, defaultValue);
    }

    public virtual bool getProperty(String propertyName, bool defaultValue) {
        return getPropertyFromConfigOrParamWithDefault(propertyName, defaultValue);
    }
}
}
