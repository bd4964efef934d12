/*
 * Maps incoming web requests to business transaction definitions that the agent fetches from the
 * server and keeps current through update callbacks. A heartbeat task waits for a live server
 * connection, then loads the initial transaction components and registers for later updates. Each
 * component becomes a rule pattern set, held in ordered pattern array sets and in 32-bucket hash
 * maps that link pattern sets and transactions in both directions, split into identifying and
 * non-identifying kinds. At trace start and finish, getBusinessTransactionComponent gathers
 * request parameters and, in new-config mode, checks an external header value first. It then
 * matches identifying patterns before non-identifying ones and caches the result on the
 * invocation. Hot configuration properties control when POST parameters take part in matching and
 * whether non-identifying components are consulted at all.
 */
using System;

using IAgent = com.melsabex.introscope.agent.IAgent;
using IBizTrx = com.melsabex.introscope.spec.agent.bizdef.IBizTrx;
using BizDefType = com.melsabex.introscope.agent.bizdef.types.BizDefType;
using IsengardServerConnectionManager = com.melsabex.introscope.agent.connection.IsengardServerConnectionManager;
using IServerConnectionNotification = com.melsabex.introscope.agent.connection.IServerConnectionNotification;
using BizParameter = com.melsabex.introscope.agent.bizdef.parameters.BizParameter;
using BizDefConstants = com.melsabex.introscope.agent.bizdef.constants.KBizConstants;
using PostMatchFlag_Fields = com.melsabex.introscope.agent.bizdef.constants.KBizConstants.PostMatchFlag_Fields;
using BizHttpRulePattern = com.melsabex.introscope.agent.bizdef.patternDef.BizHttpRulePattern;
using BizRulePatternArraySet = com.melsabex.introscope.agent.bizdef.patternDef.BizRulePatternArraySet;
using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;
using LazyBizParameterSetMap = com.melsabex.introscope.agent.bizdef.LazyBizParameterSetMap;
using BizRulePatternSet = com.melsabex.introscope.agent.bizdef.patternDef.BizRulePatternSet;
using BizTrxDef = com.melsabex.introscope.agent.bizdef.definition.BizTrxDef;
using IBizDefSupportBean = com.melsabex.introscope.spec.agent.beans.bizdef.IBizDefSupportBean;
using HeaderExtractor = com.melsabex.introscope.agent.external.biz.def.HeaderExtractor;
using ExternalBizDefAdministrator = com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator;
using ITraceSupport = com.melsabex.introscope.agent.trace.ITraceSupport;
using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
using ServletParameterLoader = com.melsabex.introscope.agent.trace.servlet.ServletParameterLoader;
using BTThreadLocalAdministrator = com.melsabex.introscope.agent.trace.asp.hc2.BTThreadLocalAdministrator;
using IBizDefinitionUpdatesRegistrationService = com.melsabex.apm.spec.tess.beans.bizdefinition.IBizDefinitionUpdatesRegistrationService;
using ABizObject = com.melsabex.apm.spec.tess.beans.bizdefinition.ABizObject;
using BizObjectIDParam = com.melsabex.apm.spec.tess.beans.bizdefinition.BizObjectIDParam;
using IBizDefinitionConstants_Fields = com.melsabex.apm.spec.tess.beans.bizdefinition.IBizDefinitionConstants_Fields;
using IBizDefinitionLibrary = com.melsabex.apm.spec.tess.beans.bizdefinition.IBizDefinitionLibrary;
using ITransactionComponentUpdatesCallback = com.melsabex.apm.spec.tess.beans.bizdefinition.ITransactionComponentUpdatesCallback;
using SearchFilter = com.melsabex.apm.spec.tess.beans.bizdefinition.SearchFilter;
using TransactionComponent = com.melsabex.apm.spec.tess.beans.bizdefinition.TransactionComponent;
using TransactionComponentUpdatesCallbackWrapper = com.melsabex.apm.spec.tess.beans.bizdefinition.TransactionComponentUpdatesCallbackWrapper;
using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
using IRegisteredBehavior = com.melsabex.util.heartbeat.IRegisteredBehavior;
using ITimestampedRunnable = com.melsabex.util.heartbeat.ITimestampedRunnable;
using INameChangeListener = com.melsabex.util.INameChangeListener;
using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;

namespace com.melsabex.introscope.agent.bizdef
{
	/// <summary>
	/// The single agent-wide instance, reached through getInstance. It owns the registration
	/// lifecycle and the matching entry points. Most of the definition state is static, so every
	/// caller works against the same maps and pattern array sets.
	/// </summary>
	public class BizDefAdministrator:IBizDefSupportBean,IMessageService,ITraceSupport
	{
		/// <summary>
		/// Timeout in milliseconds passed to MessageServiceFactory.getService for every service
		/// lookup made here, both the definition library and the update registration service.
		/// </summary>
		private const long kBizDefServiceTimeout = 15000; // 15 seconds
		/// <summary>
		/// Heartbeat period in milliseconds that connectionUp switches to when registration still
		/// fails after the connection comes up. It replaces the 1 s initial period.
		/// </summary>
		private const long kBizDefRegistrationRetryPeriod = 300000; //Retry after 5 Mins
		/// <summary>
		/// Initial period of the heartbeat task, so while connected but unregistered the task
		/// retries about once a second until connectionUp lengthens it.
		/// </summary>
		private const long kBizDefRegistrationInitialRetry = 1000; //initial retry 1 sec
		/// <summary>
		/// Added to the current time to set the first run of the heartbeat task, so the first
		/// attempt comes about 5 s after registerServices.
		/// </summary>
		private const long kBizDefRegistrationInitialDelay = 5000; //initial Delay 5 sec
		
		/// <summary>
		/// Names of the hot configuration properties registered in setAgent; each property class
		/// below reads one of them.
		/// </summary>
		public const System.String kBizDefListeningEnabled = "introscope.biz.def.listening.enabled";
		private const System.String kBizDefMatchPostParams = "introscope.agent.bizdef.matchPost";
		private const System.String kBizDefVetoedURIPostParams = "introscope.agent.bizdef.matchPost.vetoedURI";
		private const System.String kGenerateDebugMetricsEnablingProperty = "introscope.agent.bizdef.matchPost.vetoedURI.generatemetrics";
		private const System.String kBizDefVetoedURIPostParamsMaxNum = "introscope.agent.bizdef.matchPost.vetoedURI.max";
		private const System.String kForceTurnOffNonIdentifyingTxnProperty = "introscope.agent.bizdef.turnOff.nonIdentifying.txn";
		/// <summary>
		/// Value of the parameter-type search filter built in getParamTypeFilter: the six parameter
		/// type names joined by the library's separator.
		/// </summary>
		private static readonly System.String kValidParameterTypes = IBizDefinitionConstants_Fields.kParamNameTypeQUERY + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeCOOKIE + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypePOST + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeHTTP + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeXWTGINFO + IBizDefinitionConstants_Fields.kIDParamTypesSeperator + IBizDefinitionConstants_Fields.kParamNameTypeURL;
		private const System.String kBizDefMatchPostNeverString = "never";
		private const System.String kBizDefMatchPostBeforeString = "before";
		private const System.String kBizDefMatchPostAfterString = "after";
		/// <summary>
		/// Policy codes kept in fBizDefMatchPostValue. They line up with the positions of the names
		/// in the choice arrays below: never is 0, before is 1 and after is 2.
		/// </summary>
		private const int kBizDefMatchPostNever = 0;
		private const int kBizDefMatchPostBefore = 1;
		private const int kBizDefMatchPostAfter = 2;
		private const System.String kJavaOnlyClassName = "java.lang.ref.Reference";
		/// <summary>
		/// Cap on how many failed registerAgentToEM attempts get logged; bizDefLogAttempt stops
		/// counting once it reaches this value.
		/// </summary>
		private const int bizDefLogLimit = 3;
		/// <summary>
		/// Feedback module handed to every configuration property created in setAgent.
		/// </summary>
		private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("BizDef");
		/// <summary>
		/// Choice names for the old-config policy property, in code order, so the position of a
		/// name equals its policy code.
		/// </summary>
		private static readonly System.String[] kBizDefMatchPostChoice = new System.String[]{kBizDefMatchPostNeverString, kBizDefMatchPostBeforeString, kBizDefMatchPostAfterString};
		private static readonly System.String[] kBizDefMatchPostChoiceNewConfig = new System.String[]{kBizDefMatchPostNeverString, kBizDefMatchPostBeforeString, kBizDefMatchPostAfterString};
		/// <summary>
		/// Created only in old-config mode. In new-config mode the policy lives in
		/// BizDefMatchPostConfigurationNewConfigProperty, which writes fBizDefMatchPostValue
		/// directly.
		/// </summary>
		private com.melsabex.introscope.agent.bizdef.BizDefAdministrator.BizDefMatchPostConfigurationProperty fBizDefMatchPostProperty;
		/// <summary>
		/// Current POST matching policy, 0, 1 or 2. Matching and checkForPostParameters each read
		/// it once into a local, so one decision never sees two values. The field default is 0.
		/// </summary>
		private volatile int fBizDefMatchPostValue;
		/// <summary>
		/// True once both registerAgentToEM and registerCallbacks have succeeded. It is static and
		/// volatile because the heartbeat task, the connection observer and the name listener all
		/// read and write it. connectionDown clears it, so the next heartbeat run or connectionUp
		/// registers again.
		/// </summary>
		private static volatile bool fRegisterSuccess = false;
		/// <summary>
		/// Set once in setAgent from the component tracer. Old mode builds parameter sets eagerly
		/// and never looks at the external header value. New mode uses LazyBizParameterSetMap and
		/// tries the x-apm-bt value before pattern matching.
		/// </summary>
		private volatile bool isUsingOldConfig;
		/// <summary>
		/// Kept current by checkForPostParameters: true whenever any loaded pattern set contains a
		/// POST pattern.
		/// </summary>
		private volatile bool fIsUsingPostParams;
		
		/// <summary>
		/// Set by the heartbeat task after it has attached its connection and name-change
		/// listeners, so they are attached once even though the task keeps running.
		/// </summary>
		protected internal static bool fHasInitialized = false;
		
		/// <summary>
		/// Base for the heartbeat task. behaviorHandle is filled in by registerServices right after
		/// addBehavior returns, which lets connectionUp change the task's own period later.
		/// </summary>
		internal abstract class WaitForConnectionRunnable:ITimestampedRunnable
		{
			internal IRegisteredBehavior behaviorHandle;
			
			public abstract void ITimestampedRunnable_execute(long nowInMillis);
			
			protected WaitForConnectionRunnable()
			{
			}
		}
		
