using com.melsabex.dotnetglue.javax.net.ssl;
using com.melsabex.isengard.api;
using com.melsabex.isengard.postofficehub.link.net;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using Xunit;

namespace melsabex.Agent.Tests.Isengard
{
	/// <summary>
	/// The socket factory of a server id as the agent's profile translation writes it
	/// ("client.socketfactory.&lt;id&gt;.&lt;channel&gt;"): the parser must find it, and an SSL factory
	/// must get the profile's properties (its certificate policy).
	/// </summary>
	public class SocketFactorySelectionTests
	{
		[Fact]
		public void ServerIdFactoryIsFoundAndGetsTheProperties()
		{
			IndexedProperties properties = new IndexedProperties();
			properties.setProperty("client.enabled.channel.1", "default");
			properties.setProperty("transport.tcp.host.1", "127.0.0.1");
			properties.setProperty("transport.tcp.port.1", "5263");
			properties.setProperty("client.socketfactory.1.default", typeof(SSLSocketFactory).FullName);
			properties.setProperty("agentManager.ssl.certPolicy", "AcceptLogWarning");
			ServerInstanceLocatorPropertiesParser parser = new ServerInstanceLocatorPropertiesParser(properties, true, "1", null, new SystemOutFeedbackChannel("SocketFactorySelectionTests", SeverityLevel.WARN));
			ServerInstanceLocator locator = parser.getServerInstanceLocator();
			Assert.True(locator.isSSLRequested());
			Assert.Equal(SSLContextGlue.CertificateValidationPolicy.AcceptLogWarning, locator.getSSLContext().getCertificateValidationPolicy());
		}
	}
}
