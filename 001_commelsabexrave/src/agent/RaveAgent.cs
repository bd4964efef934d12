namespace com.melsabex.rave.agent{using System;using System.Configuration;using com.melsabex.dotnetglue.java.lang;using com.melsabex.dotnetglue.java.util;using com.melsabex.introscope.agent;using com.melsabex.introscope.agent.connection;using com.melsabex.introscope.agent.epa;using com.melsabex.introscope.agent.service;using com.melsabex.introscope.install;using com.melsabex.rave.agent.config.parser;using com.melsabex.rave.agent.properties;using com.melsabex.rave.agent.task;using com.melsabex.rave.server.api;using com.melsabex.util;using com.melsabex.util.feedback;using com.melsabex.util.heartbeat;using com.melsabex.util.properties.hot;using com.melsabex.util.text;using Boolean=com.melsabex.dotnetglue.java.lang.BooleanGlue;using File=com.melsabex.dotnetglue.java.io.FileGlue;using IXMLHandler=com.melsabex.introscope.agent.epa.IXMLHandler;using HashSet=com.melsabex.dotnetglue.java.util.HashSetGlue;
	
	public class RaveAgent:IAgentService
{
	private sealed class CompressEntriesConfigurationProperty:BooleanConfigurationProperty
	{
		/// <summary>
		/// Defaults to false, so entry compression stays off unless the property is set.
		/// </summary>
		internal CompressEntriesConfigurationProperty(RaveAgent enclosingInstance, IAgent agent):base("introscope.changeDetector.compressEntries.enable", BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), changeDetectorModule, agent.IAgent_getStringLocalizer())
		{
			InitBlock(enclosingInstance);
		}
        /// <summary>
        /// The agent configuration manager passes the new value as a BooleanGlue; any other type
        /// throws here.
        /// </summary>
        public override void set_Renamed(object newValue)
		{
			value_Renamed = ((BooleanGlue) newValue).booleanValue();
		}
		public bool isEnabled()
		{
			return value_Renamed;
		}
		
		
		/// <summary>
		/// Volatile because set_Renamed runs on the configuration thread while isEnabled is read
		/// from task threads.
		/// </summary>
		internal volatile bool value_Renamed;
		private void  InitBlock(RaveAgent enclosingInstance)
		{
			this.enclosingInstance = enclosingInstance;
		}
		private RaveAgent enclosingInstance;
		public RaveAgent Enclosing_Instance
			{
				get
					{
					return enclosingInstance;
				}
				
			}
	}
	private sealed class CompressEntriesBatchSizeConfigurationProperty:PositiveIntegerConfigurationProperty
	{
		/// <summary>
		/// Defaults to kDefaultBatchSize (100), so the field must be initialized before any
		/// instance is built.
		/// </summary>
		internal CompressEntriesBatchSizeConfigurationProperty(RaveAgent enclosingInstance, IAgent agent):base("introscope.changeDetector.compressEntries.batchSize", RaveAgent.kDefaultBatchSize, agent.IAgent_getModuleFeedback(), changeDetectorModule, agent.IAgent_getStringLocalizer())
		{
			InitBlock(enclosingInstance);
		}
		private void  InitBlock(RaveAgent enclosingInstance)
		{
			this.enclosingInstance = enclosingInstance;
		}
		private RaveAgent enclosingInstance;
		public RaveAgent Enclosing_Instance
			{
				get
					{
					return enclosingInstance;
				}
				
			}
	}
		
	/// <summary> Transformer plugIn type.
	/// Constant is kept in this file, as opposed to the AgentShellService,
	/// to allow easy removability of the TESS.
	/// </summary>
	private const string kCDTransformerPluginType = "cdtransformer";
		
	/// <summary> Transformer order key.
	/// Constant is kept in this file, as opposed to the TransformationEngine,
	/// to allow easy removability of the TESS.
	/// </summary>
	private const string kTransformerOrderKey = "Order";
		
	/// <summary> Default transformer order.
	/// Constant is kept in this file, as opposed to the TransformationEngine,
	/// to allow easy removability of the TESS.
	/// </summary>
	private const int kDefaultTransformerOrder = 0;
	
	public const string RAVE_XML_HANDLER_TAG = "changeData";
	/// <summary> Property for compression</summary>
	private const string kCompressProperty = "introscope.changeDetector.compressEntries.enable";
	/// <summary> Batch size property.</summary>
	private const string kBatchProperty = "introscope.changeDetector.compressEntries.batchSize";
	
	/// <summary>
	/// Ends in the platform separator so it can be appended directly to the root dir name, e.g.
	/// root "C:\cd\" gives "C:\cd\tmp\".
	/// </summary>
	private static readonly System.String TMP_DIR_NAME = "tmp" + System.IO.Path.DirectorySeparatorChar;
	private static readonly System.String DATA_DIR_NAME = "data" + System.IO.Path.DirectorySeparatorChar;
	static readonly Module changeDetectorModule = new Module("ChangeDetector");
	
	private const long kDefaultExecutionWait = 1000;
	private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
	private com.melsabex.util.text.IStringLocalizer fLocalizer;
	private com.melsabex.util.version.IVersion fVersion;
	protected internal IAgent fCoreAgent;
	protected internal IntervalHeartbeat fHeartbeat;
	protected internal IntervalHeartbeat fCompressionHeartbeat;
	
	private System.String fTmpDirName;
	private System.String fDataDirName;
	private RaveConfiguration fRaveConfig;
	private RaveAgentNameMappingHandler fAgentNameMappingHandler;
	private ConnectionManager fConnectionManager;
	private bool fEpaLoaded;
	private IListenerContainer fListenerContainer;
	private ConfigFileParser parser;
	private bool fKillRave = false;
	private EDU.oswego.cs.dl.util.concurrent.Latch fInitialized;
	private ThreadLocalGlue fInitThread;
	
	
	/// <summary>The constructor.
	/// </summary>
	public RaveAgent()
	{
		// Placeholder channel so errors raised before init, or in startService's catch, still have
		// somewhere to go.
		fFeedback = new SystemOutFeedbackChannel("ChangeDetector_uninitialized");
	}
	
	/// <summary>
	/// Wraps the core agent channel so every message is tagged with the ChangeDetector module.
	/// </summary>
	public static com.melsabex.util.feedback.IModuleFeedbackChannel getCDFeedbackChannel(IAgent agent)
	{
		IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
		feedback = new ModuleFeedbackChannelWrapper(feedback, changeDetectorModule);
		return feedback;
	}
	
	/// <summary> Derived from IAgentService</summary>
	/// <seealso cref="com.melsabex.introscope.agent.service.IAgentService.IAgentService_startService">
	/// </seealso>
	public virtual void  IAgentService_startService(com.melsabex.introscope.agent.IAgent agent, MapGlue parameters)
	{
		// Any failure during init is logged and turned into a shutdown, so the host agent keeps
		// running without this extension.
		try
		{
			this.init(agent, true);
		}
		catch (System.Exception e)
		{
            fFeedback.error("Caught exception while starting ChangeDetector agent!", e);
			shutDown();
		}
	}

	/// <summary>
	/// </summary>
	/// <param name="agent"></param>
	/// <param name="startHeartbeat"></param>
	protected internal virtual void  init(IAgent agent, bool startHeartbeat)
	{
		// Holds the instance lock for the whole of init, so getName and shutDown wait until init
		// returns.
		lock (this)
		{
			fCoreAgent = agent;
			
			fFeedback = getCDFeedbackChannel(agent);
			
			fLocalizer = agent.IAgent_getStringLocalizer();
			
			fVersion = new IntroscopeVersion(fLocalizer);
			
			// Marks the init thread so that callbacks made during init skip
			// checkWaitInitialization instead of waiting on a latch only this thread will release.
			fInitThread = new ThreadLocalGlue();
			fInitThread.setValue(BooleanGlue.kTrue);
			// Latch used to sleep if the watched agent bean is requested while connection manager hasn't been initialized yet
			fInitialized = new EDU.oswego.cs.dl.util.concurrent.Latch();
			
			BooleanConfigurationProperty rave_enabled = new BooleanConfigurationProperty(RaveConfiguration.PARAM_ENABLE_CD, BooleanGlue.kFalse, com.melsabex.rave.agent.properties.KRaveAgentStringKeys_Fields.kRaveAgentEnabled, fFeedback, changeDetectorModule, fLocalizer);
			agent.IAgent_getConfigurationManager().add(rave_enabled);
			// When disabled, init releases the latch before returning, so callers of
			// checkWaitInitialization on other threads do not wait on it.
			if (!((Boolean) rave_enabled.getValue()).booleanValue())
			{
				fFeedback.warn("ChangeDetector is currently disabled and won't run. To enable ChangeDetector set the property " + RaveConfiguration.PARAM_ENABLE_CD + " to true.");
				fInitialized.release();
				return ;
			}
			
			
			feedbackStartupMessage();
			
			//Read configuration
			try
			{
				fRaveConfig = new RaveConfiguration(fFeedback, fCoreAgent);
			}
			catch (ConfigurationException e)
			{
				System.String message = "Failed loading ChangeDetector configuration. Shutting down!";
                fFeedback.error(message, e);
				throw new System.SystemException(message);
			}
			
			fHeartbeat = new IntervalHeartbeat("ChangeDetector Heartbeat", fFeedback, fLocalizer);
			// Must come after the heartbeat exists, because the container hands it to every
			// listener it creates.
			fListenerContainer = createListenerContainer();
			
			//Set agent properties in Element Parser
			ElementParserHelper.setAgentProps(fCoreAgent.IAgent_getIndexedProperties());
			
			// Create Necessary Directories
			createNecessaryDirectories();
			
			// Load Data Source Profiles
			HashSet contexts = new HashSet();
			System.String dsFile = fRaveConfig.getDataSourceProfileFileName();
			System.String dsDir = fRaveConfig.getDataSourceProfileDir();
			// Profiles load before the connection manager exists; parsing may call addRaveTask,
			// which is allowed only because this thread is marked as the init thread.
			bool profilesExists = loadDataSourceProfile(contexts, dsFile, dsDir);
			
			//Determine if Isengard is ready or not for use
			ConnectionManager.waitIsengardReady(fCoreAgent, fFeedback, fRaveConfig.getIsengardWaitTimeInSec(), fRaveConfig.getIsengardWaitCount());
			
			//Initialize connection management and listener container
			fConnectionManager = new ConnectionManager(this, fCoreAgent, fFeedback);
			
			//Initialize Agent Name Mapping Handler - do this here so that we only have one HB handler object.
			//We can use this for Rave Bean Agent Name mapping and Rave Watched Bean (used in ChangeDetector connection checks).
			fAgentNameMappingHandler = new RaveAgentNameMappingHandler(fCoreAgent, fHeartbeat, fFeedback, fRaveConfig.getRaveAgentID());
			
			//register with EPAgent Loader
			fEpaLoaded = fRaveConfig.isEPAAgentEnabled() ? doEPAgentRegistration() : false;
			
			// A run needs at least one data source profile or an EPA host; with neither there is
			// nothing to collect.
			if (!profilesExists && !fEpaLoaded)
			{
				fFeedback.error("ChangeDetector not running within an EPA agent and no data source profile provided. ChangeDetector will shut down!");
				shutDown();
				return ;
			}
			
			//Let all those waiting know that we are intialized
			fInitialized.release();
			
			//Begin background processing
			if (startHeartbeat)
			{
				fHeartbeat.start();
			}
			
			fFeedback.info("Done initializing ChangeDetector!");
		}
	}
	
	/// <summary> Create listener container.</summary>
	/// <returns> listener container</returns>
	protected internal virtual IListenerContainer createListenerContainer()
	{
		ListenerContainer container = new ListenerContainer(this, fCoreAgent, fFeedback, fHeartbeat);
		return container;
	}
	
	
	/// <summary>Loads configuration file for the ChangeDetector
	/// </summary>
	/// <param name="contexts">Contexts found in the data source profile.
	/// </param>
	protected internal virtual bool loadDataSourceProfile(HashSet contexts, System.String dataSourceProfileFileName, System.String dataSourceProfileDir)
	{
		// Set once any non-directory XML file is found in the profile dir, whether or not it
		// parsed.
		bool filesFoundInDataSourceDir = false;
		try
		{
			File dataSourceProfileDirFile = null;
			if (dataSourceProfileDir != null)
			{
				dataSourceProfileDirFile = new File(dataSourceProfileDir);
				if (dataSourceProfileDirFile.exists())
				{
					File[] profilesInDir = dataSourceProfileDirFile.listFiles(new XMLFileFilter(false));
					// Reading the directory first means the single profile file is skipped below
					// when it lives in the same folder, so it is never loaded twice.
					for (int i = 0; i < profilesInDir.Length; i++)
					{
						if (!profilesInDir[i].isDirectory())
						{
							filesFoundInDataSourceDir = true;
							loadConfiguration(profilesInDir[i], contexts);
						}
					}
					if (!filesFoundInDataSourceDir)
					{
						fFeedback.warn("No config files found within profile dir supplied: " + dataSourceProfileDir);
					}
				}
				else
				{
                    fFeedback.warn("Data source profile dir supplied does not exist: " + dataSourceProfileDir);
				}
			}
			if (dataSourceProfileFileName != null)
			{
				File dataSourceProfileFile = new File(dataSourceProfileFileName);
				if (!dataSourceProfileFile.exists())
				{
					fFeedback.warn("Config file specified (" + dataSourceProfileFileName + ") does not exist!");
				}
				else
				{
					bool loadFile;
					if (dataSourceProfileDir != null)
					{
						// Reached when the dir was named but is missing; the file is then loaded
						// on its own.
						if (dataSourceProfileDirFile == null || !dataSourceProfileDirFile.exists())
						{
							loadFile = true;
						}
						else
						{
							System.String dirPath = dataSourceProfileDirFile.getCanonicalPath();
							System.String fileParentPath = getConfigFileDirectoryName(dataSourceProfileFile);
							if (fFeedback.isDebugEnabled())
							{
								fFeedback.debug("dirPath: " + dirPath + "\t fileParentPath: " + fileParentPath);
							}
							// Both sides are canonical paths, so different spellings of the same
							// folder still compare equal.
							if (dirPath.Equals(fileParentPath))
							{
								loadFile = false;
							}
							else
							{
								loadFile = true;
							}
						}
					}
					else
					{
						loadFile = true;
					}
					if (loadFile)
					{
						loadConfiguration(dataSourceProfileFile, contexts);
						// A loaded single file is enough to report profiles as present, even if
						// the directory held none.
						return true;
					}
				}
				//otherwise the the file is in the dataSourceProfileDir and has been loaded above
			}
		}
		catch (System.Exception e)
		{
            // Only the message is logged; a failing file stops the remaining files, and the result
            // falls back to whether dir files were found.
            fFeedback.error("Error reading Change detector config file: " + e.Message);
		}
		
		if (filesFoundInDataSourceDir)
		{
			return true;
		}
		fFeedback.info("No datasources available, only EPA collections will run.");
		return false;
	}
	
	/// <summary>
	/// Returns an empty string for a file with no parent, which never equals a canonical directory
	/// path.
	/// </summary>
	private static System.String getConfigFileDirectoryName(File raveConfigFile)
	{
		System.String fileParentPath;
		File fileParentDir = raveConfigFile.getParentFile();
		if (fileParentDir != null)
		{
			fileParentPath = fileParentDir.getCanonicalPath();
		}
		else
		{
			fileParentPath = "";
		}
		return fileParentPath;
	}
	
	private void  createNecessaryDirectories()
	{
		try
		{
			// Failure to create either directory is fatal to init and ends in shutDown via
			// startService.
			fTmpDirName = RaveUtil.checkCreateMandatoryDirectory(fRaveConfig.getRaveRootDirName() + TMP_DIR_NAME, fFeedback);
			fDataDirName = RaveUtil.checkCreateMandatoryDirectory(fRaveConfig.getRaveRootDirName() + DATA_DIR_NAME, fFeedback);
		}
		catch (System.IO.IOException e)
		{
			throw new System.SystemException(e.Message);
		}
	}
	
	/// <summary>EPAgent Registration logic
	/// </summary>
	private bool doEPAgentRegistration()
	{
		bool epaLoaded;
		try
		{
			//this causes TypeLoadException if the jar is not available during runtime.
			//this is expected in the case where users are running RaveAgent outside of a EPA Agent
			System.Type epaClass = ClassGlue.forName("com.melsabex.introscope.epagent.EPAgent");
			
			ClassGlue.getDeclaredMethod(epaClass, "registerXMLDataHandler", new System.Type[]{typeof(string), typeof(IXMLHandler)});
			
			epaLoaded = true;
		}
		catch (System.TypeLoadException)
		{
			fFeedback.debug("ChangeDetector not running within an EPA Agent!");
			epaLoaded = false;
		}
		catch (System.Security.SecurityException e)
		{
            System.String message = "Failed registering ChangeDetector with EPA Agent";
            fFeedback.error(message, e);
			throw new System.SystemException(message + e.Message);
		}
		catch (System.MissingMethodException e)
		{
            System.String message = "Failed registering ChangeDetector with EPA Agent";
            fFeedback.error(message, e);
			throw new System.SystemException(message + e.Message);
		}
		catch (System.ArgumentException e)
		{
            System.String message = "Failed registering ChangeDetector with EPA Agent";
            fFeedback.error(message, e);
			throw new System.SystemException(message + e.Message);
		}
		catch (System.UnauthorizedAccessException e)
		{
            System.String message = "Failed registering ChangeDetector with EPA Agent";
            fFeedback.error(message, e);
			throw new System.SystemException(message + e.Message);
		}
		catch (System.Reflection.TargetInvocationException e)
		{
            System.String message = "Failed registering ChangeDetector with EPA Agent";
            fFeedback.error(message, e);
			throw new System.SystemException(message + e.Message);
		}
		return epaLoaded;
	}
	
	/// <summary> Block until initialized.</summary>
	private void  checkWaitInitialization()
	{
		// The init thread returns at once, because it is the thread that releases the latch.
		if (fInitThread != null && fInitThread.getValue() != null)
		{
			return ;
		}
		// Interruptions are swallowed and the wait restarts, so callers only leave once init has
		// released the latch.
		while (true)
		{
			try
			{
				fInitialized.acquire();
				return ;
			}
			catch (System.Threading.ThreadInterruptedException)
			{
				ThreadGlue.currentThread().isInterrupted();
				fFeedback.trace("Ignore interruption exception!");
			}
		}
	}
	
	
	/// <summary> Add rave task.</summary>
	/// <param name="task">rave task
	/// </param>
	/// <param name="schedule">rave task schedule
	/// </param>
	/// <returns> task id
	/// </returns>
	public virtual ITaskId addRaveTask(IRaveTask task, Schedule schedule)
	{
		// The executor is built with fHeartbeat, which is set during init, so wait for init first.
		checkWaitInitialization();
		return new RaveTaskExecutor(this, fFeedback, task, schedule, fHeartbeat);
	}
	
	/// <summary> Remove rave task.</summary>
	/// <param name="taskId">rave task id
	/// </param>
	public virtual void  rmRaveTask(ITaskId taskId)
	{
		// After shutdown the heartbeats are already torn down, so stopping the task is skipped.
		if (!fKillRave)
		{
			((RaveTaskExecutor) taskId).stopTask();
		}
	}
	
	
	/// <summary>Loads configuration file for the ChangeDetector
	/// </summary>
	protected internal virtual void  loadConfiguration(File raveConfigFile)
	{
		loadConfiguration(raveConfigFile, new HashSet());
	}
	
	private void  loadConfiguration(File raveConfigFile, HashSet existingContexts)
	{
		// The parser is reused across files; resetParser gives it the shared context set so
		// duplicate contexts across profiles can be detected.
		if (parser == null)
		{
			parser = new ConfigFileParser(fListenerContainer, fRaveConfig, existingContexts, fCoreAgent, fFeedback, fLocalizer);
		}
		else
		{
			parser.resetParser(existingContexts);
		}
		
		System.IO.FileStream stream = null;
		try
		{
			stream = new System.IO.FileStream(raveConfigFile.getAbsolutePath(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
			
			parser.parse(stream);
		}
		catch (System.IO.FileNotFoundException e)
		{
			System.String message = "Failed loading Rave configuration!";
            fFeedback.error(message, e);
			throw new System.SystemException(message + e.Message);
		}
		finally
		{
			if (stream != null)
			{
				try
				{
					stream.Close();
				}
				catch (System.IO.IOException e)
				{
					fFeedback.warn("Failed closing stream!", e);
				}
			}
		}
		
		//only do the rewrites if the config file has updates or to replace server addresses
		if (parser.configNeedsUpdating())
		{
			// Stays true when no override is needed, so an update-only file is still rewritten.
			bool rewriteWasGood = true;
			bool needToReloadConfig = parser.configHasElementsThatNeedOnlyUpdating();
			if (parser.configNeedsOverriding())
			{
				//if this works (i.e. you have write access) this method deletes the old backup file (if made) before completion.
				rewriteWasGood = writeConfigFile(raveConfigFile, true);
			}
			if (rewriteWasGood)
			{
				if (needToReloadConfig)
				{
					//if this works (i.e. you have write access) this method DOES NOT delete the old backup file (if made).
					writeConfigFile(raveConfigFile, false);
				}
			}
		}
	}
	
	/// <summary>
	/// deleteBackup doubles as the mode flag: true writes the overridden document and drops the
	/// backup, false writes the updated document and keeps it.
	/// </summary>
	private bool writeConfigFile(File raveConfigFile, bool deleteBackup)
	{
		System.IO.FileStream stream = null;
		File backupFile = null;
		try
		{
			File tempFile;
			try
			{
				tempFile = new File(raveConfigFile.getAbsolutePath());
				//move current file out of the way
				try
				{
					backupFile = backupFileMethod(tempFile);
					// The config file is moved to a name returned by backupFileMethod, freeing the
					// original path for the new content.
					raveConfigFile.renameTo(backupFile);
				}
				catch (System.Security.SecurityException e)
				{
					// An override without write permission is abandoned and reported as failure,
					// which also suppresses the following update.
					if (deleteBackup)
					{
						//notify user that we don't have permission to overwrite the file and continue
						System.String message = "Config file needs to be overwritten, but file permissions do not allow it!  Please update permissions and try again!";
						fFeedback.warn(message);
						//just feed to the verbose channel
						fFeedback.verbose("", e);
						return false;
					}
					else
					{
						// In update mode the new document goes to a temp file and the original
						// stays; backupFile pointing at the original keeps it from being deleted
						// or renamed below.
						backupFile = raveConfigFile;
						tempFile = File.createTempFile(raveConfigFile.getName(), ".tmp");
						System.String message = "Config file needs updating, but file permissions do not allow it! Writing updated config file to temp file: " + tempFile.getAbsolutePath() + "";
						fFeedback.warn(message);
						//just pass to debug feedback channel
						fFeedback.debug("", e);
					}
				}
				
				stream = new System.IO.FileStream(tempFile.getAbsolutePath(), System.IO.FileMode.Create);
				
				if (deleteBackup)
				{
					parser.overrideDocument(stream);
				}
				else
				{
					parser.updateDocument(stream);
				}
				
				if (deleteBackup && backupFile != null && backupFile.exists())
				{
					backupFile.delete();
				}
			}
			catch (System.IO.IOException e)
			{
				//something went wrong, move back to original file
				System.String message = "Error while updating configuration file!";
                fFeedback.warn(message);
				fFeedback.debug(e);
				// Restores the original: removes any partial file at the config path, then moves
				// the backup back into place.
				if (backupFile != null && backupFile != raveConfigFile)
				{
					//in case the raveConfigFile was created to write
					if (raveConfigFile.exists())
					{
						raveConfigFile.delete();
					}
					backupFile.renameTo(raveConfigFile);
				}
				return false;
			}
		}
		finally
		{
			if (stream != null)
			{
				try
				{
					stream.Close();
				}
				catch (System.IO.IOException e)
				{
					fFeedback.warn("Failed closing stream!", e);
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Rotates existing backups so name.bak always receives the newest copy. Example: with name.bak
	/// and name.bak.0001 present, .0001 becomes .0002, .bak becomes .0001, and name.bak is returned
	/// as free.
	/// </summary>
	private File backupFileMethod(File originalFile)
	{
		File backupFile = new File(originalFile.getAbsolutePath() + ".bak");
		
		if (backupFile.exists())
		{
			//Find next free name for backup file.
			SupportClass.TextNumberFormat numberFormat = SupportClass.TextNumberFormat.getTextNumberInstance();
			// Four-digit zero padding, e.g. 1 becomes "0001".
			numberFormat.setMinimumIntegerDigits(4);
			numberFormat.GroupingUsed = false;
			
			int backupNumber = 1;
			File newBackup = new File(backupFile.getAbsolutePath() + "." + numberFormat.FormatLong(backupNumber));
			while (newBackup.exists())
			{
				backupNumber ++;
				//This seems like a better choice than doing something recusive, due to possible filename mis-parse;
				newBackup = new File(backupFile.getAbsolutePath() + "." + numberFormat.FormatLong(backupNumber));
			}
			
			// Shifts from the highest number down so no rename overwrites a file that has not
			// moved yet.
			while (backupNumber > 1)
			{
				File nextOldest = new File(backupFile.getAbsolutePath() + "." + numberFormat.FormatLong(backupNumber - 1));
				nextOldest.renameTo(new File(backupFile.getAbsolutePath() + "." + numberFormat.FormatLong(backupNumber)));
				backupNumber --;
			}
			
			File oldestBackup = new File(backupFile.getAbsolutePath());
			oldestBackup.renameTo(new File(backupFile.getAbsolutePath() + "." + numberFormat.FormatLong(1L)));
		}
		
		return backupFile;
	}
	
	/// <summary> Derived from RaveWatchedAgentApi</summary>
	internal virtual System.String getDataSourceProfileFileName()
	{
		checkWaitInitialization();
		return fRaveConfig.getDataSourceProfileFileName();
	}
	
	/// <summary> Return the current feedback channel
	/// 
	/// </summary>
	/// <returns> the current feedback channel
	/// </returns>
	protected internal virtual IModuleFeedbackChannel getFeedback()
	{
		return fFeedback;
	}
	
	/// <summary> Prints startup message.</summary>
	private void  feedbackStartupMessage()
	{
		System.String raveVersion = fLocalizer.IStringLocalizer_getLocalizedString(com.melsabex.rave.agent.properties.KRaveAgentStringKeys_Fields.kReleaseString_Key);
		System.String build = fLocalizer.IStringLocalizer_getLocalizedString(com.melsabex.rave.agent.properties.KRaveAgentStringKeys_Fields.kBuildNumberStringKey);
		System.String releaseAndBuild = fLocalizer.IStringLocalizer_getFormattedLocalizedString(com.melsabex.rave.agent.properties.KRaveAgentStringKeys_Fields.kFormattedChangeDetectorReleaseAndBuildString, raveVersion, build);
		System.String raveName = fLocalizer.IStringLocalizer_getLocalizedString(com.melsabex.rave.agent.properties.KRaveAgentStringKeys_Fields.kRaveAgentPrintableName);
		fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString(com.melsabex.rave.agent.properties.KRaveAgentStringKeys_Fields.kFormattedProductNameAndReleaseAndBuildString, raveName, releaseAndBuild));
	}
	
	
	/// <summary> Derived from IAgentService</summary>
	/// <seealso cref="com.melsabex.introscope.agent.service.IAgentService.IAgentService_getServiceVersion">
	/// </seealso>
	public virtual int IAgentService_getServiceVersion()
	{
		// Version 2 of the agent service contract reported to the host agent.
		return 2;
	}
	
	/// <summary> Derived from RaveWatchedAgentApi</summary>
	public virtual bool shouldSendData()
	{
		IsengardServerConnectionManager isc = fCoreAgent.IAgent_getIsengardServerConnection();
		// Returns false while there is no Isengard server connection, so data is held back instead
		// of failing.
		return isc != null && isc.shouldSendData();
	}
	
	
	/// <summary>Derived from RaveWatchedAgentApi
	/// </summary>
	public virtual System.String getDataDir()
	{
		checkWaitInitialization();
		return fDataDirName;
	}
	
	
	/// <summary>Derived from RaveWatchedAgentApi
	/// </summary>
	public virtual System.String getTmpDir()
	{
		checkWaitInitialization();
		return fTmpDirName;
	}
	
	
	/// <summary>Derived from RaveWatchedAgentApi
	/// </summary>
	public virtual System.String getName()
	{
		lock (this)
		{
			checkWaitInitialization();
			return fRaveConfig.getRaveAgentID();
		}
	}
	
	
	/// <summary>Derived from RaveWatchedAgentApi
	/// </summary>
	public virtual bool raveShuttingDown()
	{
		return fKillRave;
	}
	
	
	/// <summary> This is used to prevent adding new rave tasks and listeners</summary>
	public virtual void  shutDown()
	{
		lock (this)
		{
			// Idempotent: the first call tears down and later calls return at once. Each resource
			// is null-checked because shutDown can run after a partial init.
			if (fKillRave)
			{
				return ;
			}
			fKillRave = true;
			
			fFeedback.warn("Shutting down ChangeDetector agent extension...");
			if (fHeartbeat != null)
			{
				fHeartbeat.tearDownIntervalHeartbeat();
			}
			if (fCompressionHeartbeat != null)
			{
				fCompressionHeartbeat.tearDownIntervalHeartbeat();
			}
			if (fConnectionManager != null)
			{
				fConnectionManager.destroy();
			}
			if (fAgentNameMappingHandler != null)
			{
				fAgentNameMappingHandler.destroy();
			}
			fFeedback.warn("Successfully shut down ChangeDetector agent extension.");
		}
	}
	
	/// <summary> Derived from RaveWatchedAgentApi</summary>
	public virtual IWatchedAgent getWatchedAgentBean()
	{
		checkWaitInitialization();
		// fConnectionManager is created late in init, so wait for the latch before using it.
		return fConnectionManager.getWatchedAgentBean();
	}
	
	
	/// <summary> Derived from RAveWatchedAgent</summary>
	public virtual void  stopAgentNameMappingNotification(int reqId)
	{
		checkWaitInitialization();
		fAgentNameMappingHandler.stopAgentNameMappingNotification(reqId);
	}
	
	
	/// <summary> Derived from RAveWatchedAgent</summary>
	public virtual void  startAgentNameMappingNotification()
	{
		checkWaitInitialization();
		fAgentNameMappingHandler.startAgentNameMappingNotification();
	}
	
	protected internal virtual RaveConfiguration getRaveConfig()
	{
		return fRaveConfig;
	}
	
	public virtual bool staleWatchedAgent(IWatchedAgent watchedAgent)
	{
		// Does not wait for initialization, unlike the other connection manager accessors.
		return fConnectionManager.staleWatchedAgentBean(watchedAgent);
	}
	
	/// <summary> Batch size, used only for push data sources</summary>
	private static readonly IntegerGlue kDefaultBatchSize = new IntegerGlue(100);

    
}
}
