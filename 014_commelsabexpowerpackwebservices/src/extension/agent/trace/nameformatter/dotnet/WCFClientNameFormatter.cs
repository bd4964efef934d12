/*
 * Fills placeholders in a client-side WCF metric name with values taken by reflection from the
 * probed call's parameters and invocation object. Namespace, operation name and service name are
 * cached in the InvocationData after illegal characters are replaced, so later format calls for
 * the same invocation reuse them. URI, host, port and contract are read again on each call and
 * fall back to placeholder constants on failure. Finally the formatter writes the ShouldTrace flag
 * from the skip-namespace and skip-method settings, which the gated tracers check.
 */
using System;
using System.Reflection;
using System.ServiceModel;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.nameformatter.dotnet {

public class WCFClientNameFormatter : KConstants, INameFormatter {
    
    private readonly IAgent fAgent;
    private readonly IModuleFeedbackChannel fModule;
    
    public WCFClientNameFormatter(IAgent agent) {
        fAgent = agent;
        // The feedback channel is fetched once and used for all logging in this formatter.
        fModule = agent.IAgent_getModuleFeedback();
    }

    /// <summary>
    /// Finds a public or non-public instance field on the runtime type. A missing field leaves
    /// field null, so GetValue throws, and getOperationName and getOperationNamespace do not catch
    /// it.
    /// </summary>
    private Object getField(Object object_Renamed, String fieldName) {
        System.Type tClass = object_Renamed.GetType();
        FieldInfo field = tClass.GetField(fieldName, BindingFlags.NonPublic
            | BindingFlags.Public | BindingFlags.Instance);
        return field.GetValue(object_Renamed);
    }
    
    /// <summary>
    /// Tries the "name" field of parameter 1, then MethodName of parameter 0, then
    /// kDefaultNSplaceholder, so the result is never null.
    /// </summary>
    private String getOperationName(InvocationData data) {
        String name = null;
        Object proxyRuntime = null;
        
        // A count above 1 is required before index 1 can be read.
        if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 1) {
            proxyRuntime = data.getInvocationParameterAsObject(1);
        }
        else {
            fModule.debug("WCFClientNameFormatter::getOperationName() proxyRuntime is null due to InvocationData.getInvocationParameterAsObject(1) not available.");
        }
        
        if (proxyRuntime != null) {       
            name = (String) this.getField(proxyRuntime, "name");
        }
        
        // Parameter 0 is read only when present; otherwise the default placeholder is used.
        if (name == null && data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
        {
            // Parameter 0 must be an IMethodCallMessage or null.
            System.Runtime.Remoting.Messaging.IMethodCallMessage msg = 
            (System.Runtime.Remoting.Messaging.IMethodCallMessage)data.getInvocationParameterAsObject(0);
            if (msg != null) {
                name = msg.MethodName;
            }
        }
        if (name == null) {
            name = KConstants.kDefaultNSplaceholder;
        }
        return name;
        
    }
    
    /// <summary>
    /// Prefers the "action" field of parameter 1 with its last two path segments cut off. Next
    /// comes the ServiceContractAttribute namespace on the invocation object's interfaces, returned
    /// unchanged, and last the service name.
    /// </summary>
    private String getOperationNamespace(InvocationData data) {
        String opNamespace = null;
        Object proxyRuntime = null;
        // Only values taken from the action are trimmed below; reflected namespaces are returned
        // as found.
        bool fromAction = false;
        
        if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 1) {
            proxyRuntime = data.getInvocationParameterAsObject(1);
        }
        else {
            fModule.debug("WCFClientNameFormatter::getOperationNamespace() proxyRuntime is null due to InvocationData.getInvocationParameterAsObject(1) not available.");
        }
        if (proxyRuntime != null) {
            // the probe has access to the proxy and can read a well-formed WSDL url
            opNamespace = (String) this.getField(proxyRuntime, "action");
            fromAction = opNamespace != null && opNamespace.Length > 0;
        }

        if (opNamespace == null || opNamespace.Length == 0) {
            try {
                //the probe doesn't have proxy, use reflection to find out the namespace
                Object serviceChannel = data.getInvocationObject();
                // Reads the attribute only from interfaces, not inherited, on the channel's
                // runtime type.
                if (serviceChannel != null) {
                    Type clazz = serviceChannel.GetType();
                    Type[] interfaces = clazz.GetInterfaces();
                    foreach (Type iface in interfaces) {
                        MemberInfo minfo = iface;
                        Object[] attributes = minfo
                            .GetCustomAttributes(typeof (ServiceContractAttribute), false);
                        foreach (Object attr in attributes) {
                            ServiceContractAttribute webAttr = (ServiceContractAttribute) attr;
                            opNamespace = webAttr.Namespace;
                            if (opNamespace != null && opNamespace.Length > 0) {
                                fModule.debug("WCFClientNameFormatter::getOperationNamespace() uses first namespace found from reflection: "
                                        + opNamespace);
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception e) {
                // Exceptions are logged only at debug level, and the empty namespace falls through
                // to the service name.
                if (fModule.isDebugEnabled()) {
                    fModule.debug("WCFClientNameFormatter::getOperationNamespace() unable to determine operation namespace.");
                    fModule.debug(e.StackTrace);
                    fModule.debug(e.ToString());
                }
            }
        }     
         
        if (opNamespace != null && opNamespace.Length > 0) {          
            if (!fromAction) {
                return opNamespace;
            }
            // Worked example: action "ns/IService/GetData" becomes "ns/IService" here and then
            // "ns" at the second cut.
            int ind = opNamespace.LastIndexOf('/');
            if (ind > 0) {
                opNamespace = opNamespace.Substring(0, ind); 
            }
            else {
                // With no '/' past index 0, the action cannot be trimmed, so the service name is
                // used instead.
                opNamespace = this.getServiceName(data);
                return opNamespace;
            }
            
            // When the remaining value has no '/' past index 0, it is kept as is.
            ind = opNamespace.LastIndexOf('/');
            if (ind > 0) {
                opNamespace = opNamespace.Substring(0, ind);
            }            
        } else {
            opNamespace = this.getServiceName(data);
        }
        
        return opNamespace;
    }

    /// <summary>
    /// For an assembly-qualified TypeName such as "Ns.IOrders, Orders", the second comma-separated
    /// part is used: " Orders" becomes "Orders" after Trim. Precondition: parameter 0 is non-null
    /// and its TypeName contains a comma, otherwise this throws uncaught.
    /// </summary>
    private String getServiceName(InvocationData data) {
        String serviceName = null;
        
        // easier to get runtimeName from the message object and strip off the namespace
        if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0) {
            System.Runtime.Remoting.Messaging.IMethodCallMessage msg = 
            (System.Runtime.Remoting.Messaging.IMethodCallMessage)data.getInvocationParameterAsObject(0);        
            
            serviceName = msg.TypeName;
            char[] seperator = {','};
            serviceName = serviceName.Split(seperator)[1];
            serviceName = serviceName.Trim();
        }
        else {
            // Without parameters, falls back to the probe's runtime simple class name.
            fModule.debug("WCFClientNameFormatter::getServiceName() tries getRuntimeSimpleClassName() due to InvocationData.getInvocationParameterAsObject(0) not available.");
            
            try {
                serviceName = data.getProbeInformation().getProbeIdentification().getRuntimeSimpleClassName();
            }
            catch(Exception e) {
                if (fModule.isDebugEnabled()) {
                    fModule.debug("WCFClientNameFormatter::getServiceName() unable to determine service name.");
                    fModule.debug(e.StackTrace);
                    fModule.debug(e.ToString());
                }
            }
        }
        
        // A null or empty result becomes kDefaultNSplaceholder, so callers always get text.
        if (serviceName == null || serviceName.Length == 0) {
            serviceName = KConstants.kDefaultNSplaceholder;
        }
        return serviceName;
    }
    
    /// <summary>
    /// Looks up only public instance properties by name. A missing one throws, and the callers
    /// below catch it.
    /// </summary>
    private Object getPropertyValue(Object targetObject, String propertyName) {
        Type tClass = targetObject.GetType();
        PropertyInfo property = tClass.GetProperty(propertyName);
        return property.GetValue(targetObject, null);
    }
    
    /// <summary>
    /// Reads the channel's RemoteAddress through the invocation object's "serviceChannel" field.
    /// Any failure is logged as an error and the placeholder constant itself goes into the name.
    /// </summary>
    private String getServiceURI(InvocationData data) {
        try {
            Object serviceChannel = WSMUtils.getField(data.getInvocationObject(), "serviceChannel");
            Object remoteAddress = this.getPropertyValue(serviceChannel, "RemoteAddress");
            return remoteAddress.ToString();
        } catch (Exception e) {
            fModule.error(e);
        }
        return kServiceUriPlaceHolder;
    }

    /// <summary>
    /// Goes one level further than getServiceURI, through the address's "uri" field to its Host.
    /// </summary>
    private String getHostName(InvocationData data) {
        try {
            Object serviceChannel = WSMUtils.getField(data.getInvocationObject(), "serviceChannel");
            Object remoteAddress = this.getPropertyValue(serviceChannel, "RemoteAddress");
            Object uri = WSMUtils.getField(remoteAddress, "uri");
            Object host = this.getPropertyValue(uri, "Host");
            return (String) host;
        } catch (Exception e) {
            fModule.error(e);
        }
        return kHostNamePlaceHolder;
    }
    
    /// <summary>
    /// Same path as getHostName, but converts the Port value to text.
    /// </summary>
    private String getPort(InvocationData data) {
        try {
            Object serviceChannel = WSMUtils.getField(data.getInvocationObject(), "serviceChannel");
            Object remoteAddress = this.getPropertyValue(serviceChannel, "RemoteAddress");
            Object uri = WSMUtils.getField(remoteAddress, "uri");
            Object port = this.getPropertyValue(uri, "Port");
            return port.ToString();
        } catch (Exception e) {
            fModule.error(e);
        }
        return kPortPlaceHolder;
    }

    /// <summary>
    /// Reads "contractName" from the channel's "clientRuntime" field; the local is named port but
    /// holds the contract name.
    /// </summary>
    private String getContract(InvocationData data) {
        try {
            Object serviceChannel = WSMUtils.getField(data.getInvocationObject(), "serviceChannel");
            Object runtime = WSMUtils.getField(serviceChannel, "clientRuntime");
            Object port = WSMUtils.getField(runtime, "contractName");
            return port.ToString();
        } catch (Exception e) {
            fModule.error(e);
        }
        return kContractPlaceHolder;
    }

    /// <summary>
    /// Placeholders are handled in a fixed order: namespace, operation, service name, URI, host,
    /// port, contract. A null name is returned as null, and the ShouldTrace flag is then left
    /// unset.
    /// </summary>
    public String INameFormatter_format(String name, InvocationData data) {
        fModule.debug("WCFClientNameFormatter::INameFormatter_format: start formatting " + name);
        
        if (name != null) {
            String opNamespace = null;
            String opName = null;
            
            //get the operation namespace
            if (name.IndexOf(kNamespacePlaceholder, 0) >= 0) {
                // A value already stored for this invocation, by an earlier format call or other
                // code, is reused without recomputing.
                opNamespace = (String) data.get_Renamed(KConstants.kNamespaceKey);
                if (opNamespace == null) {
                    opNamespace = this.getOperationNamespace(data);
                    // Replace illegal chars - just in case
                    opNamespace = StringUtils.replaceIllegalChars(opNamespace,
                            kIllegalResourceChars, kResourceReplacementChar);
                    // The cleaned value is cached, so later calls get it without replacing
                    // characters again.
                    data.put(KConstants.kNamespaceKey, opNamespace);
                }             
                name = StringUtils.replace(name, kNamespacePlaceholder, opNamespace);
            }
            
            //get operation name
            if (name.IndexOf(kOperationNamePlaceholder, 0) >= 0) {
                opName = (String) data.get_Renamed(KConstants.kOperationNameKey);
                if (opName == null) {
                    opName = this.getOperationName(data);
                    // Replace illegal chars - just in case
                    opName = StringUtils.replaceIllegalChars(opName,
                            kIllegalResourceChars, kResourceReplacementChar);
                    data.put(KConstants.kOperationNameKey, opName);
                }                
                name = StringUtils.replace(name, kOperationNamePlaceholder, opName);
            }
            
            //get the service name
            if(name.IndexOf(kServiceNamePlaceholder, 0) >= 0) {
                String serviceName = (String) data
                        .get_Renamed(KConstants.kServiceNameKey);
                if (serviceName == null) {
                    serviceName = this.getServiceName(data);                    
                    // Replace illegal chars - just in case
                    serviceName = StringUtils.replaceIllegalChars(serviceName,
                            kIllegalResourceChars, kResourceReplacementChar);
                    data.put(KConstants.kServiceNameKey, serviceName);
                }                
                name = StringUtils.replace(name, kServiceNamePlaceholder, serviceName);
            }
            
            //get the service uri
            if(name.IndexOf(KConstants.kServiceUriPlaceHolder, 0) >= 0) {
                // Not cached; the reflection runs again on every format call.
                String uri = this.getServiceURI(data);
                uri = StringUtils.replaceIllegalChars(uri, kIllegalResourceChars, kResourceReplacementChar);
                name = StringUtils.replace(name, kServiceUriPlaceHolder, uri);
            }
            
            //get the service host
            if(name.IndexOf(KConstants.kHostNamePlaceHolder, 0) >= 0) {
                String host = getHostName(data);
                host = StringUtils.replaceIllegalChars(host, kIllegalResourceChars, kResourceReplacementChar);
                name = StringUtils.replace(name, kHostNamePlaceHolder, host);
            }
            
            //get the service port
            if(name.IndexOf(KConstants.kPortPlaceHolder, 0) >= 0) {
                String port = getPort(data);
                port = StringUtils.replaceIllegalChars(port, kIllegalResourceChars, kResourceReplacementChar);
                name = StringUtils.replace(name, kPortPlaceHolder, port);
            }
            
            // get the service contract
            if(name.IndexOf(KConstants.kContractPlaceHolder, 0) >= 0) {
                String contract = getContract(data);
                contract = StringUtils.replaceIllegalChars(contract, kIllegalResourceChars, kResourceReplacementChar);
                name = StringUtils.replace(name, kContractPlaceHolder, contract);
            }
            
            //do not trace if the namespace contains filtered operation
            if (opNamespace != null && opNamespace.Equals(KConstants.kSkipNamespace)) {
                //namespace should TYPICALLY always appear before method name for this to work
                //this allows you to set up configuration to avoid tracing on certain web service invocation
                if(opName == null) {
                    // opName is still null here when the name had no operation placeholder, so the
                    // cache is checked first.
                    opName = (String) data.get_Renamed(KConstants.kOperationNameKey);
                }
                if(opName == null) {
                    opName = this.getOperationName(data);
                    // Replace illegal chars - just in case
                    opName = StringUtils.replaceIllegalChars(opName,
                            kIllegalResourceChars, kResourceReplacementChar);
                    data.put(KConstants.kOperationNameKey, opName);
                }
                // Both values must match exactly to set the flag to false. A skip namespace with
                // any other method writes no flag, leaving any earlier value in place.
                if (opName != null && opName.Equals(KConstants.kSkipMethod)) {                   
                    data.put(KConstants.kShouldTrace, false);
                }
            }
            else {
                // This branch also runs when the name had no namespace placeholder, since
                // opNamespace is then null.
                data.put(KConstants.kShouldTrace, true);
            }
            
        }
        return name;
    }
}
}
