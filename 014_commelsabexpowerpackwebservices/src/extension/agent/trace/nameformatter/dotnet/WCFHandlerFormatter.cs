using System;
using System.Reflection;
using System.ServiceModel;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.nameformatter.dotnet {

/// <summary>
/// 
/// Currently getOpName is public so that discovery can use this class
/// 
/// </summary>
public class WCFHandlerFormatter : KConstants, IWSNameFormatter, INameFormatter {

    private readonly IAgent fAgent;
    
    public WCFHandlerFormatter(IAgent agent) {
        fAgent = agent;
    }

    /// <summary>
    /// Uses the runtime type name of invocation parameter 0 and stores it in the thread context as
    /// a side effect. With null data, the default placeholder is returned.
    /// </summary>
    public String getServiceName(InvocationData data)
    {
        //service name
        String serviceName = KConstants.kDefaultNSplaceholder;
                
        if (data != null)
        {
            //service contract
            object paramObj = data.getInvocationParameterAsObject(0);
            // A null parameter 0 throws NullReferenceException here.
            serviceName = paramObj.GetType().Name;
                
            //put in the thread local
            WSMThreadLocal.insertServiceNameIntoThreadContext(serviceName);
        }
        return serviceName;
    }

    public String getNamespace(InvocationData data)
    {
         //namespace
        String nameSpace = null;

        //this is set by the method call name formatter doMethodCallProbeProcessing. 
        //It is done this way because we can't guarantee that the formatter for namespace will be called before that
        //of the opname. At the time when the opname formatter is invoked, 
        //we don't have an objref on the service contract to get this name 
        //other than from the thread local.
        //hence we need to perform this step here.

        try
        {
            nameSpace = WSMThreadLocal.getOpNSFromCurrentThreadContext();
        }
        catch (Exception)
        {
            WSMUtils.getLogger().info(WSMUtils.getModule(),
                    "[WCFHandlerFormatter::INameFormatter_format] Unable to determine namespace." +
                    "Try to get service name.");
            //do nothing, will use the service name below
        }
        // A missing or empty thread-local namespace falls back to the service name, which also
        // writes that name into the thread context.
        if (nameSpace == null || nameSpace == "")
        {
            // try to get service name to use
            nameSpace = getServiceName(data);
        }
        return nameSpace;
    }

    public String getOpName(InvocationData data)
    {
        //operation name
        String opName = null;

        //this is set by the method call name formatter in MethodCallTracer. 
        //It is done this way because we can't guarantee that the formatter for namespace will be called before that
        //of the opname. 
        //At the time when the opname formatter is invoked, we don't have an objref on the service contract to get 
        //this name, other than from the thread local.
        //hence we need to perform this step here.
        try
        {
            opName = WSMThreadLocal.getOpNameFromCurrentThreadContext();
        }
        catch (Exception)
        {
            WSMUtils.getLogger().info(WSMUtils.getModule(),
                    "[WCFHandlerFormatter::INameFormatter_format] Unable to determine operation name.");
        }

        if (opName == null || opName == "")
        {
            //this is instrumenting the SyncMethodInvoker class - this is private, 
            // therefore introspect to get the metho name.
            Object elem = data.getInvocationObject();
            Type TClass = elem.GetType();
            // SyncMethodInvoker exposes MethodName through a non-public getter, so it is invoked
            // by reflection.
            if (TClass.FullName.Equals("System.ServiceModel.Dispatcher.SyncMethodInvoker"))
            {
                opName = (String)TClass.InvokeMember("get_MethodName",
                    BindingFlags.InvokeMethod,
                    null,
                    data.getInvocationObject(),
                    new object[] { });
            }
            else
            {
                //determine if this is begin or end method
                String probeMethodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
                MethodInfo methodInfo = null;
                // A probe method other than InvokeBegin or InvokeEnd leaves methodInfo null, and
                // reading its Name then throws.
                if (probeMethodName.Equals("InvokeBegin"))
                {
                    methodInfo = (MethodInfo)TClass.InvokeMember("get_BeginMethod",
                                BindingFlags.InvokeMethod,
                                null,
                                data.getInvocationObject(),
                                new object[] { });
                }
                else if (probeMethodName.Equals("InvokeEnd"))
                {
                    methodInfo = (MethodInfo)TClass.InvokeMember("get_EndMethod",
                                BindingFlags.InvokeMethod,
                                null,
                                data.getInvocationObject(),
                                new object[] { });
                }
                opName = methodInfo.Name;
            }
        }
        return opName;

    }

    #region IWSNameFormatter members (not used)
    public String getOperationName(InvocationData data) {
        return null;
    }

    #endregion

    #region INameFormatter Members

    public String INameFormatter_format(String name, InvocationData data) {
        // Unlike the client formatter, this one caches namespace and operation name before illegal
        // characters are replaced, so the replacement runs again on every use of the cached value.
        if (name != null) {
            if (name.IndexOf(KConstants.kNamespacePlaceholder, 0) >= 0) {
                String nameSpace = (String) data
                        .get_Renamed(KConstants.kNamespaceKey);
                if (nameSpace == null) {
                    nameSpace = getNamespace(data);
                    data.put(KConstants.kNamespaceKey, nameSpace);
                }
                // Replace illegal chars - just in case
                nameSpace = StringUtils.replaceIllegalChars(nameSpace,
                        kIllegalResourceChars, kResourceReplacementChar);

                name = StringUtils.replace(name,
                        KConstants.kNamespacePlaceholder, nameSpace);
            }

            if (name.IndexOf(KConstants.kOperationNamePlaceholder, 0) >= 0) {
                String opName = (String) data
                        .get_Renamed(KConstants.kOperationNameKey);
                if (opName == null)
                {
                    opName = getOpName(data);
                    
                    data.put(KConstants.kOperationNameKey, opName);
                }
                // Replace illegal chars - just in case
                opName = StringUtils.replaceIllegalChars(opName,
                        kIllegalResourceChars, kResourceReplacementChar);
                
                name = StringUtils.replace(name,
                        KConstants.kOperationNamePlaceholder, opName);
            }
            
            // The service name is not cached, so every expansion calls getServiceName and rewrites
            // the thread-local value.
            if(name.IndexOf(KConstants.kServiceNamePlaceholder, 0) >= 0) {
                name = StringUtils.replace(name,
                        KConstants.kServiceNamePlaceholder,
                        getServiceName(data));
            }
        }
        return name;
    }

    #endregion
}

}
