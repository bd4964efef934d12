/*
 * Turns raw SQL text into a short, stable form for metric names. The per-thread tokenizer feeds
 * normalizeSQLInternal, which replaces numbers and literals with '?', collapses first-level
 * parenthesized groups of three or more wildcards, truncates at a length limit and pins savepoint
 * statements to fixed text. normalizeSQL is the entry point: it first tries a plugin normalizer
 * loaded by name from a hot configuration property. It falls back to the built-in scheme when the
 * plugin returns null or empty text or throws, and stops calling the plugin once its exception
 * count reaches a configured threshold. The static constructor reads settings and registers the
 * configuration properties, whose change handlers reload the plugin, manage per-key regex property
 * sets and clear the SQL name caches.
 */
using com.melsabex.util.feedback;

using com.melsabex.util.properties.hot;
using com.melsabex.util.text;

using com.melsabex.util.adt;
using com.melsabex.util.jdbc;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

using com.melsabex.dotnetglue.java.lang;
using ConcurrentHashMap = com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap;
using com.melsabex.dotnetglue.java.util;

using com.melsabex.util;
using com.melsabex.introscope.agent.sqlagent.hc2;
using com.melsabex.introscope.agent.trace.hc2;


using Integer = com.melsabex.dotnetglue.java.lang.IntegerGlue;

namespace com.melsabex.introscope.agent.sqlagent
{
    /// <summary>  Normalizes SQL statements: literals and numbers are replaced by wildcards,
    /// long wildcard argument lists are elided and the result is truncated to a maximum length.
    /// A configured normalizer extension is used first when one is registered.
    /// 
    /// </summary>
    /// <seealso cref="SQLTokenizer">
    /// </seealso>

    sealed class StatementNormalizer
    {
        /// <summary>
        /// Replaces every number, literal and delimited literal token in the output.
        /// </summary>
        private const char kWildCardChar = '?';
        /// <summary>
        /// Appended after the buffer is cut to maxNormalizedLength, so a truncated result is three
        /// characters longer than the limit.
        /// </summary>
        private const System.String kTruncatedSQLSuffix = "...";

        /// <summary>
        /// Written in place of colon and period tokens, with the usual spacing, so "S.T" becomes "S
        /// _ T" when S and T come out as keyword tokens.
        /// </summary>
        private const char kSeparatorReplacementChar = '_';
        /// <summary>
        /// Replaces a whole first-level parenthesized group, parentheses included, once it has held
        /// at least kWildCardElidingThreshold wildcards.
        /// </summary>
        private static readonly string kElidedSetOfWildCards = "(?, ?, ...)";
        /// <summary>
        /// A group with exactly three wildcards is already elided; a group with two is kept as
        /// written.
        /// </summary>
        private const int kWildCardElidingThreshold = 3;

        // Savepoint statements are normalized to a fixed name to keep the metric
        // path short. The same approach is used for RollbackTo statements, since they
        // refer to cancelling the savepoints.
        private const System.String kSavepoint = "SAVEPOINT";
        /// <summary>
        /// Becomes the whole result for any normalized text that starts with kSavepoint, whatever
        /// follows it.
        /// </summary>
        private const System.String kNormalizedSavepoint = "SAVEPOINT ?";
        /// <summary>
        /// Only the start is compared, so this also catches "ROLLBACK TO SAVEPOINT ..." as well as
        /// "ROLLBACK TO name".
        /// </summary>
        private const System.String kRollbackTo = "ROLLBACK TO";
        private const System.String kNormalizedRollbackTo = "ROLLBACK TO ?";

        // Use the same approach for ReleaseSavepoint
        private const System.String kReleaseSavepoint = "RELEASE SAVEPOINT";
        /// <summary>
        /// "RELEASE SAVEPOINT" does not start with kSavepoint, so the earlier test never takes
        /// these statements and this one does.
        /// </summary>
        private const System.String kNormalizedReleaseSavepoint = "RELEASE SAVEPOINT ?";

        // Init in the static initializer (as the agent reference can be null at this time)
        private static IAgent fAgent;
        /// <summary>
        /// Counts exceptions thrown by the extension; once it reaches kSqlNormalizerErrorThreshold,
        /// normalizeSQL and normalizeSQLForUserView treat the extension as off. It is reset to zero
        /// only when a new extension name is set.
        /// </summary>
        private static int fSqlNormalizerErrorCount = 0;
        /// <summary>
        /// Counts null or empty results from the extension; it only limits logging and never
        /// disables the extension.
        /// </summary>
        private static int fSqlNormalizerNullCount = 0;

        // This variable is accessed from multiple threads (1 time per invocation of normalizeSQLWithExtension)
        // Lets call this volatile, since the access is thread safe.
        private static volatile System.String sSqlNormalizerName;

        // this variable is accessed from multiple threads(1 time per invocation of normalizeSQLWithExtension )
        // Access is thread safe, since "fSqlNormalizerErrorCount >= kSqlNormalizerErrorThreshold" will be the first check done to access this var.
        private static com.melsabex.introscope.agent.trace.ISqlNormalizer fSqlNormalizer;

