/*
 * Builds fault metric names like WSFaultFormatter, but reads every part from the probed method's
 * parameters instead of a SoapMessage. Parameter 1 is the namespace, 2 the operation name, 4 the
 * observation type and 5 the client message. Parts are made resource-safe with
 * WSMUtils.formatToBeResourceSafe before they replace the namespace, operation and service
 * placeholders, and DefaultNameFormatter makes the final pass.
 */
using System;
using System.Text;
using com.melsabex.introscope.agent;
using System.Web.Services.Protocols;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.webservices.dotnet;


namespace com.melsabex.powerpack.webservices.@extension.agent.trace.nameformatter.dotnet
{
	public class WSMFaultFormatter : KConstants, IWSNameFormatter, INameFormatter
	{
		private readonly IAgent fAgent;

        private readonly DefaultNameFormatter fFormatter = new DefaultNameFormatter();

		private string OpNameSpace;

		private string OpName;

		public  WSMFaultFormatter(IAgent agent)
		{
			fAgent = agent;
		}

		/// <summary>
		/// Parameter 4 must be a non-null string equal to kClientObservation or kServerObservation.
		/// Client calls use the proxy Url from parameter 5 and fall back to the thread context when
		/// that is null or fails. Server calls use the thread context, and any other value gives
		/// null before formatting.
		/// </summary>
		public  string getServiceName(InvocationData data)
		{
			string observationType = null;
			observationType = (string)data.getInvocationParameterAsObject(4);
			string serviceName = null;
			if (observationType.Equals(kClientObservation))
			{
				try
				{
					SoapClientMessage clientMessage = (SoapClientMessage)data.getInvocationParameterAsObject(5) ;
					serviceName = clientMessage.Client.Url;
				}
				catch (Exception e)
				{
				}
				if ((null == serviceName))
				{
					serviceName = WSMThreadLocal.getServiceNameFromCurrentThreadContext();
				}
			}
			else
			{
				if (observationType.Equals(kServerObservation))
				{
					serviceName = WSMThreadLocal.getServiceNameFromCurrentThreadContext();
				}
			}
			serviceName = WSMUtils.formatToBeResourceSafe(serviceName);
			return serviceName;
		}

		public  string getNamespace(InvocationData data)
		{
			string nameSpace = null;
			// A null namespace parameter falls back to the service name, already formatted.
			nameSpace = (string)data.getInvocationParameterAsObject(1);
			if (nameSpace != null)
			{
				nameSpace = WSMUtils.formatToBeResourceSafe(nameSpace);
			}
			else
			{
				return this.getServiceName(data);
			}
			return nameSpace;
		}

		public string getOperationName(InvocationData data)
		{
			string opName = KConstants.kUnknownOperationName;
			// Parameter 2 is cast to string, so it must be a string or null.
			opName = (string)data.getInvocationParameterAsObject(2);
			opName = WSMUtils.formatToBeResourceSafe(opName);
			return opName;
		}

		/// <summary>
		/// Same token-splitting routine as WSFaultFormatter.formatURLToBeResourceSafe.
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
		/// Unlike WSFaultFormatter, {webservicetype} is not handled here, and the namespace
		/// placeholder falls back to the service name when getNamespace returns null.
		/// </summary>
		public string INameFormatter_format(string name, InvocationData data)
		{
			string opNameSpace = null;
			string opName = kUnknownOperationName;
			if (name != null)
			{
				if (name.IndexOf(kNamespacePlaceholder, 0) >= 0)
				{
					opNameSpace = getNamespace(data);
					if (opNameSpace != null)
					{
						name = StringUtils.replace(name, kNamespacePlaceholder, opNameSpace);
					}
					else
					{
						name = StringUtils.replace(name, kNamespacePlaceholder, this.getServiceName(data));
					}
				}
				if (name.IndexOf(kOperationNamePlaceholder, 0) >= 0)
				{
					opName = getOperationName(data);
					if (opName != null)
					{
						name = StringUtils.replace(name, kOperationNamePlaceholder, opName);
					}
				}
				if (name.IndexOf(kServiceNamePlaceholder, 0) >= 0)
				{
					name = StringUtils.replace(name, kServiceNamePlaceholder, this.getServiceName(data));
				}
			}
			return fFormatter.INameFormatter_format(name, data);
		}
	}
}
