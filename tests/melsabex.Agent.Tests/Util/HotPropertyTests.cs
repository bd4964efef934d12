using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.resource;
using com.melsabex.util.text;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// A hot property follows its profile file: the watcher reloads the file when it changes
	/// and the manager hands each changed, valid value to its property.
	/// </summary>
	public class HotPropertyTests
	{
		private static void write(string path, string text, int secondsLater)
		{
			File.WriteAllText(path, text);
			// a later time stamp, as a later edit would have
			File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(secondsLater));
		}

		[Fact]
		public void HotPropertyChangesWhenItsProfileChanges()
		{
			string profile = Path.Combine(Path.GetTempPath(), "u1-hot-" + Guid.NewGuid().ToString("N") + ".profile");
			try
			{
				write(profile, "agent.enabled=false\nagent.interval=10\nagent.fixed=a\n", 0);
				SystemOutFeedbackChannel feedback = new SystemOutFeedbackChannel("HotPropertyTests");
				IntervalHeartbeat heartbeat = new IntervalHeartbeat("HotPropertyTests", feedback, null);
				ConfigurationWatcher watcher = new ConfigurationWatcher(heartbeat, new FileBasedResource(profile), feedback);
				ConfigurationManager manager = new ConfigurationManager(null, feedback, null);
				watcher.addConfigurationListener(manager);

				bool enabled = true;
				BooleanConfigurationProperty enabledProperty = new BooleanConfigurationProperty("agent.enabled", BooleanGlue.kTrue, feedback, null, null);
				enabledProperty.Set = value => enabled = value;
				int interval = 0;
				PositiveIntegerConfigurationProperty intervalProperty = new PositiveIntegerConfigurationProperty("agent.interval", new IntegerGlue(5), feedback, null, StringLocalizerHandle.getStringLocalizer());
				intervalProperty.Set = value => interval = value;
				ConfigurationProperty fixedProperty = new ConfigurationProperty("agent.fixed", "x", null, null, false, true, feedback, null, null);
				manager.add(enabledProperty);
				manager.add(intervalProperty, true);
				manager.add(fixedProperty);

				// starting values come from the profile
				Assert.False(enabled);
				Assert.Equal(10, interval);
				Assert.Equal("a", fixedProperty.getValue());

				// unchanged file: nothing happens
				enabled = true;
				watcher.ITimestampedRunnable_execute(0);
				Assert.True(enabled);

				write(profile, "agent.enabled=false\nagent.interval=-4\nagent.fixed=b\n", 5);
				watcher.ITimestampedRunnable_execute(0);
				// a negative value is refused and the old one stays
				Assert.Equal(10, interval);
				Assert.Equal(new IntegerGlue(10), intervalProperty.getValue());
				// a property that isn't hot keeps its starting value
				Assert.Equal("a", fixedProperty.getValue());

				// a new valid value is taken, and a removed key brings the default back
				enabled = false;
				write(profile, "agent.interval=20\n", 10);
				watcher.ITimestampedRunnable_execute(0);
				Assert.Equal(20, interval);
				Assert.True(enabled);
				Assert.Equal(BooleanGlue.kTrue, enabledProperty.getValue());
			}
			finally
			{
				File.Delete(profile);
			}
		}

		[Fact]
		public void PropertyAddedStartsFromItsDefaultWhenTheProfileLeavesItOut()
		{
			ConfigurationManager manager = new ConfigurationManager(null, null, null);
			int clamp = 0;
			PositiveIntegerConfigurationProperty property = new PositiveIntegerConfigurationProperty("agent.clamp", new IntegerGlue(5000), null, null, StringLocalizerHandle.getStringLocalizer());
			property.Set = value => clamp = value;
			manager.add(property);
			// its owner's field starts from the setter, not from the default
			Assert.Equal(5000, clamp);
		}
	}
}
