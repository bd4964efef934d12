/*
 * Adds web-service naming to a blame point tracer. When a trace starts, it records the component
 * name and reads the namespace, service name and operation name cached in the invocation data. It
 * then attaches those values as extra parameters of the component tracer. The same three values
 * are produced again through IInvocationDataParameterCallback_addParameters, which this tracer
 * registers on the invocation data when no callback is set yet. The operation name falls back to
 * the probed method name when none is cached. Tracers that carry a "service" parameter also set
 * the stall propagate flag on their component.
 */
using System;
using com.melsabex.introscope.agent.trace;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.blame;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.introscope.agent;

namespace com.melsabex.powerpack.webservices.extension.agent.trace
{
    /// <summary>
    /// This class defines the blamepoint tracer to be used with WCF Services
    /// </summary>
    public class WebServiceBlamePointTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        /// <summary>
        /// Tracer parameter whose presence, with any non-null value, marks the tracer as
        /// service-side; see isServiceContext.
        /// </summary>
        private const string kServiceTag = "service";

        /// <summary>
        /// No other place has been IlDASMd so far to find the private field "logger" in BlamePointTracer so 
        /// declaring the logger at the class level again here.
        /// </summary>
        private IModuleFeedbackChannel logger;

        /// <summary>
        /// Creates a new WebServiceBlamePointTracer object.
        /// </summary>
        public WebServiceBlamePointTracer(IAgent agent, com.melsabex.util.properties.AttributeListing attributeListing,
            ProbeIdentification probeIdentification, System.Object sample) 
            : base(agent, attributeListing, probeIdentification, sample) 
        {

            // to log stuffs
            logger = agent.IAgent_getModuleFeedback();
        }

        /**
      * We could have overriden the start transaction methods introduced in 6.1, but
      * when the WebServiceDataModel is initialized, it would use default start transaction 
      * method names and we would lose this functionality.
      */
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            if (logger != null && logger.isDebugEnabled())
            {
                logger.debug("WebServiceBlamePointTracer:ITracer_startTrace");
            }
            // The name is stored at this tracer's index before the trace starts. The same mName is
            // reused for doStartBlamePointTrace and the propagate flag, so all three refer to one
            // component.
            String mName = getComponentName(data);
            data.setComponentNameAt(mName, tracerIndex);

            // These values are expected to have been cached in the invocation data earlier, for
            // example by a name formatter, and any of them may be null.
            String @namespace = (String)data.get_Renamed(KConstants.kNamespaceKey);
            String serviceName = (String)data.get_Renamed(KConstants.kServiceNameKey);
            String operationName = (String)data.get_Renamed(KConstants.kOperationNameKey);
            if (operationName == null || operationName.Length == 0)
            {
                if (logger != null && logger.isDebugEnabled())
                {
                    logger.debug("WebServiceBlamePointTracer:ITracer_startTrace : operationname is null, using method name");
                }
                // With no cached operation name, the probed method's own name is used, so an
                // operation parameter is added whenever the probe reports a method name.
                operationName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            }

            if (logger != null && logger.isDebugEnabled())
            {
                logger.debug("WebServiceBlamePointTracer : namespace" + @namespace);
                logger.debug("WebServiceBlamePointTracer : serviceName" + serviceName);
                logger.debug("WebServiceBlamePointTracer : operationName" + operationName);
            }

            // Service name and namespace are both added under the same parameter name, service
            // name first and namespace second. Null or empty values are skipped.
            if (serviceName != null && serviceName.Length > 0)
                getComponentTracer().addExtraParameter(KConstants.kTTParamNameSpace, serviceName);

            if (@namespace != null && @namespace.Length > 0)
                getComponentTracer().addExtraParameter(KConstants.kTTParamNameSpace, @namespace);

            if (operationName != null && operationName.Length > 0)
                getComponentTracer().addExtraParameter(KConstants.kTTParamOperation, operationName);

            //default behavior
            if (!data.isParameterCallbackInitialized())
            {
                //Set the parameter callback
                data.setParameterCallback(this);
            }

            // This runs only after the extra parameters are added and the callback is registered
            // (unless one was already present), so the trace starts with them in place.
            doStartBlamePointTrace(tracerIndex, data, mName);
            // Only service-side tracers set the stall propagate flag for mName; client-side traces
            // leave it as the base tracer set it.
            if (isServiceContext())
            {
                // display the empty stalls
                getComponentTracer().setComponentMetricPropagateFlag(mName,com.melsabex.introscope.agent.blame.IBoundaryBlameStack_Fields.kMetricPropagateStall);
            }
        }

        /**
         * All the web services
         */
        protected internal virtual bool isServiceContext()
        {
            // Any non-null value counts, including an empty string.
            if (this.getParameter(kServiceTag) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Callback form of the lookups in ITracer_startTrace. It applies the same operation-name
        /// fallback and skips null or empty values the same way, but writes into the given map
        /// instead of the component tracer. Both places must be changed together to stay
        /// consistent.
        /// </summary>
        public virtual void IInvocationDataParameterCallback_addParameters(InvocationData data,
            com.melsabex.dotnetglue.java.util.MapGlue parameters)
        {
            String @namespace = (String)data.get_Renamed(KConstants.kNamespaceKey);
            String serviceName = (String)data.get_Renamed(KConstants.kServiceNameKey);
            String operationName = (String)data.get_Renamed(KConstants.kOperationNameKey);
            if (operationName == null || operationName.Length == 0)
            {
                if (logger != null && logger.isDebugEnabled())
                {
                    logger.debug("WebServiceBlamePointTracer:ITracer_startTrace : operationname is null, using method name");
                }
                operationName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            }

            if (logger != null && logger.isDebugEnabled())
            {
                logger.debug("WebServiceBlamePointTracer : namespace" + @namespace);
                logger.debug("WebServiceBlamePointTracer : serviceName" + serviceName);
                logger.debug("WebServiceBlamePointTracer : operationName" + operationName);
            }

            if (serviceName != null && serviceName.Length > 0)
                parameters.put(KConstants.kTTParamNameSpace, serviceName);

            if (@namespace != null && @namespace.Length > 0)
                parameters.put(KConstants.kTTParamNameSpace, @namespace);

            if (operationName != null && operationName.Length > 0)
                parameters.put(KConstants.kTTParamOperation, operationName);
        }
    }
}