        /// <summary>
        /// Plugin type passed to the extension administrator when searching for normalizer plugins.
        /// </summary>
        public const System.String kSqlNormalizerKey = "sqlnormalizer";
        /// <summary>
        /// Version passed to the entry point class loader together with the ISqlNormalizer
        /// interface type.
        /// </summary>
        public const int kCurrentSqlNormalizerPluginVersion = 1;

        /// <summary>
        /// Defaults to 5 and is replaced from configuration in the static constructor; it stays 5
        /// when no agent is available.
        /// </summary>
        private static int kSqlNormalizerErrorThreshold = 5;

        // Boolean property that controls if the predefined scheme needs to be run
        // before executing the transformation done by the extension
        private static bool fRunPredefinedScheme = false;


        /// <summary>
        /// When this is set, only the cache should be cleared out. We cannot directly 
        /// clear the cache here since the actual sql normalization will not be complete.
        /// </summary>
        private static volatile bool clearSqlCache = false;

        /// <summary>
        /// True when the component tracer runs in old mode; in that case clearing caches skips
        /// ageing the transaction structure.
        /// </summary>
        private static bool isUsingOldConfig = false;

        /// <summary>
        /// Feedback module shared by every configuration property registered here.
        /// </summary>
        private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("StatementNormalizer");

        /// <summary>
        /// Maps each configured regex key name, exactly as given, to the property set registered
        /// for it, so a later key-set change can tell which sets are new and which to remove.
        /// </summary>
        private static readonly ConcurrentHashMap sRegexGroupKeys = new ConcurrentHashMap();


        /// <summary> Register the configuration properties for the normalizer extension</summary>
        static StatementNormalizer()
        {
            // fAgent is assigned first because every later step and the catch below use it. An
            // AgentNotAvailableException leaves all defaults in place and registers nothing, so
            // only the built-in scheme runs.
            try
            {
                fAgent = AgentShim.getAgent();
                isUsingOldConfig = fAgent.IAgent_getComponentTracer().isAgentOldMode();
                kSqlNormalizerErrorThreshold = SQLAgentConfiguration.getInstance(fAgent).getNormalizerExtensionErrorCount();
                fRunPredefinedScheme = SQLAgentConfiguration.getInstance(fAgent).getNormalizerExtensionRunPredefinedScheme();
                // Registers the hot extension-name property; the extension itself is loaded in
                // that property's setter.
                initializeNormalizerExtension(fAgent);

                fAgent.IAgent_getConfigurationManager().@add(new RegexGroupKeysConfigurationProperty(fAgent));
                fAgent.IAgent_getConfigurationManager().@add(new RegexMatchFallThroughConfigurationProperty(fAgent));
            }
            catch (AgentNotAvailableException)
            {
                // not inside agent, so don't worry about properties.
            }
            catch (System.Exception t)
            {
                // Any other failure is logged and leaves in effect whatever steps completed before
                // it; the threshold and fRunPredefinedScheme keep their defaults if the failure
                // came earlier.
                fAgent.IAgent_getModuleFeedback().error("Statement Normalizer: caught exception " + t.Message + " while trying to load normalizer extension, falling back to the preconfigured normalization scheme  ");
                fAgent.IAgent_getModuleFeedback().debug(t);
            }
        }

        // Nobody can create an instance hence making the constructor private
        private StatementNormalizer()
        {
        }

        /// <summary>
        /// Command-line harness: normalizes each stdin line with a 1000-character limit until end
        /// of input.
        /// </summary>
        [System.STAThread]
        public static void Main(System.String[] args)
        {
            System.Console.Out.WriteLine("Normalizing text from stdin, one line at a time:");
            System.IO.StreamReader in_Renamed = new System.IO.StreamReader(new System.IO.StreamReader(System.Console.OpenStandardInput(), com.melsabex.dotnetglue.CoreCompat.EncodingDefault()).BaseStream, new System.IO.StreamReader(System.Console.OpenStandardInput(), com.melsabex.dotnetglue.CoreCompat.EncodingDefault()).CurrentEncoding);
            System.String line;
            while ((line = in_Renamed.ReadLine()) != null)
            {
                System.Console.Out.WriteLine(normalizeSQL(line, 1000));
            }
        }

        /// <summary> Called only in the static initializer. Load the configuration properties here for the 
        ///    SQL normalizer extension.
        /// </summary>
        private static void  initializeNormalizerExtension(IAgent agent)
        {
            IModuleFeedbackChannel modFeedback = agent.IAgent_getModuleFeedback();
            IStringLocalizer loc = agent.IAgent_getStringLocalizer();

            ConfigurationManager cm = agent.IAgent_getConfigurationManager();

            // register the SQL normalizer extensions class
            cm.add(new AnonymousClassConfigurationProperty("introscope.agent.sqlagent.normalizer.extension", null, "Hot_Property_Configuration_Property", null, true, true, modFeedback, kModule, loc));
        }

