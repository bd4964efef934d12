/*
 * Watches the agent's instrument-class filter and its compiler directives, and when either changes
 * it runs a redefinition pass that checks classes against exclusion rules and the filter. The
 * constructor reads the agent's indexed properties. Only when dynamic instrumentation is enabled
 * does it parse the filter and the avoided class loaders, add a configuration listener and add a
 * periodic heartbeat behavior. The listener rebuilds the filter and raises a shared flag. On each
 * tick the heartbeat behavior reads and clears that flag, compares the compiler settings with the
 * last ones used, and starts a pass if either changed.
 */
namespace com.melsabex.introscope.autoprobe.@dynamic
{
	using System;
	using System.IO;

	using IAgent = com.melsabex.introscope.agent.IAgent;
	using com.melsabex.util.heartbeat;
	using IntervalHeartbeat = com.melsabex.util.heartbeat.IntervalHeartbeat;
	using ITimestampedRunnable = com.melsabex.util.heartbeat.ITimestampedRunnable;
	using IConfigurationListener = com.melsabex.util.IConfigurationListener;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using com.melsabex.util.properties;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using com.melsabex.dotnetglue;
	using com.melsabex.dotnetglue.java.util;
	using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
	using com.melsabex.dotnetglue.java.io;
	using InputStreamGlue = com.melsabex.dotnetglue.java.io.InputStreamGlue;
	using com.melsabex.dotnetglue.java.lang;
	using DGCompilerSettings = com.melsabex.diagnos.cmp.directives.DGCompilerSettings;

	public class InstrumentationDelegate
	{
		private void  InitBlock()
		{
			// Default heartbeat interval of 60000 ms, one minute; the constructor replaces it when
			// a positive polling property is set.
			kBehaviorInterval = 60000;
		}
		public InstrumentationDelegate(IAgent agent, com.melsabex.introscope.agent.transformer.@dynamic.IDynamicInstrumentationTransformer transformer, ICompilerLogger logger, IAutoProbeConfig configRepository, System.Object instrumentation)
		{
			InitBlock();

			Console.Out.WriteLine("Constructing Instrumentation delegate");
			
			fAgent = agent;
			fAutoProbe = configRepository;
			fInstrumentation = instrumentation;
			fFeedback = fAgent.IAgent_getModuleFeedback();
			fLocalizer = fAgent.IAgent_getStringLocalizer();
			fHeartbeat = fAgent.IAgent_getConfigHeartbeat();
			fAvoidClassLoaderSet = new HashSetGlue();
			fInstrumentSet = new HashSetGlue();
			
			// The enabled property defaults to false; when it is off, no listener or heartbeat is
			// added and the filter fields keep their defaults.
			if (fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDynamicInstrumentationEnabled, false) == true)
			{
				Console.Out.WriteLine("Instrumentation delegate is active");

				// The property is in minutes and is converted to milliseconds, e.g. 5 gives 5 * 60
				// * 1000 = 300000; zero or a negative value keeps the one-minute default.
				long polling = fAgent.IAgent_getIndexedProperties().getLongProperty(kDynamicInstrumentationPollingInterval);
				if (polling > 0)
					kBehaviorInterval = polling * 60 * 1000;
				fFeedback.debug("Dynamic Instrument Polling interval set to :" + (kBehaviorInterval/(60 * 1000)) + "minutes");
				// Baseline settings that syncDirectives later compares against to detect a
				// directive change.
				fCompilerSettings = fAutoProbe.getCompilerSettings();
				fFilterValue = fAgent.IAgent_getIndexedProperties().getProperty(kInstrumentClassesList, "");
				
				// Must follow the assignment of fFilterValue, which it parses.
				setFilterOptions();
				
				agent.addConfigurationListener(new AnonymousClassIConfigurationListener(this));
				
				readClassLoaderList(fAgent.IAgent_getIndexedProperties());
				// The property value is multiplied by 512, so the default of 1 gives 512.
				fClassFileSizeLimit = fAgent.IAgent_getIndexedProperties().getIntProperty(kClassFileSizeLimit, 1) * 512;
				// Added last, so the first tick sees fully initialised filter and loader state.
				registerHeartBeat();
			}
			else
			{
				fFeedback.debug("Dynamic Instrumentation is turned off");			
				Console.Out.WriteLine("Instrumentation delegate is not active");
			}
			// Writes the stack of a newly created exception to standard error in both branches,
			// recording the call path that built the delegate.
			SupportClass.WriteStackTrace(new System.Exception(), Console.Error);
		}

