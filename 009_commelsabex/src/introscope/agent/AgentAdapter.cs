/*
 * Wraps another IAgent and passes nearly every interface call straight through to it, so a
 * subclass can change one answer by overriding a single virtual member while everything else
 * behaves as the wrapped agent does. The only state is the delegate reference, fixed at
 * construction. There is no locking, caching or argument checking here, so threading behaviour,
 * return values and exceptions are all those of the delegate. createAdapter builds the private
 * CustomLocalizerAgent subclass, which overrides only the string localizer lookup. isTestAgent is
 * answered locally with false instead of asking the delegate.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.dns;
using com.melsabex.introscope.agent.environment;
using com.melsabex.introscope.agent.@extension; // Java-Fus: can't be 'extension' in C#
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.transformer;
using @event = com.melsabex.introscope.agent.event_Renamed;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.util.adt;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot; // Java-Fus
using com.melsabex.util.resource;
using com.melsabex.util.task;
using com.melsabex.util.text;
using com.melsabex.util.thread;
using com.melsabex.util;
using com.melsabex.wilyassert;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.blamestackfeature;
using com.melsabex.introscope.agent.enterprise;

namespace com.melsabex.introscope.agent
{
    /// <summary>
    /// Base for agent wrappers: it holds one IAgent and forwards to it, and subclasses override the
    /// virtual members whose answers they need to replace. Members declared without virtual cannot
    /// be replaced this way and always reach the delegate.
    /// </summary>
    public class AgentAdapter : IAgent
    {
        /// <summary>
        /// The wrapped agent, assigned once in the constructor and never reassigned afterwards.
        /// Almost every member dereferences it, so constructing with a null delegate makes those
        /// calls throw NullReferenceException on first use rather than at construction.
        /// </summary>
        private IAgent fDelegate; // Field can be made final
        /// <summary>
        /// Returns a wrapper whose IAgent_getStringLocalizer answers the given localizer while all
        /// other calls go to delegate_Renamed. The static return type is IAgent, so callers cannot
        /// reach the private subclass. A null localizer is stored and later returned as is.
        /// </summary>
        public static IAgent createAdapter(IAgent delegate_Renamed, IStringLocalizer localizer)
        {
            return new CustomLocalizerAgent(delegate_Renamed, localizer);
        }
        
        /// <summary>
        /// Stores the delegate without checking it, so the wrapper and the wrapped agent share the
        /// same underlying services from here on.
        /// </summary>
        public AgentAdapter(IAgent delegate_Renamed)
        {
            // Asserts true, so no construction trips it, including the one made through
            // createAdapter.
            Assertion.melsabexAssert(true);
            fDelegate = delegate_Renamed;
        }

        #region-IAgent-methods

        /// <summary>
        /// Each IAgent_ member from here passes its arguments unchanged to the same member on
        /// fDelegate and hands back its result untouched. For example,
        /// IAgent_setRecordingEnabled(false) simply becomes
        /// fDelegate.IAgent_setRecordingEnabled(false), and nothing is recorded on the adapter
        /// itself.
        /// </summary>
        public virtual void IAgent_setRecordingEnabled(bool isEnabled)
        {
            fDelegate.IAgent_setRecordingEnabled(isEnabled);
        }
        
        public virtual DataAccumulatorFactory IAgent_getDataAccumulatorFactory()
        {
            return fDelegate.IAgent_getDataAccumulatorFactory();
        }
        
        public virtual IDnsService IAgent_getDnsService()
        {
            return fDelegate.IAgent_getDnsService();
        }
        
        public virtual IConcurrentMapFactory IAgent_getConcurrentMapFactory()
        {
            return fDelegate.IAgent_getConcurrentMapFactory();
        }
        
        public virtual IConcurrentLinkedQueueFactory IAgent_getConcurrentLinkedQueueFactory()
        {
            return fDelegate.IAgent_getConcurrentLinkedQueueFactory();
        }
        
        public virtual ServiceAdministrator IAgent_getServiceAdministrator()
        {
            return fDelegate.IAgent_getServiceAdministrator();
        }
        
        public virtual ExtensionAdministrator IAgent_getExtensionAdministrator()
        {
            return fDelegate.IAgent_getExtensionAdministrator();
        }
        
        public virtual TracerAdministrator IAgent_getTracerAdministrator()
        {
            return fDelegate.IAgent_getTracerAdministrator();
        }
        
        public virtual @event.EventAdministrator IAgent_getEventAdministrator()
        {
            return fDelegate.IAgent_getEventAdministrator();
        }
        
        public virtual TransformerAdministrator IAgent_getTransformerAdministrator()
        {
            return fDelegate.IAgent_getTransformerAdministrator();
        }
        
        public virtual EnvironmentAdministrator IAgent_getEnvironmentAdministrator()
        {
            return fDelegate.IAgent_getEnvironmentAdministrator();
        }
        
        public virtual IAgentMetricCalculatorService IAgent_getAgentCalculatorService()
        {
            return fDelegate.IAgent_getAgentCalculatorService();
        }
        
        /// <summary>
        /// Returns whatever the delegate returns for the swap; the adapter keeps no reference to
        /// either the old or the new service.
        /// </summary>
        public virtual IAgentMetricCalculatorService IAgent_setAgentCalculatorService(IAgentMetricCalculatorService service)
        {
            return fDelegate.IAgent_setAgentCalculatorService(service);
        }
        
        public virtual ConfigurationManager IAgent_getConfigurationManager()
        {
            return fDelegate.IAgent_getConfigurationManager();
        }
        
        public virtual IResource IAgent_getConfigurationResource()
        {
            return fDelegate.IAgent_getConfigurationResource();
        }
        
        /// <summary>
        /// Not virtual, so a subclass cannot replace this answer; it always comes from the
        /// delegate.
        /// </summary>
        public TransactionTraceController IAgent_getTransactionTraceController()
        {
            return fDelegate.IAgent_getTransactionTraceController();
        }
        
        /// <summary>
        /// Also not virtual, so this answer always comes from the delegate, even in
        /// CustomLocalizerAgent.
        /// </summary>
        public ExtensionsTraceController IAgent_getExtensionsTraceController()
        {
            return fDelegate.IAgent_getExtensionsTraceController();
        }
        
        public virtual Module IAgent_getModule()
        {
            return fDelegate.IAgent_getModule();
        }
        
        public virtual IModuleFeedbackChannel IAgent_getModuleFeedback()
        {
            return fDelegate.IAgent_getModuleFeedback();
        }
        
        /// <summary>
        /// Overridden in CustomLocalizerAgent; through a plain AgentAdapter the caller gets the
        /// delegate's own localizer.
        /// </summary>
        public virtual IStringLocalizer IAgent_getStringLocalizer()
        {
            return fDelegate.IAgent_getStringLocalizer();
        }
        
        public virtual IndexedProperties IAgent_getIndexedProperties()
        {
            return fDelegate.IAgent_getIndexedProperties();
        }
        
        public virtual IntervalHeartbeat IAgent_getCommonHeartbeat()
        {
            return fDelegate.IAgent_getCommonHeartbeat();
        }
        
        public virtual IntervalHeartbeat IAgent_getConfigHeartbeat()
        {
            return fDelegate.IAgent_getConfigHeartbeat();
        }
        
        public virtual IntervalHeartbeat IAgent_getThreadMonitorHeartbeat()
        {
            return fDelegate.IAgent_getThreadMonitorHeartbeat();
        }
        
        public virtual IExecutionQueue IAgent_getSharedAsyncQueue()
        {
            return fDelegate.IAgent_getSharedAsyncQueue();
        }
        
        public virtual ComponentTracer IAgent_getComponentTracer()
        {
            return fDelegate.IAgent_getComponentTracer();
        }
        
        public virtual MetricRecordingAdministrator IAgent_getMetricRecordingAdministrator()
        {
            return fDelegate.IAgent_getMetricRecordingAdministrator();
        }
        
        /// <summary>
        /// The six-argument overload forwards to the delegate's six-argument overload rather than
        /// to the seven-argument one. Overriding one overload in a subclass therefore leaves the
        /// other unchanged.
        /// </summary>
        public virtual IMethodTracer IAgent_loadTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding)
        {
            return fDelegate.IAgent_loadTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
        }
        
        /// <summary>
        /// Same probe arguments as IAgent_loadTracer, passed in the same order to the delegate's
        /// parameterized variant.
        /// </summary>
        public virtual IParameterizedMethodTracer IAgent_loadParameterizedTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding)
        {
            return fDelegate.IAgent_loadParameterizedTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
        }
        
        public virtual void IAgent_clearTracerLookup()
        {
            fDelegate.IAgent_clearTracerLookup();
        }
        
        public virtual void IAgent_noticeEvent(string probeClassName, string probeMethodName, string probeMethodDescriptor, string eventNoticingClass, string eventType, object eventSpecificReference, string eventSpecificData, string eventSpecificData2)
        {
            fDelegate.IAgent_noticeEvent(probeClassName, probeMethodName, probeMethodDescriptor, eventNoticingClass, eventType, eventSpecificReference, eventSpecificData, eventSpecificData2);
        }
        
        public virtual void IAgent_transformAssembly(int assemblyID, string assemblyPath)
        {
            fDelegate.IAgent_transformAssembly(assemblyID, assemblyPath);
        }
        
        /// <summary>
        /// The byte array the delegate returns is handed back as is; the adapter neither inspects
        /// nor copies classBytes or the result.
        /// </summary>
        public virtual sbyte[] IAgent_transformClass(bool classLoaderIsAvailable, ClassLoaderGlue loader, string className, Type classBeingRedefined, ProtectionDomainGlue protectionDomain, sbyte[] classBytes)
        {
            return fDelegate.IAgent_transformClass(classLoaderIsAvailable, loader, className, classBeingRedefined, protectionDomain, classBytes);
        }
        
        /// <summary>
        /// Method bytes and contextCallback go to the delegate untouched, and its returned bytes
        /// come back unchanged.
        /// </summary>
        public virtual sbyte[] IAgent_transformMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes, object contextCallback)
        {
            return fDelegate.IAgent_transformMethod(modeledClass, modeledMethod, methodBytes, contextCallback);
        }
        
        public virtual bool IAgent_isMetricShutOff(AgentMetric metric)
        {
            return fDelegate.IAgent_isMetricShutOff(metric);
        }
        
        public virtual void IAgent_writeDebugInfo(IModuleFeedbackChannel channel)
        {
            fDelegate.IAgent_writeDebugInfo(channel);
        }
        
        /// <summary>
        /// No try or catch here, so whether a failure while reporting reaches the caller depends
        /// only on the delegate's implementation.
        /// </summary>
        public virtual void IAgent_safeReportError(string message, System.Exception t)
        {
            fDelegate.IAgent_safeReportError(message, t);
        }
        
        public virtual void IAgent_safeReportInfo(string message, System.Exception t)
        {
            fDelegate.IAgent_safeReportInfo(message, t);
        }
        
        public virtual void IAgent_safeReportWarning(string message, System.Exception t)
        {
            fDelegate.IAgent_safeReportWarning(message, t);
        }
        
        public virtual void IAgent_addNameChangeListener(INameChangeListener listener)
        {
            fDelegate.IAgent_addNameChangeListener(listener);
        }
        
        public virtual void IAgent_removeNameChangeListener(INameChangeListener listener)
        {
            fDelegate.IAgent_removeNameChangeListener(listener);
        }
        
        public virtual void IAgent_queueEvent(TransactionComponentData data)
        {
            fDelegate.IAgent_queueEvent(data);
        }
        #region-IAgentSubstituter-methods
        
        /// <summary>
        /// Forwards the IAgentSubstituter call; the original result and the substituter name reach
        /// the delegate unchanged.
        /// </summary>
        public virtual object substituteResult(object sampleTracedObject, object origResult, string substituterName)
        {
            return fDelegate.substituteResult(sampleTracedObject, origResult, substituterName);
        }
        #endregion-IAgentSubstituter-methods
        
        public virtual bool IAgent_isLogFileAutoNamingEnabled()
        {
            return fDelegate.IAgent_isLogFileAutoNamingEnabled();
        }
        
        public virtual bool IAgent_isIsengardEnabled()
        {
            return fDelegate.IAgent_isIsengardEnabled();
        }
        
        public virtual string IAgent_getName()
        {
            return fDelegate.IAgent_getName();
        }
        
        /// <summary>
        /// Returns the delegate's array itself, so a caller that changes an element changes what
        /// the delegate handed out.
        /// </summary>
        public virtual string[] IAgent_getHostProcessAgentTriplet()
        {
            return fDelegate.IAgent_getHostProcessAgentTriplet();
        }
        
        public virtual IsengardServerConnectionManager IAgent_getIsengardServerConnection()
        {
            return fDelegate.IAgent_getIsengardServerConnection();
        }
        
        /// <summary>
        /// The debug_ members forward as well, so retrieving values and toggling retrieval act on
        /// the delegate's state, not on the wrapper.
        /// </summary>
        public virtual ATimeslicedValue[] debug_retrieveCurrentValues(AgentMetric attribute)
        {
            return fDelegate.debug_retrieveCurrentValues(attribute);
        }
        
        public virtual bool debug_isRetrievingValues()
        {
            return fDelegate.debug_isRetrievingValues();
        }
        
        public virtual void debug_setRetrievingValues(bool flip)
        {
            fDelegate.debug_setRetrievingValues(flip);
        }
        
        public virtual void addCrossProcessDataHelper(IPlatformCrossProcessDataHelper helper)
        {
            fDelegate.addCrossProcessDataHelper(helper);
        }
        
        public virtual IBlameStackFeatureAdministrator getBlameStackFeatureAdministrator()
        {
            return fDelegate.getBlameStackFeatureAdministrator();
        }
        
        /// <summary>
        /// Replacing the transport happens on the delegate. Later calls such as
        /// IAgent_getIsengardServerConnection also go to the delegate, so they reflect whatever
        /// state it keeps.
        /// </summary>
        public virtual void setNewTransport(IServerConnectionManager manager)
        {
            fDelegate.setNewTransport(manager);
        }
        #endregion-IAgent-methods
        #region-IAgent-methods
        
        public virtual void IAgent_addNegotiatedNameChangeListener(INameChangeListener listener)
        {
            fDelegate.IAgent_addNegotiatedNameChangeListener(listener);
        }
        
        public virtual void IAgent_removeNegotiatedNameChangeListener(INameChangeListener listener)
        {
            fDelegate.IAgent_removeNegotiatedNameChangeListener(listener);
        }
        #endregion-IAgent-methods
        
        public virtual void addEventListener(IEventListener eventListener)
        {
            fDelegate.addEventListener(eventListener);
        }

        public virtual void removeEventListener(IEventListener eventListener)
        {
            fDelegate.removeEventListener(eventListener);
        }

        public virtual void addConfigurationListener(IConfigurationListener listener)
        {
            fDelegate.addConfigurationListener(listener);
        }

        public virtual void removeConfigurationListener(IConfigurationListener listener)
        {
        }

        /// <summary>
        /// Answered here without consulting the delegate, so any AgentAdapter, including
        /// CustomLocalizerAgent, reports false even when it wraps an agent whose own answer is
        /// true.
        /// </summary>
        public virtual bool isTestAgent()
        {
            return false;
        }

        public virtual IGuaranteedCounter IAgent_getGuaranteedCounter()
        {
            return fDelegate.IAgent_getGuaranteedCounter();
        }
        
        public virtual IThreadFactory IAgent_getAgentThreadFactory()
        {
            return fDelegate.IAgent_getAgentThreadFactory();
        }
        
        public virtual IAtomicNumberFactory IAgent_getAtomicNumberFactory()
        {
            return fDelegate.IAgent_getAtomicNumberFactory();
        }
        
        /// <summary>
        /// Timing comes from the delegate, so readings taken through the wrapper and directly from
        /// the delegate share one clock.
        /// </summary>
        public virtual long getNanoTime()
        {
            return fDelegate.getNanoTime();
        }
        
        /// <summary>
        /// Not virtual; a subclass cannot intercept this overload, and the clockDelegate argument
        /// goes straight through to the delegate.
        /// </summary>
        public IMethodTracer IAgent_loadTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding, IWallClockDelegate clockDelegate)
        {
            return fDelegate.IAgent_loadTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding, clockDelegate);
        }
        
        /// <summary>
        /// Not virtual either, so post-processors are always registered on the delegate.
        /// </summary>
        public void addTransactionTraceEventPostProcessor(IEventListener eventProccesor)
        {
            fDelegate.addTransactionTraceEventPostProcessor(eventProccesor);
        }
        
        /// <summary>
        /// The adapter returned by createAdapter. Only callers that go through this wrapper see the
        /// replacement localizer. Forwarded calls run on the delegate object itself and use
        /// whatever localizer the delegate holds.
        /// </summary>
        private sealed class CustomLocalizerAgent : AgentAdapter
        {
            /// <summary>
            /// Set once in the constructor and returned by the override below; it may be null if
            /// createAdapter was given null.
            /// </summary>
            private IStringLocalizer fLocalizer; // Field can be made final
            
            public CustomLocalizerAgent(IAgent delegate_Renamed, IStringLocalizer localizer) : base(delegate_Renamed)
            {
                // Runs after the base constructor, which has already asserted once for the
                // same object.
                Assertion.melsabexAssert(true);
                fLocalizer = localizer;
            }
            
            #region-IAgent-methods
            
            /// <summary>
            /// The only override. Every other member still forwards to the delegate through the
            /// base class.
            /// </summary>
            public override IStringLocalizer IAgent_getStringLocalizer()
            {
                return fLocalizer;
            }
            #endregion-IAgent-methods
        }
    }
}
