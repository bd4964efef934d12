/*
 * Watches for changes in the instrumentation filter list and in the compiler settings, and starts
 * a class redefinition pass when either changes. The constructor reads its configuration only when
 * dynamic instrumentation is enabled. It then registers a configuration listener and a periodic
 * heartbeat behavior. The listener rewrites the filter state and raises fFilterValueChanged. Each
 * heartbeat tick checks that flag and compares the settings snapshot by reference. If either shows
 * a change, it runs redefineAllClasses. That method screens each candidate type through redefine
 * and passesFilter, then loads its bytes through its class loader. fRedefinitionInProgress keeps
 * ticks from overlapping a running pass.
 */
namespace com.melsabex.introscope.autoprobe.dynamic
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using IDynamicInstrumentationTransformer = com.melsabex.introscope.agent.transformer.dynamic.IDynamicInstrumentationTransformer;
	using IConfigurationListener = com.melsabex.util.IConfigurationListener;
	using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
	using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
	using StringGlue = com.melsabex.dotnetglue.java.lang.StringGlue;
	using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
	using HashSetGlue = com.melsabex.dotnetglue.java.util.HashSetGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using PropertiesGlue = com.melsabex.dotnetglue.java.util.PropertiesGlue;
	using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
	using CoreCompat = com.melsabex.dotnetglue.CoreCompat;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using ITimestampedRunnable = com.melsabex.util.heartbeat.ITimestampedRunnable;
	using IntervalHeartbeat = com.melsabex.util.heartbeat.IntervalHeartbeat;
	using DGCompilerSettings = com.melsabex.diagnos.cmp.directives.DGCompilerSettings;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using System;
	using System.IO;

	public class InstrumentationDelegate
	{
		/// <summary>
		/// Sets the default polling interval to 60,000 ms (one minute); the constructor calls this
		/// first so a configured interval can override it.
		/// </summary>
		private void InitBlock()
		{
			kBehaviorInterval = 60 * 1000L;
		}

		/// <summary>
		/// These three constants build the resource path in getBytesForClass.
		/// </summary>
		private const char kDotSeparator = '.';
		private const char kJarSeparator = '/';
		private const string kClassExtension = ".class";

		private const string kDynamicInstrumentBehaviorName = "Introscope Dynamic Instrumentation Behavior";
		public const string kDynamicInstrumentationPollingInterval = "introscope.autoprobe.dynamicinstrument.pollIntervalMinutes";
		public const string kDynamicInstrumentationEnabled = "introscope.autoprobe.dynamicinstrument.enabled";
		public const string kAvoidClassLoaderList = "introscope.autoprobe.dynamicinstrument.avoidClassLoaders";
		public const string kInstrumentClassesList = "introscope.autoprobe.dynamicinstrument.instrumentList";
		public const string kClassFileSizeLimit = "introscope.autoprobe.dynamicinstrument.classFileSizeLimitInMegs";
		/// <summary>
		/// The list value must be exactly "all" for every candidate to pass the filter; inside a
		/// longer list the entry is dropped with a message.
		/// </summary>
		public const string kInstrumentAll = "all";
		/// <summary>
		/// Matched case-insensitively in the avoid list, where it sets fAvoidSystemClassLoader
		/// instead of being stored in fAvoidClassLoaderSet.
		/// </summary>
		public const string kSystemLoaderStr = "System";

		private IAgent fAgent;
		private IAutoProbeConfig fAutoProbe;
		private object fInstrumentation;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private IntervalHeartbeat fHeartbeat;

		private SetGlue fAvoidClassLoaderSet;
		private SetGlue fInstrumentSet;
		private bool fRedefineAll;
		private bool fRedefineNone;
		/// <summary>
		/// Set by the configuration listener and cleared by monitorFilterValue on the heartbeat
		/// tick.
		/// </summary>
		private bool fFilterValueChanged;
        /// <summary>
        /// Volatile because the heartbeat behavior reads it to skip a tick while a redefinition
        /// pass runs.
        /// </summary>
        private volatile bool fRedefinitionInProgress;
		private string fFilterValue;
		private bool fAvoidSystemClassLoader;
		private int fClassFileSizeLimit;

		/// <summary>
		/// Snapshot of the settings used by the last pass; syncDirectives detects a change by
		/// comparing object references against it.
		/// </summary>
		DGCompilerSettings fCompilerSettings;
		private long kBehaviorInterval;
		public InstrumentationDelegate(IAgent agent, IDynamicInstrumentationTransformer transformer, ICompilerLogger logger, IAutoProbeConfig configRepository, object instrumentation)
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

			// Interval, filter, avoid list, size limit, listener and heartbeat are set up only
			// when this property is true; otherwise none of them is set up.
			if (fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDynamicInstrumentationEnabled, false))
			{
			    Console.Out.WriteLine("Instrumentation delegate is active");
				// The property is in minutes, e.g. 5 gives 5 * 60 * 1000 = 300,000 ms; zero or a
				// negative value keeps the one-minute default.
				long tempInterval = fAgent.IAgent_getIndexedProperties().getLongProperty(kDynamicInstrumentationPollingInterval);
				if (tempInterval > 0)
				{
					kBehaviorInterval = tempInterval * 60 * 1000;
				}

				fFeedback.debug("Dynamic Instrument Polling interval set to :" + (kBehaviorInterval / (60 * 1000)) + "minutes");

				// Taken before the heartbeat is registered, so the first tick sees no directive
				// change unless the settings object has been replaced.
				fCompilerSettings = fAutoProbe.getCompilerSettings();
				fFilterValue = fAgent.IAgent_getIndexedProperties().getProperty(kInstrumentClassesList, "");
				setFilterOptions();

				// Registered after setFilterOptions, so the listener compares later values against
				// the already applied initial list.
				agent.addConfigurationListener(new AnonymousClassIConfigurationListener(this));

				readClassLoaderList(fAgent.IAgent_getIndexedProperties());
				// The configured number is multiplied by 512; with the default of 1 the stored
				// limit is 512.
				fClassFileSizeLimit = fAgent.IAgent_getIndexedProperties().getIntProperty(kClassFileSizeLimit, 1) * 512;
				registerHeartBeat();
			}
			else
			{
				fFeedback.debug("Dynamic Instrumentation is turned off");
			    Console.Out.WriteLine("Instrumentation delegate is not active");
            }

            SupportClass.WriteStackTrace(new Exception(), Console.Error);
        }

		private void registerHeartBeat()
		{
			fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Dynamic_Instrumentation_Enabled", ""));
			ITimestampedRunnable task = new DirectivesSyncBehavior(this);
			fHeartbeat.addBehavior(task, kDynamicInstrumentBehaviorName, true, kBehaviorInterval, false);
		}

		/// <summary>
		/// Parses the comma-separated avoid list. Each entry other than "System" is stored as a
		/// loader type name, and redefine compares it with the full type name of a class's loader.
		/// </summary>
		private void readClassLoaderList(IndexedProperties properties)
		{
			string avoidLoaderListFromConfig = properties.getProperty(kAvoidClassLoaderList, "");
			if (!avoidLoaderListFromConfig.Equals(""))
			{
				SupportClass.Tokenizer tokenizer = new SupportClass.Tokenizer(avoidLoaderListFromConfig, ",");

				while (tokenizer.HasMoreTokens())
				{
					string loader = tokenizer.NextToken();
                    if (StringGlue.equalsIgnoreCase(kSystemLoaderStr, loader))
                    {
                        fAvoidSystemClassLoader = true;
                    }
                    else
                    {
						fFeedback.debug("adding class loader to the avoid list " + loader);
						fAvoidClassLoaderSet.add(loader);
					}
				}
			}

		}

		/// <summary>
		/// Derives the filter flags from fFilterValue. "all" sets fRedefineAll, and null or empty
		/// sets fRedefineNone and returns early. Any other value is parsed into fInstrumentSet.
		/// With "all" the set is left as it was, because passesFilter returns before reading it.
		/// </summary>
		private void setFilterOptions()
		{
			fRedefineAll = false;
			fRedefineNone = false;
			if (kInstrumentAll.Equals(fFilterValue))
			{
				fRedefineAll = true;
			}

			// The constant-first Equals above already handles null, so a null value reaches this
			// check and ends up as redefine-none.
			if (fFilterValue == null || "".Equals(fFilterValue))
			{
				fRedefineNone = true;
				return;
			}

			if (!fRedefineAll)
			{
				readInstrumentList();
			}
		}

		private void readInstrumentList()
		{
			// Locked because the listener can rebuild the set while passesFilter iterates it on
			// the heartbeat thread.
			lock (fInstrumentSet)
			{
				fInstrumentSet.clear();
				if (!fFilterValue.Equals(""))
				{
					SupportClass.Tokenizer tokenizer = new SupportClass.Tokenizer(fFilterValue, ",");

					while (tokenizer.HasMoreTokens())
					{
						string instrumentClass = tokenizer.NextToken();
						fFeedback.debug("adding to the instrument list " + instrumentClass);
						// For "com.acme,all" only "com.acme" is kept.
						if (kInstrumentAll.Equals(instrumentClass))
						{
							fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Cannot_Use_All_With_Other_Filters", ""));
						}
						else
						{
							fInstrumentSet.add(instrumentClass);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports a filter change once and clears the flag, so the next tick does not repeat the
		/// pass unless the listener sets it again.
		/// </summary>
		private bool monitorFilterValue()
		{
			//is there a change in the filter value ??
			if (fFilterValueChanged)
			{
				fFilterValueChanged = false;
				fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Detected_Changed_Filter", ""));
				return true;
			}
			return false;
		}

		private bool syncDirectives()
		{
			fFeedback.debug("Syncing up directives");
			//is there a change in directives ?
			if ((object)fAutoProbe.getCompilerSettings() == (object)fCompilerSettings)
			{
				fFeedback.debug("Compiler Settings did not change");
				return false;
			}

			fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Detected_Changed_Directives", ""));
			fFeedback.debug("Compiler Settings changed");
			return true;
		}

		/// <summary>
		/// The finally block refreshes the snapshot and clears the in-progress flag even after an
		/// exception, so the same change is not acted on again.
		/// </summary>
		private void redefineAllClasses()
		{
			fFeedback.debug("redefining classes");
			fRedefinitionInProgress = true;

			// With no filter nothing is redefined, but the snapshot is still updated so the change
			// counts as handled.
			if (fRedefineNone)
			{
				fCompilerSettings = fAutoProbe.getCompilerSettings();
				fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Nothing_Redefined", ""));
				fRedefinitionInProgress = false;
				return;
			}

		    Type[] classes = new Type[0];
            try
			{
				for (int i = 0; i < classes.Length; i++)
				{
					Type cls = classes[i];

					// passesFilter runs only for types that redefine accepts.
					bool redefine = this.redefine(cls, fAutoProbe.getCompilerSettings()) && passesFilter(cls);

					if (redefine)
					{
						redefineClass(cls);
					}
				}
			}
			catch (Exception e)
			{
				fFeedback.debug(e);
			}
			finally
			{
				fCompilerSettings = fAutoProbe.getCompilerSettings();
				fRedefinitionInProgress = false;
			}
		}

		/// <summary>
		/// Prefix match on the full name: "com.acme" accepts "com.acme.Foo" and also
		/// "com.acmeTools.Bar".
		/// </summary>
		private bool passesFilter(Type cls)
		{
			if (fRedefineAll)
			{
				return true;
			}

			lock (fInstrumentSet)
			{
				IteratorGlue iter = fInstrumentSet.iterator();
				while (iter.hasNext())
				{
					string filter = (string) iter.next();
					if (cls.FullName.StartsWith(filter))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Applies the rejection rules in order and returns true only if none matches.
		/// </summary>
		private bool redefine(Type cls, DGCompilerSettings newSettings)
		{
			// Types without a class loader are rejected first, which also keeps the loader lookups
			// below from working on null.
			if (((object)ClassGlue.getClassLoader(cls)) == null)
			{
				return false;
			}
			if (cls.IsArray)
			{
				return false;
			}
		    if (CoreCompat.IsInterface(cls))
		    {
		        return false;
		    }
			if (cls.FullName.StartsWith("java.") || cls.FullName.StartsWith("com.sun") || cls.FullName.StartsWith("sun.reflect") || cls.FullName.StartsWith("$"))
			{
				return false;
			}
			if (fAvoidSystemClassLoader && (object)ClassGlue.getClassLoader(cls) == ClassLoaderGlue.getSystemClassLoader())
			{
				return false;
			}

			//if it's dynamically instrumented and old filter is whacked and new filter doesn't avoid it either then don't 
			//redefine it this will leave already instrumented classes intact if new filter allows them to be
			if (fCompilerSettings.getFilter().shouldSkip(cls.FullName) && newSettings.getFilter().shouldSkip(cls.FullName))
			{
				return false;
			}

			// Avoidance goes by the loader's runtime type name, not by loader instance.
			if (fAvoidClassLoaderSet.contains(((object) ClassGlue.getClassLoader(cls)).GetType().FullName))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// All failures are logged and swallowed, so one failing type does not stop the loop in
		/// redefineAllClasses.
		/// </summary>
		private void redefineClass(Type cls)
		{
			sbyte[] bytes = null;
			try
			{
				bytes = getBytesForClass(cls);
                if (bytes != null && fFeedback.isDebugEnabled())
                {
                    fFeedback.debug("Redefining class -" + cls.FullName);
                }
			}
			catch (TypeLoadException cnfe)
			{
				fFeedback.warn(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Class_Redefine_Failed", ""), cnfe);
			}
			catch (IOException ioe)
			{
				fFeedback.debug("Could not obtain class bytes for the class -" + cls.FullName, ioe);
			}
			catch (Exception e)
			{
				fFeedback.debug("Re-define failed for class-" + cls.FullName, e);
			}
		}

		private sbyte[] getBytesForClass(Type cls)
		{
			fFeedback.debug("getting bytes for class -" + cls.FullName);
			Stream @is = null;
			ClassLoaderGlue cLoader = ClassGlue.getClassLoader(cls);
			// For example "com.acme.Foo" becomes "com/acme/Foo.class".
			string path = cls.FullName.Replace(kDotSeparator, kJarSeparator) + kClassExtension;
			fFeedback.debug("searching for path -" + path);
			try
			{
				@is = cLoader.getResourceAsStream(path);
				if (@is == null)
				{
					// A missing resource becomes an IOException, which redefineClass logs at debug
					// level.
					throw new IOException("input stream null");
				}
				sbyte[] result = getBytesForClass(@is);
				return result;
			}
			finally
			{
				// Errors from closing, including on a stream that was never opened, are swallowed
				// so they do not replace the result or the original exception.
				try
				{
					@is.Close();
				}
				catch (Exception)
				{}
			}
		}

		/// <summary>
		/// Copies the stream in 4096-byte chunks until Read returns 0, then converts the collected
		/// bytes to sbyte.
		/// </summary>
		private sbyte[] getBytesForClass(Stream @is)
		{
			MemoryStream bos = null;
			try
			{
				bos = new MemoryStream();
				byte[] buffer = new byte[4096];
				int n;
				while ((n = @is.Read(buffer, 0, buffer.Length)) > 0)
					bos.Write(buffer, 0, n);
			}
			finally
			{
				try
				{
					@is.Close();
				}
				catch (Exception)
				{}
			}
			sbyte[] result = SupportClass.ToSByteArray(bos.ToArray());
			fFeedback.debug("returning byte array of length ->" + result.Length);
			return result;
		}

		/// <summary>
		/// Configuration listener that acts only when the instrument list property differs from the
		/// current value.
		/// </summary>
		private class AnonymousClassIConfigurationListener : IConfigurationListener
		{
			private void InitBlock(InstrumentationDelegate enclosingInstance)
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
			public AnonymousClassIConfigurationListener(InstrumentationDelegate enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			public virtual void onChange(IndexedProperties newProps)
			{
				if (!newProps.getProperty(kInstrumentClassesList, "").Equals(Enclosing_Instance.fFilterValue))
				{
					Enclosing_Instance.fFilterValue = newProps.getProperty(kInstrumentClassesList, "");
					// The list is parsed before the flag is raised, so a tick that sees the flag
					// already has the new filter state.
					Enclosing_Instance.setFilterOptions();
					Enclosing_Instance.fFilterValueChanged = true;
				}
			}
		}

		private sealed class DirectivesSyncBehavior : ITimestampedRunnable
		{
			private void InitBlock(InstrumentationDelegate enclosingInstance)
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
			public DirectivesSyncBehavior(InstrumentationDelegate enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			/// <summary>
			/// Each tick does nothing while a pass is running. Otherwise it checks both change
			/// sources and runs one pass if either reports a change.
			/// </summary>
			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				if (Enclosing_Instance.fRedefinitionInProgress)
				{
					return;
				}

				bool dirty = Enclosing_Instance.monitorFilterValue();
				// The non-short-circuit |= makes syncDirectives run even when the filter already
				// changed, so both changes are logged.
				dirty |= Enclosing_Instance.syncDirectives();

				if (dirty)
				{
					Enclosing_Instance.redefineAllClasses();
				}
			}
		}
	}
}
