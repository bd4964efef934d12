/*
 * Expands metric name templates with details of the traced socket. The {hostname}, {hostip} and
 * {port} placeholders are filled from the socket's cached SocketData, or from default values when
 * the socket has no entry.
 */
using System.Net.Sockets;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.probe;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.socket
{
	public sealed class SocketNameFormatter : INameFormatter
	{
		public const string kHostNamePlaceHolder = "{hostname}";
		public const string kHostIpPlaceHolder = "{hostip}";
		public const string kPortPlaceHolder = "{port}";
		public const string kHostNameDefaultValue = "UnknownHost";
		public const string kHostIpDefaultValue = "0.0.0.0";
		public const string kPortDefaultValue = "0";
		private readonly IAgent fAgent;

		public SocketNameFormatter(IAgent agent)
		{
			fAgent = agent;
		}

		/// <summary>
		/// A null name is returned unchanged. Each placeholder is replaced only if it appears. For
		/// example, "Sockets|{hostname}:{port}" with host name srv and port 8080 becomes
		/// "Sockets|srv:8080".
		/// </summary>
		public string INameFormatter_format(string name, InvocationData data)
		{
			if (name != null)
			{
				string hostName = "UnknowHost";
				string hostIp = kHostIpDefaultValue;
				string port = "0";
				Socket socket = (Socket)data.getInvocationObject();
				SocketData sockData = SocketTracer.getSocketData(socket);
				// Without cached data the defaults stay in place; the host IP default is 0.0.0.0.
				if (sockData != null)
				{
					hostIp = sockData.getHost();
					hostName = sockData.getHostName();
					port = System.Convert.ToString(sockData.getPort());
				}
				else
				{
					if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
					{
						fAgent.IAgent_getModuleFeedback().debug(sModule, "Socket data null for socket");
					}
				}
				if (name.IndexOf(kHostNamePlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kHostNamePlaceHolder, hostName);
				}
				if (name.IndexOf(kHostIpPlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kHostIpPlaceHolder, hostIp);
				}
				if (name.IndexOf(kPortPlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kPortPlaceHolder, port);
				}
			}
			return name;
		}


		/// <summary>
		/// The debug call above reads this static field, which the static initializer sets before
		/// any instance method runs.
		/// </summary>
		private static Module sModule = new Module("SocketNameFormatter");
	}
}
