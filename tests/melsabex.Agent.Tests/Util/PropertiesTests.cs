/*
 * Checks how agent settings are parsed and looked up. A fixed profile text is loaded into
 * IndexedProperties and read back through plain, trimmed, typed, indexed and substituted readers.
 * IndexedProperties defaults and copies are checked separately, as is MultiPropertyKeyAdapter's
 * renaming of a mapped key, also when a system property of the same name is empty. A last test
 * encodes probe tracer parameters with AttributeListing and decodes them again.
 */
using System.IO;
using System.Text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The agent profile as IndexedProperties reads it, and the tracer parameters of a probe
	/// (AttributeListing) as the probe builder writes them and the agent reads them back.
	/// </summary>
	public class PropertiesTests
	{
		/// <summary>
		/// Covers both comment markers, trailing spaces, a backslash continuation, escapes, a ${}
		/// reference, a malformed boolean, a negative number and indices 0, 1, 2 and 10, where 2 is
		/// blank.
		/// </summary>
		private const string kProfile =
			"# Agent profile\n" +
			"! another comment\n" +
			"introscope.agent.customProcessName = Shop Front  \n" +
			"introscope.agent.enabled=TRUE\n" +
			"introscope.agent.broken.flag=maybe\n" +
			"introscope.agent.interval=-3\n" +
			"introscope.agent.limit=  12 \n" +
			"introscope.agent.leakhunter.ignore.0=java.util.*\n" +
			"introscope.agent.leakhunter.ignore.2=   \n" +
			"introscope.agent.leakhunter.ignore.10=org.\\\n" +
			"        apache.*\n" +
			"introscope.agent.leakhunter.ignore.1=System.Collections.*\n" +
			"introscope.agent.agentName=${introscope.agent.customProcessName}-Agent\n" +
			"introscope.agent.log.path=C\\:\\\\logs\\tdir\n" +
			"introscope.agent.hosts=a, b,,c ,\n";

		private static IndexedProperties load(string text)
		{
			IndexedProperties properties = new IndexedProperties();
			// Loads from a stream of ISO-8859-1 bytes, so the text goes through the same
			// byte-level loader a profile file does.
			properties.load(new MemoryStream(Encoding.GetEncoding("ISO-8859-1").GetBytes(text)));
			return properties;
		}

		[Fact]
		public void ProfileIsReadWithTypedAndIndexedReaders()
		{
			IndexedProperties properties = load(kProfile);
			SystemOutFeedbackChannel feedback = new SystemOutFeedbackChannel("PropertiesTests");

			Assert.Equal("Shop Front", properties.getTrimmedProperty("introscope.agent.customProcessName"));
			// The profile line reads C\:\\logs\tdir, so the escaped colon becomes a colon, the
			// double backslash one backslash and \t a tab.
			Assert.Equal("C:\\logs\tdir", properties.getProperty("introscope.agent.log.path"));
			Assert.True(properties.getBooleanProperty("introscope.agent.enabled"));
			// The non-safe reader gives false for "maybe" even though the default passed is true.
			Assert.False(properties.getBooleanProperty("introscope.agent.broken.flag", true));
			// a malformed value is reported and gives the default
			Assert.True(properties.safeGetBooleanProperty("introscope.agent.broken.flag", true, feedback, null));
			// -3 is an int but not positive, so 7 comes back; the plain int reader at the next
			// line keeps -3.
			Assert.Equal(7, properties.safeGetPositiveIntProperty("introscope.agent.interval", 7, feedback, null));
			Assert.Equal(-3, properties.safeGetIntProperty("introscope.agent.interval", 7, feedback, null));
			Assert.Equal(12, properties.safeGetNonNegativeIntProperty("introscope.agent.limit", 0, feedback, null));
			// "a, b,,c ," gives three items: each is trimmed and the empty ones are dropped.
			Assert.Equal(new string[] { "a", "b", "c" }, properties.safeGetSeparatedProperty("introscope.agent.hosts", ","));

			// indices in number order, continuation joined, empty values left out
			Assert.Equal(new string[] { "java.util.*", "System.Collections.*", "org.apache.*" },
				properties.getAndCondenseAllTrimmedIndexedProperties("introscope.agent.leakhunter.ignore"));
			// The highest index in use is 10, so the new entry gets index 11.
			properties.addIndexedProperty("introscope.agent.leakhunter.ignore", "Mine.*");
			Assert.Equal("Mine.*", properties.getProperty("introscope.agent.leakhunter.ignore.11"));

			// ${} is substituted by the parser the rave agent reads its settings with
			string agentName = new PropertySubstitutionStringParser(properties.getProperty("introscope.agent.agentName"), properties).getPropertySubstitutedString();
			// The reference is replaced by the raw value, so the two trailing spaces that the
			// trimmed reader removed stay in the name.
			Assert.Equal("Shop Front  -Agent", agentName);
		}

		[Fact]
		public void DefaultsAndCopiesKeepTheirOwnEntries()
		{
			IndexedProperties defaults = load("a=1\nb=2\n");
			IndexedProperties properties = new IndexedProperties(defaults);
			properties.setProperty("b", "3");
			// The copy is changed after it is made, and the original still reads a as 1 from its
			// defaults.
			IndexedProperties copy = IndexedProperties.newInstance(properties);
			copy.setProperty("a", "changed");

			Assert.Equal("1", properties.getProperty("a"));
			Assert.Equal("3", copy.getProperty("b"));
			// The cast selects the map constructor; the bare key b counts among the indexed keys
			// of prefix b.
			Assert.Equal(new string[] { "b" }, new IndexedProperties((MapGlue) properties).getIndexedKeys("b"));
		}

		[Fact]
		public void AdaptedPropertiesCarryTheMainKeyInPlaceOfTheAlternative()
		{
			PropertiesGlue profile = new PropertiesGlue();
			profile.setProperty("agentManager.localPort", "6000");
			MultiPropertyKeyAdapter adapter = new MultiPropertyKeyAdapter(profile);
			adapter.setKeyMapping("agentManager.localPort", "transport.tcp.local.port");

			// The adapted copy holds only the main key, with the alternative key's value under it.
			PropertiesGlue first = adapter.getAdaptedProperties();
			Assert.Equal("6000", first.getProperty("transport.tcp.local.port"));
			Assert.Null(first.getProperty("agentManager.localPort"));
			Assert.Equal("6000", adapter.getMappedPropertyValue("transport.tcp.local.port"));
			// A second call gives the same result as the first.
			Assert.Equal("6000", adapter.getAdaptedProperties().getProperty("transport.tcp.local.port"));
		}

		[Fact]
		public void AnEmptySystemPropertyLeavesTheProfileValueToTheMainKey()
		{
			// The system property keeps this value for the rest of the process, so a key that no
			// other test uses is taken.
			SystemGlue.setProperty("propertiestests.localport", "");
			PropertiesGlue profile = new PropertiesGlue();
			profile.setProperty("propertiestests.localport", "6000");
			MultiPropertyKeyAdapter adapter = new MultiPropertyKeyAdapter(profile);
			adapter.setKeyMapping("propertiestests.localport", "transport.tcp.local.port");

			Assert.Equal("6000", adapter.getMappedPropertyValue("transport.tcp.local.port"));
		}

		[Fact]
		public void TracerParametersSurviveTheTracerEncoding()
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put("Name", "Servlets|{classname}:Average Response Time (ms)");
			parameters.put("reentrancy", "a,b=c&d%e");
			// Lookups ignore case, so this entry replaces the one stored under "Name".
			parameters.put("name", "Servlets|{classname}");

			// Commas, equals signs, ampersands and percent signs in a value must all come back
			// unchanged after the round trip.
			string saved = parameters.save();
			// the agent splits a tracer encoding on commas, so a parameter string has none
			Assert.DoesNotContain(",", saved);

			AttributeListing loaded = new AttributeListing(saved);
			Assert.Equal("Servlets|{classname}", loaded.get_Renamed("NAME"));
			Assert.Equal("a,b=c&d%e", loaded.get_Renamed("reentrancy"));
			Assert.Null(loaded.get_Renamed("missing"));
			IteratorGlue keys = loaded.getKeys();
			Assert.Equal("name", keys.next());
			Assert.Equal("reentrancy", keys.next());
			Assert.False(keys.hasNext());
		}
	}
}
