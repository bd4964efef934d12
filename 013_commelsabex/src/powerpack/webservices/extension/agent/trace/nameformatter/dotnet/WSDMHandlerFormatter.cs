/*
 * Resolves {namespace} and {servicename} in handler metric names, using the probe's runtime simple
 * class name and an operation namespace held in thread context. Every non-null service name lookup
 * also writes that class name into the thread context through WSMThreadLocal. The formatter
 * handles no {operationname} placeholder, and getOperationName returns null.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.webservices.dotnet;

using System;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet
{
	//============================================================================================
	public class WSDMHandlerFormatter : KConstants, IWSNameFormatter, INameFormatter
	{
		private readonly IAgent fAgent;
		private readonly DefaultNameFormatter fFormatter = new DefaultNameFormatter();
		
		public WSDMHandlerFormatter(IAgent agent)
		{
			this.fAgent = agent;
		}
		
		public String getServiceName(InvocationData data)
		{
			// With null data the "{classname}" placeholder is returned and nothing is written to
			// the thread context.
			String serviceName = KConstants.kDefaultNSplaceholder;

            if (data != null)
            {
                serviceName = data.getProbeInformation().getProbeIdentification().getRuntimeSimpleClassName();

                WSMThreadLocal.insertServiceNameIntoThreadContext(serviceName);
            }
            return serviceName;
        }

        public String getNamespace(InvocationData data)
        {
            String nSpace = null;
            try
            {
                // An exception here is logged at info level and then handled like a missing value:
                // both fall back to the service name, which also stores that name in the thread
                // context.
                nSpace = WSMThreadLocal.getOpNSFromCurrentThreadContext();
            }
            catch (Exception)
            {
                // fail back to prorbe name for handler
                WSMUtils.getLogger().info(WSMUtils.getModule(), "[WSDMHandlerFormatter::INameFormatter_format] Unable to determine namespace." +
                                           "Try to get service name.");
            }
            if (nSpace == null)
            {
                nSpace = this.getServiceName(data);
            }

            return nSpace;
        }

        public String getOperationName(InvocationData data)
        {
            return null;
        }

        public String INameFormatter_format(String name, InvocationData data)
        {
            if (name != null)
            {
                if (name.IndexOf(KConstants.kNamespacePlaceholder, 0) >= 0)
                {
                    // check if it is already stored in the context
                    String nSpace = (String) data.get_Renamed(KConstants.kNamespaceKey);
                    // Unlike the client formatter, this reuses a cached namespace whatever its
                    // value, including "UnknownNamespace"; only an absent one triggers a lookup.
                    if (nSpace == null)
                    {
                        // get namespace from activation or serviceaction or URI.
                        nSpace = getNamespace(data);
                        data.put(KConstants.kNamespaceKey, nSpace);
                    }
                    // A workaround for IBM Websphere logger
                    // Placed here as the operation/service namespaces are
                    // called unconditionally
                    nSpace = StringUtils.replaceIllegalChars(nSpace,
                                                KConstants.kIllegalResourceChars,
                                                KConstants.kResourceReplacementChar);
                    // The colon replacement runs on every call, whether the value was cached or
                    // not, so "urn:orders" is always substituted as "urn_orders" while the cached
                    // value keeps its colon.
                    name = StringUtils.replace(name, KConstants.kNamespacePlaceholder, nSpace);
                }
                if (name.IndexOf(KConstants.kServiceNamePlaceholder, 0) >= 0)
                {
                    // getServiceName runs again for each name holding this placeholder, and each
                    // time it rewrites the service name in the thread context.
                    name = StringUtils.replace(name, KConstants.kServiceNamePlaceholder,
                                                getServiceName(data));
                }
            }

            return name;
        }
    }
}