        /// <summary>
        /// Hot property holding the extension name; its setter decides whether to load, switch or
        /// disable the extension and whether the SQL caches must be cleared.
        /// </summary>
        private class AnonymousClassConfigurationProperty : ConfigurationProperty
        {
            internal AnonymousClassConfigurationProperty(System.String Param1, System.Object Param2, System.String Param3, System.String Param4, bool Param5, bool Param6, IModuleFeedbackChannel Param7, Module Param8, IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
            {
            }

            /// <summary>
            /// Worked flow: moving from unset to "A" loads A; setting "a" afterwards matches
            /// case-insensitively and does nothing, so a failed load is not retried by setting the
            /// same name again; a null, empty or whitespace value disables the extension.
            /// </summary>
            public override void set_Renamed(System.Object value_Renamed)
            {
                System.String newSNName = (System.String) value_Renamed;

                if (newSNName != null && newSNName.Trim().Length > 0)
                {
                    // Trim the string
                    newSNName = newSNName.Trim();
                    // A first name and a changed name both reset the two counters before loading.
                    // This re-enables an extension that had hit the error threshold, and it flags
                    // the caches for clearing.
                    if (StatementNormalizer.sSqlNormalizerName == null)
                    {
                        // Trying to load SQL Normalizer extension for the first time during agent run.
                        // This is mostly a preference for log clarity and cleanliness etc.
                        fSqlNormalizerErrorCount = 0;
                        fSqlNormalizerNullCount = 0;

                        StatementNormalizer.sSqlNormalizerName = newSNName;

                        safeRegisterSqlNormalizerExtension();
                        clearSqlCache = true;
                    }
                    else if (!StringGlue.equalsIgnoreCase(newSNName, StatementNormalizer.sSqlNormalizerName))
                    {
                        fSqlNormalizerErrorCount = 0;
                        fSqlNormalizerNullCount = 0;

                        StatementNormalizer.sSqlNormalizerName = newSNName;

                        safeRegisterSqlNormalizerExtension();
                        clearSqlCache = true;
                    }
                }
                else
                {
                    // Disabling flags the caches only when a name was set before; a blank value on
                    // an already blank setting changes nothing.
                    if (StatementNormalizer.sSqlNormalizerName != null)
                    {
                        fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: extension is now disabled falling back to the preconfigured normalization scheme ");
                        clearSqlCache = true;
                    }

                    // Clearing both fields makes normalizeSQL stop using the extension at once,
                    // and a later non-blank name is handled as a first load.
                    StatementNormalizer.fSqlNormalizer = null;
                    StatementNormalizer.sSqlNormalizerName = null;
                }

                // The flag is static and shared; it is set by the branches above and cleared right
                // after the caches are cleared.
                if (clearSqlCache)
                {
                    clearSqlNormalizerCache();
                    clearSqlCache = false;
                }
            }
        }


