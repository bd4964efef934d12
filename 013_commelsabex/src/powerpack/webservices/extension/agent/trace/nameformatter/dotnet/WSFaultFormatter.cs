/*
 * Builds fault metric names from a SoapMessage by filling placeholders in the name.
 * {webservicetype} becomes Client or Server. The namespace, operation and service placeholders are
 * filled from the SOAP action, the reflected method, the proxy URL or the thread context. Each
 * part goes through WSMUtils.formatToBeResourceSafe, and the finished name gets a final pass from
 * DefaultNameFormatter.
 */
using System;
using System.Text;
using System.Web.Services.Protocols;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.webservices.dotnet;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.nameformatter.dotnet
{
	public class WSFaultFormatter : KConstants, INameFormatter
	{
		private readonly IAgent fAgent;

		private readonly DefaultNameFormatter fFormatter = new DefaultNameFormatter();

		private string OpNameSpace;

		private string OpName;

		/// <summary>
		/// Left unreplaced when the message is neither a client nor a server message.
		/// </summary>
		private const string kWebserviceType = "{webservicetype}";

		public  WSFaultFormatter(IAgent agent)
		{
			fAgent = agent;
		}

		/// <summary>
		/// Client messages use the proxy's Url and fall back to the thread-context service name
		/// when that is null or reading it throws. Server messages use the thread context, and any
		/// other message gives null before formatting.
		/// </summary>
		public  string getServiceName(SoapMessage message)
		{
			string serviceName = null;
			if (message is SoapClientMessage)
			{
				try
				{
					SoapClientMessage clientMessage = ((SoapClientMessage)message);
					serviceName = clientMessage.Client.Url;
				}
				catch (Exception e)
				{
					//just to catch null pointer exceptions if no values are observed
				}
				if ( (null == serviceName) )
				{
					serviceName = WSMThreadLocal.getServiceNameFromCurrentThreadContext();
				}
			}
			else
			{
				if (message is SoapServerMessage)
				{
					serviceName = WSMThreadLocal.getServiceNameFromCurrentThreadContext();
				}
			}
			serviceName = WSMUtils.formatToBeResourceSafe(serviceName);
			return serviceName;
		}

		public  string getNamespace(SoapMessage message)
		{
			string nameSpace = message.Action;
			// Takes the action up to its last '/', trimmed, e.g. "urn:calc/Add" gives "urn:calc".
			if (nameSpace != null && nameSpace.Length > 0)
			{
				int idx = nameSpace.LastIndexOf('/');
				if (idx > -1)
				{
					nameSpace = nameSpace.Substring(0, idx);
				}
				nameSpace = nameSpace.Trim();
			}
			// Fallbacks in order: the declaring type name, then the service name, which
			// getServiceName has already formatted.
			if ((null == nameSpace) || (String.Empty == nameSpace))
			{
				nameSpace = message.MethodInfo.DeclaringType.Name;
				if ((null == nameSpace) || (String.Empty == nameSpace))
				{
					fAgent.IAgent_getModuleFeedback().debug("WSFaultFormatter: both Action and DeclaringType are null/empty - so getting Service name as Namespace: " + nameSpace);
					return getServiceName(message);
				}
				else
				{
					fAgent.IAgent_getModuleFeedback().debug("WSFaultFormatter: Action is null/empty - so getting DeclaringType as Namespace: " + nameSpace);
				}
			}
			nameSpace = WSMUtils.formatToBeResourceSafe(nameSpace);
			return nameSpace;
		}

		public string getOperationName(SoapMessage message)
		{
			// The thread-context operation name wins; the reflected method name is used only when
			// it is null.
			string opName = KConstants.kUnknownOperationName;
			opName = WSMThreadLocal.getOpNameFromCurrentThreadContext();
			if (null == opName)
			{
				SoapMessage messageSafe = message;
				opName = messageSafe.MethodInfo.Name;
			}
			opName = WSMUtils.formatToBeResourceSafe(opName);
			return opName;
		}

		/// <summary>
		/// Splits on kURLTokens, drops empty pieces, appends kURLTokenReplacementString after each
		/// remaining piece and cuts the last character off the result. Null input, or a builder
		/// shorter than two characters, gives null.
		/// </summary>
		public static string formatURLToBeResourceSafe(string url)
		{
			string retVal = null;
			StringBuilder sb = new StringBuilder();
			if (url != null)
			{
                foreach (string token in url.Split(kURLTokens))
                {
                    if (!token.Equals(kEmptyString))
                    {
                        sb.Append(token).Append(kURLTokenReplacementString);
                    }
                }
				if (sb.Length < 2)
				{
					retVal = null;
				}
				else
				{
					string localestr = sb.ToString();
					retVal = localestr.Trim().Substring(0, localestr.Length - 1);
				}
            }
			return retVal;
		}

		/// <summary>
		/// Placeholders are replaced in a fixed order: type, namespace, operation, service. A null
		/// namespace or operation leaves its placeholder in place, and a null name skips all of
		/// them and goes straight to the default formatter.
		/// </summary>
		public string INameFormatter_format(string name, InvocationData data)
		{
			string opNameSpace = null;
			string opName = kUnknownOperationName;
			// This cast runs before the null check on name, so the invocation object must be a
			// SoapMessage even then.
			SoapMessage invocationObject = ((SoapMessage)data.getInvocationObject());
			if (name != null)
			{
				if (name.IndexOf(kWebserviceType) != -1)
				{
					if (invocationObject is SoapClientMessage)
					{
						name = StringUtils.replace(name, kWebserviceType, "Client");
					}
					else if (invocationObject is SoapServerMessage)
					{
						name = StringUtils.replace(name, kWebserviceType, "Server");
					}					
				}
				if (name.IndexOf(kNamespacePlaceholder, 0) >= 0)
				{
					opNameSpace = getNamespace(invocationObject);
					if (opNameSpace != null)
					{
						name = StringUtils.replace(name, kNamespacePlaceholder, opNameSpace);
					}
				}
				if (name.IndexOf(kOperationNamePlaceholder, 0) >= 0)
				{
					opName = getOperationName(invocationObject);
					if (opName != null)
					{
						name = StringUtils.replace(name, kOperationNamePlaceholder, opName);
					}
				}
				if (name.IndexOf(kServiceNamePlaceholder, 0) >= 0)
				{
					name = StringUtils.replace(name, kServiceNamePlaceholder, getServiceName(invocationObject));
				}
			}
			return fFormatter.INameFormatter_format(name, data);
		}
	}
}
