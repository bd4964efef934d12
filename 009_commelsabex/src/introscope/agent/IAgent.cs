/*
 * Defines the central agent facade through which other agent code reaches shared services. These
 * include administrators for tracers, transformers, events, extensions and services, plus
 * configuration, heartbeats, an execution queue and thread factory, feedback and logging, and
 * metric recording. Beyond the accessors, it declares tracer loading keyed by probe hash code and
 * names, and assembly, class and method transformation. It also covers event notice and queueing,
 * several listener registrations, and debug hooks for reading metric values. Most members carry an
 * IAgent_ prefix, but some later ones do not, so a search by prefix will miss them.
 */
using System;
using com.melsabex.util;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.dns;
using com.melsabex.util.adt;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.extension;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.util.properties.hot;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.properties;
using com.melsabex.util.heartbeat;
using com.melsabex.util.resource;
using com.melsabex.util.task;
using com.melsabex.util.thread;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.environment;
using com.melsabex.introscope.agent.event_Renamed;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.classfile;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.agent.blamestackfeature;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.security;

namespace com.melsabex.introscope.agent
{
    public interface IAgent
    {
        // Enablement & vetoes
        void IAgent_setRecordingEnabled(bool isEnabled);

        //
        // Producers of browsable/saveable data in the agent -- one "custodian" of each destination data type
        //
        EnvironmentAdministrator IAgent_getEnvironmentAdministrator();
        DataAccumulatorFactory IAgent_getDataAccumulatorFactory();
        IDnsService IAgent_getDnsService();

        //
        // Concurrency, Agent Services & Commands
        //
        IConcurrentMapFactory IAgent_getConcurrentMapFactory();
        IConcurrentLinkedQueueFactory IAgent_getConcurrentLinkedQueueFactory();
        ServiceAdministrator IAgent_getServiceAdministrator();
        ExtensionAdministrator IAgent_getExtensionAdministrator();
        TracerAdministrator IAgent_getTracerAdministrator();

        //
        // Event publishing & production
        //
        EventAdministrator IAgent_getEventAdministrator();

        //
        // Transformation & Construction of Probes
        //
        TransformerAdministrator IAgent_getTransformerAdministrator();

        //
        // Configuration and Configuration-source parameters
        //
        ConfigurationManager IAgent_getConfigurationManager();
        IResource IAgent_getConfigurationResource();

        //
        // Publication of Transaction Trace snapshots
        //
        TransactionTraceController IAgent_getTransactionTraceController();
        ExtensionsTraceController IAgent_getExtensionsTraceController();

        //
        // Agent Logging and Agent status indicators
        //
        Module IAgent_getModule();
        IModuleFeedbackChannel IAgent_getModuleFeedback();

        //
        // Localized strings and string conversions for data-sources (e.g. read from config file)
        IStringLocalizer IAgent_getStringLocalizer();
        IndexedProperties IAgent_getIndexedProperties();

        //
        // "Agent clock"
        //
        IntervalHeartbeat IAgent_getCommonHeartbeat();
        IntervalHeartbeat IAgent_getConfigHeartbeat();
        IntervalHeartbeat IAgent_getThreadMonitorHeartbeat();

        //
        // "Agent threadpool"
        //
        IExecutionQueue IAgent_getSharedAsyncQueue();
        /// <summary>
        /// Agent threads come from IThreadFactory here, a different type from the ThreadFactory
        /// declared with the concurrency utilities.
        /// </summary>
        IThreadFactory IAgent_getAgentThreadFactory();

        ComponentTracer IAgent_getComponentTracer();
        MetricRecordingAdministrator IAgent_getMetricRecordingAdministrator();

        /// <summary>
        /// Probe identity is the hash code plus class name, method name and method descriptor, the
        /// same four values the intelligent-instrumentation helper takes.
        /// </summary>
        IMethodTracer IAgent_loadTracer(
            System.Int32 probeHashCode, String probeClassName, String probeMethodName,
            String probeMethodDescriptor, Object tracedObject, String tracerEncoding);

        /// <summary>
        /// Adds an IWallClockDelegate to the six parameters shared with the overload above.
        /// </summary>
        IMethodTracer IAgent_loadTracer(
            System.Int32 probeHashCode, String probeClassName, String probeMethodName,
            String probeMethodDescriptor, Object tracedObject, String tracerEncoding, IWallClockDelegate clockDelegate);

        /// <summary>
        /// Returns IParameterizedMethodTracer, the type the intelligent-instrumentation helper
        /// accepts as invocation data.
        /// </summary>
        IParameterizedMethodTracer IAgent_loadParameterizedTracer(
            System.Int32 probeHashCode, String probeClassName, String probeMethodName,
            String probeMethodDescriptor, Object tracedObject, String tracerEncoding);

        void IAgent_clearTracerLookup();

