/*
 * Keeps the agent's business transaction definitions and matches traced web requests against them.
 * A heartbeat behavior waits for the server connection, loads every transaction component from a
 * remote definition service, and subscribes a callback. That callback's add, update, remove and
 * reset events rebuild shared static tables: two ordered pattern lists for matching, and 32-bucket
 * maps that link rule pattern sets and transactions both ways, split into identifying and
 * non-identifying. At trace start and finish, getBusinessTransactionComponent collects the
 * request's parameters and tries the x-apm-bt header in the new configuration mode, otherwise
 * pattern matching. It stores the outcome in the invocation data so the finish call can reuse or
 * redo it.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.bizdef.adt;
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.introscope.agent.bizdef.parameters;
using com.melsabex.introscope.agent.bizdef.patternDef;
using com.melsabex.introscope.agent.bizdef.types;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.servlet;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;

using com.melsabex.apm.spec.tess.beans.bizdefinition;

using IBizTrx = com.melsabex.introscope.spec.agent.bizdef.IBizTrx;

using com.melsabex.introscope.agent.external.biz.def;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.introscope.agent.servletheaderdecorator.common;

namespace com.melsabex.introscope.agent.bizdef
{
// For Business Transaction Metric Grouping
public class BizDefAdministrator : com.melsabex.introscope.spec.agent.beans.bizdef.IBizDefSupportBean, com.melsabex.isengard.messageprimitives.service.IMessageService, com.melsabex.introscope.agent.trace.ITraceSupport
{

    /// <summary>
    /// Joins the QUERY, COOKIE, POST, HTTP, XWTGINFO and URL parameter type names, in that order,
    /// with kIDParamTypesSeperator into one string. getParamTypeFilter sends it as the value of a
    /// single equals filter, so every load, registration and filter update carries the same six
    /// types.
    /// </summary>
    private static readonly string kValidParameterTypes = IBizDefinitionConstants_Fields.kParamNameTypeQUERY + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeCOOKIE + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypePOST + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeHTTP + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeXWTGINFO + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeURL;
    /// <summary>
    /// Feedback module handed to each hot configuration property built in setAgent.
    /// </summary>
    private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("BizDef");

    /// <summary>
    /// Every lookup map is split into this many buckets. getIndex picks a bucket with a bit mask
    /// instead of a modulo, so the mask only reaches every bucket while this stays a power of two.
    /// With 32, kMapBitField is 31 and keeps the low five bits of a hash code.
    /// </summary>
    private const int kMapCount = 32;
    private const int kMapBitField = kMapCount - 1;
    /// <summary>
    /// The four bucket arrays form the lookup tables: transaction to rule pattern set and rule
    /// pattern set to transaction, each kept once for identifying and once for non-identifying
    /// transactions. A key's bucket is getIndex of that key, and each bucket map is locked on its
    /// own. The arrays are created and filled only in the static constructor; afterwards only the
    /// maps' contents change.
    /// </summary>
    private static MapGlue[] sIdentifyingBizTrxsToRulePatternMap;
    private static MapGlue[] sRulePatternSetToIdentifyingBizTrxsMap;
    private static MapGlue[] sNonIdentifyingBizTrxsToRulePatternMap;
    private static MapGlue[] sRulePatternSetToNonIdentifyingBizTrxsMap;

    /// <summary>
    /// Set to true in the static constructor and assigned nowhere else in this class. So the
    /// parameter-loading branch guarded by isUsingOldConfig || isDotNet in both
    /// getBusinessTransactionComponent overloads is taken in either configuration mode.
    /// </summary>
    private static bool isDotNet;
    private const string kJavaOnlyClassName = "java.lang.ref.Reference";

    private const string kBizDefMatchPostNeverString = "never";
    private const string kBizDefMatchPostBeforeString = "before";
    private const string kBizDefMatchPostAfterString = "after";
    /// <summary>
    /// Both arrays list the same three choices in an order that lines up with the integer constants
    /// below: never at position 0, before at 1, after at 2. The new-configuration property still
    /// turns after into before in its set_Renamed.
    /// </summary>
    private static readonly string[] kBizDefMatchPostChoice = new string[] { kBizDefMatchPostNeverString, kBizDefMatchPostBeforeString, kBizDefMatchPostAfterString };
    private static readonly string[] kBizDefMatchPostChoiceNewConfig = new string[] { kBizDefMatchPostNeverString, kBizDefMatchPostBeforeString, kBizDefMatchPostAfterString };

    /// <summary>
    /// Property to configure logic to check POST parameters
    /// Set the default value as kBizDefMatchPostAfter.
    /// </summary>
    private const int kBizDefMatchPostNever = 0;
    /// <summary>
    /// These are the values fBizDefMatchPostValue holds and that checkForPostParameters and both
    /// getBusinessTransactionComponent overloads compare against.
    /// </summary>
    private const int kBizDefMatchPostBefore = 1;
    private const int kBizDefMatchPostAfter = 2;

    /// <summary>
    /// Only the old configuration mode creates this, in setAgent, and adds it to the configuration
    /// manager. In the new mode it stays null and a BizDefMatchPostConfigurationNewConfigProperty
    /// is registered instead.
    /// </summary>
    private BizDefMatchPostConfigurationProperty fBizDefMatchPostProperty;
    /// <summary>
    /// Current POST-matching policy, one of the never/before/after constants, written by whichever
    /// POST property set_Renamed runs. Readers copy it into a local once per call, so one request
    /// sees a single policy even if the property changes mid-match. Until a property writes it, it
    /// keeps the int default 0, which is the never policy.
    /// </summary>
    private volatile int fBizDefMatchPostValue;
    /// <summary>
    /// Static and volatile because the heartbeat runnable, the connection observer and the name
    /// listener all read and write it from their own callbacks. It becomes true only after both
    /// registerAgentToEM and registerCallbacks succeed. connectionDown and a failed updateCallbacks
    /// put it back to false, and the next connected heartbeat tick then registers again.
    /// </summary>
    private static volatile bool fRegisterSuccess = false;
    /// <summary>
    /// Read from the component tracer in setAgent. It chooses which hot properties are registered
    /// and whether requests become typed parameters through buildBizHttpParameterSet or a
    /// LazyBizParameterSetMap. It also decides whether the x-apm-bt header is consulted, and
    /// whether an empty pattern list ends getBusinessTransactionComponent before any work.
    /// </summary>
    private volatile bool isUsingOldConfig;

    // Configure this so that we know whether we need to Do look ahead
    private volatile bool fIsUsingPostParams;

    /// <summary>
    /// Set on the first heartbeat tick that finds a connected server, right after the connection
    /// observer and name listener are added. Later ticks therefore skip straight to registration
    /// and never add the observers twice.
    /// </summary>
    protected internal static bool fHasInitialized = false;
    public const string kBizDefListeningEnabled = "introscope.biz.def.listening.enabled";
    private const string kBizDefMatchPostParams = "introscope.agent.bizdef.matchPost";
    private const string kBizDefVetoedURIPostParams = "introscope.agent.bizdef.matchPost.vetoedURI";
    private const string kGenerateDebugMetricsEnablingProperty = "introscope.agent.bizdef.matchPost.vetoedURI.generatemetrics";
    private const string kBizDefVetoedURIPostParamsMaxNum = "introscope.agent.bizdef.matchPost.vetoedURI.max";
    private const string kForceTurnOffNonIdentifyingTxnProperty = "introscope.agent.bizdef.turnOff.nonIdentifying.txn";

    /// <summary>
    /// Timings for the definition service, in milliseconds. 15000 is the wait passed to every
    /// service lookup. 5 * 60 * 1000 = 300000 is the heartbeat period set when connectionUp cannot
    /// register. 1000 is the starting heartbeat period, and 5000 is added to the current time for
    /// the first tick.
    /// </summary>
    private const long kBizDefServiceTimeout = 15000; //15 seconds
    private const long kBizDefRegistrationRetryPeriod = 5* 60 *1000; // 5 Mins
    private const long kBizDefRegistrationInitialRetry = 1000; // 1 second
    private const long kBizDefRegistrationInitialDelay = 5000; // 5 second

    /// <summary>
    /// Ordered lists of rule pattern sets that getBizTrxDef scans, one for identifying and one for
    /// non-identifying transactions. initializeRulePatternArraySet replaces both with new empty
    /// lists on every full load, so code that still holds an old reference keeps the old contents.
    /// isPatternSetInitialized treats both being empty as nothing to match.
    /// </summary>
    private static BizRulePatternArraySet sRulePatternArraySetForIdentifyingComponents;
    private static BizRulePatternArraySet sRulePatternArraySetForNonIdentifyingComponents;
    /// <summary>
    /// The host|process|agent name the callback registration was made under. registerCallbacks sets
    /// it; updateCallbacks sends it as the previous-agent filter and then replaces it; the name
    /// listener compares new names against it.
    /// </summary>
    private static string fAgentName;


    /// <summary>
    /// Targets of the hot properties, kept as statics. fMaxVetoedURI starts at 1000, the same
    /// default that BizDefVetoedURIMaxCountProperty declares, and setting it through that property
    /// also resets fMaxVetoedURIWarningGiven.
    /// </summary>
    private static volatile bool fGenerateDebugMetrics = false;
    private static volatile int fMaxVetoedURI = 1000;
    private static volatile bool fMaxVetoedURIWarningGiven = false;
    /// <summary>
    /// Only ForceTurnOffNonIdentifyingTxnProperty writes this, and that property is registered only
    /// in the new configuration mode. In the old mode nothing in this class changes it from false,
    /// so non-identifying matching and trace-filter checks run there.
    /// </summary>
    private static volatile bool fForceTurnOffNonIdentifyingTxn = false;
    /// <summary>
    /// Counts failed registerAgentToEM calls, but only up to bizDefLogLimit, so the first three
    /// failures are logged and later ones are silent. The counter is never reset, so failures after
    /// a later reconnect are not logged again.
    /// </summary>
    private int bizDefLogAttempt = 0;
    private const int bizDefLogLimit = 3;

    private IAgent fAgent;
    private IModuleFeedbackChannel fFeedback;
    private IStringLocalizer fLocalizer;
    private IBizDefinitionUpdatesRegistrationService fBizDefUpdatesRegService;
    private TransactionComponentUpdatesCallbackWrapper fTxCompUpdatesCallbackWrapper;
    private ITransactionComponentUpdatesCallback fTrxComponentCallbackHandler;
    /// <summary>
    /// Returned by registerForComprehensiveTCUpdates and passed back to updateTCSearchFilters when
    /// the agent name changes. It is replaced on each successful registerCallbacks.
    /// </summary>
    private string fBizDefinitionRegistrationID;

    /// <summary>
    /// Fills every bucket with an empty map before any instance can use them, so no bucket is ever
    /// null when it is locked. The transaction-to-pattern arrays are filled first, then the
    /// pattern-to-transaction arrays, then the two pattern lists are created.
    /// </summary>
    static BizDefAdministrator()
    {
        sIdentifyingBizTrxsToRulePatternMap = new MapGlue[kMapCount];
        sNonIdentifyingBizTrxsToRulePatternMap = new MapGlue[kMapCount];
        initializeBizTrxsToRulePattern();
        sRulePatternSetToIdentifyingBizTrxsMap = new MapGlue[kMapCount];
        sRulePatternSetToNonIdentifyingBizTrxsMap = new MapGlue[kMapCount];
        initializeRulePatternSetToBizTrxs();
        initializeRulePatternArraySet();
        isDotNet = true;
    }

    /// <summary>
    /// Holds the sole instance of this class.
    /// </summary>
    private sealed class BizDefAdministratorInstancer
    {
        /// <summary>
        /// Returns the sole instance of this class.
        /// </summary>
    	internal static readonly BizDefAdministrator kInstance = new BizDefAdministrator();
    }

    /// <summary>
    /// Initializes the elements of the array to empty HashMaps.
    /// </summary>
    private static void initializeBizTrxsToRulePattern()
    {
        initializeBizTrxsToRulePattern(sIdentifyingBizTrxsToRulePatternMap);
        initializeBizTrxsToRulePattern(sNonIdentifyingBizTrxsToRulePatternMap);
    }

    /// <summary>
    /// Puts a new empty HashMapGlue in each of the kMapCount slots. The per-bucket locks elsewhere
    /// depend on every slot holding an object.
    /// </summary>
    private static void initializeBizTrxsToRulePattern(MapGlue[] sBizTrxsToRulePatternMap)
    {
        for (int i = 0; i < kMapCount; i++)
        {
            sBizTrxsToRulePatternMap[i] = new HashMapGlue();
        }
    }

    /// <summary>
    /// Initializes the elements of the array to empty HashMaps.
    /// </summary>
    private static void initializeRulePatternSetToBizTrxs()
    {
        initializeRulePatternSetToBizTrxs(sRulePatternSetToIdentifyingBizTrxsMap);
        initializeRulePatternSetToBizTrxs(sRulePatternSetToNonIdentifyingBizTrxsMap);
    }

    private static void initializeRulePatternSetToBizTrxs(MapGlue[] sRulePatternSetToBizTrxsMap)
    {
        for (int i = 0; i < kMapCount; i++)
        {
            sRulePatternSetToBizTrxsMap[i] = new HashMapGlue();
        }
    }

    /// <summary>
    /// Creates new empty lists instead of clearing the old ones; loadBusinessDefinitions relies on
    /// this for its full reset.
    /// </summary>
    private static void initializeRulePatternArraySet()
    {
        sRulePatternArraySetForIdentifyingComponents = new BizRulePatternArraySet();
        sRulePatternArraySetForNonIdentifyingComponents = new BizRulePatternArraySet();
    }    

    /// <summary>
    /// Returns the sole instance of this class.
    /// </summary>
    internal static BizDefAdministrator getInstance()
    {
        // Every caller shares this one instance, and setAgent locks on it to serialize agent
        // setup.
        return BizDefAdministratorInstancer.kInstance;
    }

    private void InitBlock()
    {
        // Creates the callback handler bound to this instance; each successful path through
        // registerCallbacks replaces it with a fresh handler.
        fTrxComponentCallbackHandler = new TransactionComponentUpdatesCallBackHandler(this);
    }

    /// <summary>
    /// Creates a new Business Definition Administrator. Private so it cannot be instantiated.
    /// </summary>
    private BizDefAdministrator()
    {
         InitBlock();
    }

    private string fLastPostParameterWarning = "";

    private com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator fExternalBizDefAdm;
    /// <summary>
    /// Accepts only the first non-null agent; later calls, and calls passing null, change nothing
    /// yet still return true. Under the lock it caches the feedback channel and localizer and
    /// schedules registration. It then reads the configuration mode, builds the external definition
    /// administrator and adds the hot properties for that mode.
    /// </summary>
    internal virtual bool setAgent(IAgent agent)
    {
        lock (BizDefAdministratorInstancer.kInstance)
        {
            if (fAgent == null && agent != null)
            {
                fAgent = agent;
                // Feedback and localizer are cached before registerServices and the property
                // registrations. The heartbeat runnable, checkForPostParameters and the property
                // set_Renamed methods all log through them.
                fFeedback = fAgent.IAgent_getModuleFeedback();
                fLocalizer = fAgent.IAgent_getStringLocalizer();
                // listen for connection changes
                registerServices();
                // Register the BT
                isUsingOldConfig = agent.IAgent_getComponentTracer().isAgentOldMode();
                fExternalBizDefAdm = new com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator(fAgent);                
                // Old mode registers the old POST policy property (default after), the vetoed-URI
                // maximum and the vetoed-URI set. New mode registers the new POST policy property
                // (default before), the vetoed-URI set, the vetoed-metrics switch, the
                // non-identifying switch and the vetoed-URI maximum.
                if (isUsingOldConfig)
                {
                    fBizDefMatchPostProperty = new BizDefMatchPostConfigurationProperty(this, agent);         
                    agent.IAgent_getConfigurationManager().add(fBizDefMatchPostProperty, true);
                    agent.IAgent_getConfigurationManager().add(new BizDefVetoedURIMaxCountProperty(this, agent), true);
                    agent.IAgent_getConfigurationManager().add(new BizDefVetoedURIConfigurationProperty(this, agent), true);
                }
                else
                {
                    agent.IAgent_getConfigurationManager().add(new BizDefMatchPostConfigurationNewConfigProperty(this, agent), true);
                    agent.IAgent_getConfigurationManager().add(new BizDefVetoedURIConfigurationProperty(this, agent), true);
                    agent.IAgent_getConfigurationManager().add(new DoGeneratePostVetoedMetricsProperty(this, agent), true);
                    agent.IAgent_getConfigurationManager().add(new ForceTurnOffNonIdentifyingTxnProperty(this, agent), true);
                    agent.IAgent_getConfigurationManager().add(new BizDefVetoedURIMaxCountProperty(this, agent), true);
                }
            }
        }
        return true;
    }

    //fixed issue where the agent couldn't wait for connection to EM.
    public virtual void registerServices()
    {
        WaitForConnectionRunnable runnable = new AnonymousClassWaitForConnectionRunnable(this);
        // Adds a heartbeat behavior whose first tick is 5000 ms from now and whose period then
        // starts at 1000 ms. No connection work happens in this call, so setAgent returns without
        // waiting for the server.
        IRegisteredBehavior behavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(runnable, "Waiting for Business Defintion Updates", true, kBizDefRegistrationInitialRetry, com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis() + kBizDefRegistrationInitialDelay);
        // The handle is stored after addBehavior returns because the runnable's connection
        // observer uses it to lengthen the period to 300000 ms when registration fails.
        runnable.behaviorHandle = behavior;
    }
    //Class added so the agent can wait for the connection to EM.
    internal abstract class WaitForConnectionRunnable : ITimestampedRunnable
    {
        internal IRegisteredBehavior behaviorHandle;
        public abstract void ITimestampedRunnable_execute(long nowInMillis);
    }
    //Class added so the agent can wait for the connection to EM.
    private class AnonymousClassWaitForConnectionRunnable : WaitForConnectionRunnable
    {
        public AnonymousClassWaitForConnectionRunnable(BizDefAdministrator enclosingInstance)
        {
            InitBlock(enclosingInstance);
        }
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }

        }
        private BizDefAdministrator enclosingInstance;
        /// <summary>
        /// Runs on each heartbeat tick and does nothing until the agent's server connection reports
        /// a connected server. The first connected tick only adds the connection observer and name
        /// listener, then returns. Each later tick retries while fRegisterSuccess is false: it
        /// loads definitions with registerAgentToEM and, if that worked, subscribes with
        /// registerCallbacks. Example: connected from the start, the tick at +5 s adds the
        /// observers and the tick at +6 s registers.
        /// </summary>
        public override void ITimestampedRunnable_execute(long nowInMillis)
        {
            IsengardServerConnectionManager agentConnection = Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection();
            if (agentConnection != null && agentConnection.getConnectedServer() != null && agentConnection.getConnectedServer().isConnected())
            {
                if (fHasInitialized == false)
                {
                    agentConnection.addConnectionObserver(new AnonymousClassIServerConnectionNotification(this));
                    agentConnection.addNegotiatedNameChangeListener(new AnonymousClassINameChangeListener(this));
                    fHasInitialized = true;
                    // after we initialize - time to return
                    return;
                }
                if (fRegisterSuccess == false)
                {
                    fRegisterSuccess = Enclosing_Instance.registerAgentToEM();
                    if (fRegisterSuccess == true)
                    {
                        fRegisterSuccess = Enclosing_Instance.registerCallbacks();
                    }
                }
            }
        }
        private class AnonymousClassIServerConnectionNotification : IServerConnectionNotification
        {
            public AnonymousClassIServerConnectionNotification(AnonymousClassWaitForConnectionRunnable enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(AnonymousClassWaitForConnectionRunnable enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private AnonymousClassWaitForConnectionRunnable enclosingInstance;
            /// <summary>
            /// Called when the server connection comes up; it tries the same two-step registration
            /// as the heartbeat tick. If either step fails, the heartbeat period becomes 300000 ms,
            /// so retries drop to every five minutes. Nothing in this class sets the period back to
            /// 1000 ms after a later success.
            /// </summary>
            public virtual void connectionUp()
            {
                if (fRegisterSuccess == false)
                {
                    fRegisterSuccess = Enclosing_Instance.Enclosing_Instance.registerAgentToEM();
                    if (fRegisterSuccess == true)
                    {
                        fRegisterSuccess = Enclosing_Instance.Enclosing_Instance.registerCallbacks();
                    }
                }
                if (fRegisterSuccess == false)
                {
                    Enclosing_Instance.behaviorHandle.IRegisteredBehavior_setPeriod(kBizDefRegistrationRetryPeriod);
                }
            }

            /// <summary>
            /// Only clears the flag. The next connectionUp or connected heartbeat tick registers
            /// from scratch, and registerAgentToEM reloads every definition.
            /// </summary>
            public virtual void connectionDown()
            {
                fRegisterSuccess = false;
            }
        }
        private class AnonymousClassINameChangeListener : com.melsabex.util.INameChangeListener
        {
            public AnonymousClassINameChangeListener(AnonymousClassWaitForConnectionRunnable enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(AnonymousClassWaitForConnectionRunnable enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private AnonymousClassWaitForConnectionRunnable enclosingInstance;
            /// <summary>
            /// Rebuilds the host|process|agent name from the first two triplet entries and the new
            /// name. The service filters are updated only when registration has succeeded and this
            /// name differs from fAgentName. A failed update clears fRegisterSuccess, so the
            /// heartbeat performs a full registration again.
            /// </summary>
            public virtual void INameChangeListener_nameChanged(string newName)
            {
                string[] hpats = Enclosing_Instance.Enclosing_Instance.fAgent.IAgent_getHostProcessAgentTriplet();
                string agentName = hpats[0] + "|" + hpats[1] + "|" + newName;
                if (fRegisterSuccess == true && fAgentName != null && fAgentName.Equals(agentName) == false)
                {
                    fRegisterSuccess = Enclosing_Instance.Enclosing_Instance.updateCallbacks(agentName);
                }
            }
        }
    }

    /// <summary>
    /// Receives definition change events through TransactionComponentUpdatesCallbackWrapper and
    /// forwards them to the enclosing administrator. Each event first changes the tables, then
    /// calls checkForPostParameters, so fIsUsingPostParams and the POST warning follow the new
    /// definitions.
    /// </summary>
    private class TransactionComponentUpdatesCallBackHandler : ITransactionComponentUpdatesCallback, ICallback, IMessagePipeData
    {
        private BizDefAdministrator enclosingInstance;
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }
        public TransactionComponentUpdatesCallBackHandler(BizDefAdministrator enclosingInstance)
        {
            InitBlock(enclosingInstance);
        }

        /// <summary>
        /// Add goes through updateBusinessDefinitions, the same path as update. A component whose
        /// transaction already has a stored pattern set therefore gets that pattern set replaced.
        /// </summary>
        public virtual void transactionComponentAdd(TransactionComponent[] tc)
        {
            if (Enclosing_Instance.fFeedback.isDebugEnabled())
            {
                Enclosing_Instance.fFeedback.debug("*****************transactionComponentAdd***********************");
            }
            Enclosing_Instance.updateBusinessDefinitions(tc);
            Enclosing_Instance.checkForPostParameters();
        }

        public virtual void transactionComponentRemove(TransactionComponent[] tc)
        {
            if (Enclosing_Instance.fFeedback.isDebugEnabled())
            {
                Enclosing_Instance.fFeedback.debug("*****************transactionComponentRemove***********************");
            }
            Enclosing_Instance.removeBusinessDefinitions(tc);
            Enclosing_Instance.checkForPostParameters();
        }

        /// <summary>
        /// Reset replaces everything: loadBusinessDefinitions clears all maps and swaps in empty
        /// pattern lists before adding the given components.
        /// </summary>
        public virtual void transactionComponentResetAll(TransactionComponent[] tcs)
        {
            if (Enclosing_Instance.fFeedback.isDebugEnabled())
            {
                Enclosing_Instance.fFeedback.debug("*****************transactionComponentResetAll***********************");
            }
            Enclosing_Instance.loadBusinessDefinitions(tcs);
            Enclosing_Instance.checkForPostParameters();
        }

        public virtual void transactionComponentUpdate(TransactionComponent[] tc)
        {
            if (Enclosing_Instance.fFeedback.isDebugEnabled())
            {
                Enclosing_Instance.fFeedback.debug("*****************transactionComponentUpdate***********************");
            }
            Enclosing_Instance.updateBusinessDefinitions(tc);
            Enclosing_Instance.checkForPostParameters();
        }

        public virtual void closing()
        {
        }
    }

    /// <summary>
    /// Fetches the transaction components matching this agent's host|process|agent name and the six
    /// parameter types from the definition library. It passes them to loadBusinessDefinitions,
    /// which replaces all current tables, then refreshes the POST state. On success it adds
    /// CEMFilterHelper as a connection observer and returns true.
    /// </summary>
    public virtual bool registerAgentToEM()
    {
        try
        {
            // Get Agent Name
            string[] hpats = fAgent.IAgent_getHostProcessAgentTriplet();
            string agentName = hpats[0] + "|" + hpats[1] + "|" + hpats[2];
            SearchFilter agentFilter = getAgentFilter(agentName);
            SearchFilter paramTypeFilter = getParamTypeFilter();
            SearchFilter[] filters = new SearchFilter[] { agentFilter, paramTypeFilter };
            // Get all the transactions
            IBizDefinitionLibrary lib;
            lib = loadLibrary();
            // getBizTrxDef later asks CEMFilterHelper whether a matched transaction has a trace
            // filter.
            TransactionComponent[] trxComponents = lib.findComprehensiveTransactionComponents(filters);
            loadBusinessDefinitions(trxComponents);

            checkForPostParameters();

            // recieves the notification on connection up/down.
            fAgent.IAgent_getIsengardServerConnection().addConnectionObserver(CEMFilterHelper.getInstance());
            return true;
        }
        catch (ServiceException serviceException)
        {
            // Service, connection and other exceptions are logged alike, except that the general
            // case uses a warning. All of them are swallowed, and the method falls through to
            // return false, so the caller leaves fRegisterSuccess false.
            if(bizDefLogAttempt < bizDefLogLimit)
            {
                fFeedback.debug(KBizConstants.kBizDefModule, "Error occurred and could not register Business Definitions");
                fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + serviceException.Message, serviceException);
            }
        }
        catch (com.melsabex.isengard.messageprimitives.ConnectionException connectionException)
        {
            if(bizDefLogAttempt < bizDefLogLimit)
            {
                fFeedback.debug(KBizConstants.kBizDefModule, "Error occurred and could not register Business Definitions");
                fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + connectionException.Message, connectionException);
            }
        }
        catch (Exception e)
        {
            if(bizDefLogAttempt < bizDefLogLimit)
            {
                fFeedback.warn(KBizConstants.kBizDefModule, "Error occurred and could not register Business Definitions");
                fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
            }
        }

        // Counts this failure toward the three logged ones; once the count reaches three it stops
        // increasing and the checks above stay false.
        if(bizDefLogAttempt < bizDefLogLimit)
        {
            bizDefLogAttempt++;
        }
        return false;
    }

    /// <summary>
    /// Subscribes for definition updates. It looks up the registration service with a 15000 ms
    /// wait, records the current agent name in fAgentName, wraps a new callback handler with the
    /// post office, and registers it with the agent and parameter-type filters, keeping the
    /// returned ID. Any exception is logged as an error and yields false, so the heartbeat retries
    /// both registration steps.
    /// </summary>
    public virtual bool registerCallbacks()
    {
        try
        {
            // Get a post office to the TESS service
            IsengardServerConnectionManager connectionManager = fAgent.IAgent_getIsengardServerConnection();
            PostOffice po = connectionManager.getPostOffice();
            System.Type serviceType = typeof(IBizDefinitionUpdatesRegistrationService);
            object serviceObject = MessageServiceFactory.getService(po, serviceType, kBizDefServiceTimeout);
            IBizDefinitionUpdatesRegistrationService bizDefService = (IBizDefinitionUpdatesRegistrationService)serviceObject;

            // Get Agent Name
            string[] hpats = fAgent.IAgent_getHostProcessAgentTriplet();
            string agentName = hpats[0] + "|" + hpats[1] + "|" + hpats[2];
            // Set global value for use in updating
            fAgentName = agentName;
            SearchFilter agentFilter = getAgentFilter(agentName);
            SearchFilter paramTypeFilter = getParamTypeFilter();
            SearchFilter[] filters = new SearchFilter[] { agentFilter, paramTypeFilter };

            // A fresh handler and wrapper are built for every registration attempt.
            fTrxComponentCallbackHandler = new TransactionComponentUpdatesCallBackHandler(this);
            TransactionComponentUpdatesCallbackWrapper txCompUpdatesCallbackWrapper = new TransactionComponentUpdatesCallbackWrapper(po, fTrxComponentCallbackHandler);
            // register
            fBizDefinitionRegistrationID = bizDefService.registerForComprehensiveTCUpdates(txCompUpdatesCallbackWrapper, filters);

            return true;
        }
        catch (ServiceException serviceException)
        {
            fFeedback.error(KBizConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + serviceException.Message, serviceException);
        }
        catch (com.melsabex.isengard.messageprimitives.ConnectionException connectionException)
        {
            fFeedback.error(KBizConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + connectionException.Message, connectionException);
        }
        catch (Exception e)
        {
            fFeedback.error(KBizConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
        }
        return false;
    }

    /// <summary>
    /// Equals filter on the ID parameter type field, with kValidParameterTypes as its value.
    /// </summary>
    private SearchFilter getParamTypeFilter()
    {
        return new SearchFilter(IBizDefinitionConstants_Fields.kFilterTypeIDParamType, IBizDefinitionConstants_Fields.kFieldTypeString, IBizDefinitionConstants_Fields.kOperatorTypeEquals, kValidParameterTypes);
    }

    private SearchFilter getAgentFilter(string agentName)
    {
        return new SearchFilter(IBizDefinitionConstants_Fields.kFieldNameAgent, IBizDefinitionConstants_Fields.kFieldTypeString, IBizDefinitionConstants_Fields.kOperatorTypeEquals, agentName);
    }

    /// <summary>
    /// Same shape as getAgentFilter but on the previous-agent field; only updateCallbacks uses it,
    /// passing the name the registration was made under.
    /// </summary>
    private SearchFilter getPrevAgentFilter(string agentName)
    {
        return new SearchFilter(IBizDefinitionConstants_Fields.kFieldNamePrevAgent, IBizDefinitionConstants_Fields.kFieldTypeString, IBizDefinitionConstants_Fields.kOperatorTypeEquals, agentName);
    }

    /// <summary>
    /// Moves the existing registration to a new agent name without registering again. The filter
    /// array carries the old name as previous agent, the new name as agent, and the parameter-type
    /// filter, and is sent under fBizDefinitionRegistrationID. fAgentName changes only after the
    /// service call returns, so a failure leaves the old name in place for the next comparison.
    /// </summary>
    public virtual bool updateCallbacks(string newAgentName)
    {
        try
        {
            // Get a post office to the TESS service
            IsengardServerConnectionManager connectionManager = fAgent.IAgent_getIsengardServerConnection();
            PostOffice po = connectionManager.getPostOffice();
            System.Type serviceType = typeof(IBizDefinitionUpdatesRegistrationService);
            object serviceObject = MessageServiceFactory.getService(po, serviceType, kBizDefServiceTimeout);
            IBizDefinitionUpdatesRegistrationService bizDefService = (IBizDefinitionUpdatesRegistrationService)serviceObject;

            SearchFilter prevAgentFilter = getPrevAgentFilter(fAgentName);
            SearchFilter agentFilter = getAgentFilter(newAgentName);
            SearchFilter paramTypeFilter = getParamTypeFilter();
            SearchFilter[] filters = new SearchFilter[] { prevAgentFilter, agentFilter, paramTypeFilter };

            bizDefService.updateTCSearchFilters(fBizDefinitionRegistrationID, filters);
            fAgentName = newAgentName;
            return true;
        }
        catch (ServiceException serviceException)
        {
            fFeedback.error(KBizConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + serviceException.Message, serviceException);
        }
        catch (com.melsabex.isengard.messageprimitives.ConnectionException connectionException)
        {
            fFeedback.error(KBizConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + connectionException.Message, connectionException);
        }
        catch (Exception e)
        {
            fFeedback.error(KBizConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
        }
        return false;
    }

    /// <summary>
    /// True once either pattern list holds at least one pattern set. A reset to no definitions
    /// makes it false again, which stops pattern matching in getBusinessTransactionComponent.
    /// </summary>
    public virtual bool isPatternSetInitialized()
    {
        return (sRulePatternArraySetForIdentifyingComponents.size() > 0 || sRulePatternArraySetForNonIdentifyingComponents.size() > 0);
    }

    /// <summary>
    /// Records which transaction a rule pattern set resolves to, in the identifying or
    /// non-identifying pattern-to-transaction array, using the bucket of the pattern set's hash.
    /// Identifying response-based transactions are dropped here, as in the load, update and remove
    /// paths. A second put for an equal pattern set replaces the earlier transaction.
    /// </summary>
    public virtual void addBizTrxDef(BizRulePatternSet bizRulePatternSet, IBizTrx bizTrx)
    {
        int index = getIndex(bizRulePatternSet);
        MapGlue[] BizTrxsToRulePatternMap = null;
        if (bizTrx.isIdentifying())
        {
            if (bizTrx.isResponseBased())
            {
                // identifying response-based biz trxs are not supported.
                return;
            }
            BizTrxsToRulePatternMap = sRulePatternSetToIdentifyingBizTrxsMap;
        }
        else
        {
            BizTrxsToRulePatternMap = sRulePatternSetToNonIdentifyingBizTrxsMap;
        }
        MapGlue BizTrxsToRulePattern = BizTrxsToRulePatternMap[index];
        // Only this bucket's map is locked. Every map access in this class, from update callbacks
        // and request threads alike, goes through the same bucket lock.
        lock (BizTrxsToRulePattern)
        {
            BizTrxsToRulePattern.put(bizRulePatternSet, bizTrx);
        }
    }

    /// <summary>
    /// Chooses the array by the pattern set's own isIdentifying flag rather than by a transaction.
    /// Returns the removed transaction, or null if none was stored.
    /// </summary>
    public virtual IBizTrx removeBizTrx(BizRulePatternSet bizRulePatternSet)
    {
        int index = getIndex(bizRulePatternSet);
        MapGlue BizTrxsToRulePattern = bizRulePatternSet.isIdentifying() ? sRulePatternSetToIdentifyingBizTrxsMap[index] : sRulePatternSetToNonIdentifyingBizTrxsMap[index];
        IBizTrx bizTrx;
        bizTrx = removeBizTrx(bizRulePatternSet, BizTrxsToRulePattern);
        return bizTrx;
    }

    private IBizTrx removeBizTrx(BizRulePatternSet bizRulePatternSet, MapGlue map)
    {
        IBizTrx bizTrx = null;
        lock (map)
        {
            bizTrx = (IBizTrx)map.remove(bizRulePatternSet);
        }
        return bizTrx;
    }

    /// <summary>
    /// Empties every bucket of both pattern-to-transaction arrays, locking each bucket in turn. The
    /// buckets are never all locked at once, so a concurrent reader may see some buckets already
    /// cleared and others not yet.
    /// </summary>
    private void clearBizTrxDef()
    {
        clearBizTrxDef(sRulePatternSetToIdentifyingBizTrxsMap);
        clearBizTrxDef(sRulePatternSetToNonIdentifyingBizTrxsMap);
    }

    private void clearBizTrxDef(MapGlue[] sRulePatternSetToBizTrxsMap)
    {
        for (int i = 0; i < sRulePatternSetToBizTrxsMap.Length; i++)
        {
            lock (sRulePatternSetToBizTrxsMap[i])
            {
                sRulePatternSetToBizTrxsMap[i].clear();
            }
        }
    }

    /// <summary>
    /// Reverse of addBizTrxDef: maps the transaction to its rule pattern set, in the bucket of the
    /// transaction's hash. Updates and removals use this to find the pattern set a transaction was
    /// loaded with.
    /// </summary>
    public virtual void addBizTrxDefToRulePatternSet(IBizTrx bizTrx, BizRulePatternSet bizRulePatternSet)
    {
        int index = getIndex(bizTrx);
        MapGlue[] BizTrxsToRulePatternMap = null;
        if (bizTrx.isIdentifying())
        {
            if (bizTrx.isResponseBased())
            {
                // identifying response-based biz trxs are not supported.
                return;
            }
            BizTrxsToRulePatternMap = sIdentifyingBizTrxsToRulePatternMap;
        }
        else
        {
            BizTrxsToRulePatternMap = sNonIdentifyingBizTrxsToRulePatternMap;
        }
        MapGlue BizTrxsToRulePattern = BizTrxsToRulePatternMap[index];
        lock (BizTrxsToRulePattern)
        {
            BizTrxsToRulePattern.put(bizTrx, bizRulePatternSet);
        }
    }

    public virtual void clearBizTrxDefToRulePatternSet()
    {
        clearBizTrxDefToRulePatternSet(sIdentifyingBizTrxsToRulePatternMap);
        clearBizTrxDefToRulePatternSet(sNonIdentifyingBizTrxsToRulePatternMap);
    }

    public virtual void clearBizTrxDefToRulePatternSet(MapGlue[] sBizTrxsToRulePatternMap)
    {
        for (int i = 0; i < sBizTrxsToRulePatternMap.Length; i++)
        {
            lock (sBizTrxsToRulePatternMap[i])
            {
                sBizTrxsToRulePatternMap[i].clear();
            }
        }
    }

    /// <summary>
    /// Looks up the pattern set a transaction was stored with, using the transaction's own hash and
    /// equality. Returns null for identifying response-based transactions and for transactions
    /// never stored.
    /// </summary>
    public virtual BizRulePatternSet getBizRulePatternSet(IBizTrx bizTrx)
    {
        int index = getIndex(bizTrx);
        MapGlue[] BizTrxsToRulePatternMap = null;
        if (bizTrx.isIdentifying())
        {
            if (bizTrx.isResponseBased())
            {
                // identifying response-based biz trxs are not supported.
                return null;
            }
            BizTrxsToRulePatternMap = sIdentifyingBizTrxsToRulePatternMap;
        }
        else
        {
            BizTrxsToRulePatternMap = sNonIdentifyingBizTrxsToRulePatternMap;
        }

        MapGlue BizTrxsToRulePattern = BizTrxsToRulePatternMap[index];
        BizRulePatternSet bizRulePatternSet = null;
        lock (BizTrxsToRulePattern)
        {
            bizRulePatternSet = (BizRulePatternSet)BizTrxsToRulePattern.getValue(bizTrx);
        }
        return bizRulePatternSet;
    }

    /// <summary>
    /// Removes and returns the reverse entry; returns null when it is absent or the transaction is
    /// identifying and response-based.
    /// </summary>
    public virtual BizRulePatternSet removeBizRulePatternSet(IBizTrx bizTrx)
    {
        int index = getIndex(bizTrx);
        MapGlue[] BizTrxsToRulePatternMap = null;
        if (bizTrx.isIdentifying())
        {
            if (bizTrx.isResponseBased())
            {
                // identifying response-based biz trxs are not supported.
                return null;
            }
            BizTrxsToRulePatternMap = sIdentifyingBizTrxsToRulePatternMap;
        }
        else
        {
            BizTrxsToRulePatternMap = sNonIdentifyingBizTrxsToRulePatternMap;
        }

        MapGlue BizTrxsToRulePattern = BizTrxsToRulePatternMap[index];
        BizRulePatternSet bizRulePatternSet = null;
        lock (BizTrxsToRulePattern)
        {
            bizRulePatternSet = (BizRulePatternSet)BizTrxsToRulePattern.remove(bizTrx);
        }
        return bizRulePatternSet;
    }

    /// <summary>
    /// Appends to the end of the given list. The load and update paths call contains first, so an
    /// equal pattern set is not listed twice.
    /// </summary>
    public virtual void addRulePatternSet(BizRulePatternArraySet sRulePatternArraySet, BizRulePatternSet bizRulePatternSet)
    {
        sRulePatternArraySet.addPatternAtEnd(bizRulePatternSet);
    }

    public virtual void removeRulePatternSet(BizRulePatternArraySet sRulePatternArraySet, BizRulePatternSet bizRulePatternSet)
    {
        sRulePatternArraySet.removePattern(bizRulePatternSet);
    }

    /// <summary>
    /// <p>Reads the information about a Business Transaction from the given TransactionComponent</p>
    /// </summary>
    /// <param name="trxComponent">A TransactionComponent to convert to a Business Transaction</param>
    /// <returns>Returns a IBizTrx value</returns>
    private IBizTrx computeBizTrx(TransactionComponent trxComponent)
    {
        // Builds a BizTrxDef from the component's ID, business process, transaction and component
        // names, and its identifying and response-based flags. A null component gives null, which
        // the load, update and remove loops treat as a failed entry.
        com.melsabex.introscope.agent.bizdef.definition.BizTrxDef bizTrxDef = null;
        if (trxComponent != null)
        {
            bizTrxDef = new com.melsabex.introscope.agent.bizdef.definition.BizTrxDef(((com.melsabex.dotnetglue.java.lang.NumberGlue)trxComponent.getId()).longValue(), trxComponent.getBusinessProcessName(), trxComponent.getBusinessTransactionName(), trxComponent.getTransactionComponentName(), trxComponent.getIsIdentifying().booleanValue(), trxComponent.getIsResponseBased().booleanValue());
            if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
            {
                fFeedback.verbose(KBizConstants.kBizDefModule, "Registered Business Transaction Component..."); //$NON-NLS-1$
                fFeedback.verbose(KBizConstants.kBizDefModule, "Business Transaction Definition consists of Business Transaction Component = " + bizTrxDef.getBizFullDescriptionName()); //$NON-NLS-1$
            }
        }
        else if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
        {
            fFeedback.verbose(KBizConstants.kBizDefModule, "Unable to Register Business Transaction Component not defined..."); //$NON-NLS-1$
        }
        return bizTrxDef;
    }

    /// <summary>
    /// <p>Reads the BizObjectIDParam values in a TransactionComponent, converting them to a BizRulePatternSet.</p>
    /// </summary>
    /// <param name="trxComponent">A TransactionComponent to convert to a BizRulePatternSet</param>
    /// <returns>Returns a BizRulePatternSet value</returns>
    private BizRulePatternSet computeBizRulePatternSet(TransactionComponent trxComponent)
    {
        // Turns each ID parameter into one BizHttpRulePattern and appends it, in the component's
        // order, to a new set built from the component. Each rule gets a parameter type, a value
        // operation from its action, a name operation from its name type, and the two
        // case-sensitivity flags. A component with no parameters yields an empty set, which both
        // the load and update loops reject by its zero length.
        BizObjectIDParam[] params_Renamed = trxComponent.getIdParams();
        BizRulePatternSet bizRulePatternSet = new BizRulePatternSet(trxComponent);
        if (params_Renamed != null)
        {
            for (int i = 0; i < params_Renamed.Length; i++)
            {
                BizObjectIDParam param = params_Renamed[i];
                string name = param.getName();
                string pattern = param.getPattern();
                string type = param.getType();
                bool isNameCaseSensitive = param.isNameCaseSensitive();
                bool isValueCaseSensitive = param.isValueCaseSensitive();
                IBizParameterType bizParameterType;
                // URL parameters are split by name: Path maps to PATH, Host to HOST, and every
                // other name, not only Port, to PORT. These line up with the Path, Host and Port
                // parameters buildBizHttpParameterSet makes from a request's URL, Server Name and
                // Server Port entries.
                if (type.Equals(IBizDefinitionConstants_Fields.kParamNameTypeURL))
                {
                    if (name.Equals("Path"))
                    {
                        bizParameterType = BizDefType.getInstance("PATH");
                    }
                    else if (name.Equals("Host"))
                    {
                        bizParameterType = BizDefType.getInstance("HOST");
                    }
                    else
                    {
                        bizParameterType = BizDefType.getInstance("PORT");
                    }
                }
                else if (type.Equals(IBizDefinitionConstants_Fields.kParamNameTypeCOOKIE))
                {
                    bizParameterType = BizDefType.getInstance("COOKIE");
                }
                else if (type.Equals(IBizDefinitionConstants_Fields.kParamNameTypePOST))
                {
                    bizParameterType = BizDefType.getInstance("POST");
                }
                else if (type.Equals(IBizDefinitionConstants_Fields.kParamNameTypeQUERY))
                {
                    bizParameterType = BizDefType.getInstance("QUERY");
                }
                else if (type.Equals(IBizDefinitionConstants_Fields.kParamNameTypeHTTP))
                {
                    bizParameterType = BizDefType.getInstance("HTTP");
                }
                else if (type.Equals(IBizDefinitionConstants_Fields.kParamNameTypeXWTGINFO))
                {
                    bizParameterType = BizDefType.getInstance("XWTG");
                }
                else
                {
                    // Any other type string is passed to BizDefType.getInstance unchanged.
                    bizParameterType = BizDefType.getInstance(type);
                }

                int action = param.getAction();
                int nameType = param.getNameType();
                IBizOperationType valueOperationType;
                // A pattern action compares values with a simple match and an expression action
                // with a regex. Exist actions and unknown actions both get the undefined
                // operation.
                if (action == IBizDefinitionConstants_Fields.kParamActionPattern)
                {
                    valueOperationType = KBizConstants.kBizSimpleMatchOperationType;
                }
                else if (action == IBizDefinitionConstants_Fields.kParamActionExist)
                {
                    // The name operation finds the parameter; any value of it then matches.
                    valueOperationType = KBizConstants.kBizUndefinedOperationType;
                }
                else if (action == IBizDefinitionConstants_Fields.kParamActionExpression) // Yval = Expression
                {
                    valueOperationType = KBizConstants.kBizRegexValueOperationType;
                }
                else
                {
                    valueOperationType = KBizConstants.kBizUndefinedOperationType;
                }
                IBizOperationType nameOperationType;
                // Literal names compare as literals. Wildcard and regular-expression names both
                // use the regex name operation, and an unknown name type gets the undefined
                // operation.
                if (nameType == IBizDefinitionConstants_Fields.kParamNameTypeLiteral)
                {
                    nameOperationType = KBizConstants.kBizLiteralNameOperationType;
                }
                else if (nameType == IBizDefinitionConstants_Fields.kParamNameTypeWildcards)
                {
                    nameOperationType = KBizConstants.kBizRegexNameOperationType;
                }
                else if (nameType == IBizDefinitionConstants_Fields.kParamNameTypeRegexpr)
                {
                    nameOperationType = KBizConstants.kBizRegexNameOperationType;
                }
                else
                {
                    nameOperationType = KBizConstants.kBizUndefinedOperationType;
                }
                // Each rule is appended to the set in the component's parameter order.
                IBizRulePattern bizRulePattern = new BizHttpRulePattern(name, bizParameterType, pattern, valueOperationType, nameOperationType, isNameCaseSensitive, isValueCaseSensitive);
                if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
                {
                    fFeedback.verbose(KBizConstants.kBizDefModule, "Found the following parameter rules..."); //$NON-NLS-1$
                    fFeedback.verbose(KBizConstants.kBizDefModule, "Pattern Name = " + name + ", Pattern Value = " + pattern + ", Type value = " + bizParameterType.ToString() + ", NameType Operation value = " + nameOperationType.ToString() + ", Action Operation value = " + valueOperationType.ToString() + ", Case Sensitivity for Pattern Name = " + isNameCaseSensitive.ToString() + ", Case Sensitivity for Pattern Value = " + isValueCaseSensitive.ToString()); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
                }
                bizRulePatternSet.addPatternAtEnd(bizRulePattern);
            }
        }
        return bizRulePatternSet;
    }

    /// <summary>
    /// Replaces all definitions. Both pattern-to-transaction arrays and both transaction-to-pattern
    /// arrays are emptied, and both pattern lists are swapped for new empty ones, before any
    /// component is added. A null array therefore leaves no definitions, and
    /// isPatternSetInitialized then reports false.
    /// </summary>
    private void loadBusinessDefinitions(TransactionComponent[] trxComponents)
    {
        // initialize properties
        clearBizTrxDef();
        clearBizTrxDefToRulePatternSet();
        // Replacing the lists is what removes the old pattern sets; clearing the maps alone would
        // leave them matchable.
        initializeRulePatternArraySet();
        if (trxComponents != null)
        {
            for (int i = 0; i < trxComponents.Length; i++)
            {
                TransactionComponent trxComponent = trxComponents[i];
                IBizTrx bizTrxDef = computeBizTrx(trxComponent);
                BizRulePatternSet bizRulePattern = computeBizRulePatternSet(trxComponent);
                // A component is kept only if it converts to a transaction and has at least one
                // rule. For example, a component without ID parameters is logged as failed and
                // skipped.
                if (bizTrxDef != null && bizRulePattern.getLength() > 0)
                {
                    if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
                    {
                        fFeedback.verbose(KBizConstants.kBizDefModule, "Adding Business Rule Set and Business Transaction to matching set" + " #" + bizTrxDef.getBizFullName() + " isIdentifying  is## " + bizTrxDef.isIdentifying() + " isResponseBased is## " + bizTrxDef.isResponseBased()); //$NON-NLS-1$
                    }
                    bool isIdentifying = trxComponent.getIsIdentifying().booleanValue();
                    BizRulePatternArraySet sRulePatternArraySet = null;

                    if (isIdentifying)
                    {
                        if (trxComponent.getIsResponseBased().booleanValue())
                        {
                            // identifying response-based biz trxs are not supported.
                            continue;
                        }
                        else
                        {
                            sRulePatternArraySet = sRulePatternArraySetForIdentifyingComponents;
                        }

                    }
                    else
                    {
                        sRulePatternArraySet = sRulePatternArraySetForNonIdentifyingComponents;
                    }
                    // Components with equal pattern sets share one list entry. Both map entries
                    // are still written, so the pattern-to-transaction map ends up pointing at the
                    // later component.
                    if (!sRulePatternArraySet.contains(bizRulePattern))
                    {
                        addRulePatternSet(sRulePatternArraySet, bizRulePattern);
                    }
                    // Marks the transaction definition as using POST parameters when any of its
                    // rules does.
                    if (bizRulePattern.containsPostParameters())
                    {
                        ((com.melsabex.introscope.agent.bizdef.definition.BizTrxDef)bizTrxDef).setPostParams();
                    }
                    // Both directions are written: matching needs pattern set to transaction, and
                    // later updates and removals need transaction to pattern set.
                    addBizTrxDef(bizRulePattern, bizTrxDef);
                    addBizTrxDefToRulePatternSet(bizTrxDef, bizRulePattern);
                }
                else if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
                {
                    fFeedback.verbose(KBizConstants.kBizDefModule, "Failed to add Business Rule Set and Business Transaction to matching set");
                }
            }
        }
    }

    /// <summary>
    /// Applies new or changed components one at a time without touching the rest. For each, it
    /// finds the pattern set its transaction was stored with and removes it from the list and both
    /// maps. It then adds the new pattern set the same way loadBusinessDefinitions does, and
    /// finally ages that transaction's data immediately.
    /// </summary>
    private void updateBusinessDefinitions(TransactionComponent[] trxComponents)
    {
        if (trxComponents != null)
        {
            for (int i = 0; i < trxComponents.Length; i++)
            {
                TransactionComponent trxComponent = trxComponents[i];
                IBizTrx bizTrxDef = computeBizTrx(trxComponent);
                BizRulePatternSet bizRulePattern = computeBizRulePatternSet(trxComponent);

                if (bizTrxDef != null && bizRulePattern.getLength() > 0)
                {
                    if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
                    {
                        fFeedback.verbose(KBizConstants.kBizDefModule, "Updating Business Rule Set and Business Transaction to matching set");
                    }
                    // Remove old value when the new value has response based, twice rules should not be needed for response based anymore
                    BizRulePatternSet bizRulePatternToBeRemoved = getBizRulePatternSet(bizTrxDef);

                    // Identifying response-based components are skipped here, after the old
                    // pattern set was looked up but before anything is removed.
                    bool isIdentifying = trxComponent.getIsIdentifying().booleanValue();
                    BizRulePatternArraySet sRulePatternArraySet = null;

                    if (isIdentifying)
                    {
                        if (trxComponent.getIsResponseBased().booleanValue())
                        {
                            // identifying response-based biz trxs are not supported.
                            continue;
                        }
                        else
                        {
                            sRulePatternArraySet = sRulePatternArraySetForIdentifyingComponents;
                        }
                    }
                    else
                    {
                        sRulePatternArraySet = sRulePatternArraySetForNonIdentifyingComponents;
                    }

                    if (sRulePatternArraySet.contains(bizRulePatternToBeRemoved))
                    {
                        removeRulePatternSet(sRulePatternArraySet, bizRulePatternToBeRemoved);
                    }

                    // The reverse entry is removed first; the forward entry follows only if an old
                    // pattern set was found.
                    removeBizRulePatternSet(bizTrxDef);
                    // A component never loaded before has no old pattern set, so there is no
                    // forward entry to remove.
                    if (bizRulePatternToBeRemoved != null)
                    {
                        removeBizTrx(bizRulePatternToBeRemoved);
                    }

                    if (!sRulePatternArraySet.contains(bizRulePattern))
                    {
                        addRulePatternSet(sRulePatternArraySet, bizRulePattern);
                    }
                    if (bizRulePattern.containsPostParameters())
                    {
                        ((com.melsabex.introscope.agent.bizdef.definition.BizTrxDef)bizTrxDef).setPostParams();
                    }

                    addBizTrxDef(bizRulePattern, bizTrxDef);
                    addBizTrxDefToRulePatternSet(bizTrxDef, bizRulePattern);



                    // Ages the transaction structure's data for this transaction ID right after
                    // the new rules are in place; removal does the same.
                    MelsabexTransactionStructure.getInstance().ageBizTrxDataImmediately(bizTrxDef.getId());
                }
                else if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
                {
                    fFeedback.verbose(KBizConstants.kBizDefModule, "Failed to update Business Rule Set and Business Transaction to matching set");
                }
            }
        }
    }

    /// <summary>
    /// Removes components one at a time, using the pattern set each transaction was stored with
    /// rather than recomputing rules from the component. Identifying response-based components are
    /// skipped because they were never stored. For the rest, the stored pattern set leaves the list
    /// and both maps, and the transaction's data is aged.
    /// </summary>
    private void removeBusinessDefinitions(TransactionComponent[] trxComponents)
    {
        if (trxComponents != null)
        {
            // iterate thru the components
            for (int i = 0; i < trxComponents.Length; i++)
            {
                TransactionComponent trxComponent = trxComponents[i];
                IBizTrx bizTrxDef = computeBizTrx(trxComponent);

                BizRulePatternSet bizRulePattern = null;
                bool isIdentifying = trxComponent.getIsIdentifying().booleanValue();
                BizRulePatternArraySet sRulePatternArraySet = null;

                if (isIdentifying)
                {
                    if (trxComponent.getIsResponseBased().booleanValue())
                    {
                        // identifying response-based biz trxs are not supported.
                        continue;
                    }
                    else
                    {
                        sRulePatternArraySet = sRulePatternArraySetForIdentifyingComponents;
                    }

                }
                else
                {
                    sRulePatternArraySet = sRulePatternArraySetForNonIdentifyingComponents;
                }


                if (bizTrxDef != null)
                {
                    if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
                    {
                        fFeedback.verbose(KBizConstants.kBizDefModule, "Removing Business Rule Set and Business Transaction to matching set");
                    }

                    bizRulePattern = getBizRulePatternSet(bizTrxDef);

                    // A transaction with no stored pattern set was never loaded or was already
                    // removed. It is logged as an error and skipped, and the loop goes on with the
                    // other components.
                    if (bizRulePattern == null)
                    {
                        fFeedback.error(KBizConstants.kBizDefModule, "Cannot remove Business rule Set, because it does not exist. Component = " + bizTrxDef.getBizFullName());
                        continue;
                    }
                    else
                    {
                        if (sRulePatternArraySet.contains(bizRulePattern))
                        {
                            removeRulePatternSet(sRulePatternArraySet, bizRulePattern);
                        }

                        // Forward entry first, then reverse, the opposite order to the update
                        // path; each removal locks only its own bucket.
                        removeBizTrx(bizRulePattern);
                        removeBizRulePatternSet(bizTrxDef);

                        MelsabexTransactionStructure.getInstance().ageBizTrxDataImmediately(bizTrxDef.getId());
                    }
                }
                else if (fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule))
                {
                    fFeedback.verbose(KBizConstants.kBizDefModule, "Failed to remove Business Rule Set and Business Transaction to matching set");
                }
            }
        }
    }

    /// <summary>
    /// Looks up the definition library through the server connection's post office, waiting up to
    /// 15000 ms. Exceptions propagate to registerAgentToEM, which logs them and returns false.
    /// </summary>
    private IBizDefinitionLibrary loadLibrary()
    {
        IsengardServerConnectionManager connectionManager = fAgent.IAgent_getIsengardServerConnection();
        PostOffice po = connectionManager.getPostOffice();
        System.Type serviceType = typeof(IBizDefinitionLibrary);
        object serviceObject = MessageServiceFactory.getService(po, serviceType, kBizDefServiceTimeout);
        IBizDefinitionLibrary bizDefinitionLibraryService = (IBizDefinitionLibrary)serviceObject;
        return bizDefinitionLibraryService;
    }

    /// <summary>
    /// Throws when both pattern lists are empty; getBusinessTransactionComponent checks
    /// isPatternSetInitialized first and catches any exception. Otherwise it matches against the
    /// identifying list first, passing the non-identifying switch along. It hands the matched
    /// pattern set, possibly null, to the overload that resolves transactions.
    /// </summary>
    private IBizTrx getBizTrxDef(IBizParameterSet bizParameterSet, int postFlag, bool isVerbose, InvocationData invocationData)
    {
        if (sRulePatternArraySetForIdentifyingComponents.size() == 0 && sRulePatternArraySetForNonIdentifyingComponents.size() == 0)
        {
            throw new Exception("Parameter Array Set needs to be initialized with Rule Sets");
        }

        BizRulePatternSet bizRulePatternSet = sRulePatternArraySetForIdentifyingComponents.matches(bizParameterSet, fFeedback, postFlag, isVerbose, fForceTurnOffNonIdentifyingTxn);

        return getBizTrxDef(bizParameterSet, bizRulePatternSet, invocationData, postFlag, isVerbose);

    }

    /// <summary>
    /// <p>First, the method tries to find a match for an identifying transaction.<br/>
    ///  Next, the method tries to find a match for a non identifying transaction.<br/>
    ///  If an identifying transaction and a non identifying transaction matches with bizParameterSet
    ///  and if the identifying traceIsRequested returns false i.e. identifying transaction was not tagged,
    ///  then using the non-identifying pattern, a non identifying transaction is retrieved,
    ///  that transaction is added to the invocation data and traceIsRequested is set to true.
    ///  Thus if identifying transaction pattern was not tagged, then the non-identifying pattern is used.<br/>
    ///  If not, then the identifying transaction and pattern is used.<br/>
    ///  Finally, the identifying flag is set, that it was identified.<br/></p>
    ///  The understanding of how this is done depends upon the connector, so its up to the connector to provide this feature.
    /// </summary>
    /// <param name="bizParameterSet"></param>
    /// <returns>Returns the pattern and not the transaction. Returns the BizTrx object for this pattern. Could be null.</returns>
    private IBizTrx getBizTrxDef(IBizParameterSet bizParameterSet, BizRulePatternSet bizRulePatternSet, InvocationData invocationData, int postFlag, bool isVerbose)
    {
        // Example with the non-identifying switch off: the request matches identifying pattern set
        // P for transaction A, which has no trace filter, and non-identifying set Q for B, which
        // has one. B is stored as BusinessTrxDataUsedForSendingTrace, nonIdentTraceIsRequested
        // becomes true, and A is returned. If A had a filter, Q would not be tried and A itself
        // would be stored for sending traces.
        bool identTraceIsRequested = false;
        bool nonIdentTraceIsRequested = false;
        IBizTrx identBizTrx = null;
        IBizTrx nonIdentBizTrx = null;
        int index = -1;
        if (bizRulePatternSet != null)
        {
            index = getIndex(bizRulePatternSet);
            identBizTrx = getBizTrxDef(bizRulePatternSet, sRulePatternSetToIdentifyingBizTrxsMap, index);
            // With the switch on, trace filters are never consulted and the non-identifying list
            // is never scanned, so only an identifying match can be returned.
            if (!fForceTurnOffNonIdentifyingTxn)
            {
                identTraceIsRequested = identBizTrx != null && CEMFilterHelper.getInstance().isTraceRequestedFor(identBizTrx.getBizTrxName());
            }
        }

        if (!fForceTurnOffNonIdentifyingTxn)
        {
            // The non-identifying list is scanned only when there is no identifying match, or the
            // identifying transaction has no trace filter.
            if (identBizTrx == null || !identTraceIsRequested)
            {
                bizRulePatternSet = sRulePatternArraySetForNonIdentifyingComponents.matches(bizParameterSet, fFeedback, postFlag, isVerbose, fForceTurnOffNonIdentifyingTxn);
                if (bizRulePatternSet != null)
                {
                    index = getIndex(bizRulePatternSet);
                    nonIdentBizTrx = getBizTrxDef(bizRulePatternSet, sRulePatternSetToNonIdentifyingBizTrxsMap, index);
                    if (nonIdentBizTrx != null && !identTraceIsRequested)
                    {
                        if (CEMFilterHelper.getInstance().isTraceRequestedFor(nonIdentBizTrx.getBizTrxName()))
                        {
                            invocationData.put("BusinessTrxDataUsedForSendingTrace", nonIdentBizTrx);
                            if (identBizTrx != null)
                            {
                                fFeedback.debug("Matched identifying txn business definition " + identBizTrx.getBizFullName() + " As transaction trace filter is not set for identifying component, sending trace by matching with non-identifying transaction #" + nonIdentBizTrx.getBizFullName());
                            }
                            nonIdentTraceIsRequested = true;
                        }
                    }
                }
            }
        }

        // An identifying match wins as the returned value; a non-identifying transaction otherwise
        // only decides which transaction is stored for sending traces.
        IBizTrx bizTrx = identBizTrx != null ? identBizTrx : nonIdentBizTrx;
        // An identifying result becomes the trace transaction unless a non-identifying one already
        // took that role above. A non-identifying result alone is stored for traces only when its
        // own filter asked for it.
        if (bizTrx != null && bizTrx.isIdentifying() && nonIdentTraceIsRequested == false)
        {
            invocationData.put("BusinessTrxDataUsedForSendingTrace", bizTrx);
        }

        if (bizTrx != null)
        {
            fFeedback.debug("Found business transaction definition as " + bizTrx.getBizFullName() + " isIdentifying  is## " + bizTrx.isIdentifying() + " isResponseBased is## " + bizTrx.isResponseBased()); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
        }
        return bizTrx;
    }

    /// <summary>
    /// Reads one bucket of the given pattern-to-transaction array under that bucket's lock; index
    /// must be getIndex of the same pattern set.
    /// </summary>
    private IBizTrx getBizTrxDef(BizRulePatternSet bizRulePatternSet, MapGlue[] sRulePatternSetBizTrxsMap, int index)
    {
        MapGlue BizTrxsToRulePattern = sRulePatternSetBizTrxsMap[index];
        IBizTrx bizTrx = null;
        lock (BizTrxsToRulePattern)
        {
            bizTrx = (IBizTrx)BizTrxsToRulePattern.getValue(bizRulePatternSet);
        }
        return bizTrx;
    }

    /// <summary>
    /// Bucket index from the key's hash code, keeping its low five bits. Example: hash 77 (binary
    /// 1001101) &amp; 31 = 13, and hash -1 &amp; 31 = 31, so negative hashes also land in 0..31. A
    /// key's hash must not change while it is stored, or later lookups search the wrong bucket.
    /// </summary>
    private int getIndex(object key)
    {
        return key.GetHashCode() & kMapBitField;
    }



    /// <summary>
    /// Turns a request's raw parameter map into typed parameters for matching, keyed by type. URL,
    /// Server Name and Server Port become single-valued PATH, HOST and PORT parameters, and URL
    /// Query is parsed into a name/value map. Post, cookie, header and XWTG maps are wrapped as
    /// they are. Non-string or unlisted keys are ignored, and the result is null for a null or
    /// empty map or when no key is recognised.
    /// </summary>
    protected internal virtual BizParameterSetMap buildBizHttpParameterSet(MapGlue params_Renamed, bool isVerboseEnabled)
    {
        if (params_Renamed != null && params_Renamed.size() > 0)
        {
            if (isVerboseEnabled)
            {
                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Building_BizCentricMetrics"));
            }
            BizParameterSetMap bizHttpParameterSet = new BizParameterSetMap();
            IteratorGlue it = params_Renamed.entrySet().iterator();
            while (it.hasNext())
            {
                MapEntryGlue kv = (MapEntryGlue)it.next();
                if (kv.getKey() is string)
                {
                    // Keys are compared with exact, case-sensitive string equality.
                    if (((System.Object)kv.getKey()).Equals("URL"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType pathType = BizDefType.getInstance("PATH");
                            IBizParameter bizPath = new BizParameter("Path", (string)kv.getValue(), pathType);
                            bizHttpParameterSet.put(pathType, bizPath);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizPath.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("Server Name"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType hostType = BizDefType.getInstance("HOST");
                            IBizParameter bizHost = new BizParameter("Host", (string)kv.getValue(), hostType);
                            bizHttpParameterSet.put(hostType, bizHost);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizHost.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("Server Port"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType portType = BizDefType.getInstance("PORT");
                            IBizParameter bizPort = new BizParameter("Port", (string)kv.getValue(), portType);
                            bizHttpParameterSet.put(portType, bizPort);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizPort.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("URL Query"))
                    {
                        if (kv.getValue() != null)
                        {
                            // The raw query string is split into names and values using US-ASCII
                            // before being wrapped; for example, a=1&b=2 gives entries a and b.
                            MapGlue urlQueryMap = new HashMapGlue();
                            // Decode should AFTER the Parameters are parsed.... 
                            // May not work for different encodings other than US-ASCII, but .. this is what Java servers get.
                            TomcatUtil.parseParameters(urlQueryMap, (string)kv.getValue(), "US-ASCII");
                            IBizParameterType queryType = BizDefType.getInstance("QUERY");
                            IBizParameter bizQuery = new BizParameter((string)null, CaseSensitiveMap.getInstance(urlQueryMap), queryType);
                            bizHttpParameterSet.put(queryType, bizQuery);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizQuery.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("introscope.agent.HttpServletTracer.postParameters"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType postType = BizDefType.getInstance("POST");
                            IBizParameter bizPost = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), postType);
                            bizHttpParameterSet.put(postType, bizPost);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizPost.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("introscope.agent.HttpServletTracer.cookieParameters"))
                    {
                        IBizParameterType cookieType = BizDefType.getInstance("COOKIE");
                        IBizParameter bizCookie = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), cookieType);
                        bizHttpParameterSet.put(cookieType, bizCookie);
                        if (isVerboseEnabled)
                        {
                            fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                            fFeedback.verbose(KBizConstants.kBizDefModule, bizCookie.ToString());
                        }
                    }
                    // Adding passing Header values to HTTP Parameter Set
                    if (((System.Object)kv.getKey()).Equals("introscope.agent.HttpServletTracer.headerParameters"))
                    {
                        // Header and XWTG are tested with separate if statements rather than
                        // else-if; since a key equals at most one literal, the outcome is the
                        // same.
                        IBizParameterType httpType = BizDefType.getInstance("HTTP");
                        IBizParameter bizHttp = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), httpType);
                        bizHttpParameterSet.put(httpType, bizHttp);
                        if (isVerboseEnabled)
                        {
                            fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                            fFeedback.verbose(KBizConstants.kBizDefModule, bizHttp.ToString());
                        }
                    }
                    // XWTGInfo Header values are passed to HTTP Parameter Set
                    if (((System.Object)kv.getKey()).Equals("XWTG"))
                    {
                        IBizParameterType xwtgType = BizDefType.getInstance("XWTG");
                        IBizParameter bizXWTGInfo = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), xwtgType);
                        bizHttpParameterSet.put(xwtgType, bizXWTGInfo);
                        if (isVerboseEnabled)
                        {
                            fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                            fFeedback.verbose(KBizConstants.kBizDefModule, bizXWTGInfo.ToString());
                        }
                    }
                }
            }
            if (bizHttpParameterSet.isEmpty())
            {
                return null;
            }
            return bizHttpParameterSet;
        }
        return null;
    }

    /// <summary>
    /// Uses the same key-to-type mapping as buildBizHttpParameterSet, entry for entry, and returns
    /// null in the same cases.
    /// </summary>
    protected internal virtual BizParameterSetMap buildLazyBizHttpParameterSet(MapGlue params_Renamed, bool isVerboseEnabled)
    {
        if (params_Renamed != null && params_Renamed.size() > 0)
        {
            if (isVerboseEnabled)
            {
                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Building_BizCentricMetrics"));
            }
            BizParameterSetMap bizHttpParameterSet = new BizParameterSetMap();
            IteratorGlue it = params_Renamed.entrySet().iterator();
            while (it.hasNext())
            {
                MapEntryGlue kv = (MapEntryGlue)it.next();
                if (kv.getKey() is string)
                {
                    if (((System.Object)kv.getKey()).Equals("URL"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType pathType = BizDefType.getInstance("PATH");
                            IBizParameter bizPath = new BizParameter("Path", (string)kv.getValue(), pathType);
                            bizHttpParameterSet.put(pathType, bizPath);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizPath.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("Server Name"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType hostType = BizDefType.getInstance("HOST");
                            IBizParameter bizHost = new BizParameter("Host", (string)kv.getValue(), hostType);
                            bizHttpParameterSet.put(hostType, bizHost);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizHost.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("Server Port"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType portType = BizDefType.getInstance("PORT");
                            IBizParameter bizPort = new BizParameter("Port", (string)kv.getValue(), portType);
                            bizHttpParameterSet.put(portType, bizPort);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizPort.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("URL Query"))
                    {
                        if (kv.getValue() != null)
                        {
                            MapGlue urlQueryMap = new HashMapGlue();
                            // Decode should AFTER the Parameters are parsed.... 
                            // May not work for different encodings other than US-ASCII, but .. this is what Java servers get.
                            TomcatUtil.parseParameters(urlQueryMap, (string)kv.getValue(), "US-ASCII");
                            IBizParameterType queryType = BizDefType.getInstance("QUERY");
                            IBizParameter bizQuery = new BizParameter((string)null, CaseSensitiveMap.getInstance(urlQueryMap), queryType);
                            bizHttpParameterSet.put(queryType, bizQuery);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizQuery.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("introscope.agent.HttpServletTracer.postParameters"))
                    {
                        if (kv.getValue() != null)
                        {
                            IBizParameterType postType = BizDefType.getInstance("POST");
                            IBizParameter bizPost = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), postType);
                            bizHttpParameterSet.put(postType, bizPost);
                            if (isVerboseEnabled)
                            {
                                fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                                fFeedback.verbose(KBizConstants.kBizDefModule, bizPost.ToString());
                            }
                        }
                    }
                    else if (((System.Object)kv.getKey()).Equals("introscope.agent.HttpServletTracer.cookieParameters"))
                    {
                        IBizParameterType cookieType = BizDefType.getInstance("COOKIE");
                        IBizParameter bizCookie = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), cookieType);
                        bizHttpParameterSet.put(cookieType, bizCookie);
                        if (isVerboseEnabled)
                        {
                            fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                            fFeedback.verbose(KBizConstants.kBizDefModule, bizCookie.ToString());
                        }
                    }
                    // Adding passing Header values to HTTP Parameter Set
                    if (((System.Object)kv.getKey()).Equals("introscope.agent.HttpServletTracer.headerParameters"))
                    {
                        IBizParameterType httpType = BizDefType.getInstance("HTTP");
                        IBizParameter bizHttp = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), httpType);
                        bizHttpParameterSet.put(httpType, bizHttp);
                        if (isVerboseEnabled)
                        {
                            fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                            fFeedback.verbose(KBizConstants.kBizDefModule, bizHttp.ToString());
                        }
                    }
                    // XWTGInfo Header values are passed to HTTP Parameter Set
                    if (((System.Object)kv.getKey()).Equals("XWTG"))
                    {
                        IBizParameterType xwtgType = BizDefType.getInstance("XWTG");
                        IBizParameter bizXWTGInfo = new BizParameter((string)null, CaseSensitiveMap.getInstance((MapGlue)kv.getValue()), xwtgType);
                        bizHttpParameterSet.put(xwtgType, bizXWTGInfo);
                        if (isVerboseEnabled)
                        {
                            fFeedback.verbose(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
                            fFeedback.verbose(KBizConstants.kBizDefModule, bizXWTGInfo.ToString());
                        }
                    }
                }
            }
            if (bizHttpParameterSet.isEmpty())
            {
                return null;
            }
            return bizHttpParameterSet;
        }
        return null;
    }

    /// <summary>
    /// Sets fIsUsingPostParams when either pattern list holds a POST rule, and logs a warning that
    /// names the current POST policy. fLastPostParameterWarning keeps the last warning key, so
    /// repeated updates under one policy warn once and a policy change warns again. Example: under
    /// after, three updates with POST rules give one warning, and switching to before gives a
    /// second. The key is not cleared when POST rules vanish, so their return under the same policy
    /// logs nothing.
    /// </summary>
    private void checkForPostParameters()
    {
        int matchPolicy = fBizDefMatchPostValue;
        if (sRulePatternArraySetForIdentifyingComponents.containsPostPattern() || sRulePatternArraySetForNonIdentifyingComponents.containsPostPattern())
        {
            fIsUsingPostParams = true;
            // added "PostParameterWarning" to make sure that warning message doesnot appears every time there is an update
            // because of this, it logs at any spefic time only
            if (matchPolicy == kBizDefMatchPostBefore)
            {
                if (!fLastPostParameterWarning.Equals("BizDef_Warn_PostMatchBefore"))
                {
                    fFeedback.warn(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Warn_PostMatchBefore"));
                }
                fLastPostParameterWarning = "BizDef_Warn_PostMatchBefore";
            }
            if (matchPolicy == kBizDefMatchPostAfter)
            {
                if (!fLastPostParameterWarning.Equals("BizDef_Warn_PostMatchAfter"))
                {
                    fFeedback.warn(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Warn_PostMatchAfter"));
                }
                fLastPostParameterWarning = "BizDef_Warn_PostMatchAfter";
            }
            if (matchPolicy == kBizDefMatchPostNever)
            {
                if (!fLastPostParameterWarning.Equals("BizDef_Warn_PostMatchNever"))
                {
                    fFeedback.warn(KBizConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Warn_PostMatchNever"));
                }
                fLastPostParameterWarning = "BizDef_Warn_PostMatchNever";

            }
        }
        else
        {
            // Without POST rules the flag is cleared but fLastPostParameterWarning is kept.
            fIsUsingPostParams = false;
        }
    }



    /// <summary>
    /// Finds the business transaction for one traced request and is called at trace start and again
    /// at finish. The identified flag in the invocation data records whether a decision was made,
    /// and BusinessTrxData holds the transaction or null. A start call reuses any earlier decision,
    /// while a finish call reuses it only when the flag is true. A start-time match deferred for
    /// POST data is stored as false and so is redone at finish.
    /// </summary>
    public virtual IBizTrx getBusinessTransactionComponent(object invocationData, bool isStartTrace)
    {
        InvocationData invocationData_castedObj = null;
        if (invocationData is InvocationData)
        {
            invocationData_castedObj = (InvocationData)invocationData;
        }
        if (invocationData_castedObj == null)
        {
            return null;
        }
        // In old mode, no definitions means no work at all. In new mode the x-apm-bt header is
        // still checked, and the pattern-set check waits until after it.
        if (isPatternSetInitialized() == false && isUsingOldConfig)
        {
            return null;
        }

        IBizTrx bizTrx = null;

        // This method is called in the start_trace() and finish_trace() call of the
        // UtretFactory where the start_trace() has IN_INITIALIZE as it's status
        // while the finish_trace() has IGNORE or BEFORE_ORIGINATOR as its status
        // We need to check for results in both cases..

        try
        {
            com.melsabex.dotnetglue.java.lang.BooleanGlue isMatched = (com.melsabex.dotnetglue.java.lang.BooleanGlue)invocationData_castedObj.get_Renamed("introscope.agent.bizDefIdentified");
            // Example: the start call stored true with transaction T, so the finish call returns T
            // without loading parameters; had it stored false, the finish call would match again.
            if ((isMatched != null) && (isStartTrace || isMatched.booleanValue()))
            {
                // We have already done a successful match for this
                // invocation data from the start_trace()
                bizTrx = (IBizTrx)invocationData_castedObj.get_Renamed("BusinessTrxData");
            }
            else
            {
                // BizDef check has not been existing from the start
                // Extremely Important
                bool isVerbose = fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule);
                if (isVerbose)
                {
                    if (isStartTrace)
                    {
                        fFeedback.verbose("Invoking Business Transaction Match in start_trace() of " + invocationData_castedObj.getInvocationObject().GetType().FullName);
                    }
                    else
                    {
                        fFeedback.verbose("Invoking Business Transaction Match in finsh_trace() of " + invocationData_castedObj.getInvocationObject().GetType().FullName);
                    }
                }
                // first collect HTTP parameters
                // to be done for the agents and not otherwise
                int postMatchPolicy = fBizDefMatchPostValue;
                MapGlue servletParameterMap = null;
                // Loads the request's parameters into a fresh map, with extra parameters included.
                // POST body parameters are loaded only at start under the before policy, or at
                // finish under any policy except never.
                if (isUsingOldConfig || isDotNet)
                {
                    servletParameterMap = new HashMapGlue();
                    ServletParameterLoader servletParameterLoader = new ServletParameterLoader(fAgent, fFeedback, "BizTrxTracer", servletParameterMap);
                    servletParameterLoader.setLoadExtraParams(true);
                    if ((isStartTrace && postMatchPolicy == kBizDefMatchPostBefore) || (isStartTrace == false && postMatchPolicy != kBizDefMatchPostNever))
                    {
                        servletParameterLoader.setLoadPostParams(true);
                    }
                    servletParameterLoader.executeSafe(invocationData_castedObj);
                }
                else
                {
                    servletParameterMap = invocationData_castedObj.getServletParameterMap();
                }

                // before we go thru the iteration look into the post method
                string requestType = (string)servletParameterMap.getValue("HTTP Method");
                // Picks how POST rules are treated, and non-POST requests always exclude them. For
                // a POST at start, after delays, before includes and never excludes; at finish,
                // never excludes and everything else includes. Example: a POST under after whose
                // rule reads a body field gets the delay flag at start and the include flag at
                // finish, when the body has been loaded.
                int postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams;
                if (requestType != null && requestType.Equals("POST"))
                {
                    if (isStartTrace)
                    {
                        // Getting post params when delayed and before in start trace
                        if (postMatchPolicy == kBizDefMatchPostAfter)
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefDelayPostParams;
                        }
                        else if (postMatchPolicy == kBizDefMatchPostBefore)
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefIncludePostParams;
                        }
                        else
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams;
                        }
                    }
                    else
                    {
                        if (postMatchPolicy == kBizDefMatchPostNever)
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams;
                        }
                        else
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefIncludePostParams;
                        }
                    }
                }
                // BizDef code expects a String object to be returned so that
                // we can do a string comparison through equals.
                // Maybe in future, we can go for case-insensitive
                // comparison but that is expensive and slow, a switch
                // could be provided for it
                IBizParameterSet bizHttpParameterSet = null;
                // Old mode builds all typed parameters up front; new mode wraps the raw map in a
                // LazyBizParameterSetMap built over this administrator and the agent.
                if (isUsingOldConfig)
                {
                    // buildBizHttpParameterSet for old configs
                    bizHttpParameterSet = buildBizHttpParameterSet(servletParameterMap, isVerbose);
                }
                else
                {
                    // LazyBizParameterSetMap for New configs
                    bizHttpParameterSet = new LazyBizParameterSetMap(this, servletParameterMap, fAgent);
                }
                // The parameter set is stored in the invocation data whether or not a match
                // follows.
                invocationData_castedObj.put("introscope.agent.bizHttpParamSet", bizHttpParameterSet);

                // External Biz Def Support code to read the header and discover the business txn
                // If nothing found, try the BizDef Config file settings
                // Fix the code to *Not match the external BR FIRST*
                // Otherwise both this and HTTPParametersTracer.set_biz_metrics() can write the trace data, Messing up the order
                bool ebizDefFound = false;
                MapGlue extractedHeaders = new HashMapGlue();
                // In old configs, header extraction should not have to be done.
                if (!isUsingOldConfig)
                {
                    // fetch the request headers
                    string theString = null;
                    // A non-empty x-apm-bt value decides the request through the external
                    // definition administrator, and pattern matching is skipped even when that
                    // lookup finds nothing. A found transaction goes into the invocation data, the
                    // thread-local administrator and the trace-transaction slot, together with the
                    // extracted header fields.
                    theString = (string)servletParameterMap.getValue("x-apm-bt");
                    if (theString != null && !"".Equals(theString))
                    {
                        ebizDefFound = true;
                        // Extract Header values and add relevant information in invocation data here
                        extractedHeaders = com.melsabex.introscope.agent.external.biz.def.HeaderExtractor.extractHeaderFields(theString);
                        if (fFeedback.isDebugEnabled(KBizConstants.kBizDefModule))
                        {
                            fFeedback.debug("Invoking External Business Transaction Match of " + invocationData_castedObj.getInvocationObject().GetType().AssemblyQualifiedName);
                        }
                        // extract the business Definition here also
                        bizTrx = fExternalBizDefAdm.getEbtTrxDef(extractedHeaders);
                        if (bizTrx != null)
                        {
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                            invocationData_castedObj.put("BusinessTrxData", bizTrx);
                            BTThreadLocalAdministrator.getInstance().insert("BusinessTrxData", bizTrx);
                            invocationData_castedObj.put("BusinessTrxDataUsedForSendingTrace", bizTrx);
                            invocationData_castedObj.put("x-apm-bt", extractedHeaders);
                            fExternalBizDefAdm.addEbtProperties(extractedHeaders, invocationData_castedObj);
                        }
                        else
                        {
                            // This callback could produce a null BizTrx if the toggle is off
                            // in this case, we need to setup an Matched flag
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                            // This overload marks an unmatched external header as decided, so the
                            // finish call reuses the null; the overload that takes a context
                            // stores false instead and tries again at finish.
                            invocationData_castedObj.put("BusinessTrxData", null);
                        }
                    }
                }
                if (ebizDefFound == false)
                {
                    // Returns null without writing any flag, so a later call tries again once
                    // definitions have loaded.
                    if (isPatternSetInitialized() == false)
                    {
                        return null;
                    }
                    // match the param Set to the business definitions
                    // BizTrxDef checks for the post params to see if they are present
                    // The BizTrx is delayed if the postFlag = kBizDefDelayPostParams
                    // and the postParams are used in the transaction definition
                    bizTrx = bizHttpParameterSet == null ? null : getBizTrxDef(bizHttpParameterSet, postFlag, isVerbose, invocationData_castedObj);
                    if (bizTrx != null)
                    {
                        // With the delay flag and a transaction whose rules use POST data, the
                        // start-time answer is withheld. The flag is stored as false and null is
                        // returned, so the finish call matches again with POST parameters
                        // included; BusinessTrxData is left as it was.
                        if (postFlag == KBizConstants.PostMatchFlag_Fields.kBizDefDelayPostParams && bizTrx.containsPostParams())
                        {
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse);
                            bizTrx = null;
                        }
                        else
                        {
                            // update the invocationData with the business transaction
                            // This is useful if someone registered a callback to this class
                            // and the callback calls finish() or flagp()
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                            invocationData_castedObj.put("BusinessTrxData", bizTrx);
                        }
                    }
                    else
                    {
                        // This callback could produce a null BizTrx if the toggle is off
                        // in this case, we need to setup an Matched flag
                        invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                        // No match still counts as a decision: true with a null transaction, so a
                        // finish call returns null without matching again.
                        invocationData_castedObj.put("BusinessTrxData", null);
                    }
                }
            } //else bizDef not found from the start
        }
        catch (Exception e)
        {
            // Any exception during loading or matching is logged as an error, with details at
            // debug level. The method then returns whatever transaction was found before the
            // failure, possibly null.
            fFeedback.error(KBizConstants.kBizDefModule, "Error occured while matching Business Definitions");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to match Business Definitions: ", e);
        }
        return bizTrx;
    }

    /// <summary>
    /// Follows the same flow as the overload without a context, with three differences. The HTTP
    /// context is passed to the parameter loader. The debug level, not verbose, decides logging and
    /// is also passed as the verbose flag to building and matching. An external header without a
    /// known transaction is stored as false, so the finish call tries again.
    /// </summary>
    public virtual IBizTrx getBusinessTransactionComponent(object invocationData, IHttpContextWrapper context, bool isStartTrace)
    {
        InvocationData invocationData_castedObj = null;
        if (invocationData is InvocationData)
        {
            invocationData_castedObj = (InvocationData)invocationData;
        }
        if (invocationData_castedObj == null)
        {
            return null;
        }
        if (isPatternSetInitialized() == false && isUsingOldConfig)
        {
            return null;
        }

        IBizTrx bizTrx = null;

        // This method is called in the start_trace() and finish_trace() call of the
        // UtretFactory where the start_trace() has IN_INITIALIZE as it's status
        // while the finish_trace() has IGNORE or BEFORE_ORIGINATOR as its status
        // We need to check for results in both cases..

        try
        {
            bool isDebug = fFeedback.isDebugEnabled(KBizConstants.kBizDefModule);
            com.melsabex.dotnetglue.java.lang.BooleanGlue isMatched = (com.melsabex.dotnetglue.java.lang.BooleanGlue)invocationData_castedObj.get_Renamed("introscope.agent.bizDefIdentified");
            if ((isMatched != null) && (isStartTrace || isMatched.booleanValue()))
            {
                // We have already done a successful match for this
                // invocation data from the start_trace()
                bizTrx = (IBizTrx)invocationData_castedObj.get_Renamed("BusinessTrxData");
            }
            else
            {
                // BizDef check has not been existing from the start
                // Extremely Important
                if (isDebug)
                {
                    if (isStartTrace)
                    {
                        fFeedback.debug("Invoking Business Transaction Match in start_trace() of " + invocationData_castedObj.getInvocationObject().GetType().FullName);
                        fFeedback.debug("httpcontext : " + (context != null));
                    }
                    else
                    {
                        fFeedback.debug("Invoking Business Transaction Match in finsh_trace() of " + invocationData_castedObj.getInvocationObject().GetType().FullName);
                    }
                }
                // first collect HTTP parameters
                // to be done for the agents and not otherwise
                int postMatchPolicy = fBizDefMatchPostValue;
                MapGlue servletParameterMap = null;
                if (isUsingOldConfig || isDotNet)
                {
                    servletParameterMap = new HashMapGlue();
                    ServletParameterLoader servletParameterLoader = new ServletParameterLoader(fAgent, fFeedback, "BizTrxTracer", servletParameterMap);
                    servletParameterLoader.setLoadExtraParams(true);
                    if ((isStartTrace && postMatchPolicy == kBizDefMatchPostBefore) || (isStartTrace == false && postMatchPolicy != kBizDefMatchPostNever))
                    {
                        servletParameterLoader.setLoadPostParams(true);
                    }
                    servletParameterLoader.executeSafe(invocationData_castedObj, context);
                    if (isDebug)
                    {
                        fFeedback.debug("ServletParameterLoader finished loading");
                    }

                }
                else
                {
                    servletParameterMap = invocationData_castedObj.getServletParameterMap();
                }

                // before we go thru the iteration look into the post method
                string requestType = (string)servletParameterMap.getValue("HTTP Method");
                int postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams;
                if (requestType != null && requestType.Equals("POST"))
                {
                    if (isStartTrace)
                    {
                        // Getting post params when delayed and before in start trace
                        if (postMatchPolicy == kBizDefMatchPostAfter)
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefDelayPostParams;
                        }
                        else if (postMatchPolicy == kBizDefMatchPostBefore)
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefIncludePostParams;
                        }
                        else
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams;
                        }
                    }
                    else
                    {
                        if (postMatchPolicy == kBizDefMatchPostNever)
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefExcludePostParams;
                        }
                        else
                        {
                            postFlag = KBizConstants.PostMatchFlag_Fields.kBizDefIncludePostParams;
                        }
                    }
                }
                // BizDef code expects a String object to be returned so that
                // we can do a string comparison through equals.
                // Maybe in future, we can go for case-insensitive
                // comparison but that is expensive and slow, a switch
                // could be provided for it
                IBizParameterSet bizHttpParameterSet = null;
                if (isUsingOldConfig)
                {
                    // buildBizHttpParameterSet for old configs
                    bizHttpParameterSet = buildBizHttpParameterSet(servletParameterMap, isDebug);
                }
                else
                {
                    // LazyBizParameterSetMap for New configs
                    bizHttpParameterSet = new LazyBizParameterSetMap(this, servletParameterMap, fAgent);
                }
                invocationData_castedObj.put("introscope.agent.bizHttpParamSet", bizHttpParameterSet);

                // External Biz Def Support code to read the header and discover the business txn
                // If nothing found, try the BizDef Config file settings
                // Fix the code to *Not match the external BR FIRST*
                // Otherwise both this and HTTPParametersTracer.set_biz_metrics() can write the trace data, Messing up the order
                bool ebizDefFound = false;
                MapGlue extractedHeaders = new HashMapGlue();
                // In old configs, header extraction should not have to be done.
                if (!isUsingOldConfig)
                {
                    // fetch the request headers
                    string theString = null;
                    theString = (string)servletParameterMap.getValue("x-apm-bt");
                    if (theString != null && !"".Equals(theString))
                    {
                        ebizDefFound = true;
                        // Extract Header values and add relevant information in invocation data here
                        extractedHeaders = com.melsabex.introscope.agent.external.biz.def.HeaderExtractor.extractHeaderFields(theString);
                        if (fFeedback.isDebugEnabled(KBizConstants.kBizDefModule))
                        {
                            fFeedback.debug("Invoking External Business Transaction Match of " + invocationData_castedObj.getInvocationObject().GetType().AssemblyQualifiedName);
                        }
                        // extract the business Definition here also
                        bizTrx = fExternalBizDefAdm.getEbtTrxDef(extractedHeaders);
                        if (bizTrx != null)
                        {
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                            invocationData_castedObj.put("BusinessTrxData", bizTrx);
                            // Use the BTThreadLocalAdministrator in the agent directly.
                            BTThreadLocalAdministrator.getInstance().insert("BusinessTrxData", bizTrx);
                            invocationData_castedObj.put("BusinessTrxDataUsedForSendingTrace", bizTrx);
                            invocationData_castedObj.put("x-apm-bt", extractedHeaders);
                            fExternalBizDefAdm.addEbtProperties(extractedHeaders, invocationData_castedObj);
                        }
                        else
                        {
                            if (fFeedback.isDebugEnabled(KBizConstants.kBizDefModule))
                            {
                                fFeedback.debug("No external Biz Def found in request headers");
                            }
                            // In the ASP.Net scenario, with regular BT, BizDef not found is setup as False
                            // Setting this so that it works the same for External BTs as well.
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse);
                            invocationData_castedObj.put("BusinessTrxData", null);
                        }
                    }
                    else if (fFeedback.isDebugEnabled(KBizConstants.kBizDefModule))
                    {
                        fFeedback.debug("Request Header is null or empty  ");
                    }
                }
                if (ebizDefFound == false)
                {
                    if (isPatternSetInitialized() == false)
                    {
                        return null;
                    }
                    // match the param Set to the business definitions
                    // BizTrxDef checks for the post params to see if they are present
                    // The BizTrx is delayed if the postFlag = kBizDefDelayPostParams
                    // and the postParams are used in the transaction definition
                    bizTrx = bizHttpParameterSet == null ? null : getBizTrxDef(bizHttpParameterSet, postFlag, isDebug, invocationData_castedObj);
                    if (bizTrx != null)
                    {
                        if (postFlag == KBizConstants.PostMatchFlag_Fields.kBizDefDelayPostParams && bizTrx.containsPostParams())
                        {
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse);
                            bizTrx = null;
                        }
                        else
                        {
                            // update the invocationData with the business transaction
                            // This is useful if someone registered a callback to this class
                            // and the callback calls finish() or flagp()
                            invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                            invocationData_castedObj.put("BusinessTrxData", bizTrx);
                        }
                    }
                    else
                    {
                        // This callback could produce a null BizTrx if the toggle is off
                        // in this case, we need to setup an Matched flag
                        invocationData_castedObj.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
                        invocationData_castedObj.put("BusinessTrxData", null);
                    }
                }
            } //else bizDef not found from the start
        }
        catch (Exception e)
        {
            fFeedback.error(KBizConstants.kBizDefModule, "Error occured while matching Business Definitions");
            fFeedback.debug(KBizConstants.kBizDefModule, "Unable to match Business Definitions: ", e);
        }
        return bizTrx;
    }

    /// <summary>
    /// Hot POST policy property for the new configuration mode, defaulting to before. The after
    /// value is not accepted: set_Renamed logs it at info level and stores before instead, then
    /// re-runs checkForPostParameters so the warning follows the change. Example: choosing after
    /// stores 1, not 2.
    /// </summary>
    private sealed class BizDefMatchPostConfigurationNewConfigProperty : com.melsabex.util.properties.hot.EnumConfigurationProperty
    {
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }

        }
        private BizDefAdministrator enclosingInstance;
        /// <summary>
        /// Not read or written anywhere in this class; the policy lives in fBizDefMatchPostValue.
        /// </summary>
        internal int value_Renamed;
        internal BizDefMatchPostConfigurationNewConfigProperty(BizDefAdministrator enclosingInstance, IAgent agent) :
            base(kBizDefMatchPostParams, new com.melsabex.dotnetglue.java.lang.IntegerGlue(kBizDefMatchPostBefore), kBizDefMatchPostChoiceNewConfig, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        public override void set_Renamed(System.Object newValue)
        {
            int matchPostValue = ((com.melsabex.dotnetglue.java.lang.IntegerGlue)newValue).intValue();
            if (matchPostValue == kBizDefMatchPostAfter)
            {
                Enclosing_Instance.fAgent.IAgent_getModuleFeedback().info("The parameter after is not allowed for the match post configuration in new mode. It is going to be modified to the value 'before'");
                matchPostValue = kBizDefMatchPostBefore;
            }
            Enclosing_Instance.fBizDefMatchPostValue = matchPostValue;
            Enclosing_Instance.checkForPostParameters();
        }
    }
    /// <summary>
    /// Hot POST policy property for the old configuration mode, defaulting to after. Its
    /// set_Renamed stores any chosen value unchanged, then re-runs checkForPostParameters.
    /// </summary>
    private sealed class BizDefMatchPostConfigurationProperty : com.melsabex.util.properties.hot.EnumConfigurationProperty
    {
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }
        private BizDefAdministrator enclosingInstance;
        internal BizDefMatchPostConfigurationProperty(BizDefAdministrator enclosingInstance, IAgent agent) :
            base(kBizDefMatchPostParams, new com.melsabex.dotnetglue.java.lang.IntegerGlue(kBizDefMatchPostAfter), kBizDefMatchPostChoice, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }

		    /// <summary>
		    /// Reads the policy back from the administrator's field rather than from a copy held by
		    /// the property.
		    /// </summary>
		    public int getPostMatchPolicy()
		{
		    return Enclosing_Instance.fBizDefMatchPostValue;
		}

		public override void set_Renamed(System.Object newValue)
		{
		    Enclosing_Instance.fBizDefMatchPostValue = ((com.melsabex.dotnetglue.java.lang.NumberGlue)newValue).intValue();
		    Enclosing_Instance.checkForPostParameters();
		}
    }

    /// <summary>
    /// <p>Represents a collection of vetoed Business Transactions.<br>The Business Transactions have
    ///  either exact-match or prefix-match URIs.  Any requests that are found during requests that match
    ///  these Business Transactions are vetoed from performing the match-on-post.</br></p>
    /// 
    /// </summary>
    private sealed class BizDefVetoedURIConfigurationProperty : com.melsabex.util.properties.hot.StringSetConfigurationProperty
    {
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }

        }
        private BizDefAdministrator enclosingInstance;
        /// <summary>
        /// Creates a new singular BizDefVetoedURIConfigurationProperty.  This is used in the case of the old config.
        /// </summary>
        public BizDefVetoedURIConfigurationProperty(BizDefAdministrator enclosingInstance, IAgent agent) :
            this(enclosingInstance, kBizDefVetoedURIPostParams, new com.melsabex.dotnetglue.java.util.HashSetGlue(), "Hot_Property_Configuration_Property", null, true, true, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
        {
        }

        /// <summary>
        /// Creates a BizDefVetoedURIConfigurationProperty for the 8.0/kiln case.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <param name="descriptionKey"></param>
        /// <param name="isHot"></param>
        /// <param name="isNullValid"></param>
        /// <param name="feedback"></param>
        /// <param name="module"></param>
        /// <param name="localizer"></param>
        internal BizDefVetoedURIConfigurationProperty(BizDefAdministrator enclosingInstance, string name, SetGlue defaultValue, string descriptionKey, string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, com.melsabex.util.feedback.Module module, IStringLocalizer localizer) :
            base(name, defaultValue, descriptionKey, unitsKey, isHot, isNullValid, feedback, module, localizer)
        {
            InitBlock(enclosingInstance);
        }

        /// <summary>
        /// called for hot setting of this value
        /// </summary>
        public override void set_Renamed(System.Object value_Renamed)
        {
            if (value_Renamed != null)
            {
                SetGlue set = (SetGlue)value_Renamed;
                string[] properties;
                object[] o = new string[0];
                properties = (string[])set.toArray(o);

                LinkedListGlue prefixList = new LinkedListGlue();
                HashSetGlue matchSet = new HashSetGlue();

                for (int i = 0; i < properties.Length; ++i)
                {
                    if (properties[i].EndsWith("*"))
                    {
                        string sub = properties[i].Substring(0, (properties[i].Length - 1));
                        prefixList.add(sub);
                    }
                    else
                    {
                        matchSet.add(properties[i]);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Internal class that functions as a configurable property for the logging warning metric after a vetoedURI is found.
    /// Generated metrics can be uplifted via agent admin.
    /// </summary>
    internal sealed class DoGeneratePostVetoedMetricsProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
    {
        private BizDefAdministrator enclosingInstance;
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }
        internal DoGeneratePostVetoedMetricsProperty(BizDefAdministrator enclosingInstance, IAgent agent) : base(kGenerateDebugMetricsEnablingProperty, com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        /// <summary>
        /// Stores the chosen value in the static fGenerateDebugMetrics.
        /// </summary>
        public override void set_Renamed(System.Object newValue)
        {
            fGenerateDebugMetrics = ((com.melsabex.dotnetglue.java.lang.BooleanGlue)newValue).booleanValue();
        }
    }

    /// <summary>
    /// Internal class that functions as a configurable property for the introscope.agent.bizdef.matchPost.vetoedURI.max property.
    /// </summary>
    internal sealed class BizDefVetoedURIMaxCountProperty : com.melsabex.util.properties.hot.IntegerConfigurationProperty
    {
        private BizDefAdministrator enclosingInstance;
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }
        internal BizDefVetoedURIMaxCountProperty(BizDefAdministrator enclosingInstance, IAgent agent) : base(kBizDefVetoedURIPostParamsMaxNum, new com.melsabex.dotnetglue.java.lang.IntegerGlue(1000), agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        /// <summary>
        /// Stores the new maximum and clears fMaxVetoedURIWarningGiven in the same step.
        /// </summary>
        public override void set_Renamed(System.Object newValue)
        {
            fMaxVetoedURI = ((com.melsabex.dotnetglue.java.lang.NumberGlue)newValue).intValue();
            fMaxVetoedURIWarningGiven = false;
        }
    }

    /// <summary>
    /// Internal class that functions as a configurable property to turn off matching of non-identifying transactions.
    /// </summary>
    internal sealed class ForceTurnOffNonIdentifyingTxnProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
    {
        private BizDefAdministrator enclosingInstance;
        private void InitBlock(BizDefAdministrator enclosingInstance)
        {
            this.enclosingInstance = enclosingInstance;
        }
        public BizDefAdministrator Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }
        }
        /// <summary>
        /// Defaults to true. Its set_Renamed writes the static switch that getBizTrxDef reads to
        /// skip non-identifying matching and trace-filter checks.
        /// </summary>
        internal ForceTurnOffNonIdentifyingTxnProperty(BizDefAdministrator enclosingInstance, IAgent agent) : base(kForceTurnOffNonIdentifyingTxnProperty, com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
        {
            InitBlock(enclosingInstance);
        }
        public override void set_Renamed(System.Object newValue)
        {
            fForceTurnOffNonIdentifyingTxn = ((com.melsabex.dotnetglue.java.lang.BooleanGlue)newValue).booleanValue();
        }
    }

    /// <summary>
    /// <p>Does not add the URI to the list of vetoed URIs.</p>
    /// </summary>
    /// <param name="servletURI"></param>
    /// <returns>Always false.</returns>
    private bool addVetoedPostURIOnRecursion(string servletURI)
    {
        // We no longer need this function. Remains for backward compatibility.
        return false;
    }

    /// <summary>
    /// <p>Returns if the URI, Request object has been flagged as vetoed as a Post Match URI.</p>
    /// 
    /// </summary>
    /// <param name="servletURI"></param>
    /// <returns>Always false.</returns>
    public virtual bool isVetoedPostURI(System.Object servletURI)
    {
        // We no longer need this function. Remains for backward compatibility.
        return false;
    }

    /// <summary>
    /// <p>Does not add the URI to the list of vetoed URIs.</p>
    /// </summary>
    /// <param name="Uri"></param>
    /// <returns>Always false.</returns>
    public virtual bool addVetoedPostURI(System.Object Uri)
    {
        // We no longer need this function. Remains for backward compatibility.
        return false;
    }

    /// <summary>
    /// <p>Method searches through vetoed uris for a match or a prefix and returns true if they are a match.</p>
    /// 
    /// </summary>
    /// <param name="uriString">The URI to match against.</param>
    /// <returns>Always false.</returns>
    private bool isVetoedPostURIByPrefix(string uriString)
    {
        // We no longer need this function. Remains for backward compatibility.
        return false;
    }

}
}
