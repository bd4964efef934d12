/*
 * Supplies the agent's built-in connection settings. The parameterless constructor seeds a
 * connection order of DEFAULT together with a localhost host and the default TCP port. The
 * constructor that takes a defaults table adds none of these and relies on the given defaults.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.introscope.install;

namespace com.melsabex.introscope.agent
{
	/// <summary> <code>AgentProperties</code> contains the default system configuration,
    /// with the ability to override as needed.
    ///
    /// 
	/// </summary>
    public class DefaultAgentIndexedProperties:IndexedProperties
	{
		private const long serialVersionUID = 6022506282128762854L;

		public DefaultAgentIndexedProperties():base()
		{
			this.initialize();
		}

		public DefaultAgentIndexedProperties(PropertiesGlue defaults):base(defaults)
		{
		}

	    private void  initialize()
		{
			// The DEFAULT suffix on the host and port keys matches the connection order value
			// written below.
			String hostProp = "introscope.agent.enterprisemanager.transport.tcp.host.DEFAULT";
			String portProp = "introscope.agent.enterprisemanager.transport.tcp.port.DEFAULT";
			this.put("introscope.agent.enterprisemanager.connectionorder", "DEFAULT");
			this.put(hostProp, "localhost");
			this.put(portProp, IntegerGlue.toString(KIntroscopeConfigConstants.kDefaultAgentServerTCPPort));
		}
	}
}