        /// <summary> Loads the configured sql normalizer extension and logs the outcome.</summary>
        private static void safeRegisterSqlNormalizerExtension()
        {
            // If loading leaves fSqlNormalizer null, normalizeSQL stays on the built-in scheme
            // while the name stays recorded.
            if (sSqlNormalizerName != null)
            {
                fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: Trying to load sql normalizer extension with name " + sSqlNormalizerName);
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
        /// This method clears out the cache stored by the repository's DatabaseNameFormatter.
        /// Then, in the new agent, it triggers a cache clearing out in MelsabexTransactionStructure.
        /// This method is called from two places.
        /// 1. If the extension name has changed. 
        /// 2. If force regex property is changed.
        /// </summary>
        private static void clearSqlNormalizerCache()
        {
            // Age out this cache first and then the MelsabexTransactionStructure
            DatabaseNameFormatter.clearNonSyncLRUCache();

            // Invoke only in the new agent
            if (!isUsingOldConfig)
            {
                // Only outside old mode is the transaction structure also asked to age its feature
                // data immediately; the DatabaseNameFormatter cache is cleared in both modes.
                MelsabexTransactionStructure.getInstance().ageFeatureDataImmediately(1);
            }
        }


        /// <summary> Do not call this method directly from anywhere, instead use safeRegisterSqlNormalizerExtension </summary>
        private static com.melsabex.introscope.agent.trace.ISqlNormalizer registerSqlNormalizerExtension(IAgent agent)
        {
            // Scans plugins of type kSqlNormalizerKey and takes the first whose name equals
            // sSqlNormalizerName, ignoring case. The loaded class must implement ISqlNormalizer
            // and have a parameterless constructor for CreateInstance. The result is null when no
            // plugin matches or no class is loaded. MethodAccessException and
            // UnauthorizedAccessException are logged and also give null, while other exceptions
            // reach the caller.
            try
            {
                com.melsabex.introscope.agent.extension.ExtensionAdministrator extAdmin = agent.IAgent_getExtensionAdministrator();

                // Not happening. I need an agent core patch to register this plugin type.
                com.melsabex.wilyassert.Assertion.melsabexAssert(false);


                // use the extension administrator to find the sql normalization extensions
                // plugin type is kSqlNormalizerKey.
                com.melsabex.util.extension.IPlugin[] ExtensionPlugins = extAdmin.getAgentPluginsByType(kSqlNormalizerKey);
                for (int extIdx = 0; extIdx < ExtensionPlugins.Length; extIdx++)
                {
                    // see if there is an agent plugin whose name matches the name of the 
                    // sql normalizer.
                    if (StringGlue.equalsIgnoreCase(ExtensionPlugins[extIdx].IPlugin_getName(), sSqlNormalizerName))
                    {
                        // the extension utilities class is a utility that loads the class (if one is present)
                        // from the named plugin
                        System.Type sqlNormalizerExtensionClass = com.melsabex.util.extension.ExtensionUtilities.loadEntryPointClass(agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), ExtensionPlugins[extIdx], kCurrentSqlNormalizerPluginVersion, (typeof(com.melsabex.introscope.agent.trace.ISqlNormalizer)));

                        // Null means the matching plugin has no usable entry point; later plugins
                        // with the same name are not tried.
                        if (sqlNormalizerExtensionClass == null)
                        {
                            return null;
                        }

                        // NOTE:  This must have a default (no-arg) constructor
                        return (com.melsabex.introscope.agent.trace.ISqlNormalizer)System.Activator.CreateInstance(sqlNormalizerExtensionClass);
                    }
                }
            }
            // If something like ClassNotFound, InstatiationException etc. is thrown
            catch (System.MethodAccessException ma)
            {
                agent.IAgent_getModuleFeedback().error("Statement Normalizer: unable to instantiate normalizer plugin extension " + ma.Message);
                agent.IAgent_getModuleFeedback().debug(ma);
            }
            catch (System.UnauthorizedAccessException ua)
            {
                agent.IAgent_getModuleFeedback().error("Statement Normalizer: unable to instantiate normalizer plugin extension " + ua.Message);
                agent.IAgent_getModuleFeedback().debug(ua);
            }


            return null;
        }


        ////////////////////////////////////////////////////////////////////////////
        // Normalization uses the threadsafe tokenizer
        ////////////////////////////////////////////////////////////////////////////


        /// <summary> Do not call normalizeSQLInternal directly. Always call normalizeSQL so that registered extensions are used</summary>
        private static System.String normalizeSQLWithExtension(System.String sql, int maxNormalizedLength)
        {
            // Returns the extension's text or null, and null tells normalizeSQL to run the
            // built-in scheme. With fRunPredefinedScheme set, the extension receives the built-in
            // result rather than the raw SQL. Any exception on that path, including one from
            // normalizeSQLInternal, is counted against the extension.
            try
            {
                System.String normalizedValue = null;

                // for compatibility reaons it is required to run the old scheme
                // first before invoking the extension.
                if (fRunPredefinedScheme)
                {
                    normalizedValue = normalizeSQLInternal(sql, maxNormalizedLength);
                    normalizedValue = fSqlNormalizer.normalize(normalizedValue, maxNormalizedLength);
                }
                else
                {
                    normalizedValue = fSqlNormalizer.normalize(sql, maxNormalizedLength);
                }

                // An empty string is treated as a failure here, just like null.
                if (normalizedValue != null && normalizedValue.Length > 0)
                {
                    return normalizedValue;
                }
                else
                {
                    // Worked case with threshold 5: the first five null or empty results are
                    // logged, and the fifth also logs the clamp notice. Later failures are silent
                    // while the extension keeps being called.
                    if (fSqlNormalizerNullCount < kSqlNormalizerErrorThreshold)
                    {
                        fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: extension could not normalize the sql, using the preconfigured normalization scheme");
                        fAgent.IAgent_getModuleFeedback().debug("Statement Normalizer: extension returned an empty/null sql for sql " + sql);

                        fSqlNormalizerNullCount++;

                        if (fSqlNormalizerNullCount >= kSqlNormalizerErrorThreshold)
                        {
                            fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: number of times the extension returned null has hit clamp limit. Further failures will not be logged");
                        }
                    }
                }
            }
            catch (System.Exception t)
            {
                MelsabexStringBuilder sb = new MelsabexStringBuilder("Statement Normalizer: extension ");
                sb.append(sSqlNormalizerName).append(" threw an exception ").append(t.Message);
                fAgent.IAgent_getModuleFeedback().error(sb.ToString());
                fAgent.IAgent_getModuleFeedback().debug(t);
                fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: will use the preconfigured normalization scheme");
                // With threshold 5, the fifth exception makes the count equal the threshold, so
                // normalizeSQL stops calling the extension until a new name resets the count.
                fSqlNormalizerErrorCount++;

                if (fSqlNormalizerErrorCount >= kSqlNormalizerErrorThreshold)
                {
                    fAgent.IAgent_getModuleFeedback().info("Statement Normalizer: number of times the extension  threw exceptions has hit the clamp. Extension " + sSqlNormalizerName + " is now disabled");
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the result in a single pass over the per-thread tokenizer's tokens. Only the
        /// outermost parenthesis level is tracked for elision: parenElideStart records where that
        /// group begins, and wildCardCount counts wildcards inside it, nested levels included.
        /// Keyword, colon, period and other tokens clear insidePossibleArgList, so a group
        /// containing any of them is never elided.
        /// </summary>
        public static System.String normalizeSQLInternal(System.String sql, int maxNormalizedLength)
        {
            // The tokenizer belongs to the calling thread and initialize points it at this sql, so
            // concurrent callers do not share tokenizer state.
            SQLTokenizer tokenizer = (SQLTokenizer)TokenizerThreadLocal.getValue();
            tokenizer.initialize(sql);

            MelsabexStringBuilder sb = new MelsabexStringBuilder(maxNormalizedLength);
            // -1 means no token has been seen yet, so addSpaceIfNeeded adds no leading space.
            int lastTokenType = -1;

            int parenStackDepth = 0;
            bool insidePossibleArgList = false;
            int parenElideStart = -1;
            int wildCardCount = 0;

            int tokenType = -1;
            while ((tokenType = tokenizer.getNextTokenType()) != SQLTokenizer.TOKEN_EOF)
            {
                switch (tokenType)
                {
                    case SQLTokenizer.TOKEN_PUNCTUATION_PARENS_LEFT:
                        {
                            addSpaceIfNeeded(sb, lastTokenType);
                            ++parenStackDepth;
                            // Only entering the outermost level restarts the count and records the
                            // start. The start sits after any space added above, so elision keeps
                            // that space.
                            if (parenStackDepth == 1)
                            {
                                wildCardCount = 0;
                                parenElideStart = sb.length();
                                insidePossibleArgList = true;
                            }
                            sb.append('(');
                            break;
                        }

                    case SQLTokenizer.TOKEN_PUNCTUATION_PARENS_RIGHT:
                        {
                            sb.append(')');
                            --parenStackDepth;
                            if (parenStackDepth == 0)
                            {
                                // Worked case: "IN (1, 2, 3)" builds "IN (?, ?, ?)" with
                                // parenElideStart 3, then the buffer is cut back to "IN " and
                                // becomes "IN (?, ?, ...)"; "IN (1, 2)" stays "IN (?, ?)".
                                if (insidePossibleArgList && (wildCardCount >= kWildCardElidingThreshold))
                                {
                                    sb.setLength(parenElideStart);
                                    sb.append(StatementNormalizer.kElidedSetOfWildCards);
                                }
                                insidePossibleArgList = false;
                                wildCardCount = 0;
                            }
                            else if (parenStackDepth < 0)
                            {
                                // A stray right parenthesis pins the depth far below zero. Later
                                // parentheses then never bring it back to 0 or 1, so no further
                                // elision happens in this statement.
                                parenStackDepth = System.Int32.MinValue;
                            }
                            break;
                        }

                    // Numbers and literals each become one wildcard, counted toward elision even
                    // inside nested parentheses.
                    case SQLTokenizer.TOKEN_NUMBER:
                    case SQLTokenizer.TOKEN_LITERAL:
                        {
                            ++wildCardCount;
                            addSpaceIfNeeded(sb, lastTokenType);
                            sb.append(StatementNormalizer.kWildCardChar);
                            break;
                        }

                    // Keyword tokens keep their own text but rule out eliding the current group.
                    case SQLTokenizer.TOKEN_KEYWORD:
                        {
                            insidePossibleArgList = false;
                            addSpaceIfNeeded(sb, lastTokenType);
                            tokenizer.appendCurrentTextToBuffer(sb);
                            break;
                        }

                    // Commas get no space before them; the next token supplies the space after.
                    case SQLTokenizer.TOKEN_PUNCTUATION_COMMA:
                        {
                            sb.append(',');
                            break;
                        }

                    // Handled like a plain literal: one counted wildcard.
                    case SQLTokenizer.TOKEN_LITERAL_DELIMITED:
                        {
                            ++wildCardCount;
                            addSpaceIfNeeded(sb, lastTokenType);
                            sb.append(StatementNormalizer.kWildCardChar);
                            break;
                        }

                    // Also clears insidePossibleArgList, so qualified names inside a group keep
                    // that group intact.
                    case SQLTokenizer.TOKEN_PUNCTUATION_COLON:
                    case SQLTokenizer.TOKEN_PUNCTUATION_PERIOD:
                        {
                            insidePossibleArgList = false;
                            addSpaceIfNeeded(sb, lastTokenType);
                            sb.append(kSeparatorReplacementChar);
                            break;
                        }

                    // Any other token is copied as its single current character.
                    default:
                        {
                            insidePossibleArgList = false;
                            addSpaceIfNeeded(sb, lastTokenType);
                            sb.append(tokenizer.getCurrentCharacter());
                            break;
                        }
                }

                // A limit below 1 disables truncation. The check runs after each token, so the
                // buffer can pass the limit by up to one token before it is cut.
                if ((maxNormalizedLength >= 1) && (sb.length() >= maxNormalizedLength))
                {
                    // Inside a first-level group that still qualifies for elision, the group is
                    // replaced by the elided form instead of being truncated; that result has no
                    // "..." suffix and may stay longer than the limit. Otherwise, with limit 10
                    // and a buffer of 12 characters, the text is cut to 10 and "..." is appended,
                    // giving 13.
                    if ((parenStackDepth > 0) & insidePossibleArgList && (wildCardCount >= kWildCardElidingThreshold))
                    {
                        sb.setLength(parenElideStart);
                        sb.append(StatementNormalizer.kElidedSetOfWildCards);
                    }
                    else
                    {
                        sb.setLength(maxNormalizedLength);
                        sb.append(StatementNormalizer.kTruncatedSQLSuffix);
                    }

                    // Scanning stops here, so the rest of the statement is dropped and the
                    // savepoint rules below see only the cut text.
                    break;
                }

                lastTokenType = tokenType;
            }

            // The prefix tests below run on the finished, possibly truncated text and replace it
            // entirely.
            System.String normalizedVal = sb.ToString();
            /*
            * SAVEPOINT sp_savepoint_85746
            * 		becomes
            * 		SAVEPOINT ?
            * 
            */
            if (normalizedVal.StartsWith(kSavepoint))
            {
                // Hard-code now. 
                normalizedVal = kNormalizedSavepoint;
            }
                /*
                * ROLLBACK TO SAVEPOINT sp_savepoint_85746   OR ROLLBACK TO sp_savepoint_848557
                * 			becomes
                * 		ROLLBACK TO ?
                * 
                */
            else if (normalizedVal.StartsWith(kRollbackTo))
            {
                // Hard-code now. 
                normalizedVal = kNormalizedRollbackTo;
            }
                /*
                * RELEASE SAVEPOINT savepoint_85746
                * 		becomes
                *    RELEASE SAVEPOINT ?
                * 
                */
            else if (normalizedVal.StartsWith(kReleaseSavepoint))
            {
                // Hard-code now. 
                normalizedVal = kNormalizedReleaseSavepoint;
            }


            return normalizedVal;
        }

        /// <summary>
        /// Adds a separating space before a token unless it is the first token or follows a left
        /// parenthesis or left bracket, giving "f(?" rather than "f( ?".
        /// </summary>
        private static void addSpaceIfNeeded(MelsabexStringBuilder buffer, int lastTokenType)
        {
            if (lastTokenType != -1 && lastTokenType != SQLTokenizer.TOKEN_PUNCTUATION_PARENS_LEFT && lastTokenType != SQLTokenizer.TOKEN_PUNCTUATION_BRACKET_LEFT)
            {
                buffer.append(' ');
            }
        }

        /// <summary>
        /// Null SQL yields the four-character string "null" rather than null. The extension runs
        /// only while it is loaded and below its error threshold, and a null result from it falls
        /// back to the built-in scheme. Either result is passed through
        /// CanonicalObjectPool.getCanonicalString before it is returned.
        /// </summary>
        public static System.String normalizeSQL(System.String sql, int maxNormalizedLength)
        {
            if (sql == null)
            {
                return "null";
            }

            System.String normalizedValue = null;

            // Use the normalized extension if the user specified one and its enabled
            if (fSqlNormalizer != null && fSqlNormalizerErrorCount < kSqlNormalizerErrorThreshold)
            {
                normalizedValue = normalizeSQLWithExtension(sql, maxNormalizedLength);
            }
            if (normalizedValue == null)
            {
                normalizedValue = normalizeSQLInternal(sql, maxNormalizedLength);
            }

            if (normalizedValue != null)
            {
                normalizedValue = CanonicalObjectPool.getCanonicalString(normalizedValue);
            }
            return normalizedValue;
        }

        /// <summary>
        /// While an extension is active, the built-in scheme is run on sql and
        /// normalizedSqlForMetricName is ignored. Otherwise the supplied metric name is reused when
        /// it is present, and the built-in scheme runs only when it is null.
        /// </summary>
        public static System.String normalizeSQLForUserView(System.String sql, System.String normalizedSqlForMetricName, int maxNormalizedLength)
        {
            System.String normalizedValue = null;

            // If the user has configured their normalizer then normalizing everytime will not yield same value.
            if (fSqlNormalizer != null && fSqlNormalizerErrorCount < kSqlNormalizerErrorThreshold)
            {
                normalizedValue = normalizeSQLInternal(sql, maxNormalizedLength);
            }
            else if (normalizedSqlForMetricName != null)
            {
                // no custom normalizer, we can use the metric name
                normalizedValue = normalizedSqlForMetricName;
            }
            else
            {
                normalizedValue = normalizeSQLInternal(sql, maxNormalizedLength);
            }
            if (normalizedValue != null)
            {
                normalizedValue = CanonicalObjectPool.getCanonicalString(normalizedValue);
            }
            return normalizedValue;
        }


        // One instance per thread.
        internal class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            /// <summary>
            /// Each thread gets its own SQLTokenizer on first use and reuses it for every later
            /// call on that thread.
            /// </summary>
            protected override object initialValue()
            {
                return new SQLTokenizer();
            }
        }

        private static ThreadLocalGlue TokenizerThreadLocal = new AnonymousClassThreadLocal();

        // These properties are registered within the agent not available catch.
        private sealed class RegexGroupKeysConfigurationProperty : StringSetConfigurationProperty
        {
            /// <summary>
            /// Separate from the outer class's clearSqlCache field. It is raised by any key-set
            /// change or per-key property change and consumed by the property sets' set_Renamed.
            /// </summary>
            private static volatile bool clearSqlCache = false;
            /// <summary>
            /// True until the first non-null key set has been processed; while it is true, the
            /// property sets do not clear caches.
            /// </summary>
            private static volatile bool init = true;

            /// <summary>
            /// Hot property holding a set of regex group key names, empty by default.
            /// </summary>
            public RegexGroupKeysConfigurationProperty(IAgent agent) : base("introscope.agent.sqlagent.normalizer.regex.keys", new HashSetGlue(), "Hot_Property_Configuration_Property", null, true, true, agent.IAgent_getModuleFeedback(), StatementNormalizer.kModule, agent.IAgent_getStringLocalizer())
            {
            }

            /// <summary>
            /// For each key not yet in sRegexGroupKeys, registers a property set with pattern,
            /// replaceFormat, replaceAll and caseSensitive properties under
            /// "introscope.agent.sqlagent.normalizer.regex.&lt;key&gt;.". The key is trimmed in the
            /// property names but stored untrimmed in the map. Keys missing from the new set then
            /// have their property sets unregistered and dropped. A null value only raises the
            /// flag.
            /// </summary>
            public override void set_Renamed(object value_Renamed)
            {
                clearSqlCache = true;

                if (value_Renamed != null)
                {
                    // anonymous (property set property to detect change after all are changed)
                    SetGlue svalues = ((SetGlue)value_Renamed);

                    System.String[] values = (System.String[])svalues.toArray(new System.String[0]);

                    System.String baseName = "introscope.agent.sqlagent.normalizer.regex.";

                    for (int i = 0; i < values.Length; ++i)
                    {
                        if (!sRegexGroupKeys.containsKey(values[i]))
                        {
                            ConfigurationPropertySet cps = new AnonymousClassConfigurationPropertySet(this);

                            System.String key = baseName + values[i].Trim() + ".";
                            System.String inputPatternKey = key + "pattern";

                            cps.add(new AnonymousClassConfigurationProperty1(this, inputPatternKey, null, "Hot_Property_Configuration_Property", null, true, true, StatementNormalizer.fAgent.IAgent_getModuleFeedback(), StatementNormalizer.kModule, StatementNormalizer.fAgent.IAgent_getStringLocalizer()));

                            System.String replaceFormatKey = key + "replaceFormat";
                            cps.add(new AnonymousClassConfigurationProperty2(this, replaceFormatKey, null, "Hot_Property_Configuration_Property", null, true, true, StatementNormalizer.fAgent.IAgent_getModuleFeedback(), StatementNormalizer.kModule, StatementNormalizer.fAgent.IAgent_getStringLocalizer()));

                            System.String replaceAllKey = key + "replaceAll";
                            cps.add(new AnonymousClassBooleanConfigurationProperty(this, replaceAllKey, com.melsabex.introscope.install.KIntroscopeConfigConstants.kSQLAgentDefaultRegexReplaceAll, StatementNormalizer.fAgent.IAgent_getModuleFeedback(), StatementNormalizer.kModule, StatementNormalizer.fAgent.IAgent_getStringLocalizer()));

                            System.String caseSensitiveKey = key + "caseSensitive";
                            cps.add(new AnonymousClassBooleanConfigurationProperty1(this, caseSensitiveKey, com.melsabex.introscope.install.KIntroscopeConfigConstants.kSQLAgentDefaultRegexCaseSensitive, StatementNormalizer.fAgent.IAgent_getModuleFeedback(), StatementNormalizer.kModule, StatementNormalizer.fAgent.IAgent_getStringLocalizer()));

                            StatementNormalizer.sRegexGroupKeys.put(values[i], cps);

                            StatementNormalizer.fAgent.IAgent_getConfigurationManager().@add(cps, true);
                        }
                    }

                    // Both this branch and the next clear init, so init is false after any
                    // non-null value has been processed. Any property-set set_Renamed call made
                    // earlier in this method still saw the previous value.
                    if (StatementNormalizer.sRegexGroupKeys.size() == values.Length)
                    {
                        init = false;
                    }

                    // remove missing values
                    if (StatementNormalizer.sRegexGroupKeys.size() != values.Length)
                    {
                        init = false;

                        // Each entry whose key is absent from the new set is unregistered from the
                        // configuration manager and then removed through the iterator. Keys are
                        // compared as exact untrimmed strings, so " a" and "a" are different keys.
                        for (IteratorGlue i = StatementNormalizer.sRegexGroupKeys.entrySet().iterator(); i.hasNext(); /*nop*/)
                        {
                            MapEntryGlue me = (MapEntryGlue)i.next();
                            if (!svalues.contains(me.getKey()))
                            {
                                StatementNormalizer.fAgent.IAgent_getConfigurationManager().remove((ConfigurationPropertySet)me.getValue(), true);
                                i.remove();
                            }
                        }
                    }
                }
            }


            /// <summary>
            /// Property set for one regex key. Its set_Renamed clears the SQL caches when a member
            /// or the key set has raised the flag and the initial key set has already been
            /// processed.
            /// </summary>
            private class AnonymousClassConfigurationPropertySet : ConfigurationPropertySet
            {
                public AnonymousClassConfigurationPropertySet(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    InitBlock(enclosingInstance);
                }
                private void InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }
                private RegexGroupKeysConfigurationProperty enclosingInstance;
                public RegexGroupKeysConfigurationProperty Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }

                /// <summary>
                /// Resetting the shared flag after clearing means several changes raised together
                /// lead to a single cache clear.
                /// </summary>
                public override void set_Renamed()
                {
                    if (StatementNormalizer.RegexGroupKeysConfigurationProperty.clearSqlCache && (!StatementNormalizer.RegexGroupKeysConfigurationProperty.init))
                    {
                        clearSqlNormalizerCache();
                        StatementNormalizer.RegexGroupKeysConfigurationProperty.clearSqlCache = false;
                    }
                }
            }
            /// <summary>
            /// Holds the key's pattern string; a new value only raises the shared flag and leaves
            /// the clearing to the property set.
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
                internal AnonymousClassConfigurationProperty1(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, System.Object Param2, System.String Param3, System.String Param4, bool Param5, bool Param6, com.melsabex.util.feedback.IModuleFeedbackChannel Param7, Module Param8, IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
                {
                    InitBlock(enclosingInstance);
                }
                public override void set_Renamed(System.Object newValue)
                {
                    StatementNormalizer.RegexGroupKeysConfigurationProperty.clearSqlCache = true;
                }
            }
            /// <summary>
            /// Holds the key's replaceFormat string and likewise only raises the shared flag.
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
                internal AnonymousClassConfigurationProperty2(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, System.Object Param2, System.String Param3, System.String Param4, bool Param5, bool Param6, com.melsabex.util.feedback.IModuleFeedbackChannel Param7, Module Param8, IStringLocalizer Param9) : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9)
                {
                    InitBlock(enclosingInstance);
                }
                public override void set_Renamed(System.Object newValue)
                {
                    StatementNormalizer.RegexGroupKeysConfigurationProperty.clearSqlCache = true;
                }
            }

