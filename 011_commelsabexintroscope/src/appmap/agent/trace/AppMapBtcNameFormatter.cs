/*
 * Name formatter plugin whose format result is one fixed string, whatever name and invocation data
 * it receives; the stored agent is not read here.
 */
using System;

namespace com.melsabex.introscope.appmap.agent.trace
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using IOSGiClassPlugin = com.melsabex.introscope.agent.activation.IOSGiClassPlugin;
	using IOSGiPlugin = com.melsabex.introscope.agent.activation.IOSGiPlugin;
	using INameFormatter = com.melsabex.introscope.agent.trace.INameFormatter;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using Module = com.melsabex.util.feedback.Module;

	public class AppMapBtcNameFormatter : INameFormatter, IOSGiClassPlugin
	{
		private const string kName = "AppMapBtcNameFormatter";
		private static readonly Module kModule = new Module("AppMapBtcNameFormatter");

		internal IAgent fAgent;

		public AppMapBtcNameFormatter(IAgent agent)
		{
			fAgent = agent;
		}

		public AppMapBtcNameFormatter()
		{
		}

		public virtual string INameFormatter_format(string name, InvocationData data)
		{
			return "UseBizDefSupportBean";
		}

		public virtual System.Type getPluginClass()
		{
			return typeof(AppMapBtcNameFormatter);
		}

		public virtual string getName()
		{
			// Returns the full type name, so the plugin name follows any rename or namespace move
			// of this class.
			return typeof(AppMapBtcNameFormatter).FullName;
		}

	}
}
