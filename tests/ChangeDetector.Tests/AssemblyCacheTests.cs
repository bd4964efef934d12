using System;
using System.IO;
using com.melsabex.rave.agent.cache;
using com.melsabex.rave.agent.ds.classmonitor;
using Xunit;

namespace ChangeDetector.Tests
{
	/// <summary>
	/// The assemblies data source's cache (RaveCache, saved by PersistentState): class specs mapped
	/// to their entries. Each spec writes the shared map of all specs, itself among them.
	/// </summary>
	public class AssemblyCacheTests
	{
		[Fact]
		public void CacheOfClassSpecsIsReadBack()
		{
			string dir = Path.Combine(Path.GetTempPath(), "cd-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			ClassSpec spec = ClassSpec.getClassSpec("/lib/a.dll", "1.0", "A.B", null);
			RaveCache cache = new RaveCache(dir, "cache.dat");
			cache.set_Renamed(spec, new ClassCacheEntry());
			cache.writeAndCommit();

			Assert.IsType<ClassCacheEntry>(RaveCache.deSerialize(dir, "cache.dat").get_Renamed(spec));
		}
	}
}