            /// <summary>
            /// Boolean replaceAll setting for the key, defaulting to the install constant.
            /// </summary>
            private class AnonymousClassBooleanConfigurationProperty : BooleanConfigurationProperty
            {
                private RegexGroupKeysConfigurationProperty enclosingInstance;
                private void  InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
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
                internal AnonymousClassBooleanConfigurationProperty(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, BooleanGlue Param2, IModuleFeedbackChannel Param3, Module Param4, IStringLocalizer Param5) : base(Param1, Param2, Param3, Param4, Param5)
                {
                    InitBlock(enclosingInstance);
                }
                /// <summary>
                /// Only "true" or "false", in any letter case, are passed to BooleanGlue.valueOf.
                /// Null or any other text becomes false, so " true" with a leading space reads as
                /// false.
                /// </summary>
                public override System.Object convert(System.String s)
                {
                    if (s == null || (System.String.Compare(s, "true", true) != 0 && System.String.Compare(s, "false", true) != 0))
                    {
                        return BooleanGlue.kFalse;
                    }
                    else
                    {
                        return BooleanGlue.valueOf(s);
                    }
                }
                /// <summary>
                /// Any new value only raises the shared flag for the property set to act on.
                /// </summary>
                public override void set_Renamed(System.Object newValue)
                {
                    StatementNormalizer.RegexGroupKeysConfigurationProperty.clearSqlCache = true;
                }
            }

