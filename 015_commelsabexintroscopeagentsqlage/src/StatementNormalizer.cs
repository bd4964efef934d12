/*
 * Rewrites raw SQL text so that statements differing only in literal values produce the same
 * string. Numbers and quoted strings become '?', blobs become '_', a top-level parenthesized list
 * of three or more literals collapses to "(?, ?, ...)", output is cut at a length limit, and
 * savepoint statements collapse to fixed text. A plugin normalizer named by a hot configuration
 * property can replace or post-process this scheme. normalizeSQL tries the plugin first, falls
 * back to normalizeSQLInternal when the plugin gives no result, and interns the result. Changes to
 * the plugin name or to the regex-group properties call clearSqlNormalizerCache, and each thread
 * reuses its own tokenizer.
 */
namespace com.melsabex.introscope.agent.sqlagent
{
	using IPlugin = com.melsabex.util.extension.IPlugin;
	using Module = com.melsabex.util.feedback.Module;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using ConfigurationProperty = com.melsabex.util.properties.hot.ConfigurationProperty;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using MelsabexStringBuilder = com.melsabex.util.MelsabexStringBuilder;
	using ISqlNormalizer = com.melsabex.introscope.agent.trace.ISqlNormalizer;
	using MelsabexTransactionStructure = com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionStructure;
	using ExtensionAdministrator = com.melsabex.introscope.agent.extension.ExtensionAdministrator;
	using KIntroscopeConfigConstants = com.melsabex.introscope.install.KIntroscopeConfigConstants;
	using System;
	using System.IO;
	using com.melsabex.dotnetglue;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.util.adt;
	
	/// <summary>
	/// Static-only holder: every member is static and the constructor is private, so all callers
	/// share one plugin instance, one pair of error counters and one set of registered properties.
	/// </summary>
	sealed class StatementNormalizer
	{
		/// <summary>
		/// Replaces every numeric or quoted literal in the output.
		/// </summary>
		private const char kWildCardChar = '?';
		private const string kTruncatedSQLSuffix = "...";
		private const char kSeparatorReplacementChar = '_';
		/// <summary>
		/// Minimum literal count at which a top-level list is collapsed: "(1, 2)" stays "(?, ?)",
		/// while "(1, 2, 3)" becomes "(?, ?, ...)".
		/// </summary>
		private const int kWildCardElidingThreshold = 3;
		private const string kSavepoint = "SAVEPOINT";
		/// <summary>
		/// Any normalized text beginning with kSavepoint is replaced by this single value, so every
		/// savepoint name maps to one statement.
		/// </summary>
		private const string kNormalizedSavepoint = "SAVEPOINT ?";
		private const string kRollbackTo = "ROLLBACK TO";
		private const string kNormalizedRollbackTo = "ROLLBACK TO ?";
		private const string kReleaseSavepoint = "RELEASE SAVEPOINT";
		private const string kNormalizedReleaseSavepoint = "RELEASE SAVEPOINT ?";
		
		// Token types returned by the SQL tokenizer
		private const int kTokenNone = -1;
		/// <summary>
		/// Token-type codes compared against SQLTokenizer.getNextTokenType in normalizeSQLInternal;
		/// word tokens are copied to the output verbatim.
		/// </summary>
		private const int kTokenWord = 1;
		private const int kTokenSingleQuoted = 2;
		private const int kTokenDoubleQuoted = 3;
		private const int kTokenEndOfSql = 4;
		private const int kTokenOpenBrace = 10;
		private const int kTokenCloseBrace = 11;
		private const int kTokenNumber = 12;
		private const int kTokenComma = 13;
		/// <summary>
		/// Both blob token kinds are written as kSeparatorReplacementChar rather than their text.
		/// </summary>
		private const int kTokenOutOfEnvelopeBlob = 14;
		private const int kTokenInbandBlob = 15;
		/// <summary>
		/// addSpaceIfNeeded writes no separator after a token of this type.
		/// </summary>
		private const int kTokenNoTrailingSpace = 16;
		
		/// <summary>
		/// Evaluates to "(?, ?, ...)"; it replaces a whole collapsed list, including its
		/// parentheses.
		/// </summary>
		private static readonly System.String kElidedSetOfWildCards = "(" + kWildCardChar + ", " + kWildCardChar + ", ...)";
		/// <summary>
		/// Set first in the static constructor; it stays null when AgentShim raises
		/// AgentNotAvailableException.
		/// </summary>
		private static IAgent fAgent;
		