		/// <summary>
		/// Heartbeat task that waits for a connected server and then drives registration. Its first
		/// connected run only installs listeners and returns. Later runs retry registration while
		/// fRegisterSuccess is false and do nothing once it is true.
		/// </summary>
		private class AnonymousClassWaitForConnectionRunnable:WaitForConnectionRunnable
		{
			public AnonymousClassWaitForConnectionRunnable(BizDefAdministrator enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
			public BizDefAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public override void  ITimestampedRunnable_execute(long nowInMillis)
			{
				IsengardServerConnectionManager conn = Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection();
				// Nothing happens until the connection manager, its server and the connected state
				// are all present; the task simply runs again on its next period.
				if (conn != null && conn.getConnectedServer() != null && conn.getConnectedServer().isConnected())
				{
					// On the first connected run the task installs its listeners and returns
					// without registering. Registration then starts on a later run or when
					// connectionUp is called.
					if (!fHasInitialized)
					{
						conn.addConnectionObserver((IServerConnectionNotification) new AnonymousClassIServerConnectionNotification(this));
						
						conn.addNegotiatedNameChangeListener((INameChangeListener) new AnonymousClassINameChangeListener(this));
						fHasInitialized = true;
						
						return ;
					}
					
					// Registration has two ordered steps: the initial component load must succeed
					// before the update callback is registered. A failure in either step leaves
					// the flag false, and the next attempt repeats both steps.
					if (!fRegisterSuccess)
					{
						fRegisterSuccess = Enclosing_Instance.registerAgentToEM();
						if (fRegisterSuccess)
						{
							fRegisterSuccess = Enclosing_Instance.registerCallbacks();
						}
					}
				}
			}
			
			/// <summary>
			/// Connection observer. It tries to register when the connection comes up and clears
			/// fRegisterSuccess when it goes down, so definitions are fetched again after a
			/// reconnect.
			/// </summary>
			private class AnonymousClassIServerConnectionNotification:IServerConnectionNotification
			{
				public AnonymousClassIServerConnectionNotification(AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					InitBlock(enclosingInstance);
				}
				private void  InitBlock(AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}
				private AnonymousClassWaitForConnectionRunnable enclosingInstance;
				public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}
				public virtual void  connectionUp()
				{
					if (!fRegisterSuccess)
					{
						fRegisterSuccess = Enclosing_Instance.Enclosing_Instance.registerAgentToEM();
						if (fRegisterSuccess)
						{
							fRegisterSuccess = Enclosing_Instance.Enclosing_Instance.registerCallbacks();
						}
					}
					// If registration still failed, the heartbeat slows from the 1 s initial
					// period to kBizDefRegistrationRetryPeriod, 5 minutes. The longer period stays
					// in place afterwards.
					if (!fRegisterSuccess)
					{
						Enclosing_Instance.behaviorHandle.IRegisteredBehavior_setPeriod(kBizDefRegistrationRetryPeriod);
					}
				}
				
				public virtual void  connectionDown()
				{
					fRegisterSuccess = false;
				}
			}
			
			/// <summary>
			/// Reacts to a renegotiated agent name by moving the server-side update filters over to
			/// the new name.
			/// </summary>
			private class AnonymousClassINameChangeListener:INameChangeListener
			{
				public AnonymousClassINameChangeListener(AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					InitBlock(enclosingInstance);
				}
				private void  InitBlock(AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}
				private AnonymousClassWaitForConnectionRunnable enclosingInstance;
				public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}

				public virtual void INameChangeListener_nameChanged(System.String newName)
				{
					System.String[] triplet = Enclosing_Instance.Enclosing_Instance.fAgent.IAgent_getHostProcessAgentTriplet();
					// Rebuilds the host|process|agent form that registerCallbacks uses, with the
					// new name as the third part. For example, host h, process p and new name n
					// give h|p|n.
					System.String agentName = triplet[0] + "|" + triplet[1] + "|" + newName;
					
					// Only a registered agent whose full name actually changed updates its
					// filters. A failed update clears fRegisterSuccess, so the heartbeat then
					// registers from scratch under the current name.
					if (fRegisterSuccess && fAgentName != null && !fAgentName.Equals(agentName))
					{
						fRegisterSuccess = Enclosing_Instance.Enclosing_Instance.updateCallbacks(agentName);
					}
				}
			}
		}
		
		/// <summary>
		/// Holder for the one instance. The constructor is private, so getInstance is the only way
		/// in. setAgent also uses this instance as its lock.
		/// </summary>
		private sealed class BizDefAdministratorInstancer
		{
			public BizDefAdministratorInstancer()
			{
			}
			public static readonly BizDefAdministrator kInstance = new BizDefAdministrator();
		}
		
		internal static BizDefAdministrator getInstance()
		{
			return BizDefAdministratorInstancer.kInstance;
		}
		
		/// <summary>
		/// Localization key of the last POST warning logged. checkForPostParameters compares
		/// against it, so the same warning is not repeated on every definition update.
		/// </summary>
		private System.String fLastPostParameterWarning = "";
		
		private com.melsabex.introscope.agent.IAgent fAgent;
		private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		
		private com.melsabex.util.text.IStringLocalizer fLocalizer;
		
		private IBizDefinitionUpdatesRegistrationService fBizDefUpdatesRegService;
		private TransactionComponentUpdatesCallbackWrapper fTxCompUpdatesCallbackWrapper;
		private ITransactionComponentUpdatesCallback fTrxComponentCallbackHandler;
		/// <summary>
		/// ID returned by registerForComprehensiveTCUpdates. updateCallbacks needs it to change the
		/// filters of that same registration.
		/// </summary>
		private System.String fBizDefinitionRegistrationID;
		
		private void  InitBlock()
		{
			// Gives the instance a callback handler from construction; registerCallbacks replaces
			// it with a fresh one on each registration.
			fTrxComponentCallbackHandler = new TransactionComponentUpdatesCallBackHandler(this);
		}
		
		private BizDefAdministrator()
		{
			InitBlock();
		}