            /// <summary>
            /// Boolean caseSensitive setting for the key, with the same parsing and flag-raising as
            /// replaceAll.
            /// </summary>
            private class AnonymousClassBooleanConfigurationProperty1 : BooleanConfigurationProperty
            {
                private RegexGroupKeysConfigurationProperty enclosingInstance;
                private void  InitBlock(RegexGroupKeysConfigurationProperty enclosingInstance)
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
                internal AnonymousClassBooleanConfigurationProperty1(RegexGroupKeysConfigurationProperty enclosingInstance, System.String Param1, BooleanGlue Param2, IModuleFeedbackChannel Param3, Module Param4, IStringLocalizer Param5) : base(Param1, Param2, Param3, Param4, Param5)
                {
                    InitBlock(enclosingInstance);
                }
                public override System.Object convert(System.String s)
                {
                    if (s == null || (System.String.Compare(s, "true", true) != 0 && System.String.Compare(s, "false", true) != 0))
                    {
                        return BooleanGlue.kFalse;
                    }
                    else
                    {
                        return BooleanGlue.valueOf(s);
                    }
                }
                public override void set_Renamed(System.Object newValue)
                {
                    StatementNormalizer.RegexGroupKeysConfigurationProperty.clearSqlCache = true;
                }
            }
        }