		// Normalizer Extension Properties
		private static volatile System.String sSqlNormalizerName = null;
		/// <summary>
		/// Current plugin instance; null means only the built-in scheme runs. It is replaced on
		/// each plugin-name change and set to null when the name property is blank.
		/// </summary>
		private static com.melsabex.introscope.agent.trace.ISqlNormalizer fSqlNormalizer = null;
		/// <summary>
		/// Incremented for each exception thrown while the plugin runs; once it reaches
		/// kSqlNormalizerErrorThreshold, normalizeSQL and normalizeSQLForUserView treat the plugin
		/// as absent. Reset to 0 when a new plugin name is applied.
		/// </summary>
		private static int fSqlNormalizerErrorCount = 0;
		/// <summary>
		/// Reaching the threshold only stops the logging; unlike fSqlNormalizerErrorCount, it does
		/// not stop the plugin from being called.
		/// </summary>
		private static int fSqlNormalizerNullCount = 0; // Counter to track how many times the normalizer returns null / empty strings
		/// <summary>
		/// Defaults to 5; the static constructor overwrites it from SQLAgentConfiguration. The same
		/// limit applies to both counters.
		/// </summary>
		private static int kSqlNormalizerErrorThreshold = 5;
		/// <summary>
		/// When true, the plugin receives the built-in scheme's output instead of the raw SQL.
		/// </summary>
		private static bool fRunPredefinedScheme = false;
		
		/// <summary>
		/// Plugin type passed to getAgentPluginsByType when searching for the named normalizer.
		/// </summary>
		public const System.String kSqlNormalizerKey = "sqlnormalizer";
		
		/// <summary>
		/// Version passed to loadEntryPointClass when the plugin's entry class is loaded.
		/// </summary>
		public const int kCurrentSqlNormalizerPluginVersion = 1;

		/// <summary>
		/// When true, clearSqlNormalizerCache skips aging the transaction structure's feature data.
		/// </summary>
		private static bool isUsingOldConfig = false;
		
		/// <summary>
		/// Module tag given to every configuration property registered here.
		/// </summary>
		private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("StatementNormalizer");
		
		// The following is needed to flush the cache when the normalizer extension gets disabled
		private static volatile bool clearSqlCache = false;
		
		// cache previously used regex keys
		private static readonly com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap sRegexGroupKeys = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();
		
		/// <summary>
		/// Gives each thread its own tokenizer, so concurrent normalizeSQLInternal calls never
		/// share tokenizer state; each call re-initializes it with the new SQL.
		/// </summary>
		private static com.melsabex.dotnetglue.java.lang.ThreadLocalGlue TokenizerThreadLocal = new AnonymousClassThreadLocal();
		
		internal class AnonymousClassThreadLocal : com.melsabex.dotnetglue.java.lang.ThreadLocalGlue
		{
			/// <summary>
			/// Runs the first time a thread reads TokenizerThreadLocal and supplies that thread's
			/// tokenizer.
			/// </summary>
			protected override System.Object initialValue()
			{
				return new SQLTokenizer();
			}
		}
		
		/*
		Properties used for the Normalizer Extension.
		introscope.agent.sqlagent.normalizer.extension=NameOfSQLNormalizerPlugin
		
		Regex groups
		introscope.agent.sqlagent.normalizer.regex.keys=key1,key2,key3,...
		introscope.agent.sqlagent.normalizer.regex.matchFallThrough = true/false
		
		introscope.agent.sqlagent.normalizer.regex.key1.pattern = pattern
		introscope.agent.sqlagent.normalizer.regex.key1.replaceFormat = format
		introscope.agent.sqlagent.normalizer.regex.key1.replaceAll = true/false
		introscope.agent.sqlagent.normalizer.regex.key1.caseSensitive = true/false
		*/
		
		private sealed class RegexGroupKeysConfigurationProperty : com.melsabex.util.properties.hot.StringSetConfigurationProperty
		{
			/// <summary>
			/// Separate from the outer clearSqlCache of the same name: inside this class and its
			/// nested property classes, clearSqlCache resolves to this field.
			/// </summary>
			private static volatile bool clearSqlCache = false;
			/// <summary>
			/// Cleared by the first non-null keys value; while it is true, the group callback does
			/// not clear the cache.
			/// </summary>
			private static volatile bool init = true;
			
			/// <summary>
			/// Hot string-set property for the regex group keys, defaulting to an empty set.
			/// </summary>
			public RegexGroupKeysConfigurationProperty(IAgent agent):base("introscope.agent.sqlagent.normalizer.regex.keys", new com.melsabex.dotnetglue.java.util.HashSetGlue(), "Hot_Property_Configuration_Property", null, true, true, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
			}

