using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.webservices.dotnet;
using System;
using System.Web.Services.Protocols;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet
{
	/// <summary>
	/// Base class for server-side formatters. Subclasses supply the raw namespace, service and
	/// operation. This class caches them in the invocation data and substitutes them into names.
	/// </summary>
	public abstract class ANameFormatter : KConstants, IWSNameFormatter, INameFormatter
	{
		private IAgent fAgent;
		
		public abstract String getNamespace(InvocationData data);
		public abstract String getOperationName(InvocationData data);
		public abstract String getServiceName(InvocationData data);
		
		public ANameFormatter(IAgent agent)
		{
			this.fAgent = agent;
		}
		protected IAgent getAgent()
		{
			return fAgent;
		}
		/// <summary>
		/// Namespace and operation are resolved once per invocation and cached. The service name is
		/// looked up again every time its placeholder appears.
		/// </summary>
		public String  INameFormatter_format(String name, InvocationData data)
		{
			String nSpace = null;
			String operationName = null;
			if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
			{
				fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: INameFormatter_format is called");
			}
			if (name != null)
			{
				// resolve the namespace placeholder
				if (name.IndexOf(KConstants.kNamespacePlaceholder, 0) >= 0)
				{
					if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
					{
						fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: {namespace} found");
					}
					// check if it is already stored in the context
					nSpace = (String) data.get_Renamed(KConstants.kNamespaceKey);
					// The unknown marker is resolved again, so a later call can replace an earlier
					// failed lookup.
					if (nSpace == null || nSpace.Equals(KConstants.kUnknownNamespace))
					{
						// get namespace from activation or serviceaction or URI.
						nSpace = getNamespace(data);
						if (nSpace == null)
						{
							nSpace = KConstants.kDefaultNSplaceholder;
						}
                        // Made resource-safe before caching, so cached values never need to be
                        // formatted again.
                        nSpace = WSMUtils.formatToBeResourceSafe(nSpace);
						data.put(KConstants.kNamespaceKey, nSpace);
					}
					if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
					{
						fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: Namespace is " + nSpace);
					}
					// replace the {namespace} in the name with the namespace
					name = StringUtils.replace(name, KConstants.kNamespacePlaceholder, nSpace);
				}
				// resolve the service placeholder with service name.
				if (name.IndexOf(KConstants.kServiceNamePlaceholder, 0) >= 0)
				{
					//get the service from activation or serviceaction or URI
					name = StringUtils.replace(name, KConstants.kServiceNamePlaceholder, getServiceName(data));
				}
				// resolve the operation placeholder for the service
				if (name.IndexOf(KConstants.kOperationNamePlaceholder, 0) >= 0)
				{
					// check if it is already stored in the context
					operationName = (String) data.get_Renamed(KConstants.kOperationNameKey);
					// The operation name follows the same rule as the namespace: a missing or
					// unknown value is resolved again, and unknown is used if that still fails.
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
					if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
					{
						fAgent.IAgent_getModuleFeedback().debug(WSMUtils.getModule(), "ANameFormatter: Operation name is " + operationName);
					}
					// replace the {operationname} in the name with the operation name
					name = StringUtils.replace(name, KConstants.kOperationNamePlaceholder, operationName);
				}
			}
			return name;
		}
        /// <summary>
        /// Looks for a type by name in three places: the agent's load context, a type cached in the
        /// invocation data under the class name, and the assembly of the invocation object. A type
        /// that is found is cached under its name.
        /// </summary>
        public static System.Type getClassFromInvocationObjectLoader(System.String className, InvocationData data)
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
						logger.debug(WSMUtils.getModule(), "ANameFormatter: Invocation Data doesn't have " + className + " cached");
					}
				}
				else
				{
					//load the assembly from the invocation object assembly load
					myType = data.get_Renamed(className) as System.Type;
					if (myType != null && logger.isDebugEnabled())
					{
						logger.debug(WSMUtils.getModule(), "ANameFormatter: Type is found from invocation data object cache : " + myType.FullName);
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
							logger.debug(WSMUtils.getModule(), "ANameFormatter: Type is found from invocation data assembly loader: " + myType.FullName);
						}
					}
					else
					{
						if (logger.isDebugEnabled())
						{
							logger.debug(WSMUtils.getModule(), "ANameFormatter: Invocation Object assembly loader is null");
						}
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
			if (myType != null)
			{
				data.put(className, myType);
			}
			else
			{
				// This failure is logged only when debug logging is on, even though it is logged
				// at error level.
				if (logger.isDebugEnabled())
				{
					logger.error(WSMUtils.getModule(), "ANameFormatter: Type of the class " + className + " could not be found");
				}
			}
			return myType;
		}
	}
}
