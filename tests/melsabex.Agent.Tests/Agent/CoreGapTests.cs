using System;
using System.Threading;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.feedback.backend;
using com.melsabex.util.properties;
using Xunit;

namespace melsabex.Agent.Tests.Agent
{
	/// <summary>
	/// The agent's map factory, loaded by name, gives maps that behave as their names say (the
	/// metric pool, the stall points and the sustainability totals rest on them); and a profile's
	/// log4j keys configure the logging when no log config path is set.
	/// </summary>
	public class CoreGapTests
	{
		private sealed class SwitchedChannel : ADefaultModuleFeedbackChannel
		{
			public bool fEnabled;

			public SwitchedChannel() : base("CoreGapFlags")
			{
			}

			public override bool isLogEnabled(SeverityLevel severity, Module module)
			{
				return fEnabled;
			}
		}

		[Fact]
		public void MapFactoryLoadsByNameAndItsMapsKeepTheirContracts()
		{
			IConcurrentMapFactory factory = ConcurrentFactoryLoader.getConcurrentMapFactory(new SystemOutFeedbackChannel("test"), new IndexedProperties());
			Assert.NotNull(factory);

			MapGlue map = factory.getConcurrentMap(IConcurrentMapFactory_Fields.kAgentMetricPoolMapName);
			Assert.Null(map.put("a", 1));
			Assert.Equal(1, map.put("a", 2));
			Assert.Throws<NullReferenceException>(() => map.put("b", null));

			// By identity: an equal but distinct key is another entry; entries hold weak references.
			IWeakIdentityMap identity = factory.getConcurrentWeakIdentityMap(IConcurrentMapFactory_Fields.kStalledThreads);
			string k1 = new string('k', 3), k2 = new string('k', 3);
			identity.putWeak(k1, "one");
			Assert.Null(identity.getWeak(k2));
			Assert.Equal("one", identity.getWeak(k1));
			MapEntryGlue entry = (MapEntryGlue) ((MapGlue) identity).entrySet().iterator().next();
			Assert.Same(k1, ((WeakReferenceGlue) entry.getKey()).getTarget());
			Assert.Equal("one", identity.removeWeak(k1));
			Assert.False(identity.containsWeakKey(k1));

			IWeakMap byEquals = factory.getConcurrentWeakMap("w");
			byEquals.putWeak(k1, "one");
			Assert.Equal("one", byEquals.getWeak(k2));

			// Aged: values come back unwrapped, the entries hold IAgedValue, the first value stays.
			IAgedMap aged = factory.getConcurrentAgingMap(IConcurrentMapFactory_Fields.kSustainabilityMetrics);
			Assert.Null(aged.addAgedIfAbsent("p", "first"));
			Assert.Equal("first", aged.addAgedIfAbsent("p", "second"));
			Assert.Equal("first", aged.getAged("p"));
			MapEntryGlue agedEntry = (MapEntryGlue) ((MapGlue) aged).entrySet().iterator().next();
			Assert.Equal("first", ((IAgedValue) agedEntry.getValue()).get_Renamed());
		}

		[Fact]
		public void ProfileLog4jKeysConfigureLoggingWithoutAConfigPath()
		{
			IndexedProperties profile = new IndexedProperties();
			profile.setProperty("log4j.logger.CoreGapTests", "DEBUG, console");
			profile.setProperty("log4j.appender.console", "ConsoleAppender");

			new MelsabexLog4NetConfigureAndWatchHelper(null).onChange(profile);

			Assert.False(profile.containsKey("introscope.agent.log.config.path"));
			IFeedbackBackend backend = NativeFeedbackBackend.getNativeFeedbackBackend();
			Assert.Same(SeverityLevel.DEBUG, backend.getLevel(backend.getLoggerByName("CoreGapTests")));
		}

		[Fact]
		public void Log4jProfileReloadRefreshesTheCachedLevelFlags()
		{
			SwitchedChannel channel = new SwitchedChannel();
			FeedbackLevelFlag debug = new FeedbackLevelFlag(channel, new Module("CoreGapFlags"), SeverityLevel.DEBUG);
			Assert.False(debug.Enabled());

			channel.fEnabled = true;
			// The flags compare stamps in milliseconds.
			Thread.Sleep(5);
			new MelsabexLog4JConfigureAndWatchHelper(null).onChange(new IndexedProperties());
			Assert.True(debug.Enabled());
		}
	}
}