        /// <summary>
        /// Hot boolean for regex match fall-through; unlike the per-key properties, it clears the
        /// caches directly when its value changes.
        /// </summary>
        private sealed class RegexMatchFallThroughConfigurationProperty : BooleanConfigurationProperty
        {
            /// <summary>
            /// Starts false, so a first value of true clears the caches and a first value of false
            /// does not.
            /// </summary>
            private volatile bool bOldValue;

            internal RegexMatchFallThroughConfigurationProperty(IAgent agent) : base("introscope.agent.sqlagent.normalizer.regex.matchFallThrough", com.melsabex.introscope.install.KIntroscopeConfigConstants.kSQLAgentDefaultRegexMatchFallThrough, agent.IAgent_getModuleFeedback(), StatementNormalizer.kModule, agent.IAgent_getStringLocalizer())
            {
            }
            /// <summary>
            /// Same strict parsing as the per-key booleans: anything other than "true" or "false",
            /// ignoring case, reads as false.
            /// </summary>
            public override System.Object convert(System.String s)
            {
                if (s == null || (System.String.Compare(s, "true", true) != 0 && System.String.Compare(s, "false", true) != 0))
                {
                    return BooleanGlue.kFalse;
                }
                else
                {
                    return BooleanGlue.valueOf(s);
                }
            }
            /// <summary>
            /// Compares with the last value seen, so setting the same value again does not clear
            /// the caches a second time.
            /// </summary>
            public override void set_Renamed(System.Object newValue)
            {
                bool newVal = ((BooleanGlue)newValue).booleanValue();
                if (bOldValue != newVal)
                {
                    clearSqlNormalizerCache();
                }
                bOldValue = newVal;
            }
        }
    }
}
