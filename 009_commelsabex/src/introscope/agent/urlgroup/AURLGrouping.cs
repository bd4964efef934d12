using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.urlgroup
{
	/// <summary>
	/// Names request URLs by the URL groups of one property prefix. The groups are read from the
	/// agent's properties when made and again whenever the configuration changes.
	/// </summary>
	public abstract class AURLGrouping
	{
		private readonly string fPropertyPrefix;
		private volatile URLGroupRuleContainer fRules;

		protected AURLGrouping(IAgent agent, string propertyPrefix)
		{
			fPropertyPrefix = propertyPrefix;
			fRules = new URLGroupRuleContainer(agent.IAgent_getIndexedProperties(), propertyPrefix);
			agent.addConfigurationListener(new RuleReloadingListener(this));
		}

		/// <summary>
		/// The name of the URL's group (see URLGroupRuleContainer); never null.
		/// </summary>
		public virtual string GetNormalizedURL(string protocol, string host, int port, string path, MapGlue parameters)
		{
			return GetNormalizedURL(protocol, host, port, path, parameters, false);
		}

		/// <summary>
		/// With matchQuery the group's path prefixes also see the "URL Query" parameter.
		/// </summary>
		public virtual string GetNormalizedURL(string protocol, string host, int port, string path, MapGlue parameters, bool matchQuery)
		{
			return fRules.getGroupName(protocol, host, port, path, parameters, matchQuery);
		}

		private class RuleReloadingListener : IConfigurationListener
		{
			private readonly AURLGrouping fGrouping;

			internal RuleReloadingListener(AURLGrouping grouping)
			{
				fGrouping = grouping;
			}

			public virtual void onChange(IndexedProperties newProps)
			{
				fGrouping.fRules = new URLGroupRuleContainer(newProps, fGrouping.fPropertyPrefix);
			}
		}
	}
}
