/*
 * Checks the class-monitor cache and spec identity. A RaveCache written and committed to a temp
 * folder is read back and still finds its entry by the same interned ClassSpec. Deserializing must
 * not replace specs already interned. The pathless lookup overloads and content summaries must
 * agree with their pathed forms. A monitor config that fails to parse must leave class monitoring
 * off.
 */
using System;
using System.IO;
using System.Xml;
using com.melsabex.rave.agent.cache;
using com.melsabex.rave.agent.config;
using com.melsabex.rave.agent.ds.classmonitor;
using com.melsabex.rave.spec;
using com.melsabex.rave.spec.ds.classmonitor;
using Xunit;

namespace ChangeDetector.Tests
{
	/// <summary>
	/// The assemblies data source's cache (RaveCache, saved by PersistentState): class specs mapped
	/// to their entries. Reading them back leaves the process's interned specs as they were.
	/// Also how equal specs and content summaries hash, and the class monitors' config.
	/// </summary>
	public class AssemblyCacheTests
	{
		[Fact]
		public void CacheOfClassSpecsIsReadBack()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cd-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// getClassSpec interns its result, so later calls with equal arguments return this
			// same instance.
			ClassSpec spec = ClassSpec.getClassSpec("/lib/a.dll", "1.0", "A.B", null);
			RaveCache cache = new RaveCache(dir, "cache.dat");
			cache.set_Renamed(spec, new ClassCacheEntry());
			cache.writeAndCommit();

			// Reads back from the same folder and file name that writeAndCommit wrote.
			Assert.IsType<ClassCacheEntry>(RaveCache.deSerialize(dir, "cache.dat").get_Renamed(spec));
		}

		[Fact]
		public void ReadingACacheKeepsTheSpecsAlreadyInterned()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cd-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			ClassSpec interned = ClassSpec.getClassSpec("/lib/b.dll", "1.0", "B.C", null);
			RaveCache cache = new RaveCache(dir, "cache.dat");
			// Writes only a different spec, so reading it back has no reason to touch "B.C".
			cache.set_Renamed(ClassSpec.getClassSpec("/lib/a.dll", "1.0", "A.D", null), new ClassCacheEntry());
			cache.writeAndCommit();

			RaveCache.deSerialize(dir, "cache.dat");
			// Assert.Same checks reference identity: the interned instance must survive
			// deserialization.
			Assert.Same(interned, ClassSpec.getClassSpec("/lib/b.dll", "1.0", "B.C", null));
		}

		[Fact]
		public void SpecWithoutPathFindsTheEqualSpecInterned()
		{
			ClassSpec interned = ClassSpec.getClassSpec("/lib/c.dll", "1.0", "C.D", null);
			// The two-argument overload, with no path or version, returns the spec interned above
			// for "C.D".
			Assert.Same(interned, ClassSpec.getClassSpec("C.D", null));
		}

		[Fact]
		public void SummaryWithoutPathHashesAsTheEqualSummaryWithOne()
		{
			IDataSourceInstance ds = DataSourceInstance.get_Renamed("assemblies", "assemblies", "RuntimeAssemblyMonitor", "agent", false);
			DotnetClassContentSummary withoutPath = new DotnetClassContentSummary("C.D", 3, new sbyte[] { 1, 2 }, ds);
			DotnetClassContentSummary withPath = new DotnetClassContentSummary("/lib/c.dll", "1.0", "C.D", 3, new sbyte[] { 1, 2 }, ds);

			Assert.True(withoutPath.Equals(withPath));
			// Equal summaries must also hash equally, so either form finds the other in a hash
			// table.
			Assert.Equal(withPath.GetHashCode(), withoutPath.GetHashCode());
		}

		[Fact]
		public void MonitorConfigThatFailsToParseLeavesClassMonitoringOff()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<datasource-instance name='assemblies' version='7.0'/>");

			// The element has none of the monitor settings, so both parsers throw ConfigException.
			Assert.Throws<ConfigException>(() => new RuntimeAssemblyMonitorConfig().parseConfig(doc.DocumentElement, null, null, null));
			Assert.Throws<ConfigException>(() => new RuntimeClassMonitorConfig().parseConfig(doc.DocumentElement, null, null, null));
			// After the failed parse, the static class-monitoring switch reads false on both
			// config types.
			Assert.False(RuntimeAssemblyMonitorConfig.classMonitoringEnabled());
			Assert.False(RuntimeClassMonitorConfig.classMonitoringEnabled());
		}
	}
}