		private void registerHeartBeat ()
		{
			fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Dynamic_Instrumentation_Enabled", ""));
			// The behavior keeps a reference to this delegate and calls back into its private
			// methods on each tick.
			DirectivesSyncBehavior syncBehavior = new DirectivesSyncBehavior(this);
			
			// set 'fireImmediately' to false -- we don't want to direct to agent until it's directed once.
			fHeartbeat.addBehavior(syncBehavior, kDynamicInstrumentBehaviorName, true, kBehaviorInterval, false);
		}
		/// <summary>
		/// Splits the comma-separated avoid list; a token equal to "System" in any letter case sets
		/// a flag instead of being stored, e.g. "system,My.Loader" sets the flag and stores only
		/// "My.Loader".
		/// </summary>
		private void readClassLoaderList (IndexedProperties properties)
		{
			string avoidClassLoaders = properties.getProperty(kAvoidClassLoaderList, "");
			
			if (!avoidClassLoaders.Equals(""))
			{
				SupportClass.Tokenizer tokenizer = new SupportClass.Tokenizer(avoidClassLoaders, ",");
				while (tokenizer.HasMoreTokens())
				{
					String nextToken = tokenizer.NextToken();
					
					if (StringGlue.equalsIgnoreCase(kSystemLoaderStr, nextToken))
					{
						fAvoidSystemClassLoader = true;
					}
					else
					{
						fFeedback.debug("adding class loader to the avoid list " + nextToken);
						// Stored names are later matched against the full type name of a class's
						// loader in redefine.
						fAvoidClassLoaderSet.add(nextToken);
					}
				}
			}
		}
		
		/// <summary>
		/// Chooses one of three modes: "all" (exact, case-sensitive) redefines every eligible
		/// class, null or empty redefines nothing, and anything else is parsed as a list of
		/// prefixes.
		/// </summary>
		private void  setFilterOptions ()
		{
			fRedefineAll = false;
			fRedefineNone = false;
			
			// work out what the filter should be
			if (kInstrumentAll.Equals(fFilterValue))
			{
				fRedefineAll = true;
			}
			
			if ((fFilterValue == null) || ("".Equals(fFilterValue)))
			{
				fRedefineNone = true;
				return ;
			}
			
			// In the "all" and "none" modes the set is not rebuilt, but passesFilter and
			// redefineAllClasses return before reading it.
			if (!fRedefineAll)
			{
				readInstrumentList();
			}
		}