        /// <summary>
        /// Event notice carries the probe's class, method and descriptor, the noticing class and
        /// event type, an object reference and two strings of event data.
        /// </summary>
        void IAgent_noticeEvent(
            String probeClassName, String probeMethodName, String probeMethodDescriptor,
            String eventNoticingClass, String eventType, Object eventSpecificReference,
            String eventSpecificData, String eventSpecificData2);

        /// <summary>
        /// Assembly transformation takes an id and a path and returns nothing, unlike the class and
        /// method forms, which return byte arrays.
        /// </summary>
        void IAgent_transformAssembly(System.Int32 assemblyID, String assemblyPath);

        /// <summary>
        /// Class bytes go in and out as sbyte arrays, as with the Java-style streams; the loader is
        /// passed with a flag saying whether it is available.
        /// </summary>
        sbyte[] IAgent_transformClass(bool classLoaderIsAvailable, ClassLoaderGlue loader, String className,
            Type classBeingRedefined, ProtectionDomainGlue protectionDomain, sbyte[] classBytes);

        /// <summary>
        /// Method-level transformation works on one modeled method's bytes and passes an untyped
        /// context callback through.
        /// </summary>
        sbyte[] IAgent_transformMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes,
            object contextCallback);

        /// <summary>
        /// IAgentShim declares a method with the same AgentMetric parameter, so shim holders can
        /// make this check without the agent.
        /// </summary>
        bool IAgent_isMetricShutOff(AgentMetric metric);

        /// <summary>
        /// Writes into a caller-supplied IModuleFeedbackChannel, the same type
        /// IAgent_getModuleFeedback returns.
        /// </summary>
        void IAgent_writeDebugInfo(IModuleFeedbackChannel channel);

        // logging
        void IAgent_safeReportError(String message, System.Exception t);
        /// <summary>
        /// Info and warning reports share the error report's message-and-exception signature.
        /// </summary>
        void IAgent_safeReportInfo(String message, System.Exception t);
        void IAgent_safeReportWarning(String message, System.Exception t);

        void IAgent_addNameChangeListener(INameChangeListener listener);

        void IAgent_removeNameChangeListener(INameChangeListener listener);


        /// <summary>
        /// Negotiated name changes are registered and removed through their own pair of methods,
        /// separate from the plain name-change listeners.
        /// </summary>
        void IAgent_addNegotiatedNameChangeListener(INameChangeListener listener);

        void IAgent_removeNegotiatedNameChangeListener(INameChangeListener listener);

        /// <summary>
        /// Queues TransactionComponentData, the same type IEventListener.noticeEvent receives.
        /// </summary>
        void IAgent_queueEvent(TransactionComponentData data);

        /// <summary>
        /// Takes a sample traced object, the original result and a substituter name, and returns an
        /// Object.
        /// </summary>
        Object substituteResult(Object sampleTracedObject, Object origResult, String substituterName);

        bool IAgent_isIsengardEnabled();
        bool IAgent_isLogFileAutoNamingEnabled();

        IsengardServerConnectionManager IAgent_getIsengardServerConnection();
        String IAgent_getName();
        String[] IAgent_getHostProcessAgentTriplet();

        /// <summary>
        /// Cross-process data helpers can be added, but this interface declares no way to remove
        /// them.
        /// </summary>
        void addCrossProcessDataHelper(IPlatformCrossProcessDataHelper helper);

        //
        // The Agent Blame Stack Feature
        //
        IBlameStackFeatureAdministrator getBlameStackFeatureAdministrator();
        /// <summary>
        /// Takes an IServerConnectionManager, a different type from the one the connection getter
        /// above returns.
        /// </summary>
        void setNewTransport(IServerConnectionManager manager);

        void addConfigurationListener(IConfigurationListener listener);

        void removeConfigurationListener(IConfigurationListener listener);

        /// <summary>
        /// Returns an array of ATimeslicedValue for one metric.
        /// </summary>
        ATimeslicedValue[] debug_retrieveCurrentValues(AgentMetric attribute);

        bool debug_isRetrievingValues();

        void debug_setRetrievingValues(bool flip);

        void addEventListener(IEventListener eventListener);

        void removeEventListener(IEventListener eventListener);

        /// <summary>
        /// Post-processors are typed as IEventListener, the same interface ordinary event listeners
        /// use, but there is an add method and no remove.
        /// </summary>
        void addTransactionTraceEventPostProcessor(IEventListener eventProccesor);

        bool isTestAgent();

        // ********************************************************************/
        // Guaranteed counters
        // ********************************************************************/

        IGuaranteedCounter IAgent_getGuaranteedCounter();

        IAtomicNumberFactory IAgent_getAtomicNumberFactory();

        long getNanoTime();

        /// <summary>
        /// The setter returns an IAgentMetricCalculatorService, the type that declares
        /// processTimeslice and computeDeadMetrics.
        /// </summary>
        IAgentMetricCalculatorService IAgent_setAgentCalculatorService(IAgentMetricCalculatorService service);

        IAgentMetricCalculatorService IAgent_getAgentCalculatorService();
    }
    
}