		/// <summary>
		/// Accepts only the first non-null agent. Later calls, or a null agent, change nothing but
		/// still return true. Locking on the singleton keeps two concurrent callers from both
		/// initializing. registerServices schedules the heartbeat task, whose first run comes about
		/// 5 s later.
		/// </summary>
		internal virtual bool setAgent(com.melsabex.introscope.agent.IAgent agent)
		{
			lock (BizDefAdministratorInstancer.kInstance)
			{
				if (fAgent == null && agent != null)
				{
					fAgent = agent;
					fFeedback = fAgent.IAgent_getModuleFeedback();
					fLocalizer = fAgent.IAgent_getStringLocalizer();
					registerServices();
					isUsingOldConfig = agent.IAgent_getComponentTracer().isAgentOldMode();
					fExternalBizDefAdm = new ExternalBizDefAdministrator(fAgent);
					// Old-config mode registers the three-way policy property with a default of
					// after. New-config mode registers a policy that allows only never or before,
					// with a default of before, plus the debug-metrics and non-identifying switch
					// properties.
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
						// Registered only in new-config mode, with a default of true, so there the
						// non-identifying pattern sets are skipped unless this property is set to
						// false. In old-config mode fForceTurnOffNonIdentifyingTxn keeps its field
						// default of false.
						agent.IAgent_getConfigurationManager().add(new ForceTurnOffNonIdentifyingTxnProperty(this, agent), true);
						agent.IAgent_getConfigurationManager().add(new BizDefVetoedURIMaxCountProperty(this, agent), true);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Registers the heartbeat task with an initial period of kBizDefRegistrationInitialRetry
		/// and a first run kBizDefRegistrationInitialDelay from now. It then hands the task its
		/// behavior handle so the period can be changed later.
		/// </summary>
		public virtual void  registerServices()
		{
			WaitForConnectionRunnable runnable = new AnonymousClassWaitForConnectionRunnable(this);
			
			IRegisteredBehavior registeredBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(runnable, "Waiting for Business Defintion Updates", true, kBizDefRegistrationInitialRetry, com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis() + kBizDefRegistrationInitialDelay);
			runnable.behaviorHandle = registeredBehavior;
		}
		
		/// <summary>
		/// Fetches the full current list of transaction components for this agent from the
		/// definition library and loads them, replacing any earlier definitions. Returns true on
		/// success. Any exception returns false, and only the first three failures are logged.
		/// </summary>
		public virtual bool registerAgentToEM()
		{
			try
			{
				//watch out for all thrown exceptions and be sure to catch if when making this call
				
				//get the filter for 'Agent'
				System.String[] triplet = fAgent.IAgent_getHostProcessAgentTriplet();
				// The agent name is host|process|agent from the triplet; for example h, p and a
				// give h|p|a. The name listener and registerCallbacks build the same form, and the
				// filter only matches if the forms agree.
				System.String agentName = triplet[0] + "|" + triplet[1] + "|" + triplet[2];
				SearchFilter agentFilter = getAgentFilter(agentName);
				
				//get the filter for allowed 'Param Types'
				SearchFilter paramTypeFilter = getParamTypeFilter();
				SearchFilter[] filters = new SearchFilter[]{agentFilter, paramTypeFilter};
				
				//load the library
				IBizDefinitionLibrary library = loadLibrary();
				
				//get the initial list of transactions
				TransactionComponent[] trxComps = library.findComprehensiveTransactionComponents(filters);
				
				//register the initial transactions
				loadBusinessDefinitions(trxComps);

				// Recomputes the POST flag and warnings for the definitions just loaded.
				checkForPostParameters();

				//watch out for the connection's disconnect, so it can be correctly freed
				fAgent.IAgent_getIsengardServerConnection().addConnectionObserver((com.melsabex.introscope.agent.enterprise.IServerConnectionObserver) CEMFilterHelper.getInstance());
				
				return true;
			}
			catch (com.melsabex.isengard.messageprimitives.service.ServiceException e)
			{
				// ServiceException and ConnectionException are logged at debug level, any other
				// exception at warn. Logging stops once bizDefLogAttempt has reached
				// bizDefLogLimit.
				if (bizDefLogAttempt < bizDefLogLimit)
				{
					fFeedback.debug(BizDefConstants.kBizDefModule, "Error occurred and could not register Business Definitions");
					fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
				}
			}
			catch (com.melsabex.isengard.messageprimitives.ConnectionException e)
			{
				if (bizDefLogAttempt < bizDefLogLimit)
				{
					fFeedback.debug(BizDefConstants.kBizDefModule, "Error occurred and could not register Business Definitions");
					fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
				}
			}
			catch (Exception e)
			{
				if (bizDefLogAttempt < bizDefLogLimit)
				{
					fFeedback.warn(BizDefConstants.kBizDefModule, "Error occurred and could not register Business Definitions");
					fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
				}
			}
			// Counted only on failure and never reset. Attempts made while the counter is 0, 1 or
			// 2 are logged, and after that the counter stays at 3 and nothing more is logged.
			if (bizDefLogAttempt < bizDefLogLimit)
			{
				bizDefLogAttempt++;
			}
			return false;
		}
		
		/// <summary>
		/// Number of failed registration attempts logged so far, capped at bizDefLogLimit.
		/// </summary>
		private int bizDefLogAttempt = 0;
		/// <summary>
		/// Created in setAgent. In new-config mode it resolves a transaction from the fields parsed
		/// out of the x-apm-bt value.
		/// </summary>
		private com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator fExternalBizDefAdm;
		
		/// <summary>
		/// Registers this agent with the update registration service, so later add, remove, update
		/// and reset-all events reach TransactionComponentUpdatesCallBackHandler. It records
		/// fAgentName and fBizDefinitionRegistrationID, both of which updateCallbacks relies on.
		/// Unlike registerAgentToEM, every failure is logged at error level with no cap.
		/// </summary>
		public virtual bool registerCallbacks()
		{
			try
			{
				IsengardServerConnectionManager conn = fAgent.IAgent_getIsengardServerConnection();
				PostOffice po = conn.getPostOffice();
				
				// The service proxy is obtained on each call through the current connection's post
				// office, with the 15 s timeout.
				System.Type c = typeof(IBizDefinitionUpdatesRegistrationService);
				IBizDefinitionUpdatesRegistrationService updator = (IBizDefinitionUpdatesRegistrationService) com.melsabex.isengard.messageprimitives.service.MessageServiceFactory.getService(po, c, kBizDefServiceTimeout);
				
				//get the filter for 'Agent'
				System.String[] triplet = fAgent.IAgent_getHostProcessAgentTriplet();
				System.String agentName = triplet[0] + "|" + triplet[1] + "|" + triplet[2];
				fAgentName = agentName;
				SearchFilter agentFilter = getAgentFilter(agentName);
				
				//get the filter for allowed 'Param Types'
				SearchFilter paramTypeFilter = getParamTypeFilter();
				SearchFilter[] filters = new SearchFilter[]{agentFilter, paramTypeFilter};
				
				// A new handler and wrapper are built for each registration, bound to the post
				// office of the current connection.
				fTrxComponentCallbackHandler = new TransactionComponentUpdatesCallBackHandler(this);
				
				TransactionComponentUpdatesCallbackWrapper wrapper = new TransactionComponentUpdatesCallbackWrapper(po, fTrxComponentCallbackHandler);
				
				//register for callback
				fBizDefinitionRegistrationID = updator.registerForComprehensiveTCUpdates(wrapper, filters);
				
				return true;
			}
			catch (com.melsabex.isengard.messageprimitives.service.ServiceException e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
			}
			catch (com.melsabex.isengard.messageprimitives.ConnectionException e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
			}
			catch (Exception e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
			}
			return false;
		}
		
		/// <summary>
		/// Equality filter that limits components to the parameter types listed in
		/// kValidParameterTypes.
		/// </summary>
		private SearchFilter getParamTypeFilter()
		{
			return new SearchFilter(IBizDefinitionConstants_Fields.kFilterTypeIDParamType, IBizDefinitionConstants_Fields.kFieldTypeString, IBizDefinitionConstants_Fields.kOperatorTypeEquals, kValidParameterTypes);
		}
		
		/// <summary>
		/// Equality filter on the agent field, using the full host|process|agent name.
		/// </summary>
		private SearchFilter getAgentFilter(System.String agentName)
		{
			return new SearchFilter(IBizDefinitionConstants_Fields.kFieldNameAgent, IBizDefinitionConstants_Fields.kFieldTypeString, IBizDefinitionConstants_Fields.kOperatorTypeEquals, agentName);
		}
		/// <summary>
		/// Agent name the current registration was made under. registerCallbacks writes it,
		/// updateCallbacks writes it only on success, and the name listener compares against it.
		/// </summary>
		private static System.String fAgentName = null;
		
		/// <summary>
		/// Same as getAgentFilter but on the previous-agent field, which lets updateCallbacks name
		/// both the old agent and the new one.
		/// </summary>
		private SearchFilter getPrevAgentFilter(System.String agentName)
		{
			return new SearchFilter(IBizDefinitionConstants_Fields.kFieldNamePrevAgent, IBizDefinitionConstants_Fields.kFieldTypeString, IBizDefinitionConstants_Fields.kOperatorTypeEquals, agentName);
		}
		
		/// <summary>
		/// Changes the filters of the existing registration, found by fBizDefinitionRegistrationID,
		/// to the previous name, the new name and the parameter types. fAgentName moves to the new
		/// name only after the service call returns, so a failure keeps the old name and returns
		/// false.
		/// </summary>
		public virtual bool updateCallbacks(System.String newAgentName)
		{
			try
			{
				IsengardServerConnectionManager conn = fAgent.IAgent_getIsengardServerConnection();
				PostOffice po = conn.getPostOffice();
				
				System.Type c = typeof(IBizDefinitionUpdatesRegistrationService);
				IBizDefinitionUpdatesRegistrationService updator = (IBizDefinitionUpdatesRegistrationService) com.melsabex.isengard.messageprimitives.service.MessageServiceFactory.getService(po, c, kBizDefServiceTimeout);
				
				//get the filter for agent change
				SearchFilter prevAgentFilter = getPrevAgentFilter(fAgentName);
				SearchFilter agentFilter = getAgentFilter(newAgentName);
				
				//get the filter for allowed 'Param Types'
				SearchFilter paramTypeFilter = getParamTypeFilter();
				SearchFilter[] filters = new SearchFilter[]{prevAgentFilter, agentFilter, paramTypeFilter};
				
				//register for callback
				updator.updateTCSearchFilters(fBizDefinitionRegistrationID, filters);
				fAgentName = newAgentName;
				
				return true;
			}
			catch (com.melsabex.isengard.messageprimitives.service.ServiceException e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
			}
			catch (com.melsabex.isengard.messageprimitives.ConnectionException e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
			}
			catch (Exception e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occurred while registering Business Definition Updates Callback");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to register Business Definitions: " + e.Message, e);
			}
			return false;
		}
		
		/// <summary>
		/// True when at least one pattern set is loaded in either array set. Matching treats false
		/// as stand-by mode and returns null.
		/// </summary>
		public virtual bool isPatternSetInitialized()
		{
			return sRulePatternArraySetForIdentifyingComponents.size() > 0 || sRulePatternArraySetForNonIdentifyingComponents.size() > 0;
		}
		
		/// <summary>
		/// Receives definition changes from the server. Each event updates the stores and then runs
		/// checkForPostParameters, because adding or removing a POST pattern changes
		/// fIsUsingPostParams and which warning applies.
		/// </summary>
		private class TransactionComponentUpdatesCallBackHandler:ITransactionComponentUpdatesCallback
		{
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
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
			
			public virtual void  transactionComponentAdd(TransactionComponent[] tc)
			{
				if (Enclosing_Instance.fFeedback.isDebugEnabled())
				{
					Enclosing_Instance.fFeedback.debug("*****************transactionComponentAdd***********************");
				}

				// Adds go through updateBusinessDefinitions, which also replaces a definition
				// already stored under an equal transaction key.
				Enclosing_Instance.updateBusinessDefinitions(tc);

				Enclosing_Instance.checkForPostParameters();
			}
			
			public virtual void  transactionComponentRemove(TransactionComponent[] tc)
			{
				if (Enclosing_Instance.fFeedback.isDebugEnabled())
				{
					Enclosing_Instance.fFeedback.debug("*****************transactionComponentRemove***********************");
				}
				Enclosing_Instance.removeBusinessDefinitions(tc);

				Enclosing_Instance.checkForPostParameters();
			}
			
			public virtual void  transactionComponentResetAll(TransactionComponent[] tcs)
			{
				if (Enclosing_Instance.fFeedback.isDebugEnabled())
				{
					Enclosing_Instance.fFeedback.debug("*****************transactionComponentResetAll***********************");
				}
				// Reset-all reloads from scratch: loadBusinessDefinitions clears every map and
				// array set before adding the given components.
				Enclosing_Instance.loadBusinessDefinitions(tcs);

				Enclosing_Instance.checkForPostParameters();
			}
			public virtual void  transactionComponentUpdate(TransactionComponent[] tc)
			{
				if (Enclosing_Instance.fFeedback.isDebugEnabled())
				{
					Enclosing_Instance.fFeedback.debug("*****************transactionComponentUpdate***********************");
				}
				Enclosing_Instance.updateBusinessDefinitions(tc);

				Enclosing_Instance.checkForPostParameters();
			}

			public virtual void  closing()
			{
			}
		}

		/// <summary>
		/// Written only by DoGeneratePostVetoedMetricsProperty.
		/// </summary>
		private static volatile bool fGenerateDebugMetrics = false;
		/// <summary>
		/// Written by BizDefVetoedURIMaxCountProperty, default 1000. Each write also clears
		/// fMaxVetoedURIWarningGiven.
		/// </summary>
		private static volatile int fMaxVetoedURI = 1000;
		private static volatile bool fMaxVetoedURIWarningGiven = false;
		/// <summary>
		/// When true, getBizTrxDef consults only identifying pattern sets and skips the
		/// trace-request checks entirely.
		/// </summary>
		private static volatile bool fForceTurnOffNonIdentifyingTxn = false;
		
		/// <summary>
		/// POST match policy for new-config mode, with a default of 1 (before).
		/// </summary>
		private sealed class BizDefMatchPostConfigurationNewConfigProperty:com.melsabex.util.properties.hot.EnumConfigurationProperty
		{
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
			public BizDefAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal int value_Renamed;
			internal BizDefMatchPostConfigurationNewConfigProperty(BizDefAdministrator enclosingInstance, IAgent agent):base(kBizDefMatchPostParams, new com.melsabex.dotnetglue.java.lang.IntegerGlue(1), kBizDefMatchPostChoiceNewConfig, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}

			/// <summary>
			/// The after policy (2) is turned into before (1) with an info message, so in
			/// new-config mode fBizDefMatchPostValue only ever holds 0 or 1. A configured after
			/// therefore ends up as 1, and a POST request is matched with its POST parameters
			/// already at trace start.
			/// </summary>
			public override void set_Renamed(System.Object newValue)
			{
				int v = ((com.melsabex.dotnetglue.java.lang.NumberGlue) ((com.melsabex.dotnetglue.java.lang.IntegerGlue)newValue)).intValue();
				if (v == 2)
				{
					Enclosing_Instance.fAgent.IAgent_getModuleFeedback().info("The parameter after is not allowed for the match post configuration in new mode. It is going to be modified to the value 'before'");
					v = 1;
				}
				
				Enclosing_Instance.fBizDefMatchPostValue = v;
				Enclosing_Instance.checkForPostParameters();
			}
		}
		
		/// <summary>
		/// POST match policy for old-config mode, with a default of kBizDefMatchPostAfter (2). All
		/// three values are accepted as given.
		/// </summary>
		private sealed class BizDefMatchPostConfigurationProperty:com.melsabex.util.properties.hot.EnumConfigurationProperty
		{
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
			public BizDefAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			internal BizDefMatchPostConfigurationProperty(BizDefAdministrator enclosingInstance, IAgent agent):base(kBizDefMatchPostParams, new com.melsabex.dotnetglue.java.lang.IntegerGlue(kBizDefMatchPostAfter), kBizDefMatchPostChoice, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
			
			public override void set_Renamed(System.Object newValue)
			{
				// Stores the new policy and refreshes the POST warning at once, so a policy change
				// shows in the log without waiting for a definition update.
				Enclosing_Instance.fBizDefMatchPostValue = ((com.melsabex.dotnetglue.java.lang.NumberGlue) ((com.melsabex.dotnetglue.java.lang.IntegerGlue)newValue)).intValue();
				Enclosing_Instance.checkForPostParameters();
			}
			
			public int getPostMatchPolicy()
			{
				return Enclosing_Instance.fBizDefMatchPostValue;
			}
		}
		
		/// <summary>
		/// Hot string-set property of URIs, with an empty set as default; a null value is accepted.
		/// </summary>
		private sealed class BizDefVetoedURIConfigurationProperty:com.melsabex.util.properties.hot.StringSetConfigurationProperty
		{
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
			public BizDefAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public BizDefVetoedURIConfigurationProperty(BizDefAdministrator enclosingInstance, IAgent agent):this(enclosingInstance, kBizDefVetoedURIPostParams, new com.melsabex.dotnetglue.java.util.HashSetGlue(), "Hot_Property_Configuration_Property", null, true, true, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
			}
			
			internal BizDefVetoedURIConfigurationProperty(BizDefAdministrator enclosingInstance, System.String name, com.melsabex.dotnetglue.java.util.SetGlue defaultValue, System.String descriptionKey, System.String unitsKey, bool isHot, bool isNullValid, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.feedback.Module module, com.melsabex.util.text.IStringLocalizer localizer):base(name, defaultValue, descriptionKey, unitsKey, isHot, isNullValid, feedback, module, localizer)
			{
				InitBlock(enclosingInstance);
			}
			
			public override void set_Renamed(System.Object value_Renamed)
			{
				if (value_Renamed != null)
				{
					System.String[] vals = (System.String[]) ((com.melsabex.dotnetglue.java.util.CollectionGlue)value_Renamed).toArray(new System.String[0]);
					com.melsabex.dotnetglue.java.util.LinkedListGlue j2netList = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
					com.melsabex.dotnetglue.java.util.HashSetGlue j2netSet = new com.melsabex.dotnetglue.java.util.HashSetGlue();
					for (int i = 0; i < vals.Length; i++)
					{
						if (vals[i].EndsWith("*"))
						{
							System.String tmp = vals[i].Substring(0, (vals[i].Length - 1) - (0));
							j2netList.add(tmp);
						}
						else
						{
							j2netSet.add(vals[i]);
						}
					}
				}
			}
		}
		
		internal sealed class DoGeneratePostVetoedMetricsProperty:com.melsabex.util.properties.hot.BooleanConfigurationProperty
		{
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
			public BizDefAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal DoGeneratePostVetoedMetricsProperty(BizDefAdministrator enclosingInstance, IAgent agent):base(kGenerateDebugMetricsEnablingProperty, com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
			public override void set_Renamed(System.Object newValue)
			{
				fGenerateDebugMetrics = ((com.melsabex.dotnetglue.java.lang.BooleanGlue) newValue).booleanValue();
			}
		}
		
		/// <summary>
		/// Hot integer property for the vetoed-URI limit, with a default of 1000.
		/// </summary>
		internal sealed class BizDefVetoedURIMaxCountProperty:com.melsabex.util.properties.hot.IntegerConfigurationProperty
		{
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
			public BizDefAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal BizDefVetoedURIMaxCountProperty(BizDefAdministrator enclosingInstance, IAgent agent):base(kBizDefVetoedURIPostParamsMaxNum, new com.melsabex.dotnetglue.java.lang.IntegerGlue(1000), agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
			public override void set_Renamed(System.Object newValue)
			{
				fMaxVetoedURI = ((com.melsabex.dotnetglue.java.lang.NumberGlue) newValue).intValue();
				fMaxVetoedURIWarningGiven = false;
			}
		}
		
		internal sealed class ForceTurnOffNonIdentifyingTxnProperty:com.melsabex.util.properties.hot.BooleanConfigurationProperty
		{
			private void  InitBlock(BizDefAdministrator enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private BizDefAdministrator enclosingInstance;
			public BizDefAdministrator Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal ForceTurnOffNonIdentifyingTxnProperty(BizDefAdministrator enclosingInstance, IAgent agent):base(kForceTurnOffNonIdentifyingTxnProperty, com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
			public override void set_Renamed(System.Object newValue)
			{
				fForceTurnOffNonIdentifyingTxn = ((com.melsabex.dotnetglue.java.lang.BooleanGlue) newValue).booleanValue();
			}
		}
		
		/// <summary>
		/// Number of buckets in each map array. getIndex picks a bucket by masking the hash with
		/// kMapBitField, so kMapCount must stay a power of two and kMapBitField must stay one less
		/// than it.
		/// </summary>
		private const int kMapCount = 32;
		/// <summary>
		/// Identifying transaction to its pattern set, bucketed by the transaction's hash.
		/// </summary>
		private static com.melsabex.dotnetglue.java.util.MapGlue[] sIdentifyingBizTrxsToRulePatternMap = new com.melsabex.dotnetglue.java.util.MapGlue[kMapCount];
		/// <summary>
		/// Pattern set to its identifying transaction, bucketed by the pattern set's hash; this is
		/// the direction read at match time. Each bucket has its own lock, so threads using
		/// different buckets don't wait on each other.
		/// </summary>
		private static com.melsabex.dotnetglue.java.util.MapGlue[] sRulePatternSetToIdentifyingBizTrxsMap = new com.melsabex.dotnetglue.java.util.MapGlue[kMapCount];
		/// <summary>
		/// Non-identifying counterparts of the two maps above, with the same bucketing.
		/// </summary>
		private static com.melsabex.dotnetglue.java.util.MapGlue[] sNonIdentifyingBizTrxsToRulePatternMap = new com.melsabex.dotnetglue.java.util.MapGlue[kMapCount];
		private static com.melsabex.dotnetglue.java.util.MapGlue[] sRulePatternSetToNonIdentifyingBizTrxsMap = new com.melsabex.dotnetglue.java.util.MapGlue[kMapCount];
		
		private const int kMapBitField = 31;
		
		/// <summary>
		/// Set true by the static constructor, so matching always loads request parameters through
		/// ServletParameterLoader.
		/// </summary>
		private static bool isDotNet;
		
		/// <summary>
		/// Fills all four 32-bucket arrays with empty hash maps and creates empty pattern array
		/// sets before any instance method can run, so no bucket is ever null.
		/// </summary>
		static BizDefAdministrator()
		{
			initializeBizTrxsToRulePattern();
			initializeRulePatternSetToBizTrxs();
			initializeRulePatternArraySet();
			isDotNet = true;
		}
		
		private static void  initializeBizTrxsToRulePattern()
		{
			initializeBizTrxsToRulePattern(sIdentifyingBizTrxsToRulePatternMap);
			initializeBizTrxsToRulePattern(sNonIdentifyingBizTrxsToRulePatternMap);
		}
		
		private static void  initializeBizTrxsToRulePattern(com.melsabex.dotnetglue.java.util.MapGlue[] sBizTrxsToRulePatternMap)
		{
			for (int i = 0; i < kMapCount; ++i)
			{
				sBizTrxsToRulePatternMap[i] = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			}
		}
		
		private static void  initializeRulePatternSetToBizTrxs()
		{
			initializeRulePatternSetToBizTrxs(sRulePatternSetToIdentifyingBizTrxsMap);
			initializeRulePatternSetToBizTrxs(sRulePatternSetToNonIdentifyingBizTrxsMap);
		}
		
		private static void  initializeRulePatternSetToBizTrxs(com.melsabex.dotnetglue.java.util.MapGlue[] sRulePatternSetToBizTrxsMap)
		{
			for (int i = 0; i < kMapCount; ++i)
			{
				sRulePatternSetToBizTrxsMap[i] = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			}
		}
		/// <summary>
		/// Ordered lists of pattern sets that matches() walks. The identifying list is tried before
		/// the non-identifying one. Both are replaced, not cleared, on a full reload.
		/// </summary>
		private static BizRulePatternArraySet sRulePatternArraySetForIdentifyingComponents = new BizRulePatternArraySet();
		private static BizRulePatternArraySet sRulePatternArraySetForNonIdentifyingComponents = new BizRulePatternArraySet();
		
		private static void  initializeRulePatternArraySet()
		{
			sRulePatternArraySetForIdentifyingComponents = new BizRulePatternArraySet();
			sRulePatternArraySetForNonIdentifyingComponents = new BizRulePatternArraySet();
		}
		
		/**
		 * Initializes the businesstrx to rulepattern and visa verca maps. 
		 */
		public virtual void  addBizTrxDef(BizRulePatternSet bizRulePatternSet, IBizTrx bizTrx)
		{
			// Stores pattern set to transaction in the bucket chosen by the pattern set's hash, in
			// the identifying or non-identifying array according to the transaction's kind.
			// Identifying response-based transactions are never stored. Only this direction is
			// written here; addBizTrxDefToRulePatternSet writes the reverse.
			int index = getIndex(bizRulePatternSet);
			com.melsabex.dotnetglue.java.util.MapGlue[] sBizTrxsToRulePatternMap = null;
			if (bizTrx.isIdentifying())
			{
				if (bizTrx.isResponseBased())
				{
					return ;
				}
				sBizTrxsToRulePatternMap = sRulePatternSetToIdentifyingBizTrxsMap;
			}
			else
			{
				sBizTrxsToRulePatternMap = sRulePatternSetToNonIdentifyingBizTrxsMap;
			}
			com.melsabex.dotnetglue.java.util.MapGlue map = sBizTrxsToRulePatternMap[index];
			lock (map)
			{
				map.put(bizRulePatternSet, bizTrx);
			}
		}
		
		public virtual IBizTrx  removeBizTrx(BizRulePatternSet bizRulePatternSet)
		{
			int index = getIndex(bizRulePatternSet);
			// The array is chosen by the pattern set's own identifying flag, and the removed
			// transaction is returned, or null if none was stored.
			com.melsabex.dotnetglue.java.util.MapGlue map = bizRulePatternSet.isIdentifying()?sRulePatternSetToIdentifyingBizTrxsMap[index]:sRulePatternSetToNonIdentifyingBizTrxsMap[index];
			return removeBizTrx(bizRulePatternSet, map);
		}
		
		private IBizTrx  removeBizTrx(BizRulePatternSet bizRulePatternSet, com.melsabex.dotnetglue.java.util.MapGlue map)
		{
			IBizTrx oldBizTrx = null;
			lock (map)
			{
				oldBizTrx = (IBizTrx) map.remove(bizRulePatternSet);
			}
			return oldBizTrx;
		}
		
		/// <summary>
		/// Empties every bucket of both pattern-set-to-transaction arrays, each under its own lock.
		/// </summary>
		private void  clearBizTrxDef()
		{
			clearBizTrxDef(sRulePatternSetToIdentifyingBizTrxsMap);
			clearBizTrxDef(sRulePatternSetToNonIdentifyingBizTrxsMap);
		}
		
		private void  clearBizTrxDef(com.melsabex.dotnetglue.java.util.MapGlue[] sRulePatternSetToBizTrxsMap)
		{
			int leni = sRulePatternSetToBizTrxsMap.Length;
			for (int i = 0; i < leni; i++)
			{
				com.melsabex.dotnetglue.java.util.MapGlue map = sRulePatternSetToBizTrxsMap[i];
				lock (map)
				{
					sRulePatternSetToBizTrxsMap[i].clear();
				}
			}
		}
		
		/**
		 * Initializes the businesstrx to rulepattern and visa verca maps.
		 */
		public virtual void  addBizTrxDefToRulePatternSet(IBizTrx bizTrx, BizRulePatternSet bizRulePatternSet)
		{
			// Reverse direction, with the bucket chosen by the transaction's hash. An equal
			// transaction already stored gets its pattern set overwritten.
			int index = getIndex(bizTrx);
			com.melsabex.dotnetglue.java.util.MapGlue[] sBizTrxsToRulePatternMap = null;
			if (bizTrx.isIdentifying())
			{
				if (bizTrx.isResponseBased())
				{
					return ;
				}
				sBizTrxsToRulePatternMap = sIdentifyingBizTrxsToRulePatternMap;
			}
			else
			{
				sBizTrxsToRulePatternMap = sNonIdentifyingBizTrxsToRulePatternMap;
			}

			com.melsabex.dotnetglue.java.util.MapGlue map = sBizTrxsToRulePatternMap[index];
			
			//for the thread-safety 
			lock (map)
			{
				map.put(bizTrx, bizRulePatternSet);
			}
		}
		
		public virtual void  clearBizTrxDefToRulePatternSet()
		{
			clearBizTrxDefToRulePatternSet(sIdentifyingBizTrxsToRulePatternMap);
			clearBizTrxDefToRulePatternSet(sNonIdentifyingBizTrxsToRulePatternMap);
		}

		public virtual void clearBizTrxDefToRulePatternSet(com.melsabex.dotnetglue.java.util.MapGlue[] sBizTrxsToRulePatternMap)
		{
			for (int i = 0; i < sBizTrxsToRulePatternMap.Length; i++)
			{
				com.melsabex.dotnetglue.java.util.MapGlue map = sBizTrxsToRulePatternMap[i];
				lock (map)
				{
					sBizTrxsToRulePatternMap[i].clear();
				}
			}
		}
		
		/// <summary>
		/// Returns the pattern set stored for the transaction, or null when none is stored or the
		/// transaction is identifying and response-based.
		/// </summary>
		public virtual BizRulePatternSet getBizRulePatternSet(IBizTrx bizTrx)
		{
			int index = getIndex(bizTrx);
			com.melsabex.dotnetglue.java.util.MapGlue[] sBizTrxsToRulePatternMap = null;
			if (bizTrx.isIdentifying())
			{
				if (bizTrx.isResponseBased())
				{
					return null;
				}
				sBizTrxsToRulePatternMap = sIdentifyingBizTrxsToRulePatternMap;
			}
			else
			{
				sBizTrxsToRulePatternMap = sNonIdentifyingBizTrxsToRulePatternMap;
			}
			com.melsabex.dotnetglue.java.util.MapGlue map = sBizTrxsToRulePatternMap[index];
			BizRulePatternSet bizRulePatternSet = null;
			lock (map)
			{
				bizRulePatternSet = (BizRulePatternSet) map.getValue(bizTrx);
			}
			return bizRulePatternSet;
		}
		
		/// <summary>
		/// Removes and returns the transaction's pattern set, using the same bucket and kind rules
		/// as getBizRulePatternSet.
		/// </summary>
		public virtual BizRulePatternSet removeBizRulePatternSet(IBizTrx bizTrx)
		{
			int index = getIndex(bizTrx);
			com.melsabex.dotnetglue.java.util.MapGlue[] sBizTrxsToRulePatternMap = null;
			if (bizTrx.isIdentifying())
			{
				if (bizTrx.isResponseBased())
				{
					return null;
				}
				sBizTrxsToRulePatternMap = sIdentifyingBizTrxsToRulePatternMap;
			}
			else
			{
				sBizTrxsToRulePatternMap = sNonIdentifyingBizTrxsToRulePatternMap;
			}
			com.melsabex.dotnetglue.java.util.MapGlue map = sBizTrxsToRulePatternMap[index];
			BizRulePatternSet bizRulePatternSet = null;
			lock (map)
			{
				bizRulePatternSet = (BizRulePatternSet) map.remove(bizTrx);
			}
			return bizRulePatternSet;
		}
		
		/// <summary>
		/// Appends, so pattern sets are tried in the order they were added.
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
		/// Builds a BizTrxDef from the component's id (as a long), its process, transaction and
		/// component names, and its identifying and response-based flags. A null component gives
		/// null.
		/// </summary>
		private IBizTrx computeBizTrx(TransactionComponent trxComponent)
		{
			BizTrxDef bizTrxDef = null;
			if (trxComponent != null)
			{
				bizTrxDef = new BizTrxDef(((com.melsabex.dotnetglue.java.lang.NumberGlue) ((ABizObject) trxComponent).getId()).longValue(), trxComponent.getBusinessProcessName(), trxComponent.getBusinessTransactionName(), trxComponent.getTransactionComponentName(), trxComponent.getIsIdentifying().booleanValue(), trxComponent.getIsResponseBased().booleanValue());
				if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
				{
					fFeedback.verbose(BizDefConstants.kBizDefModule, "Registered Business Transaction Component...");
					fFeedback.verbose(BizDefConstants.kBizDefModule, "Business Transaction Definition consists of Business Transaction Component = " + bizTrxDef.getBizFullDescriptionName());
				}
			}
			else if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
			{
				fFeedback.verbose(BizDefConstants.kBizDefModule, "Unable to Register Business Transaction Component not defined...");
			}
			return bizTrxDef;
		}
		
		/// <summary>
		/// Turns each ID parameter of the component into one BizHttpRulePattern, appended in
		/// parameter order. A component without ID parameters gives an empty set, which every
		/// caller rejects.
		/// </summary>
		private BizRulePatternSet computeBizRulePatternSet(TransactionComponent trxComponent)
		{
			BizObjectIDParam[] idParams = ((ABizObject) trxComponent).getIdParams();
			BizRulePatternSet bizRulePatternSet = new BizRulePatternSet(trxComponent);
			if (idParams != null)
			{
				for (int i = 0; i < idParams.Length; i++)
				{
					BizObjectIDParam idParam = idParams[i];
					System.String paramName = idParam.getName();
					System.String paramPattern = idParam.getPattern();
					System.String paramType = idParam.getType();
					bool nameCaseSensitive = idParam.isNameCaseSensitive();
					bool valueCaseSensitive = idParam.isValueCaseSensitive();
					
					IBizParameterType bizParameterType = null;
					// URL parameters pick their part by name: Path gives PATH, Host gives HOST,
					// and any other name gives PORT, not only Port.
					if (paramType.Equals(IBizDefinitionConstants_Fields.kParamNameTypeURL))
					{
						if (paramName.Equals("Path"))
						{
							bizParameterType = BizDefType.getInstance("PATH");
						}
						else if (paramName.Equals("Host"))
						{
							bizParameterType = BizDefType.getInstance("HOST");
						}
						else
						{
							bizParameterType = BizDefType.getInstance("PORT");
						}
					}
					else if (paramType.Equals(IBizDefinitionConstants_Fields.kParamNameTypeCOOKIE))
					{
						bizParameterType = BizDefType.getInstance("COOKIE");
					}
					else if (paramType.Equals(IBizDefinitionConstants_Fields.kParamNameTypePOST))
					{
						bizParameterType = BizDefType.getInstance("POST");
					}
					else if (paramType.Equals(IBizDefinitionConstants_Fields.kParamNameTypeQUERY))
					{
						bizParameterType = BizDefType.getInstance("QUERY");
					}
					else if (paramType.Equals(IBizDefinitionConstants_Fields.kParamNameTypeHTTP))
					{
						bizParameterType = BizDefType.getInstance("HTTP");
					}
					else if (paramType.Equals(IBizDefinitionConstants_Fields.kParamNameTypeXWTGINFO))
					{
						bizParameterType = BizDefType.getInstance("XWTG");
					}
					else
					{
						// Type names that are not recognized are passed to BizDefType.getInstance
						// unchanged.
						bizParameterType = BizDefType.getInstance(paramType);
					}
					
					int action = idParam.getAction();
					int nameType = idParam.getNameType();
					
					IBizOperationType actionOperationType = null;
					// The action decides how the value is tested. A pattern action gives simple
					// matching, an expression action gives regex matching, and an existence action
					// or any unknown action gives the undefined operation.
					if (action == IBizDefinitionConstants_Fields.kParamActionPattern)
					{
						actionOperationType = BizDefConstants.kBizSimpleMatchOperationType;
					}
					else if (action == IBizDefinitionConstants_Fields.kParamActionExist)
					{
						// The name operation finds the parameter; any value of it then matches.
						actionOperationType = BizDefConstants.kBizUndefinedOperationType;
					}
					else if (action == IBizDefinitionConstants_Fields.kParamActionExpression)
					{
						actionOperationType = BizDefConstants.kBizRegexValueOperationType;
					}
					else
					{
						actionOperationType = BizDefConstants.kBizUndefinedOperationType;
					}
					
					IBizOperationType nameOperationType = null;
					// Wildcard and regular-expression names both use regex name matching; only
					// literal names are compared directly.
					if (nameType == IBizDefinitionConstants_Fields.kParamNameTypeLiteral)
					{
						nameOperationType = BizDefConstants.kBizLiteralNameOperationType;
					}
					else if (nameType == IBizDefinitionConstants_Fields.kParamNameTypeWildcards)
					{
						nameOperationType = BizDefConstants.kBizRegexNameOperationType;
					}
					else if (nameType == IBizDefinitionConstants_Fields.kParamNameTypeRegexpr)
					{
						nameOperationType = BizDefConstants.kBizRegexNameOperationType;
					}
					else
					{
						nameOperationType = BizDefConstants.kBizUndefinedOperationType;
					}
					
					IBizRulePattern rulePattern = new BizHttpRulePattern(paramName, bizParameterType, paramPattern, actionOperationType, nameOperationType, nameCaseSensitive, valueCaseSensitive);
					if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
					{
						fFeedback.verbose(BizDefConstants.kBizDefModule, "Found the following parameter rules...");
						fFeedback.verbose(BizDefConstants.kBizDefModule, "Pattern Name = " + paramName + ", Pattern Value = " + paramPattern + ", Type value = " + bizParameterType.ToString() + ", NameType Operation value = " + nameOperationType.ToString() + ", Action Operation value = " + actionOperationType.ToString() + ", Case Sensitivity for Pattern Name = " + nameCaseSensitive + ", Case Sensitivity for Pattern Value = " + valueCaseSensitive);
					}
					bizRulePatternSet.addPatternAtEnd(rulePattern);
				}
			}
			return bizRulePatternSet;
		}
		
		/// <summary>
		/// Replaces every stored definition with the given list: both map directions are cleared
		/// and new empty array sets installed before any component is added. A null list leaves
		/// everything empty, so isPatternSetInitialized becomes false.
		/// </summary>
		private void loadBusinessDefinitions(TransactionComponent[] trxComponents)
		{
			clearBizTrxDef();
			clearBizTrxDefToRulePatternSet();
			initializeRulePatternArraySet();
			if (trxComponents != null)
			{
				for (int i = 0; i < trxComponents.Length; i++)
				{
					TransactionComponent trxComponent = trxComponents[i];
					IBizTrx bizTrx = computeBizTrx(trxComponent);
					BizRulePatternSet bizRulePatternSet = computeBizRulePatternSet(trxComponent);
					// A component is kept only if it yields a transaction and at least one rule
					// pattern.
					if (bizTrx != null && bizRulePatternSet.getLength() > 0)
					{
						if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
						{
							fFeedback.verbose(BizDefConstants.kBizDefModule, "Adding Business Rule Set and Business Transaction to matching set #" + bizTrx.getBizFullName() + " isIdentifying  is## " + bizTrx.isIdentifying() + " isResponseBased is## " + bizTrx.isResponseBased());
						}
						bool isIdentifying = trxComponent.getIsIdentifying().booleanValue();
						BizRulePatternArraySet rulePatternArraySet = null;
						if (isIdentifying)
						{
							// Identifying response-based components are skipped here, as in every
							// store.
							if (trxComponent.getIsResponseBased().booleanValue())
							{
								continue;
							}
							rulePatternArraySet = sRulePatternArraySetForIdentifyingComponents;
						}
						else
						{
							rulePatternArraySet = sRulePatternArraySetForNonIdentifyingComponents;
						}
						// Equal pattern sets are listed only once, though each transaction is
						// still recorded in both maps.
						if (!rulePatternArraySet.contains(bizRulePatternSet))
						{
							addRulePatternSet(rulePatternArraySet, bizRulePatternSet);
						}
						// Marks the transaction as using POST parameters. Under the after policy
						// this lets a start-trace match be deferred to trace finish.
						if (bizRulePatternSet.containsPostParameters())
						{
							((BizTrxDef) bizTrx).setPostParams();
						}
						addBizTrxDef(bizRulePatternSet, bizTrx);
						addBizTrxDefToRulePatternSet(bizTrx, bizRulePatternSet);
					}
					else if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
					{
						fFeedback.verbose(BizDefConstants.kBizDefModule, "Failed to add Business Rule Set and Business Transaction to matching set");
					}
				}
			}
		}
		
		/// <summary>
		/// Adds or replaces each component. The pattern set stored under an equal transaction key
		/// is removed from its array set and from both maps before the new one goes in.
		/// </summary>
		private void updateBusinessDefinitions(TransactionComponent[] trxComponents)
		{
			if (trxComponents != null)
			{
				for (int i = 0; i < trxComponents.Length; i++)
				{
					TransactionComponent trxComponent = trxComponents[i];
					IBizTrx bizTrx = computeBizTrx(trxComponent);
					BizRulePatternSet bizRulePatternSet = computeBizRulePatternSet(trxComponent);
					if (bizTrx != null && bizRulePatternSet.getLength() > 0)
					{
						if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
						{
							fFeedback.verbose(BizDefConstants.kBizDefModule, "Updating Business Rule Set and Business Transaction to matching set");
						}
						// Looked up before the response-based check; for an identifying
						// response-based transaction it is null anyway.
						BizRulePatternSet oldBizRulePatternSet = getBizRulePatternSet(bizTrx);
						bool isIdentifying = trxComponent.getIsIdentifying().booleanValue();
						BizRulePatternArraySet rulePatternArraySet = null;
						if (isIdentifying)
						{
							if (trxComponent.getIsResponseBased().booleanValue())
							{
								continue;
							}
							rulePatternArraySet = sRulePatternArraySetForIdentifyingComponents;
						}
						else
						{
							rulePatternArraySet = sRulePatternArraySetForNonIdentifyingComponents;
						}
						if (rulePatternArraySet.contains(oldBizRulePatternSet))
						{
							removeRulePatternSet(rulePatternArraySet, oldBizRulePatternSet);
						}
						// Both directions are removed, so the old pattern set can no longer match
						// and the transaction does not keep a stale set.
						removeBizRulePatternSet(bizTrx);
						if (oldBizRulePatternSet != null)
						{
							removeBizTrx(oldBizRulePatternSet);
						}
						if (!rulePatternArraySet.contains(bizRulePatternSet))
						{
							addRulePatternSet(rulePatternArraySet, bizRulePatternSet);
						}
						if (bizRulePatternSet.containsPostParameters())
						{
							((BizTrxDef) bizTrx).setPostParams();
						}
						addBizTrxDef(bizRulePatternSet, bizTrx);
						addBizTrxDefToRulePatternSet(bizTrx, bizRulePatternSet);
						// Ages the data collected under this transaction id at once, since its
						// definition has just changed.
						com.melsabex.introscope.agent.trace.hc2.WilyTransactionStructure.getInstance().ageBizTrxDataImmediately(bizTrx.getId());
					}
					else if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
					{
						fFeedback.verbose(BizDefConstants.kBizDefModule, "Failed to update Business Rule Set and Business Transaction to matching set");
					}
				}
			}
		}
		
		/// <summary>
		/// Deletes each component's pattern set from its array set and from both maps. If no set is
		/// stored for the transaction, an error is logged and nothing changes.
		/// </summary>
		private void removeBusinessDefinitions(TransactionComponent[] trxComponents)
		{
			if (trxComponents != null)
			{
				for (int i = 0; i < trxComponents.Length; i++)
				{
					TransactionComponent trxComponent = trxComponents[i];
					IBizTrx bizTrx = computeBizTrx(trxComponent);
					BizRulePatternSet bizRulePatternSet = null;
					bool isIdentifying = trxComponent.getIsIdentifying().booleanValue();
					BizRulePatternArraySet rulePatternArraySet = null;
					if (isIdentifying)
					{
						if (trxComponent.getIsResponseBased().booleanValue())
						{
							continue;
						}
						rulePatternArraySet = sRulePatternArraySetForIdentifyingComponents;
					}
					else
					{
						rulePatternArraySet = sRulePatternArraySetForNonIdentifyingComponents;
					}
					if (bizTrx != null)
					{
						if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
						{
							fFeedback.verbose(BizDefConstants.kBizDefModule, "Removing Business Rule Set and Business Transaction to matching set");
						}
						bizRulePatternSet = getBizRulePatternSet(bizTrx);
						if (bizRulePatternSet == null)
						{
							fFeedback.error(BizDefConstants.kBizDefModule, "Cannot remove Business rule Set, because it does not exist. Component = " + bizTrx.getBizFullName());
						}
						else
						{
							if (rulePatternArraySet.contains(bizRulePatternSet))
							{
								removeRulePatternSet(rulePatternArraySet, bizRulePatternSet);
							}
							removeBizTrx(bizRulePatternSet);
							removeBizRulePatternSet(bizTrx);
							com.melsabex.introscope.agent.trace.hc2.WilyTransactionStructure.getInstance().ageBizTrxDataImmediately(bizTrx.getId());
						}
					}
					else if (fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule))
					{
						fFeedback.verbose(BizDefConstants.kBizDefModule, "Failed to remove Business Rule Set and Business Transaction to matching set");
					}
				}
			}
		}
		
		/// <summary>
		/// Gets the definition library service through the current connection's post office,
		/// waiting at most kBizDefServiceTimeout.
		/// </summary>
		private IBizDefinitionLibrary loadLibrary()
		{
			IsengardServerConnectionManager conn = fAgent.IAgent_getIsengardServerConnection();
			PostOffice po = conn.getPostOffice();
			System.Type c = typeof(IBizDefinitionLibrary);
			return (IBizDefinitionLibrary) com.melsabex.isengard.messageprimitives.service.MessageServiceFactory.getService(po, c, kBizDefServiceTimeout);
		}
		
		/// <summary>
		/// Matches the identifying array set first, then hands over to the overload that may also
		/// try the non-identifying set. It throws when both sets are empty. Callers check
		/// isPatternSetInitialized first, and getBusinessTransactionComponent catches the
		/// exception.
		/// </summary>
		private IBizTrx getBizTrxDef(IBizParameterSet bizParameterSet, int postFlag, bool isVerbose, InvocationData invocationData)
		{
			//check if the pattern are populated.
			if (sRulePatternArraySetForIdentifyingComponents.size() == 0 && sRulePatternArraySetForNonIdentifyingComponents.size() == 0)
			{
				throw new System.Exception("Parameter Array Set needs to be initialized with Rule Sets");
			}
			
			BizRulePatternSet bizRulePatternSet = sRulePatternArraySetForIdentifyingComponents.matches(bizParameterSet, fFeedback, postFlag, isVerbose, fForceTurnOffNonIdentifyingTxn);
			return getBizTrxDef(bizParameterSet, bizRulePatternSet, invocationData, postFlag, isVerbose);
		}
		
		/**
		 * use this method to obtain business trx.
		 */
		private IBizTrx  getBizTrxDef(IBizParameterSet bizParameterSet, BizRulePatternSet bizRulePatternSet, InvocationData invocationData, int postFlag, bool isVerbose)
		{
			// Decides both the transaction to return and the one used for sending a trace. The
			// identifying match wins the return value. The non-identifying set is tried when
			// force-off is false and either nothing identifying matched or the identifying
			// transaction has no trace request. Example: identifying A matches with no trace
			// filter and non-identifying B matches with one; A is returned and the trace slot
			// holds B.
			bool bIdentifyingTraceRequested = false;
			bool bFoundBizTrxWithTransactionTraceRequested = false;
			IBizTrx identifyingBizTrx = null;
			IBizTrx nonIdentifyingBizTrx = null;
			
			int index = - 1;
			if (bizRulePatternSet != null)
			{
				index = getIndex(bizRulePatternSet);
				identifyingBizTrx = getBizTrxDef(bizRulePatternSet, sRulePatternSetToIdentifyingBizTrxsMap, index);
				
				if (!fForceTurnOffNonIdentifyingTxn)
				{
					bIdentifyingTraceRequested = identifyingBizTrx != null && CEMFilterHelper.getInstance().isTraceRequestedFor(identifyingBizTrx.getBizTrxName());
				}
			}

			// With fForceTurnOffNonIdentifyingTxn true, only identifying definitions count and no
			// trace-request check runs.
			if (!fForceTurnOffNonIdentifyingTxn)
			{
				if (identifyingBizTrx == null || !bIdentifyingTraceRequested)
				{
					bizRulePatternSet = sRulePatternArraySetForNonIdentifyingComponents.matches(bizParameterSet, fFeedback, postFlag, isVerbose, fForceTurnOffNonIdentifyingTxn);
					if (bizRulePatternSet != null)
					{
						index = getIndex(bizRulePatternSet);
						nonIdentifyingBizTrx = getBizTrxDef(bizRulePatternSet, sRulePatternSetToNonIdentifyingBizTrxsMap, index);
						if (nonIdentifyingBizTrx != null && !bIdentifyingTraceRequested && CEMFilterHelper.getInstance().isTraceRequestedFor(nonIdentifyingBizTrx.getBizTrxName()))
						{
							// The non-identifying transaction takes the trace slot only when it
							// has a trace request itself and the identifying one did not.
							invocationData.put("BusinessTrxDataUsedForSendingTrace", nonIdentifyingBizTrx);
							
							if (identifyingBizTrx != null)
							{
								fFeedback.debug("Matched identifying txn business definition " + identifyingBizTrx.getBizFullName() + " As transaction trace filter is not set for identifying component, sending trace by matching with non-identifying transaction #" + nonIdentifyingBizTrx.getBizFullName());
							}
							
							bFoundBizTrxWithTransactionTraceRequested = true;
						}
					}
				}
			}
			
			IBizTrx effectiveIbizTrx = identifyingBizTrx != null?identifyingBizTrx:nonIdentifyingBizTrx;
			
			// An identifying result is recorded for tracing unless a non-identifying one already
			// was. A non-identifying result is recorded only through the trace-request branch
			// above.
			if (effectiveIbizTrx != null && effectiveIbizTrx.isIdentifying() && !bFoundBizTrxWithTransactionTraceRequested)
			{
				invocationData.put("BusinessTrxDataUsedForSendingTrace", effectiveIbizTrx);
			}
			
			if (effectiveIbizTrx != null)
			{
				fFeedback.debug("Found business transaction definition as " + effectiveIbizTrx.getBizFullName() + " isIdentifying  is## " + effectiveIbizTrx.isIdentifying() + " isResponseBased is## " + effectiveIbizTrx.isResponseBased());
			}
			
			return effectiveIbizTrx;
		}
		
		/// <summary>
		/// Bucket lookup under that bucket's lock. The index must come from getIndex of the same
		/// pattern set.
		/// </summary>
		private IBizTrx  getBizTrxDef(BizRulePatternSet bizRulePatternSet, com.melsabex.dotnetglue.java.util.MapGlue[] sRulePatternSetBizTrxsMap, int index)
		{
			com.melsabex.dotnetglue.java.util.MapGlue businessTrxMap = sRulePatternSetBizTrxsMap[index];
			IBizTrx bizTrx = null;
			//for thread safety
			lock (businessTrxMap)
			{
				bizTrx = (IBizTrx) businessTrxMap.getValue(bizRulePatternSet);
			}
			return bizTrx;
		}
		
		/// <summary>
		/// Keeps the low five bits of the hash, so the result is always 0 to 31, even for negative
		/// hashes. For example, 70 gives 6 and -1 gives 31.
		/// </summary>
		private int  getIndex(System.Object key)
		{
			return key.GetHashCode() & kMapBitField;
		}

		/**
		 * Build the BizHttpParameterSet from the servlet attributes
		 */
		protected internal virtual BizParameterSetMap  buildBizHttpParameterSet(com.melsabex.dotnetglue.java.util.MapGlue params_Renamed, bool isVerboseEnabled)
		{
			// Converts the loader's parameter map into a parameter set keyed by type, holding at
			// most one parameter per type; a later entry of the same type replaces an earlier one.
			// Returns null for a null or empty map, or when no known key yields a parameter.
			if (params_Renamed != null && params_Renamed.size() > 0)
			{
				if (isVerboseEnabled)
				{
					fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Building_BizCentricMetrics"));
				}

				BizParameterSetMap bizHttpParamSet = new BizParameterSetMap();
				com.melsabex.dotnetglue.java.util.IteratorGlue i = ((com.melsabex.dotnetglue.java.util.CollectionGlue)params_Renamed.entrySet()).iterator();
				while (i.hasNext())
				{
					com.melsabex.dotnetglue.java.util.MapEntryGlue entry = (com.melsabex.dotnetglue.java.util.MapEntryGlue) i.next();
					// Entries with non-string keys are ignored.
					if (entry.getKey() is System.String)
					{
						// URL, server name and server port become single named values (Path, Host
						// and Port). The other keys become unnamed parameters holding a
						// case-sensitive map.
						if (((System.Object) entry.getKey()).Equals("URL"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("PATH");
								IBizParameter path = new BizParameter("Path", (System.String) entry.getValue(), type);
								bizHttpParamSet.put(type, path);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, path.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("Server Name"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("HOST");
								IBizParameter host = new BizParameter("Host", (System.String) entry.getValue(), type);
								bizHttpParamSet.put(type, host);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, host.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("Server Port"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("PORT");
								IBizParameter port = new BizParameter("Port", (System.String) entry.getValue(), type);
								bizHttpParamSet.put(type, port);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, port.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("URL Query"))
						{
							if (entry.getValue() != null)
							{
								com.melsabex.dotnetglue.java.util.MapGlue parameters = new com.melsabex.dotnetglue.java.util.HashMapGlue();
								// The query string is decoded as US-ASCII into name/value pairs,
								// so a=1&b=2 gives entries a and b.
								com.melsabex.introscope.agent.urlgroup.TomcatUtil.parseParameters(parameters, (System.String) entry.getValue(), "US-ASCII");
								IBizParameterType type = BizDefType.getInstance("QUERY");
								IBizParameter query = new BizParameter(null, CaseSensitiveMap.getInstance(parameters), type);
								bizHttpParamSet.put(type, query);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, query.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("introscope.agent.HttpServletTracer.postParameters"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("POST");
								IBizParameter post = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
								bizHttpParamSet.put(type, post);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, post.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("introscope.agent.HttpServletTracer.cookieParameters"))
						{
							// Cookie, header and XWTG entries are wrapped without a null check on
							// the value.
							IBizParameterType type = BizDefType.getInstance("COOKIE");
							IBizParameter cookie = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
							bizHttpParamSet.put(type, cookie);
							if (isVerboseEnabled)
							{
								fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
								fFeedback.verbose(BizDefConstants.kBizDefModule, cookie.ToString());
							}
						}
						// Header and XWTG keys are tested with separate ifs. Since the keys
						// differ, at most one branch applies to any entry.
						if (((System.Object) entry.getKey()).Equals("introscope.agent.HttpServletTracer.headerParameters"))
						{
							IBizParameterType type = BizDefType.getInstance("HTTP");
							IBizParameter header = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
							bizHttpParamSet.put(type, header);
							if (isVerboseEnabled)
							{
								fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
								fFeedback.verbose(BizDefConstants.kBizDefModule, header.ToString());
							}
						}
						if (((System.Object) entry.getKey()).Equals("XWTG"))
						{
							IBizParameterType type = BizDefType.getInstance("XWTG");
							IBizParameter xwtgInfo = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
							bizHttpParamSet.put(type, xwtgInfo);
							if (isVerboseEnabled)
							{
								fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
								fFeedback.verbose(BizDefConstants.kBizDefModule, xwtgInfo.ToString());
							}
						}
					}
				}
				if (bizHttpParamSet.isEmpty())
					return null;
				return bizHttpParamSet;
			}
			return null;
		}
		
		/// <summary>
		/// Builds the same type-keyed set as buildBizHttpParameterSet, with identical key handling
		/// and the same null rules.
		/// </summary>
		protected internal virtual BizParameterSetMap  buildLazyBizHttpParameterSet(com.melsabex.dotnetglue.java.util.MapGlue params_Renamed, bool isVerboseEnabled)
		{
			if (params_Renamed != null && params_Renamed.size() > 0)
			{
				if (isVerboseEnabled)
				{
					fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Building_BizCentricMetrics"));
				}
				BizParameterSetMap bizHttpParamSet = new BizParameterSetMap();
				com.melsabex.dotnetglue.java.util.IteratorGlue i = ((com.melsabex.dotnetglue.java.util.CollectionGlue)params_Renamed.entrySet()).iterator();
				while (i.hasNext())
				{
					com.melsabex.dotnetglue.java.util.MapEntryGlue entry = (com.melsabex.dotnetglue.java.util.MapEntryGlue) i.next();
					if (entry.getKey() is System.String)
					{
						if (((System.Object) entry.getKey()).Equals("URL"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("PATH");
								IBizParameter path = new BizParameter("Path", (System.String) entry.getValue(), type);
								bizHttpParamSet.put(type, path);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, path.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("Server Name"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("HOST");
								IBizParameter host = new BizParameter("Host", (System.String) entry.getValue(), type);
								bizHttpParamSet.put(type, host);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, host.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("Server Port"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("PORT");
								IBizParameter port = new BizParameter("Port", (System.String) entry.getValue(), type);
								bizHttpParamSet.put(type, port);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, port.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("URL Query"))
						{
							if (entry.getValue() != null)
							{
								com.melsabex.dotnetglue.java.util.MapGlue parameters = new com.melsabex.dotnetglue.java.util.HashMapGlue();
								com.melsabex.introscope.agent.urlgroup.TomcatUtil.parseParameters(parameters, (System.String) entry.getValue(), "US-ASCII");
								IBizParameterType type = BizDefType.getInstance("QUERY");
								IBizParameter query = new BizParameter(null, CaseSensitiveMap.getInstance(parameters), type);
								bizHttpParamSet.put(type, query);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, query.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("introscope.agent.HttpServletTracer.postParameters"))
						{
							if (entry.getValue() != null)
							{
								IBizParameterType type = BizDefType.getInstance("POST");
								IBizParameter post = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
								bizHttpParamSet.put(type, post);
								if (isVerboseEnabled)
								{
									fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
									fFeedback.verbose(BizDefConstants.kBizDefModule, post.ToString());
								}
							}
						}
						else if (((System.Object) entry.getKey()).Equals("introscope.agent.HttpServletTracer.cookieParameters"))
						{
							IBizParameterType type = BizDefType.getInstance("COOKIE");
							IBizParameter cookie = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
							bizHttpParamSet.put(type, cookie);
							if (isVerboseEnabled)
							{
								fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
								fFeedback.verbose(BizDefConstants.kBizDefModule, cookie.ToString());
							}
						}
						if (((System.Object) entry.getKey()).Equals("introscope.agent.HttpServletTracer.headerParameters"))
						{
							IBizParameterType type = BizDefType.getInstance("HTTP");
							IBizParameter header = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
							bizHttpParamSet.put(type, header);
							if (isVerboseEnabled)
							{
								fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
								fFeedback.verbose(BizDefConstants.kBizDefModule, header.ToString());
							}
						}
						if (((System.Object) entry.getKey()).Equals("XWTG"))
						{
							IBizParameterType type = BizDefType.getInstance("XWTG");
							IBizParameter xwtgInfo = new BizParameter(null, CaseSensitiveMap.getInstance((com.melsabex.dotnetglue.java.util.MapGlue) entry.getValue()), type);
							bizHttpParamSet.put(type, xwtgInfo);
							if (isVerboseEnabled)
							{
								fFeedback.verbose(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Added_BizParameterSet"));
								fFeedback.verbose(BizDefConstants.kBizDefModule, xwtgInfo.ToString());
							}
						}
					}
				}
				if (bizHttpParamSet.isEmpty())
					return null;
				return bizHttpParamSet;
			}
			return null;
		}

		/// <summary>
		/// Sets fIsUsingPostParams from whether any loaded pattern set has a POST pattern and, if
		/// one does, warns about the current policy. A warning is logged only when its key differs
		/// from fLastPostParameterWarning: two updates under before log once, and switching to
		/// never logs again. With no POST patterns the last key stays as it was.
		/// </summary>
		private void checkForPostParameters()
		{
			// Read once, so all three policy checks see the same value.
			int postValue = fBizDefMatchPostValue;

			if (sRulePatternArraySetForIdentifyingComponents.containsPostPattern()
					|| sRulePatternArraySetForNonIdentifyingComponents.containsPostPattern())
			{
				fIsUsingPostParams = true;
				if (postValue == kBizDefMatchPostBefore)
				{
					if (!fLastPostParameterWarning.Equals("BizDef_Warn_PostMatchBefore"))
					{
						fFeedback.warn(BizDefConstants.kBizDefModule, fLocalizer
								.IStringLocalizer_getLocalizedString("BizDef_Warn_PostMatchBefore"));
					}
					fLastPostParameterWarning = "BizDef_Warn_PostMatchBefore";
				}
				if (postValue == kBizDefMatchPostAfter)
				{
					if (!fLastPostParameterWarning.Equals("BizDef_Warn_PostMatchAfter"))
					{
						fFeedback.warn(BizDefConstants.kBizDefModule, fLocalizer.IStringLocalizer_getLocalizedString("BizDef_Warn_PostMatchAfter"));
					}
					fLastPostParameterWarning = "BizDef_Warn_PostMatchAfter";
				}
				if (postValue == kBizDefMatchPostNever)
				{
					if (!fLastPostParameterWarning.Equals("BizDef_Warn_PostMatchNever"))
					{
						fFeedback.warn(BizDefConstants.kBizDefModule, fLocalizer
								.IStringLocalizer_getLocalizedString("BizDef_Warn_PostMatchNever"));
					}
					fLastPostParameterWarning = "BizDef_Warn_PostMatchNever";
					return ;
				}
			}
			else
			{
				fIsUsingPostParams = false;
			}
		}

		/// <summary>
		/// Returns the business transaction for an invocation and caches it on the invocation under
		/// BusinessTrxData together with the identified flag. Returns null for an argument that is
		/// not InvocationData, in old-config stand-by mode, or on any exception, which is logged.
		/// </summary>
		public virtual IBizTrx  getBusinessTransactionComponent(System.Object invocationData, bool isStartTrace)
		{
			InvocationData invocation = null;
			if (invocationData is InvocationData)
			{
				invocation = (InvocationData) invocationData;
			}
			if (invocation == null)
			{
				return null;
			}
			// check pattern initialization (stand by mode)
			if (!isPatternSetInitialized() && isUsingOldConfig)
			{
				return null;
			}
			
			IBizTrx bizTrx = null;
			try
			{
				com.melsabex.dotnetglue.java.lang.BooleanGlue isBizMatchDone = (com.melsabex.dotnetglue.java.lang.BooleanGlue) invocation.get_Renamed("introscope.agent.bizDefIdentified");
				// At trace start any stored flag means the answer is reused; at finish only a true
				// flag is reused. A false flag at finish means matching was deferred for POST
				// parameters and runs again now.
				if (isBizMatchDone != null && (isStartTrace || isBizMatchDone.booleanValue()))
				{
					bizTrx = (IBizTrx) invocation.get_Renamed("BusinessTrxData");
				}
				else
				{
					if (BizDefConstants.lowFootprintDebug)
					{
						System.Console.Out.WriteLine("Invoked getB Transaction 2");
					}

					bool isVerbose = fFeedback.isVerboseEnabled(BizDefConstants.kBizDefModule);
					if (isVerbose)
					{
						if (isStartTrace)
						{
							fFeedback.verbose("Invoking Business Transaction Match in start_trace() of " + invocation.getInvocationObject().GetType().FullName);
						}
						else
						{
							fFeedback.verbose("Invoking Business Transaction Match in finsh_trace() of " + invocation.getInvocationObject().GetType().FullName);
						}
					}

					int postParametersFlag = fBizDefMatchPostValue;

					com.melsabex.dotnetglue.java.util.MapGlue servletParamsMap = null;
					// isDotNet is always true, so parameters are always loaded here.
					if (isUsingOldConfig || isDotNet)
					{
						servletParamsMap = new com.melsabex.dotnetglue.java.util.HashMapGlue();
						ServletParameterLoader parameterLoader =
							new ServletParameterLoader(fAgent, fFeedback, "BizTrxTracer", servletParamsMap);
						
						parameterLoader.setLoadExtraParams(true);

						// POST parameters are loaded at start only under the before policy (1),
						// and at finish under any policy other than never (0).
						if ((isStartTrace && postParametersFlag == 1)
								|| (!isStartTrace && postParametersFlag != 0))
						{
							parameterLoader.setLoadPostParams(true);
						}
						
						parameterLoader.executeSafe(invocation);
					}
					else
					{
						servletParamsMap = invocation.getServletParameterMap();
					}
					
					string method = (string) servletParamsMap.getValue("HTTP Method");
					int postMatchFlag = PostMatchFlag_Fields.kBizDefExcludePostParams;
					// For POST requests the flag depends on policy and phase. At start, after
					// gives delay, before gives include and never gives exclude. At finish, never
					// excludes and the others include. Any other method excludes.
					if (method != null && method.Equals("POST"))
					{
						if (isStartTrace)
						{
							if (postParametersFlag == kBizDefMatchPostAfter)
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefDelayPostParams;
							}
							else if (postParametersFlag == kBizDefMatchPostBefore)
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefIncludePostParams;
							}
							else
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefExcludePostParams;
							}
						}
						else
						{
							if (postParametersFlag == kBizDefMatchPostNever)
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefExcludePostParams;
							}
							else
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefIncludePostParams;
							}
						}
					}
					
					IBizParameterSet bizParameterSet = null;
					// Old config builds the set eagerly; new config wraps the map in
					// LazyBizParameterSetMap.
					if (isUsingOldConfig)
					{
						bizParameterSet = buildBizHttpParameterSet(servletParamsMap, isVerbose);
					}
					else
					{
						bizParameterSet = new LazyBizParameterSetMap(this, servletParamsMap, fAgent);
					}
					// Stored on the invocation before any matching, so it is present even if
					// matching returns early.
					invocation.put("introscope.agent.bizHttpParamSet", bizParameterSet);
					bool bizDefXTMHeaderIdentified = false;
					
					com.melsabex.dotnetglue.java.util.MapGlue headerFields = new com.melsabex.dotnetglue.java.util.HashMapGlue();
					if (!isUsingOldConfig)
					{
						System.String xtmVariable = null;
						// The x-apm-bt value is pushed to the thread-local store even when it is
						// null or empty.
						xtmVariable = (System.String) servletParamsMap.getValue("x-apm-bt");

						//Pushing the External Biztrx Header
						BTThreadLocalAdministrator.getInstance().insert("x-apm-bt", xtmVariable);

						// A non-empty value settles the match on its own: the external
						// administrator's answer, or the lack of one, is final and pattern
						// matching is skipped.
						if (xtmVariable != null && !"".Equals(xtmVariable))
						{
							bizDefXTMHeaderIdentified = true;
							headerFields = HeaderExtractor.extractHeaderFields(xtmVariable);
							if (fFeedback.isDebugEnabled(BizDefConstants.kBizDefModule))
							{
								fFeedback.debug("Invoking External Business Transaction Match of " + invocation.getInvocationObject().GetType().AssemblyQualifiedName);
							}
							bizTrx = fExternalBizDefAdm.getEbtTrxDef(headerFields);
							// On an external match the transaction is cached, pushed to the
							// thread-local store and put in the trace slot. The parsed header
							// fields and their properties are stored on the invocation as well.
							if (bizTrx != null)
							{
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
								invocation.put("BusinessTrxData", bizTrx);

								//Pushing the biz trx data to BT Thread Local.
								BTThreadLocalAdministrator.getInstance().insert("BusinessTrxData", bizTrx);
								
								invocation.put("BusinessTrxDataUsedForSendingTrace", bizTrx);
								invocation.put("x-apm-bt", headerFields);
								fExternalBizDefAdm.addEbtProperties(headerFields, invocation);
							}
							else
							{
								// A missing external match is still final here: the flag is set
								// true with a null transaction.
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
								invocation.put("BusinessTrxData", null);
							}
						}
					}
					if (!bizDefXTMHeaderIdentified)
					{
						// check pattern initialization (stand by mode)
						if (!isPatternSetInitialized())
						{
							return null;
						}
						bizTrx = bizParameterSet == null?null:getBizTrxDef(bizParameterSet, postMatchFlag, isVerbose, invocation);
						if (bizTrx != null)
						{
							// Deferred POST matching: at the start of a POST under the after
							// policy, a transaction whose definition uses POST parameters is
							// withheld and the flag set false. At finish the flag is false,
							// postMatchFlag becomes include, and matching runs again with POST
							// parameters loaded.
							if (postMatchFlag == PostMatchFlag_Fields.kBizDefDelayPostParams && ((BizTrxDef) bizTrx).containsPostParams())
							{
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse);
								bizTrx = null;
							}
							else
							{
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
								invocation.put("BusinessTrxData", bizTrx);
							}
						}
						else
						{
							// No match is cached as a final answer: flag true and a null
							// transaction.
							invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
							invocation.put("BusinessTrxData", null);
						}
					}
				}
			}
			catch (System.Exception e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occured while matching Business Definitions");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to match Business Definitions: ", e);
			}

			return bizTrx;
		}
		
		/// <summary>
		/// Same flow as the overload without a context. It passes the HttpContext to the parameter
		/// loader, gates logging on debug rather than verbose, and writes the outcome to the
		/// console before returning.
		/// </summary>
		public virtual IBizTrx  getBusinessTransactionComponent(System.Object invocationData, System.Web.HttpContext context, bool isStartTrace)
		{
			InvocationData invocation = null;
			if (invocationData is InvocationData)
			{
				invocation = (InvocationData) invocationData;
			}
			if (invocation == null)
			{
				return null;
			}
			// check pattern initialization (stand by mode)
			if (!isPatternSetInitialized() && isUsingOldConfig)
			{
				return null;
			}
			
			IBizTrx bizTrx = null;
			try
			{
				bool isDebugEnabled = fFeedback.isDebugEnabled(BizDefConstants.kBizDefModule);
				com.melsabex.dotnetglue.java.lang.BooleanGlue isBizMatchDone = (com.melsabex.dotnetglue.java.lang.BooleanGlue) invocation.get_Renamed("introscope.agent.bizDefIdentified");
				if (isBizMatchDone != null && (isStartTrace || isBizMatchDone.booleanValue()))
				{
					bizTrx = (IBizTrx) invocation.get_Renamed("BusinessTrxData");
				}
				else
				{
					if (BizDefConstants.lowFootprintDebug)
					{
						System.Console.Out.WriteLine("Invoked getB Transaction 1");
					}

					if (isDebugEnabled)
					{
						if (isStartTrace)
						{
							fFeedback.debug("Invoking Business Transaction Match in start_trace() of " + invocation.getInvocationObject().GetType().FullName);
							fFeedback.debug("httpcontext : " + (context != null));
						}
						else
						{
							fFeedback.debug("Invoking Business Transaction Match in finsh_trace() of " + invocation.getInvocationObject().GetType().FullName);
						}
					}
					
					int postParametersFlag = fBizDefMatchPostValue;
					
					com.melsabex.dotnetglue.java.util.MapGlue servletParamsMap = null;
					if (isUsingOldConfig || isDotNet)
					{
						servletParamsMap = new com.melsabex.dotnetglue.java.util.HashMapGlue();
						ServletParameterLoader parameterLoader = new ServletParameterLoader(fAgent, fFeedback, "BizTrxTracer", servletParamsMap);
						parameterLoader.setLoadExtraParams(true);
						if ((isStartTrace && postParametersFlag == 1) || (!isStartTrace && postParametersFlag != 0))
						{
							parameterLoader.setLoadPostParams(true);
						}
						parameterLoader.executeSafe(invocation, context);
						if (isDebugEnabled)
						{
							fFeedback.debug("ServletParameterLoader finished loading");
						}
					}
					else
					{
						servletParamsMap = invocation.getServletParameterMap();
					}
					
					System.String method = (System.String) servletParamsMap.getValue("HTTP Method");
					int postMatchFlag = PostMatchFlag_Fields.kBizDefExcludePostParams;
					if (method != null && method.Equals("POST"))
					{
						if (isStartTrace)
						{
							if (postParametersFlag == kBizDefMatchPostAfter)
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefDelayPostParams;
							}
							else if (postParametersFlag == kBizDefMatchPostBefore)
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefIncludePostParams;
							}
							else
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefExcludePostParams;
							}
						}
						else
						{
							if (postParametersFlag == kBizDefMatchPostNever)
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefExcludePostParams;
							}
							else
							{
								postMatchFlag = PostMatchFlag_Fields.kBizDefIncludePostParams;
							}
						}
					}
					
					IBizParameterSet bizParameterSet = null;
					if (isUsingOldConfig)
					{
						bizParameterSet = buildBizHttpParameterSet(servletParamsMap, isDebugEnabled);
					}
					else
					{
						bizParameterSet = new LazyBizParameterSetMap(this, servletParamsMap, fAgent);
					}
					invocation.put("introscope.agent.bizHttpParamSet", bizParameterSet);

					bool bizDefXTMHeaderIdentified = false;
					
					com.melsabex.dotnetglue.java.util.MapGlue headerFields = new com.melsabex.dotnetglue.java.util.HashMapGlue();
					if (!isUsingOldConfig)
					{
						System.String xtmVariable = null;
						xtmVariable = (System.String) servletParamsMap.getValue("x-apm-bt");
						BTThreadLocalAdministrator.getInstance().insert("x-apm-bt", xtmVariable);
						if (xtmVariable != null && !"".Equals(xtmVariable))
						{
							bizDefXTMHeaderIdentified = true;
							headerFields = HeaderExtractor.extractHeaderFields(xtmVariable);
							if (fFeedback.isDebugEnabled(BizDefConstants.kBizDefModule))
							{
								fFeedback.debug("Invoking External Business Transaction Match of " + invocation.getInvocationObject().GetType().AssemblyQualifiedName);
							}
							bizTrx = fExternalBizDefAdm.getEbtTrxDef(headerFields);
							if (bizTrx != null)
							{
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
								invocation.put("BusinessTrxData", bizTrx);

								//Push the External Biz Trx to Bizthreadlocal to access it for event tracing.
								BTThreadLocalAdministrator.getInstance().insert("BusinessTrxData", bizTrx);
								invocation.put("BusinessTrxDataUsedForSendingTrace", bizTrx);
								invocation.put("x-apm-bt", headerFields);
								fExternalBizDefAdm.addEbtProperties(headerFields, invocation);
							}
							else
							{
								if (fFeedback.isDebugEnabled(BizDefConstants.kBizDefModule))
								{
									fFeedback.debug("No external Biz Def found in request headers");
								}
								// Here a failed external lookup stores false, so at trace finish
								// the flag check does not reuse it and matching runs again.
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse);
								invocation.put("BusinessTrxData", null);
							}
						}
						else
						{
							if (fFeedback.isDebugEnabled(BizDefConstants.kBizDefModule))
							{
								fFeedback.debug("Request Header is null or empty  ");
							}
						}
					}
					if (!bizDefXTMHeaderIdentified)
					{
						// check pattern initialization (stand by mode)
						if (!isPatternSetInitialized())
						{
							return null;
						}
						bizTrx = bizParameterSet == null?null:getBizTrxDef(bizParameterSet, postMatchFlag, isDebugEnabled, invocation);
						if (bizTrx != null)
						{
							if (postMatchFlag == PostMatchFlag_Fields.kBizDefDelayPostParams && ((BizTrxDef) bizTrx).containsPostParams())
							{
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse);
								bizTrx = null;
							}
							else
							{
								invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
								invocation.put("BusinessTrxData", bizTrx);
							}
						}
						else
						{
							invocation.put("introscope.agent.bizDefIdentified", com.melsabex.dotnetglue.java.lang.BooleanGlue.kTrue);
							invocation.put("BusinessTrxData", null);
						}
					}
				}
			}
			catch (System.Exception e)
			{
				fFeedback.error(BizDefConstants.kBizDefModule, "Error occured while matching Business Definitions");
				fFeedback.debug(BizDefConstants.kBizDefModule, "Unable to match Business Definitions: ", e);
			}
			if (bizTrx != null)
			{
				System.Console.Out.WriteLine("Return BizTrx " + bizTrx.getBizFullName());
			}
			else
			{
				System.Console.Out.WriteLine("Return BizTrx Negative ");
			}

			return bizTrx;
		}
		
		private bool  isVetoedPostURIByPrefix(System.String uriString)
		{
			return false;
		}
		
		public virtual bool  isVetoedPostURI(System.Object servletURI)
		{
			return false;
		}

		public virtual bool  addVetoedPostURI(System.Object Uri)
		{
			return false;
		}

		private bool  addVetoedPostURIOnRecursion(System.String servletURI)
		{
			return false;
		}
	}
}