		private void  readInstrumentList ()
		{
			// Takes the same lock as passesFilter, so clearing and refilling the set does not
			// interleave with a filter check.
			lock (fInstrumentSet)
			{
				fInstrumentSet.clear();
				if (!fFilterValue.Equals(""))
				{
					SupportClass.Tokenizer tokenizer = new SupportClass.Tokenizer(fFilterValue, ",");
					while (tokenizer.HasMoreTokens())
					{
						String nextToken = tokenizer.NextToken();
						
						fFeedback.debug("adding to the instrument list " + nextToken);
						
						// "all" mixed with other entries is dropped with a message, e.g.
						// "com.a,all" leaves only "com.a" in the set.
						if (kInstrumentAll.Equals(nextToken))
						{
							fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Cannot_Use_All_With_Other_Filters", ""));
						}
						else
						{
							fInstrumentSet.add(nextToken);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Acts as a one-shot flag: it reports a filter change once, then resets so later ticks
		/// report nothing until the listener sets it again.
		/// </summary>
		private bool  monitorFilterValue ()
		{
			if (fFilterValueChanged == true)
			{
				fFilterValueChanged = false;
				fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Detected_Changed_Filter", ""));
				return true;
			}

			return false;
		}

		private bool  syncDirectives ()
		{
			fFeedback.debug("Syncing up directives");

			//we don't want to call compiler in this method, so we call this method to get the old compilersettings
			DGCompilerSettings newCompilerSettings =  fAutoProbe.getCompilerSettings();;
			
			// Compares references, so a new settings object with the same content still counts as
			// a change.
			if (fCompilerSettings == newCompilerSettings)
			{
				fFeedback.debug("Compiler Settings did not change");
				return false;
			}
			else
			{
				fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Detected_Changed_Directives", ""));
				fFeedback.debug("Compiler Settings changed");
				return true;
			}
		}
		
		private void  redefineAllClasses ()
		{
			fFeedback.debug("redefining classes");
			
			// Read by the heartbeat behavior so that a tick does not start a second pass while
			// this one runs.
			fRedefinitionInProgress = true;
			
			if (fRedefineNone)
			{
				// Adopting the current settings as the baseline keeps the next tick from seeing
				// the same directive change again.
				fCompilerSettings = fAutoProbe.getCompilerSettings();
				fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Nothing_Redefined", ""));
				fRedefinitionInProgress = false;
				return ;
			}
			
			Type[] classes = new Type[0];
			
			try{
			
				for (int i = 0; i < classes.Length; i++)
				{
					Type cls = classes[i];
				
					// mustInstrument is true if we haven't instrumented it before
					bool mustInstrument = redefine(cls, fAutoProbe.getCompilerSettings()) && passesFilter(cls);
					if (mustInstrument)
					{
						redefineClass(cls);
					}
				}
			}
			catch(System.Exception ex)
			{
				// Failures are only logged; the finally block still refreshes the baseline
				// settings and clears the in-progress flag.
				fFeedback.debug(ex);				
			}
			finally
			{
				fCompilerSettings = fAutoProbe.getCompilerSettings();
				fRedefinitionInProgress = false;
			}

		}
		
		/// <summary>
		/// Matches by plain string prefix on the full name, so the entry "com.acme" accepts
		/// "com.acme.Foo" and also "com.acmeX.Bar".
		/// </summary>
		private bool  passesFilter (Type cls)
		{
			if (fRedefineAll)
				return true;

			lock (fInstrumentSet)
			{
				IteratorGlue it = fInstrumentSet.iterator();
				while (it.hasNext())
				{
					String className = (String)it.next();
					if (cls.FullName.StartsWith(className))
						return true;
				}
			}

			return false;
		}

		private bool  redefine (Type cls, DGCompilerSettings newSettings)
		{
			// Classes without a loader are excluded; this also keeps the loader type lookup
			// further down from working on a null loader.
			if (ClassGlue.getClassLoader(cls) == null)
				return false;

			// cannot redefine array classes
			if (cls.IsArray)
				return false;
			
			if(CoreCompat.IsInterface(cls))
				return false;
				
			if (cls.FullName.StartsWith("java.") ||
				cls.FullName.StartsWith("com.sun") ||
				cls.FullName.StartsWith("sun.reflect") ||
				cls.FullName.StartsWith("$"))		// proxy
				return false;

			// don't redefine System classes
			if (fAvoidSystemClassLoader && ClassGlue.getClassLoader(cls) == ClassLoaderGlue.getSystemClassLoader())
				return false;

			// A class is excluded only when both the previous and the new directive filters skip
			// it, so one included by either setting is still considered.
			if (fCompilerSettings.getFilter().shouldSkip(cls.FullName) &&
				newSettings.getFilter().shouldSkip(cls.FullName))
				return false;
			
			// Compares the runtime type name of the class's loader with the names read from the
			// avoid list.
			if (fAvoidClassLoaderSet.contains(ClassGlue.getClassLoader(cls).GetType().FullName))
				return false;
			
			return true;
		}

		/// <summary>
		/// Each failure is caught and logged here, so one class that fails does not end the pass
		/// over the other classes.
		/// </summary>
		private void redefineClass(Type cls)
		{
			sbyte[] newBytes = null;
			try {
				newBytes = getBytesForClass(cls);
				if (newBytes != null) {
					if (fFeedback.isDebugEnabled()) {
						fFeedback.debug("Redefining class -" + cls.FullName);
					}
				}
			}
			catch(System.TypeLoadException ex){
				fFeedback.warn(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Class_Redefine_Failed", ""), ex);
			}
			catch (System.IO.IOException ex) {
				fFeedback.debug("Could not obtain class bytes for the class -" + cls.FullName, ex);
			}
			catch (System.Exception ex) {
				fFeedback.debug("Re-define failed for class-" + cls.FullName, ex);
			}
		}

		private sbyte[] getBytesForClass (Type cls)
		{
			fFeedback.debug("getting bytes for class -" + cls.FullName);
			
			System.IO.Stream is_Renamed = null;

			ClassLoaderGlue cLoader = ClassGlue.getClassLoader(cls);
			// compute the full name of the resource to load
			String resName = cls.FullName.Replace('.', kJarSeparator) + kClassExtension;
			
			fFeedback.debug("searching for path -" + resName);
			
			try
			{
				is_Renamed = cLoader.getResourceAsStream(resName);
				
				// A missing resource is turned into an IOException, which redefineClass logs at
				// debug level.
				if (is_Renamed == null)
				{
					throw new System.IO.IOException("input stream null");
				}
				
				sbyte[] res = getBytesForClass(is_Renamed);
				
				return res;
			}
			finally
			{
				try { is_Renamed.Close(); } catch (System.Exception e) { }
			}
		}
			
		/// <summary>
		/// Copies the stream in 4096-byte chunks until Read returns 0, then converts the collected
		/// bytes to a signed byte array.
		/// </summary>
		private sbyte[] getBytesForClass (Stream is_Renamed)
		{
			MemoryStream @out = null;
			try
			{
				@out = new MemoryStream();
				byte[] buffer = new byte[4096];
				int n;
				while ((n = is_Renamed.Read(buffer, 0, buffer.Length)) > 0)
					@out.Write(buffer, 0, n);
			}
			finally
			{
				try { is_Renamed.Close(); } catch (System.Exception e) { }
			}
			sbyte[] bytecode = SupportClass.ToSByteArray(@out.ToArray());
			fFeedback.debug("returning byte array of length ->" + bytecode.Length);
			return bytecode;
		}
		
		private IAgent fAgent;
		private IAutoProbeConfig fAutoProbe;
		
		// instrumentation object, used to perform the core part of re-instrumentations
		private System.Object fInstrumentation;
		
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		
		// the heartbeat and its various behaviours
		private IntervalHeartbeat fHeartbeat;
		
		// classloader avoid list
		private SetGlue fAvoidClassLoaderSet;
		
		// instrument set
		private SetGlue fInstrumentSet;
		
		// filter control
		private bool fRedefineAll;
		private bool fRedefineNone;
		/// <summary>
		/// Set by the configuration listener and cleared by monitorFilterValue; it links the two
		/// without a direct call.
		/// </summary>
		private bool fFilterValueChanged;
		private volatile bool fRedefinitionInProgress;
		
		// most recently used compiler settings
		private DGCompilerSettings fCompilerSettings;
		
		// instrument options
		private String fFilterValue;
		private bool fAvoidSystemClassLoader;
		private int fClassFileSizeLimit;
		
		/// <summary>
		/// Heartbeat interval in milliseconds, not minutes.
		/// </summary>
		private long kBehaviorInterval;
		
		const char kDotSeparator = '.';
		
		const char kJarSeparator = '/';
		
		const System.String kClassExtension = ".class";
		
		const System.String kDynamicInstrumentBehaviorName = "Introscope Dynamic Instrumentation Behavior";
		
		public const System.String kDynamicInstrumentationPollingInterval = "introscope.autoprobe.dynamicinstrument.pollIntervalMinutes";
	
		public const System.String kDynamicInstrumentationEnabled = "introscope.autoprobe.dynamicinstrument.enabled";

		public const System.String kAvoidClassLoaderList = "introscope.autoprobe.dynamicinstrument.avoidClassLoaders";

		public const System.String kInstrumentClassesList = "introscope.autoprobe.dynamicinstrument.instrumentList";

		public const System.String kClassFileSizeLimit = "introscope.autoprobe.dynamicinstrument.classFileSizeLimitInMegs";

		public const System.String kInstrumentAll = "all";
		/// <summary>
		/// Matched against avoid-list tokens ignoring letter case.
		/// </summary>
		public const System.String kSystemLoaderStr = "System";

		class AnonymousClassIConfigurationListener : IConfigurationListener
		{
			public AnonymousClassIConfigurationListener(InstrumentationDelegate enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(InstrumentationDelegate enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private InstrumentationDelegate enclosingInstance;
			public InstrumentationDelegate Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/* Called when configuration changes. */
			public virtual void  onChange(IndexedProperties newProps)
			{
				// Acts only when the new list differs from the current one, with a missing
				// property read as ""; the filter is rebuilt before the flag is raised, so the
				// next tick uses the new prefixes.
				if (!newProps.getProperty(InstrumentationDelegate.kInstrumentClassesList, "").Equals(Enclosing_Instance.fFilterValue))
				{
					Enclosing_Instance.fFilterValue = newProps.getProperty(InstrumentationDelegate.kInstrumentClassesList, "");
					Enclosing_Instance.setFilterOptions();
					Enclosing_Instance.fFilterValueChanged = true;
				}
			}
		}
		/// <summary>
		/// Heartbeat behavior that decides on each tick whether a redefinition pass is needed.
		/// </summary>
		private sealed class DirectivesSyncBehavior : ITimestampedRunnable
		{
			public DirectivesSyncBehavior(InstrumentationDelegate enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(InstrumentationDelegate enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private InstrumentationDelegate enclosingInstance;
			public InstrumentationDelegate Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public void  ITimestampedRunnable_execute(long nowInMillis)
			{
				// Skips the whole tick while a pass is running; a change flag raised meanwhile is
				// still pending and is picked up on a later tick.
				if (Enclosing_Instance.fRedefinitionInProgress)
				{
					return ;
				}
				// Both checks are called before the || test, so the filter flag is cleared and the
				// settings compared on every tick, even when only one of them changed.
				bool filtervalueChanged = Enclosing_Instance.monitorFilterValue();
				bool directivesChanged = Enclosing_Instance.syncDirectives();

				if (filtervalueChanged || directivesChanged)
				{
					Enclosing_Instance.redefineAllClasses();
				}
			}
		}
	}
}
