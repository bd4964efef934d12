using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.runtime.dotnet.enterprise;
using com.melsabex.introscope.agent.server.property;
using com.melsabex.introscope.install;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

namespace melsabex.Agent.Tests.Agent
{
	[CollectionDefinition("Agent profile", DisableParallelization = true)]
	public class AgentProfileCollection
	{
	}

	/// <summary>
	/// The agent reads its profile from the file the com.melsabex.introscope.agentProfile variable
	/// names (the variables reach the agent as system properties), else from IntroscopeAgent.profile
	/// in the working folder, else it runs on its built-in defaults (one Enterprise Manager,
	/// localhost:5001); relative names resolve against where the profile was found.
	/// </summary>
	[Collection("Agent profile")]
	public class AgentProfileTests
	{
		private const string kNameKey = "introscope.agent.agentName";

		[Fact]
		public void ProfileComesFromTheVariableThenTheWorkingFolderThenTheDefaults()
		{
			string root = Path.Combine(Path.GetTempPath(), "a3-profile-" + Guid.NewGuid().ToString("N"));
			string workingFolder = Directory.CreateDirectory(Path.Combine(root, "work")).FullName;
			string emptyFolder = Directory.CreateDirectory(Path.Combine(root, "empty")).FullName;
			string namedProfile = Path.Combine(root, "named.profile");
			File.WriteAllText(namedProfile, kNameKey + "=FromVariable\n");
			File.WriteAllText(Path.Combine(workingFolder, KIntroscopeConfigConstants.kDefaultAgentProfileFileName), kNameKey + "=FromWorkingFolder\n");
			string variable = KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower();
			string oldFolder = Environment.CurrentDirectory;
			try
			{
				Environment.CurrentDirectory = workingFolder;
				SystemGlue.setProperty(variable, namedProfile);
				IAgent agent = newAgent();
				Assert.Equal("FromVariable", agent.IAgent_getIndexedProperties().getProperty(kNameKey));
				Assert.Equal(namedProfile, agent.IAgent_getConfigurationResource().IResource_getLocation());

				removeSystemProperty(variable);
				agent = newAgent();
				Assert.Equal("FromWorkingFolder", agent.IAgent_getIndexedProperties().getProperty(kNameKey));
				Assert.Equal(Path.Combine(workingFolder, KIntroscopeConfigConstants.kDefaultAgentProfileFileName), agent.IAgent_getConfigurationResource().IResource_getLocation());

				Environment.CurrentDirectory = emptyFolder;
				agent = newAgent();
				Assert.Null(agent.IAgent_getIndexedProperties().getProperty(kNameKey));
				Assert.Equal("DEFAULT", agent.IAgent_getIndexedProperties().getProperty("introscope.agent.enterprisemanager.connectionorder"));
				Assert.Equal("5001", agent.IAgent_getIndexedProperties().getProperty("introscope.agent.enterprisemanager.transport.tcp.port.DEFAULT"));
				Assert.Equal(Path.Combine(emptyFolder, KIntroscopeConfigConstants.kDefaultAgentProfileFileName), agent.IAgent_getConfigurationResource().IResource_getLocation());
			}
			finally
			{
				removeSystemProperty(variable);
				Environment.CurrentDirectory = oldFolder;
				Directory.Delete(root, true);
			}
		}

		/// <summary>
		/// agentManager.url values: the scheme picks the socket factory (tcp without one), the
		/// scheme's usual port stands in for a missing one, extensions add schemes, and an unknown
		/// scheme leaves the property without a value (the legacy keys then apply).
		/// </summary>
		[Fact]
		public void ServerUrlGivesHostPortAndSocketFactoryOfItsScheme()
		{
			AgentShimFeedbackChannel feedback = new AgentShimFeedbackChannel();
			ServerUrlProperty plain = new ServerUrlProperty("agentManager.url.1", "em.example:6001", feedback);
			Assert.True(plain.hasValue());
			Assert.Equal("em.example", plain.getHost());
			Assert.Equal("6001", plain.getPort());
			Assert.Equal(KIntroscopeConfigConstants.kAgentServerTCPSocketFactory, plain.getSocketFactory());

			ServerUrlProperty https = new ServerUrlProperty("agentManager.url", "https://em.example", feedback);
			Assert.Equal("443", https.getPort());
			Assert.Equal(KIntroscopeConfigConstants.kAgentServerHttpsSocketFactory, https.getSocketFactory());

			Assert.False(new ServerUrlProperty("agentManager.url", "a3test://em.example:7", feedback).hasValue());
			ServerUrlProperty.AddScheme("a3test", "com.example.A3TestSocketFactory");
			ServerUrlProperty added = new ServerUrlProperty("agentManager.url", "a3test://em.example:7/transport", feedback);
			Assert.Equal("7", added.getPort());
			Assert.Equal("com.example.A3TestSocketFactory", added.getSocketFactory());

			Assert.False(new ServerUrlProperty("agentManager.url", null, feedback).hasValue());
		}

		/// <summary>
		/// A profile value that isn't of its type: the agent logs, in the words of its bundles, the
		/// property, the value and the default it uses instead (as LeakHunter's settings read it).
		/// </summary>
		[Fact]
		public void MalformedProfileValueIsReportedWithItsPropertyValueAndDefault()
		{
			string profile = Path.Combine(Path.GetTempPath(), "a3-malformed-" + Guid.NewGuid().ToString("N") + ".profile");
			File.WriteAllText(profile, "introscope.agent.leakhunter.pollPeriodInSeconds=fast\n");
			string variable = KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower();
			MemoryAppender log = new MemoryAppender();
			Logger logger = (Logger) ((Hierarchy) log4net.LogManager.GetRepository(typeof(IAgent).Assembly)).GetLogger("IntroscopeAgent");
			try
			{
				SystemGlue.setProperty(variable, profile);
				IAgent agent = newAgent();
				logger.AddAppender(log);
				Assert.Equal(15, agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty("introscope.agent.leakhunter.pollPeriodInSeconds", 15, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer()));
				string expected = "The value fast of introscope.agent.leakhunter.pollPeriodInSeconds is not an integer above zero: using 15";
				// the agent logs on its own thread
				for (int i = 0; i < 50 && !Array.Exists(log.GetEvents(), e => e.RenderedMessage == expected); i++)
				{
					System.Threading.Thread.Sleep(100);
				}
				Assert.Contains(expected, Array.ConvertAll(log.GetEvents(), e => e.RenderedMessage));
			}
			finally
			{
				logger.RemoveAppender(log);
				removeSystemProperty(variable);
				File.Delete(profile);
			}
		}

		private static IAgent newAgent()
		{
			return new DotNet11EnterpriseAgent(new AgentShimFeedbackChannel(), "AgentProfileTests");
		}

		private static void removeSystemProperty(string key)
		{
			PropertiesGlue current = SystemGlue.getProperties();
			PropertiesGlue kept = new PropertiesGlue();
			EnumerationGlue names = current.propertyNames();
			while (names.hasMoreElements())
			{
				string name = (string) names.nextElement();
				if (name != key)
				{
					kept.setProperty(name, current.getProperty(name));
				}
			}
			SystemGlue.setProperties(kept);
		}
	}
}
