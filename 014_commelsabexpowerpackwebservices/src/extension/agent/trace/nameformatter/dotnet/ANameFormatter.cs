/*
 * Abstract base for name formatters that expand placeholders in a metric name from per-invocation
 * web service data. INameFormatter_format substitutes {namespace}, {servicename} and
 * {operationname}. Namespace and operation name come from the invocation data when already cached;
 * otherwise the subclass's getNamespace or getOperationName supplies them, and they are made
 * resource safe and cached for later calls. The service name is requested from the subclass on
 * every call. The static helper resolves a type by name and caches the found Type in the
 * invocation data under that name.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet
{

	/// <summary>
	/// Subclasses implement the three lookups below, which INameFormatter_format calls only when
	/// the value it needs isn't already usable from the invocation data.
	/// </summary>
	public abstract class ANameFormatter:KConstants,IWSNameFormatter,INameFormatter
    
	{

		private IAgent fAgent;

		public abstract string getNamespace(InvocationData data);
        
        public abstract string getOperationName(InvocationData data);
        
        public abstract string getServiceName(InvocationData data);

        
		public ANameFormatter(IAgent agent)
		{
			fAgent = agent;
		}

		protected IAgent getAgent()
		{
			return fAgent;
		}

        /// <summary>
        /// A null name is returned as null, and a name without placeholders comes back unchanged.
        /// Placeholders are checked in the order namespace, service name, operation name, so a
        /// substituted value that itself contains a later placeholder is also expanded.
        /// </summary>
        public System.String INameFormatter_format(System.String name, InvocationData data)
		{

			System.String namespace_Renamed = null;
			System.String operationName = null;
            
			if (this.fAgent.IAgent_getModuleFeedback().isDebugEnabled())
            {
                this.fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: INameFormatter_format is called");
			}
			//return if the name does not have any tokens
			if (name != null)
			{
				if (name.IndexOf(com.melsabex.powerpack.webservices.dotnet.KConstants.kNamespacePlaceholder, 0) >= 0)
				{
					if (this.fAgent.IAgent_getModuleFeedback().isDebugEnabled())
                    {
                        this.fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: {namespace} found");
					}
					// A cached value equal to kUnknownNamespace is treated as missing, so the
					// subclass gets another chance to resolve it.
					namespace_Renamed = (System.String) data.get_Renamed(com.melsabex.powerpack.webservices.dotnet.KConstants.kNamespaceKey);
					//we're gonna store the 'resource-safe' namespace ==> return this to make caller break up the name by '|'s
					if (namespace_Renamed == null || namespace_Renamed.Equals(com.melsabex.powerpack.webservices.dotnet.KConstants.kUnknownNamespace))
					{
						if ((namespace_Renamed = this.getNamespace(data)) == null)
						{
							// If the subclass also returns null, "{classname}" becomes the
							// namespace, so "{namespace}|Op" turns into "{classname}|Op" before
							// the resource-safe formatting.
							namespace_Renamed = com.melsabex.powerpack.webservices.dotnet.KConstants.kDefaultNSplaceholder;
						}
                        // Only newly resolved values are formatted and cached; a value already
                        // cached is used as stored.
                        namespace_Renamed = WSMUtils.formatToBeResourceSafe(namespace_Renamed);
						data.put(com.melsabex.powerpack.webservices.dotnet.KConstants.kNamespaceKey, (System.Object) namespace_Renamed);
					}
					if (this.fAgent.IAgent_getModuleFeedback().isDebugEnabled())
                    {
                        this.fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: Namespace is " + namespace_Renamed);
                    }
					name = StringUtils.replace(name, com.melsabex.powerpack.webservices.dotnet.KConstants.kNamespacePlaceholder, namespace_Renamed);
				}
			
				
				if (name.IndexOf(com.melsabex.powerpack.webservices.dotnet.KConstants.kServiceNamePlaceholder, 0) >= 0)
				{
					// The service name is not cached, so getServiceName runs on every call whose
					// name contains this placeholder.
					name = StringUtils.replace(name, com.melsabex.powerpack.webservices.dotnet.KConstants.kServiceNamePlaceholder, getServiceName(data));
				}
			
				
				if (name.IndexOf(com.melsabex.powerpack.webservices.dotnet.KConstants.kOperationNamePlaceholder, 0) >= 0)
				{
					operationName = (System.String) data.get_Renamed(com.melsabex.powerpack.webservices.dotnet.KConstants.kOperationNameKey);
					//we're gonna store the 'resource-safe' name ==> return this to make caller break up the name by '|'s
					if (operationName == null || operationName.Equals(com.melsabex.powerpack.webservices.dotnet.KConstants.kUnknownOperationName))
					{
						// Follows the same pattern as the namespace, falling back to
						// kUnknownOperationName when the subclass returns null.
						if ((operationName = this.getOperationName(data)) == null)
						{
							operationName = com.melsabex.powerpack.webservices.dotnet.KConstants.kUnknownOperationName;
						}
						operationName = WSMUtils.formatToBeResourceSafe(operationName);
						data.put(com.melsabex.powerpack.webservices.dotnet.KConstants.kOperationNameKey, (System.Object) operationName);
					}
					if (this.fAgent.IAgent_getModuleFeedback().isDebugEnabled())
                    {
                        this.fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: Operation name is " + operationName);
                    }
					name = StringUtils.replace(name, com.melsabex.powerpack.webservices.dotnet.KConstants.kOperationNamePlaceholder, operationName);
				}
			}
			return name;
		}

		/// <summary>
		/// Tries three lookups and stops at the first hit: Type.GetType on the name, then a Type
		/// cached in the invocation data under that name, then the assembly of the invocation
		/// object's type. A found type is cached under className, and null is returned when all
		/// three fail.
		/// </summary>
		public static System.Type getClassFromInvocationObjectLoader(System.String className, InvocationData data)
		{
			System.Type cls = null;
			
            IModuleFeedbackChannel logger = com.melsabex.powerpack.webservices.dotnet.WSMUtils.getLogger();
			// Type.GetType with a name that is not assembly-qualified searches only the calling
			// assembly and mscorlib, so the later lookups cover types defined elsewhere.
			cls = System.Type.GetType(className);
			
            if (cls == null)
			{
                if (data.get_Renamed(className) == null)
                {
                    if (logger.isDebugEnabled())
                        logger.debug(WSMUtils.getModule(), "ANameFormatter: Invocation Data doesn't have " + className + " cached");
                }
                else
                {
                    // Takes the cached object as a Type. An entry stored by this method is a
                    // Type, so this gives the type it holds.
                    cls = data.get_Renamed(className) as System.Type;
                    // A cached entry that is not a Type gives null from the as-cast, and the
                    // search moves on to the invocation object's assembly.
                    if (cls != null)
                    {
                        if (logger.isDebugEnabled())
                            logger.debug(WSMUtils.getModule(), "ANameFormatter: Type is found from invocation data object cache : " + cls.FullName);
                    }
                }
				
			}
			
            if (cls == null)
			{
				System.Type invocationObject = data.getInvocationObject().GetType();
			    if (invocationObject != null)
				{
				    if (invocationObject.Assembly != null)
					{
                        // Only the assembly that defines the invocation object's type is searched.
                        cls =                                   invocationObject.Assembly.GetType(className);
                        if (cls != null)
                        {
                            if (logger.isDebugEnabled())
                                logger.debug(WSMUtils.getModule(), "ANameFormatter: Type is found from invocation data assembly loader: " + cls.FullName);
                        }
					}
					else
                    {
                        if (logger.isDebugEnabled())
                            logger.debug(WSMUtils.getModule(), "ANameFormatter: Invocation Object assembly loader is null");
                    }
				}
				else
                {
					if (logger.isDebugEnabled())
                    {
						logger.debug(WSMUtils.getModule(), "ANameFormatter: Type of the class " + className + " is not found from Invocation Object");
					}
				}
			}

            if (cls != null)
			{
				// The type is stored even when Type.GetType found it, so every later call for this
				// name finds it in the invocation data.
				data.put(className, (System.Object) cls);
			}
			else
            {
				// The failure is logged at error level, but only when debug logging is enabled.
				if (logger.isDebugEnabled())
                {
					logger.error(WSMUtils.getModule(), "ANameFormatter: Type of the class " + className + " could not be found");
				}
			}
			
            return cls;
		}
	}
}