			/// <summary>
			/// Adds a property set for each newly listed key, then unregisters sets whose keys are
			/// no longer listed. Example: keys {a, b} followed by {b, c} adds c, giving a map of
			/// {a, b, c}; its size is 3, not 2, so a is removed. A null value changes nothing apart
			/// from raising the flag.
			/// </summary>
			public override void set_Renamed(System.Object value_Renamed)
			{
				// Raises the flag that the group callback acts on.
				clearSqlCache = true;
				if (value_Renamed != null)
				{
					com.melsabex.dotnetglue.java.util.SetGlue keys = (com.melsabex.dotnetglue.java.util.SetGlue) value_Renamed;
					System.String[] keysArray = (System.String[]) keys.toArray(new System.String[0]);
					System.String kPatternPrefix = "introscope.agent.sqlagent.normalizer.regex.";
					for (int i = 0; i < keysArray.Length; i++)
					{
						// Keys already in the map keep their existing set, so the same four
						// properties are never registered twice.
						if (!sRegexGroupKeys.containsKey(keysArray[i]))
						{
							{
								com.melsabex.util.properties.hot.ConfigurationPropertySet set = new AnonymousClassConfigurationPropertySet(this);
								// Example: key " k1 " gives prefix
								// "introscope.agent.sqlagent.normalizer.regex.k1.", while the map
								// entry uses the untrimmed key.
								System.String prefix = kPatternPrefix + keysArray[i].Trim() + '.';

								System.String pattern = prefix + "pattern";
								set.add(new AnonymousClassConfigurationProperty1(this, pattern, null, "Hot_Property_Configuration_Property", null, true, true, fAgent.IAgent_getModuleFeedback(), kModule, fAgent.IAgent_getStringLocalizer()));

								System.String replaceFormat = prefix + "replaceFormat";
								set.add(new AnonymousClassConfigurationProperty2(this, replaceFormat, null, "Hot_Property_Configuration_Property", null, true, true, fAgent.IAgent_getModuleFeedback(), kModule, fAgent.IAgent_getStringLocalizer()));

								System.String method = prefix + "replaceAll";
								// Defaults for replaceAll and caseSensitive come from
								// KIntroscopeConfigConstants.
								set.add(new AnonymousClassBooleanConfigurationProperty(this, method, KIntroscopeConfigConstants.kSQLAgentDefaultRegexReplaceAll, fAgent.IAgent_getModuleFeedback(), kModule, fAgent.IAgent_getStringLocalizer()));

								System.String caseSensitive = prefix + "caseSensitive";
								set.add(new AnonymousClassBooleanConfigurationProperty1(this, caseSensitive, KIntroscopeConfigConstants.kSQLAgentDefaultRegexCaseSensitive, fAgent.IAgent_getModuleFeedback(), kModule, fAgent.IAgent_getStringLocalizer()));
								
								// Include the regex prefix group key in caches
								sRegexGroupKeys.put(keysArray[i], set);

								// add the Regex configuration properties.
								fAgent.IAgent_getConfigurationManager().add(set, true);
							}
						}
					}

					// turn off initialization flag if the properties are being re-configured after initialization
					if (sRegexGroupKeys.size() == keysArray.Length)
					{
						// After the loop every listed key is in the map, so equal sizes mean the
						// map holds exactly the listed keys and nothing needs removing.
						init = false;
					}

					// remove regex configuration properties if they are not in the new 'keys'
					if (sRegexGroupKeys.size() != keysArray.Length)
					{
						init = false;
						// Removal goes through iter.remove so the map can shrink while it is being
						// walked.
						com.melsabex.dotnetglue.java.util.IteratorGlue iter = ((com.melsabex.dotnetglue.java.util.MapGlue) sRegexGroupKeys).entrySet().iterator();
						while (iter.hasNext())
						{
							MapEntryGlue mapEntry = (MapEntryGlue) iter.next();
							if (!keys.contains(mapEntry.getKey()))
							{
								// Unregisters the dropped group's four properties before its map
								// entry is removed.
								fAgent.IAgent_getConfigurationManager().remove((com.melsabex.util.properties.hot.ConfigurationPropertySet) mapEntry.getValue(), true);
								iter.remove();
							}
						}
					}
				}
			}

		    /// <summary>
		    /// Per-group set whose callback clears the normalizer cache when a member property or
		    /// the keys list has raised the flag and initial loading is over.
		    /// </summary>
		    private class AnonymousClassConfigurationPropertySet : com.melsabex.util.properties.hot.ConfigurationPropertySet
		    {
		        private RegexGroupKeysConfigurationProperty enclosingInstance;
                public AnonymousClassConfigurationPropertySet(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    InitBlock(enclosingInstance);
                }
                private void InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }
                public RegexGroupKeysConfigurationProperty Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                public override void set_Renamed()
                {
                    // Resetting the flag after clearing means one clear covers every flagged
                    // change that came before it.
                    if (clearSqlCache && !init)
                    {
                        clearSqlNormalizerCache();
                        clearSqlCache = false;
                    }
                }
		    }

            /// <summary>
            /// pattern property: a new value only raises the flag; the value is not stored or read
            /// here.
            /// </summary>
            private class AnonymousClassConfigurationProperty1 : ConfigurationProperty
            {
                private RegexGroupKeysConfigurationProperty enclosingInstance;
                private void InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }
                public RegexGroupKeysConfigurationProperty Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                internal AnonymousClassConfigurationProperty1(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, System.Object Param2, System.String Param3, System.String Param4, bool Param5, bool Param6, com.melsabex.util.feedback.IModuleFeedbackChannel Param7, com.melsabex.util.feedback.Module Param8, com.melsabex.util.text.IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
                {
                    InitBlock(enclosingInstance);
                }
                public override void set_Renamed(System.Object newValue)
                {
                    clearSqlCache = true;
                }
            }

