using System;
using System.IO;
using com.melsabex.util.extension;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.text;
using Xunit;
namespace Extensions.Tests
{
	public class TmpProbe
	{
		[Fact]
		public void Probe()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory; Console.Error.WriteLine("DIRS " + dir + " | " + typeof(TmpProbe).Assembly.Location + " | " + new Uri(typeof(TmpProbe).Assembly.CodeBase).LocalPath);
			SystemOutFeedbackChannel feedback = new SystemOutFeedbackChannel("probe");
			IExtensionProxy[] proxies = new ShallowAssemblyExtensionLocator(feedback, StringLocalizerHandle.getStringLocalizer(), new ExtendedFile(dir)).IExtensionLocator_locateExtensionProxies();
			foreach (IExtensionProxy p in proxies)
			{
				Console.Error.WriteLine("PROXY " + p.IExtensionProxy_getName() + " " + p.IExtensionProxy_getType());
				try {
				IExtension e = p.IExtensionProxy_newInstance(feedback, null);
				foreach (IPlugin pl in e.IExtension_getFilteredPluginList(null)) Console.Error.WriteLine("  PLUGIN " + pl.IPlugin_getName() + " " + pl.IPlugin_getType());
				} catch (Exception x) { Console.Error.WriteLine("  FAIL " + x); }
			}
		}
	}
}
