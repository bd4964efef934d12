/*
 * Resolves placeholders in client-side web service metric names, using the proxy object being
 * invoked. INameFormatter_format replaces {namespace}, {servicename} and {operationname} in that
 * order. It caches the namespace and operation name in the invocation data so that later names in
 * the same invocation reuse them. It then fills {hostname} and {port} from the proxy's Url
 * property, read through reflection. The namespace comes from a field reached reflectively on the
 * SOAP client, with the service URL as fallback, and the operation name comes from a method on a
 * name cache type loaded by its full name. The lookup helpers log their failures and return
 * defaults instead of throwing.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet;
using System.Web.Services.Protocols;
using com.melsabex.powerpack.webservices.dotnet;
using System.Web.Services;
using System.Reflection;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet
{
	/// <summary>
	/// Stands alone rather than deriving from ANameFormatter. It adds host and port resolution and
	/// supplies its own namespace, service and operation lookups.
	/// </summary>
	public class ClientNameFormatter : KConstants, IWSNameFormatter, INameFormatter
	{
        private readonly IAgent fAgent   = null;
		/// <summary>
		/// Used for the logging in format and getUrl; the other lookup helpers log through
		/// getAgent() instead.
		/// </summary>
		private readonly IModuleFeedbackChannel fModule = null;

		public ClientNameFormatter(IAgent agent)
		{
			fAgent = agent;
			fModule = agent.IAgent_getModuleFeedback();
		}

		protected IAgent getAgent()
		{
			return fAgent;
		}

		public String INameFormatter_format(String name, InvocationData data)
		{
			String nSpace = null;
			String operationName = null;

			fModule.debug(WSMUtils.getModule(), "ClientNameFormatter: INameFormatter_format is called.");

			if (name != null)
			{
				// resolve the namespace placeholder
				if (name.IndexOf(KConstants.kNamespacePlaceholder, 0) >= 0)
				{
					if (fModule.isDebugEnabled())
					{
						fModule.debug(WSMUtils.getModule(), "ClientNameFormatter: {namespace} found");
					}
					// A cached namespace is reused unless it is null or equals "UnknownNamespace".
					// A fresh lookup is made resource safe and stored under the namespace key,
					// where WebServiceBlamePointTracer's parameter callback also reads it.
					nSpace = (String) data.get_Renamed(KConstants.kNamespaceKey);
					if (nSpace == null || nSpace.Equals(KConstants.kUnknownNamespace))
					{
						nSpace = getNamespace(data);
                        if (nSpace == null)
						{
						nSpace = KConstants.kDefaultNSplaceholder;
						}
                        nSpace = WSMUtils.formatToBeResourceSafe(nSpace);
						data.put(KConstants.kNamespaceKey, nSpace);
					}
					if (fModule.isDebugEnabled())
					{
						fModule.debug(WSMUtils.getModule(), "ClientNameFormatter: Namespace is " + nSpace);
					}
					name = StringUtils.replace(name, KConstants.kNamespacePlaceholder, nSpace);
				}

				// resolve the service placeholder
				if (name.IndexOf(KConstants.kServiceNamePlaceholder, 0) >= 0)
				{
					// get the service from activation or serviceaction or URI.
					name = StringUtils.replace(name, KConstants.kServiceNamePlaceholder, getServiceName(data));
				}
				
                // resolve the operation placeholder for the service
				if (name.IndexOf(KConstants.kOperationNamePlaceholder, 0) >= 0)
				{
					// check if it is already stored in the context
					operationName = (String) data.get_Renamed(KConstants.kOperationNameKey);

					// Same caching rule as for the namespace: a stored value is reused unless it
					// equals "UnknownOperationName", and in that case the name cache is queried
					// again on each call.
					if (operationName == null || operationName.Equals(KConstants.kUnknownOperationName))
					{
						// get operation name from activation or serviceaction or URI
						operationName = getOperationName(data);
                        if (operationName == null)
						{
							operationName = KConstants.kUnknownOperationName;
						}
                        operationName = WSMUtils.formatToBeResourceSafe(operationName);
						data.put(KConstants.kOperationNameKey, operationName);
					}
					if (fModule.isDebugEnabled())
					{
						fModule.debug(WSMUtils.getModule(), "ClientNameFormatter: Operation name is " + operationName);
					}
					// replace the {operationname} in the name with the operation name
					name = StringUtils.replace(name, KConstants.kOperationNamePlaceholder, operationName);
				}

                // Host and port are resolved only when there is an invocation object to read the
                // Url from. The URL is fetched and parsed whether or not the name holds those
                // placeholders.
                if (data != null && data.getInvocationObject() != null)
                {
                    String instanceName = null;
                    String urlString = getUrl( data );
                    
                    this.fModule.debug( "ClientNameFormatter::INameFormatter_format: URL=" + urlString );
                
                    // The parsed URI supplies the host and port. For the fallback URL that getUrl
                    // returns on failure, that gives localhost and port 80, because the URI fills
                    // in the http default when no port is written.
                    System.Uri uriObj = new Uri(urlString);
                    
                    // host
                    if (name.IndexOf(KConstants.kHostNamePlaceHolder,0) >= 0)
                    {
                        // Colons in the host are replaced with '_' for use in a resource name; for
                        // example, a host "a:b" becomes "a_b".
                        instanceName = StringUtils.replaceIllegalChars(uriObj.Host,
                                                                       KConstants.kIllegalResourceChars,
                                                                       KConstants.kResourceReplacementChar);
                        name = StringUtils.replace(name, KConstants.kHostNamePlaceHolder, instanceName);
                    }

                    // port
                    if ( name.IndexOf( KConstants.kPortPlaceHolder, 0 ) >= 0 )
                    {
                        // Uri.Port is an integer and is turned into its decimal text first; for
                        // example, an explicit port 8080 gives "8080".
                        instanceName = StringUtils.replaceIllegalChars( uriObj.Port.ToString(),
                                                                        KConstants.kIllegalResourceChars,
                                                                        KConstants.kResourceReplacementChar );
                        name = StringUtils.replace( name, KConstants.kPortPlaceHolder, instanceName );
                    }
                }
                else
                {
                    this.fModule.debug( "ClientNameFormatter::INameFormatter_format: invocation data is not available." );
                }
			}
            else
            {
                fModule.debug("ClientNameFormatter::INameFormatter_format: name argument is null");
            }

			return name;
		}

		/// <summary>
		/// Reads a public instance property by reflection. If the type has no such property,
		/// GetProperty yields null and the call throws, which getUrl catches.
		/// </summary>
		private Object getPropertyValue(Object targetObject, String propertyName)
		{
			Object value = targetObject.GetType().GetProperty(propertyName).GetValue(targetObject, null);
			return value;
		}

        /// <summary>
        /// A missing Url property or a null value raises an exception that is logged. A default
        /// local URL is then returned, so a Uri can still be built from the result.
        /// </summary>
        private String getUrl(InvocationData data)
        {
            try
            {
                Object o = getPropertyValue( data.getInvocationObject(), "Url" );
                return o.ToString();
            }
            catch ( Exception ex )
            {
                fModule.error( ex );
            }

            // in error case, we return the default
            return "http://localhost/";
        }

        /// <summary>
        /// Looks for a type by full name in three places and stops at the first hit: Type.GetType,
        /// then a Type cached in the invocation data under the class name, then the assembly of the
        /// invocation object's own type. Any type found is written back under the class name, so
        /// later calls in the same invocation find it through the cache step.
        /// </summary>
        private static System.Type getClassFromInvocationObjectLoader(System.String className, InvocationData data)
		{
			System.Type myType = null;
			IModuleFeedbackChannel logger = WSMUtils.getLogger();
			//try loading from the assembly loaded in the context the agent assemblies are present
			myType = System.Type.GetType(className);
			if (myType == null)
			{
				// try to load the classes from the cached data
				if (data.get_Renamed(className) == null)
				{
					if (logger.isDebugEnabled())
					{
						logger.debug(WSMUtils.getModule(), "ClientNameFormatter: Invocation Data doesn't have " + className + " cached");
					}
				}
				else
				{
					//load the assembly from the invocation object assembly load
					myType = data.get_Renamed(className) as System.Type;
					// The 'as' cast leaves myType null when something other than a Type is stored
					// under that key, so the assembly lookup below still runs.
					if (myType != null && logger.isDebugEnabled())
					{
						logger.debug(WSMUtils.getModule(), "ClientNameFormatter: Type is found from invocation data object cache : " + myType.FullName);
					}
				}
			}
			if (myType == null)
			{
				// try to get the type from the main application
				System.Type invocationObject = (System.Type) data.getInvocationObject().GetType();
				if (invocationObject != null)
				{
					if (invocationObject.Assembly != null)
					{
						myType = invocationObject.Assembly.GetType(className);
						if (myType != null && logger.isDebugEnabled())
						{
							logger.debug(WSMUtils.getModule(), "ClientNameFormatter: Type is found from invocation data assembly loader: " + myType.FullName);
						}
					}
					else
					{
						if (logger.isDebugEnabled())
						{
							logger.debug(WSMUtils.getModule(), "ClientNameFormatter: Invocation Object assembly loader is null");
						}
					}
				}
				else
				{
					if (logger.isDebugEnabled())
					{
						logger.debug(WSMUtils.getModule(), "ClientNameFormatter: Type of the class " + className + " is not found from Invocation Object");
					}
				}
			}
			if (myType != null)
			{
                data.put(className, myType);
            }
            else
            {
				if (logger.isDebugEnabled())
				{
					logger.error(WSMUtils.getModule(), "ClientNameFormatter: Type of the class " + className + " could not be found");
				}
			}
			return myType;
		}

        /// <summary>
        /// The invocation object must be a WebClientProtocol. A failed cast or property read is
        /// logged, and it leads to the "{classname}" placeholder being returned, as a null Url
        /// does.
        /// </summary>
        private String getServiceName(InvocationData data)
        {
            String url = null;
            try
            {
                WebClientProtocol clientProtocol = (WebClientProtocol)data.getInvocationObject();
                url = clientProtocol.Url;

                if (url != null)
                {
                    //trim the url trailine "/" and replace chars
                    url = WSMUtils.formatToBeResourceSafe(url);
                }
            }
            catch (Exception ex)
            {
                this.getAgent().IAgent_getModuleFeedback().info(WSMUtils.getModule(),
                          "[ClientNameFormatter::getServiceName] Unable to determine service name.");
                this.getAgent().IAgent_getModuleFeedback().debug(WSMUtils.getModule(), ex.StackTrace);
            }

            if (url != null)
            {
                return url;
            }

            // in error case, we return the default
            return KConstants.kDefaultNSplaceholder;
        }

		/// <summary>
		/// Casts the invocation object to SoapHttpClientProtocol, reads its "clientType" field from
		/// a base type, and takes that object's "serviceNamespace" field. If any step fails or
		/// yields null, the service name is used instead, so the result is the namespace, the
		/// resource-safe URL or "{classname}".
		/// </summary>
		public String getNamespace(InvocationData data)
		{
			String nameSpace = null;
			Object invocationObject = (Object) data.getInvocationObject();
			try
			{
				// For the Java Agent, the object passd intot this method cast into an Apache "Service" class, but
				// no such class exists in .NET.  This class has an attribute called "serviceNamespace", which
				// is what we are looking for.  Here we cast the invocation object to the proper
				// .NET class and then read the desired attribute.

                SoapHttpClientProtocol client = (SoapHttpClientProtocol)invocationObject;

				Object clientType = WSMUtils.getFieldFromBaseType(client, "clientType");
                if (clientType != null)
                {
                    nameSpace = (String)WSMUtils.getField(clientType, "serviceNamespace");
                }
            }
            catch (Exception e)
            {
                this.getAgent().IAgent_getModuleFeedback().info(WSMUtils.getModule(), "[ClientNameFormatter::getNamespace] Unable to determine operation namespace.");
                this.getAgent().IAgent_getModuleFeedback().debug(WSMUtils.getModule(), e.StackTrace);
            }
            if (nameSpace == null)
            {
                return this.getServiceName(data);
            }
            return nameSpace;
        }

        /// <summary>
        /// Finds the name cache type through getClassFromInvocationObjectLoader and calls its
        /// getClientOperationName method through WSMUtils. Errors are logged at error level, and a
        /// null result becomes "UnknownOperationName", so this never returns null.
        /// </summary>
        public String getOperationName(InvocationData data)
        {
            String operationName = null;
            try
            {
                Type nameCacheClass = getClassFromInvocationObjectLoader( "com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet.WSNameCache", data);
                operationName = (String)WSMUtils.invokeMethodOnClass(nameCacheClass, "getClientOperationName");
             }
            catch (Exception e)
            {
                this.getAgent().IAgent_getModuleFeedback().error(WSMUtils.getModule(), e.Message);
                this.getAgent().IAgent_getModuleFeedback().error(WSMUtils.getModule(), e.StackTrace);
            }
            if (operationName == null)
            {
                return KConstants.kUnknownOperationName;
            }
            return operationName;
        }
    }
}