            /// <summary>
            /// replaceFormat property; like the pattern property, it only raises the flag on
            /// change.
            /// </summary>
            private class AnonymousClassConfigurationProperty2 : ConfigurationProperty
            {
                private RegexGroupKeysConfigurationProperty enclosingInstance;
                private void InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }
                public RegexGroupKeysConfigurationProperty Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }
                }
                internal AnonymousClassConfigurationProperty2(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, System.Object Param2, System.String Param3, System.String Param4, bool Param5, bool Param6, com.melsabex.util.feedback.IModuleFeedbackChannel Param7, com.melsabex.util.feedback.Module Param8, com.melsabex.util.text.IStringLocalizer Param9):base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
                {
                    InitBlock(enclosingInstance);
                }
                public override void set_Renamed(System.Object newValue)
                {
                    clearSqlCache = true;
                }
            }

            /// <summary>
            /// replaceAll property: convert maps null or any text other than a case-insensitive
            /// "true" or "false" to false, so "yes" reads as false.
            /// </summary>
            private class AnonymousClassBooleanConfigurationProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
            {
                private RegexGroupKeysConfigurationProperty enclosingInstance;
                private void InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }
                public RegexGroupKeysConfigurationProperty Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }
                }
                internal AnonymousClassBooleanConfigurationProperty(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, com.melsabex.dotnetglue.java.lang.BooleanGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5):base(Param1, Param2, Param3, Param4, Param5)
                {
                    InitBlock(enclosingInstance);
                }
                public override object convert(System.String s)
                {
                    // Compares case-insensitively: "TRUE" and "False" pass through to valueOf,
                    // while "1" returns false.
                    if (s == null || string.Compare(s, "true", true) != 0 && string.Compare(s, "false", true) != 0)
                    {
                        return com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse;
                    }

                    return com.melsabex.dotnetglue.java.lang.BooleanGlue.valueOf(s);
                }

                public override void set_Renamed(System.Object newValue)
                {
                    clearSqlCache = true;
                }
            }

            /// <summary>
            /// caseSensitive property, with the same lenient conversion and flag raising as
            /// replaceAll.
            /// </summary>
            private class AnonymousClassBooleanConfigurationProperty1 : com.melsabex.util.properties.hot.BooleanConfigurationProperty
            {
                private RegexGroupKeysConfigurationProperty enclosingInstance;
                private void InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }
                public RegexGroupKeysConfigurationProperty Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }
                }
                internal AnonymousClassBooleanConfigurationProperty1(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, com.melsabex.dotnetglue.java.lang.BooleanGlue Param2, com.melsabex.util.feedback.IModuleFeedbackChannel Param3, com.melsabex.util.feedback.Module Param4, com.melsabex.util.text.IStringLocalizer Param5) : base(Param1, Param2, Param3, Param4, Param5)
                {
                    InitBlock(enclosingInstance);
                }
                public override object convert(System.String s)
                {
                    if (s == null || string.Compare(s, "true", true) != 0 && string.Compare(s, "false", true) != 0)
                    {
                        return com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse;
                    }

                    return com.melsabex.dotnetglue.java.lang.BooleanGlue.valueOf(s);
                }

                public override void set_Renamed(System.Object newValue)
                {
                    clearSqlCache = true;
                }
            }
		}

		/// <summary>
		/// Boolean property for matchFallThrough; it clears the normalizer cache only when the
		/// value actually changes.
		/// </summary>
		private sealed class RegexMatchFallThroughConfigurationProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
		{
			/// <summary>
			/// Starts false, so a first value of true clears the cache and a first value of false
			/// does not.
			/// </summary>
			private volatile bool bOldValue;

			internal RegexMatchFallThroughConfigurationProperty(IAgent agent):base("introscope.agent.sqlagent.normalizer.regex.matchFallThrough", KIntroscopeConfigConstants.kSQLAgentDefaultRegexMatchFallThrough, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
			}

			public override object convert(System.String s)
			{
				// Invalid text, including null, is treated as false rather than rejected.
				if (s == null || string.Compare(s, "true", true) != 0 && string.Compare(s, "false", true) != 0)
				{
					return com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse;
				}

				return com.melsabex.dotnetglue.java.lang.BooleanGlue.valueOf(s);
			}

			public override void set_Renamed(System.Object newValue)
			{
				bool newopt = ((com.melsabex.dotnetglue.java.lang.BooleanGlue) newValue).booleanValue();
				// Compared before bOldValue is overwritten, so repeating the same value causes no
				// cache clear.
				if (bOldValue != newopt)
				{
					clearSqlNormalizerCache();
				}

				bOldValue = newopt;
			}
		}
		
		/// <summary>
		/// Setup order matters: fAgent must be set before any property that reads it is created.
		/// When no agent is available, nothing is registered and normalizeSQL uses only the
		/// built-in scheme. Any other exception is logged, and the properties after the failing
		/// step are not registered.
		/// </summary>
		static StatementNormalizer()
		{
			try
			{
				fAgent = AgentShim.getAgent();
				isUsingOldConfig = fAgent.IAgent_getComponentTracer().isAgentOldMode();
				// Replaces the default error and null threshold of 5 with the configured count.
				kSqlNormalizerErrorThreshold = SQLAgentConfiguration.getInstance(fAgent).getNormalizerExtensionErrorCount();
				fRunPredefinedScheme = SQLAgentConfiguration.getInstance(fAgent).getNormalizerExtensionRunPredefinedScheme();
				
				// Registers the plugin-name property before the regex properties.
				initializeNormalizerExtension(fAgent);
				
				
				// Statement Normalizer Configuration Property
				fAgent.IAgent_getConfigurationManager().add(new RegexGroupKeysConfigurationProperty(fAgent));
				fAgent.IAgent_getConfigurationManager().add(new RegexMatchFallThroughConfigurationProperty(fAgent));
			}
			catch (AgentNotAvailableException)
			{
				// There may not be an agent, for example, when running via ant apitest
			}
			catch (System.Exception ee)
			{
				// This branch dereferences fAgent and so relies on it having been set before the
				// failure.
				fAgent.IAgent_getModuleFeedback().error("Statement Normalizer: caught exception " + ee.Message + " while trying to load normalizer extension, falling back to the preconfigured normalization scheme  ");
				fAgent.IAgent_getModuleFeedback().debug(ee);
			}
		}

		private StatementNormalizer()
		{
		}

		/// <summary>
		/// Resolves the plugin for the current sSqlNormalizerName and logs the outcome; when no
		/// plugin matches, fSqlNormalizer is left null and normalizeSQL uses only the built-in
		/// scheme.
		/// </summary>
		private static void safeRegisterSqlNormalizerExtension()
		{
			if (sSqlNormalizerName != null)
			{
				fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: Trying to load sql normalizer extension with name " + sSqlNormalizerName);
				// Overwrites any previous instance, with null when the lookup fails.
				fSqlNormalizer = registerSqlNormalizerExtension(fAgent);
				if (fSqlNormalizer != null)
				{
					fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: registered the sql normalizer extension " + sSqlNormalizerName);
				}
				else
				{
					fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: No sql normalizer extensions were found with the name " + sSqlNormalizerName + " , falling back to the preconfigured normalization scheme ");
				}
			}
			else
			{
				fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: No sql normalizer extension was configured in the properties, falling back to the preconfigured normalization scheme ");
			}
		}

		/// <summary>
		/// Clears the database-name formatter's LRU cache and, unless the agent is in old mode,
		/// ages transaction feature data, so results produced under earlier normalization settings
		/// are not kept.
		/// </summary>
		private static void clearSqlNormalizerCache()
		{
			com.melsabex.introscope.agent.sqlagent.hc2.DatabaseNameFormatter.clearNonSyncLRUCache();
			if (!isUsingOldConfig)
			{
				MelsabexTransactionStructure.getInstance().ageFeatureDataImmediately(1);
			}
		}
		
		/// <summary>
		/// The normalizer extension will be invoked to normalize the actual sql, if it is configured and the plugin is available
		/// </summary>
		private sealed class SqlNormalizerStringConfigurationProperty : ConfigurationProperty
		{
			internal SqlNormalizerStringConfigurationProperty(System.String Param1, System.Object Param2, System.String Param3, System.String Param4, bool Param5, bool Param6, com.melsabex.util.feedback.IModuleFeedbackChannel Param7, com.melsabex.util.feedback.Module Param8, com.melsabex.util.text.IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
			{
			}
			/// <summary>
			/// A blank or null value disables the plugin; a name equal to the current one ignoring
			/// case changes nothing. So "Foo" followed by "foo" does not reload, while "Foo"
			/// followed by "Bar" resets the counters, reloads and clears the cache.
			/// </summary>
			public override void set_Renamed(System.Object value_Renamed)
			{
				System.String osqlnormalizer = (System.String) value_Renamed;
				if (osqlnormalizer != null && osqlnormalizer.Trim().Length > 0)
				{
					osqlnormalizer = osqlnormalizer.Trim();
					if (sSqlNormalizerName == null)
					{
						// Resets both counters so the new plugin starts with a full error budget.
						fSqlNormalizerErrorCount = 0;
						fSqlNormalizerNullCount = 0;
						// The name must be stored before safeRegisterSqlNormalizerExtension runs,
						// because the lookup matches plugins against sSqlNormalizerName.
						sSqlNormalizerName = osqlnormalizer;
						safeRegisterSqlNormalizerExtension();
						clearSqlCache = true;
					}
					else if (!com.melsabex.dotnetglue.java.lang.StringGlue.equalsIgnoreCase(osqlnormalizer, sSqlNormalizerName))
					{
						fSqlNormalizerErrorCount = 0;
						fSqlNormalizerNullCount = 0;
						sSqlNormalizerName = osqlnormalizer;
						safeRegisterSqlNormalizerExtension();
						clearSqlCache = true;
					}
				}
				else
				{
					if (sSqlNormalizerName != null)
					{
						fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: extension is now disabled falling back to the preconfigured normalization scheme ");
						// The cache is cleared only if a plugin had been configured; an
						// already-empty setting just resets the fields below.
						clearSqlCache = true;
					}
					fSqlNormalizer = null;
					sSqlNormalizerName = null;
				}

				// This is the outer StatementNormalizer flag, cleared here once every branch above
				// has run.
				if (clearSqlCache)
				{
					clearSqlNormalizerCache();
					clearSqlCache = false;
				}
			}
		}
		
		/// <summary>
		/// Register the normalizer extension
		/// </summary>
		/// <param name="agent"> </param>
		private static void initializeNormalizerExtension(IAgent agent)
		{
			com.melsabex.util.feedback.IModuleFeedbackChannel loggerChannel = agent.IAgent_getModuleFeedback();
			com.melsabex.util.text.IStringLocalizer localizer = agent.IAgent_getStringLocalizer();
			
		
			com.melsabex.util.properties.hot.ConfigurationManager configurationManager = agent.IAgent_getConfigurationManager();
			
			// Adds the hot property for the plugin name with a null default; that property's
			// set_Renamed loads or drops the plugin, and nothing is loaded here directly.
			configurationManager.add(new SqlNormalizerStringConfigurationProperty("introscope.agent.sqlagent.normalizer.extension", null, "Hot_Property_Configuration_Property", null, true, true, loggerChannel, kModule, localizer));
		}
		
		/// <summary>
		/// Returns a new instance of the first plugin of type kSqlNormalizerKey whose name matches
		/// sSqlNormalizerName ignoring case. Returns null when no plugin matches, when the entry
		/// class cannot be loaded, or after a logged access exception; other exception types
		/// propagate to the caller.
		/// </summary>
		private static com.melsabex.introscope.agent.trace.ISqlNormalizer registerSqlNormalizerExtension(IAgent agent)
		{
			try
			{
				com.melsabex.introscope.agent.extension.ExtensionAdministrator extensionAdmin = agent.IAgent_getExtensionAdministrator();
				com.melsabex.wilyassert.Assertion.melsabexAssert(extensionAdmin != null);
				
				com.melsabex.util.extension.IPlugin[] plugins = extensionAdmin.getAgentPluginsByType(kSqlNormalizerKey);
				for (int i = 0; i < plugins.Length; i++)
				{
					// The first matching plugin wins; later plugins with the same name are never
					// examined.
					if (com.melsabex.dotnetglue.java.lang.StringGlue.equalsIgnoreCase(plugins[i].IPlugin_getName(), sSqlNormalizerName))
					{
						System.Type extensionClass = com.melsabex.util.extension.ExtensionUtilities.loadEntryPointClass(agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), plugins[i], kCurrentSqlNormalizerPluginVersion, typeof(com.melsabex.introscope.agent.trace.ISqlNormalizer));
						
						if (extensionClass == null)
						{
							// Returns at once, without trying later plugins.
							return null;
						}
						else
						{
							// fetch and instantiate the extension class
							return (com.melsabex.introscope.agent.trace.ISqlNormalizer) System.Activator.CreateInstance(extensionClass);
						}
					}
				}
			}
			catch (System.MethodAccessException e)
			{
				agent.IAgent_getModuleFeedback().error("Statement Normalizer: unable to instantiate normalizer plugin extension " + e.Message);
				agent.IAgent_getModuleFeedback().debug(e);
			}
			catch (System.UnauthorizedAccessException e)
			{
				agent.IAgent_getModuleFeedback().error("Statement Normalizer: unable to instantiate normalizer plugin extension " + e.Message);
				agent.IAgent_getModuleFeedback().debug(e);
			}
			return null;
		}
		
		/// <summary>
		/// Returns the plugin's non-empty result, or null to tell normalizeSQL to use the built-in
		/// scheme. With threshold 5, the fifth exception logs the disabled message, and later calls
		/// skip the plugin because 5 &lt; 5 fails. Exceptions from normalizeSQLInternal inside this
		/// try also count against the plugin.
		/// </summary>
		private static System.String normalizeSQLWithExtension(System.String sql, int maxNormalizedLength)
		{
			System.String normalizedSql = null;
			try
			{
				if (fRunPredefinedScheme)
				{
					normalizedSql = normalizeSQLInternal(sql, maxNormalizedLength);
					
					// Pass in normalized sql to normalizer to further normalize the normalized string
					normalizedSql = fSqlNormalizer.normalize(normalizedSql, maxNormalizedLength);
				}
				else
				{
					normalizedSql = fSqlNormalizer.normalize(sql, maxNormalizedLength);
				}

				if (normalizedSql != null && normalizedSql.Length > 0)
				{
					return normalizedSql;
				}
				else if (fSqlNormalizerNullCount < kSqlNormalizerErrorThreshold)
				{
					fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: extension could not normalize the sql, using the preconfigured normalization scheme");
					fAgent.IAgent_getModuleFeedback().debug("Statement Normalizer: extension returned an empty/null sql for sql " + sql);
					fSqlNormalizerNullCount++;
					// Logged once, when the null count first reaches the threshold; later nulls
					// are neither logged nor counted.
					if (fSqlNormalizerNullCount >= kSqlNormalizerErrorThreshold)
					{
						fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: number of times the extension returned null has hit clamp limit. Further failures will not be logged");
					}
				}
			}
			catch (System.Exception e)
			{
				com.melsabex.util.MelsabexStringBuilder message = new com.melsabex.util.MelsabexStringBuilder("Statement Normalizer: extension ");
				message.append(sSqlNormalizerName).append(" threw an exception ").append(e.Message);
				fAgent.IAgent_getModuleFeedback().error(message.ToString());
				fAgent.IAgent_getModuleFeedback().debug(e);
				fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: will use the preconfigured normalization scheme");
				fSqlNormalizerErrorCount++;
				if (fSqlNormalizerErrorCount >= kSqlNormalizerErrorThreshold)
				{
					fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: number of times the extension  threw exceptions has hit the clamp. Extension " + sSqlNormalizerName + " is now disabled");
				}
			}
			return null;
		}

		/// <summary>
		/// Walks tokens, writing '?' for literals, '_' for blobs and other tokens as text, with
		/// spaces from addSpaceIfNeeded. Example: tokens IN, '(', 1, ',', 2, ',', 3, ')' build "IN
		/// (?, ?, ?)". The top-level close then finds three literals, rewinds to the '(' and gives
		/// "IN (?, ?, ...)". A word or unrecognized character inside the list keeps it from
		/// collapsing.
		/// </summary>
		public static System.String normalizeSQLInternal(System.String sql, int maxNormalizedLength)
		{
			SQLTokenizer sqlTokenizer = (SQLTokenizer) TokenizerThreadLocal.getValue();
			sqlTokenizer.initialize(sql);

			// maxNormalizedLength is only a starting capacity; the buffer can grow past it before
			// the truncation check.
			com.melsabex.util.MelsabexStringBuilder buffer = new com.melsabex.util.MelsabexStringBuilder(maxNormalizedLength);
			int lastTokenType = kTokenNone;
			
			// beginning of element list
			bool inElementList = false;
			int elementListLevel = 0;
			// Buffer offset of the outermost '(', used to rewind when the list collapses.
			int listStartIndex = -1;
			int wildCardCount = 0;
			
			int tokenType = -1;
			while (true)
			{
				tokenType = sqlTokenizer.getNextTokenType();
				if (tokenType == kTokenEndOfSql)
				{
					break;
				}
				switch (tokenType)
				{
					case kTokenOpenBrace:
						addSpaceIfNeeded(buffer, lastTokenType);
						elementListLevel++;
						// Only the outermost brace starts a list; literals inside nested braces
						// still count toward the outer list.
						if (elementListLevel == 1)
						{
							wildCardCount = 0;
							listStartIndex = buffer.length();
							inElementList = true;
						}
						buffer.append('(');
						break;
					case kTokenCloseBrace:
						buffer.append(')');
						elementListLevel--;
						if (elementListLevel == 0)
						{
							// reached end of list ... Huge list condenser...
							if (inElementList && wildCardCount >= kWildCardElidingThreshold)
							{
								// Drops the whole list text, including its '(', before appending
								// the elided form.
								buffer.setLength(listStartIndex);
								buffer.append(kElidedSetOfWildCards);
							}
							inElementList = false;
							wildCardCount = 0;
						}
						else if (elementListLevel < 0)
						{
							elementListLevel = System.Int32.MinValue; // flag for mismatched braces
						}
						break;
					case kTokenSingleQuoted:
					case kTokenDoubleQuoted:
						// Quoted strings count toward the collapse threshold just as numbers do.
						wildCardCount++;
						addSpaceIfNeeded(buffer, lastTokenType);
						buffer.append(kWildCardChar);
						break;
					case kTokenWord:
						// A word makes the current top-level list ineligible for collapsing.
						inElementList = false;
						addSpaceIfNeeded(buffer, lastTokenType);
						sqlTokenizer.appendCurrentTextToBuffer(buffer);
						break;
					case kTokenComma:
						// No space is written before a comma; the space after it comes from the
						// next token's addSpaceIfNeeded.
						buffer.append(',');
						break;
					case kTokenNumber:
						wildCardCount++;
						addSpaceIfNeeded(buffer, lastTokenType);
						buffer.append(kWildCardChar);
						break;
					case kTokenOutOfEnvelopeBlob:
					case kTokenInbandBlob:
						inElementList = false;
						addSpaceIfNeeded(buffer, lastTokenType);
						buffer.append(kSeparatorReplacementChar);
						break;
					default:
						inElementList = false;
						addSpaceIfNeeded(buffer, lastTokenType);
						// Any other single character is copied as is, preceded by a space when
						// needed.
						buffer.append(sqlTokenizer.getCurrentCharacter());
						break;
				}
				// A limit below 1 disables truncation. The check runs after each token, so the
				// text is cut to exactly the limit and "..." is added, giving up to limit + 3
				// characters; with limit 10, "SELECT abc" becomes "SELECT abc...".
				if (maxNormalizedLength >= 1 && buffer.length() >= maxNormalizedLength)
				{
					// truncate and mark the statement as truncated
					// adjust for element list ellipsis
					if (elementListLevel > 0)
					{
						// Inside an open list with enough literals, the elided list replaces the
						// tail instead of cutting mid-list; this result may exceed the limit and
						// carries no "..." suffix.
						if ((inElementList) && (wildCardCount >= kWildCardElidingThreshold))
						{
							buffer.setLength(listStartIndex);
							buffer.append(kElidedSetOfWildCards);
						}
						else
						{
							buffer.setLength(maxNormalizedLength);
							buffer.append(kTruncatedSQLSuffix);
						}
					}
					else
					{
						buffer.setLength(maxNormalizedLength);
						buffer.append(kTruncatedSQLSuffix);
					}
					// Stops reading tokens; the remaining SQL is discarded.
					break;
				}
				// hold onto token type for a couple more cycles so that we can decide formatting
				lastTokenType = tokenType;
			}
			System.String normalizedSql = buffer.ToString();
			// Case-sensitive prefix test on the normalized text, so "savepoint x" in lower case is
			// kept as it is.
			if (normalizedSql.StartsWith(kSavepoint))
			{
				// Replace all savepoints of the form
				// SAVEPOINT name1
				// with a consistent value (the best we can do)
				normalizedSql = kNormalizedSavepoint;
			}
			else if (normalizedSql.StartsWith(kRollbackTo))
			{
				// Replace all rollbacks of the form
				// ROLLBACK TO name1
				// with a consistent value (the best we can do)
				normalizedSql = kNormalizedRollbackTo;
			}
			else if (normalizedSql.StartsWith(kReleaseSavepoint))
			{
				// Replace all release savepoints of the form
				// RELEASE SAVEPOINT name1
				// with a consistent value (the best we can do)
				normalizedSql = kNormalizedReleaseSavepoint;
			}
			return normalizedSql;
		}
		
		/// <summary>
		/// Writes a space unless nothing has been written yet, the last token was '(' or the last
		/// token has no trailing space; this is what turns "?,?" into "?, ?".
		/// </summary>
		private static void addSpaceIfNeeded(com.melsabex.util.MelsabexStringBuilder buffer, int lastTokenType)
		{
			if (lastTokenType != kTokenNone
				&& lastTokenType != kTokenOpenBrace
				&& lastTokenType != kTokenNoTrailingSpace)
			{
				buffer.append(' ');
			}
		}
		
		/// <summary>
		/// Returns the text "null" for a null statement without interning it. Otherwise it uses the
		/// plugin when one is loaded and under its error threshold, falls back to the built-in
		/// scheme, and returns the CanonicalObjectPool instance of the result.
		/// </summary>
		public static System.String normalizeSQL(System.String sql, int maxNormalizedLength)
		{
			if (sql == null)
			{
				return "null";
			}
			
			System.String normalizedSql = null;
			if (fSqlNormalizer != null && (fSqlNormalizerErrorCount < kSqlNormalizerErrorThreshold))
			{
				normalizedSql = normalizeSQLWithExtension(sql, maxNormalizedLength);
			}
			
			if (normalizedSql == null)
			{
				normalizedSql = normalizeSQLInternal(sql, maxNormalizedLength);
			}
			
			if (normalizedSql != null)
			{
				normalizedSql = CanonicalObjectPool.getCanonicalString(normalizedSql);
			}
			return normalizedSql;
		}

		/// <summary>
		/// While the plugin is active, this always returns the built-in form. Otherwise it reuses
		/// normalizedSqlForMetricName when it is non-null and only computes the text when it is
		/// null; the result is interned either way.
		/// </summary>
		public static System.String normalizeSQLForUserView(System.String sql, System.String normalizedSqlForMetricName, int maxNormalizedLength)
		{
			System.String normalizedSql = null;
			if (fSqlNormalizer != null && (fSqlNormalizerErrorCount < kSqlNormalizerErrorThreshold))
			{
				normalizedSql = normalizeSQLInternal(sql, maxNormalizedLength);
			}
			else if (normalizedSqlForMetricName != null)
			{
				normalizedSql = normalizedSqlForMetricName;
			}
			else
			{
				normalizedSql = normalizeSQLInternal(sql, maxNormalizedLength);
			}
			
			if (normalizedSql != null)
			{
				normalizedSql = CanonicalObjectPool.getCanonicalString(normalizedSql);
			}
			return normalizedSql;
		}
		
		/// <summary>
		/// Reads stdin line by line until end of input, printing each line's normalizeSQL result,
		/// which exercises the static setup and the fallback path from a console.
		/// </summary>
		[STAThread]
		public static void  Main(System.String[] args)
		{
			System.Console.Out.WriteLine("Normalizing text from stdin, one line at a time:");
			System.IO.StreamReader reader = new System.IO.StreamReader(new System.IO.StreamReader(System.Console.OpenStandardInput(), CoreCompat.EncodingDefault()).BaseStream, new System.IO.StreamReader(System.Console.OpenStandardInput(), CoreCompat.EncodingDefault()).CurrentEncoding);
			
			
			System.String sql = reader.ReadLine();
			while (sql != null)
			{
				// Uses a fixed limit of 1000, so longer output is cut and ends in "...".
				System.Console.Out.WriteLine(normalizeSQL(sql, 1000));
				sql = reader.ReadLine();
			}
		}
	}
}
