/*
 * These tests write a real extension assembly with an embedded JAR-style manifest resource into a
 * fresh temporary directory. They run ShallowAssemblyExtensionLocator over that directory and
 * check the extension proxy and its plugins read back from the manifest. A file that carries the
 * ".ext.dll" suffix but is not an assembly sits beside it. Only one proxy must come back, so that
 * file is expected to be skipped.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using com.melsabex.util.extension;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.text;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// An extension assembly (*.ext.dll) becomes an extension through the
	/// META-INF/MANIFEST.MF resource embedded in it: its name, type, dependencies and plugins.
	/// </summary>
	public class ExtensionManifestTests
	{
		/// <summary>
		/// The line starting with a single space continues the header above it, so the tracer's
		/// entry point reads "Test.Extension.TracerFactory". The named section after the blank line
		/// must not override the main attributes, so the name stays TestExtension.
		/// </summary>
		private const string kManifest =
			"Manifest-Version: 1.0\r\n" +
			"com-melsabex-Extension-Name: TestExtension\r\n" +
			"com-melsabex-Extension-Type: agent\r\n" +
			"com-melsabex-Extension-Version: 1\r\n" +
			"com-melsabex-Extension-depends-on: Core, Other\r\n" +
			"com-melsabex-Extension-Plugins-List: tracer,service\r\n" +
			"com-melsabex-Extension-Plugin-tracer-Name: Test Tracer\r\n" +
			"com-melsabex-Extension-Plugin-tracer-Type: tracer\r\n" +
			"com-melsabex-Extension-Plugin-tracer-Version: 1\r\n" +
			"com-melsabex-Extension-Plugin-tracer-Entry-Point-Class: Test.Exten\r\n" +
			" sion.TracerFactory\r\n" +
			"com-melsabex-Extension-Plugin-service-Name: Test Service\r\n" +
			"com-melsabex-Extension-Plugin-service-Type: service\r\n" +
			"com-melsabex-Extension-Plugin-service-Version: 2\r\n" +
			"com-melsabex-Extension-Plugin-service-Entry-Point-Class: Test.Extension.Service\r\n" +
			"com-melsabex-Extension-Plugin-service-Order: 7\r\n" +
			"\r\n" +
			"Name: other-section\r\n" +
			"com-melsabex-Extension-Name: NotThisOne\r\n";

		/// <summary>Writes an assembly holding one class and the manifest resource.</summary>
		private static void writeExtensionAssembly(string directory, string fileName)
		{
			// The two calls strip ".dll" and then ".ext", so "TestX.ext.dll" gives the assembly
			// name "TestX".
			AssemblyName name = new AssemblyName(Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fileName)));
			// AssemblyBuilderAccess.Save and assembly.Save need the .NET Framework reflection-emit
			// API.
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, directory);
			ModuleBuilder module = assembly.DefineDynamicModule(name.Name, fileName);
			// A real type is defined so that the class loader can resolve the tracer's entry point
			// class later.
			module.DefineType("Test.Extension.TracerFactory", TypeAttributes.Public).CreateType();
			// The manifest is stored as a resource under the name the locator reads.
			module.DefineManifestResource(KExtensionConstants.kJarManifestPath, new MemoryStream(Encoding.UTF8.GetBytes(kManifest)), ResourceAttributes.Public);
			assembly.Save(fileName);
		}

		[Fact]
		public void ManifestOfAnExtensionAssemblyGivesItsPlugins()
		{
			string directory = Path.Combine(Path.GetTempPath(), "u1-ext-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			// The random part of the name gives each run a new assembly.
			writeExtensionAssembly(directory, "Test" + Guid.NewGuid().ToString("N") + ".ext.dll");
			File.WriteAllText(Path.Combine(directory, "NotAnAssembly.ext.dll"), "not an assembly");
			SystemOutFeedbackChannel feedback = new SystemOutFeedbackChannel("ExtensionManifestTests");
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();

			IExtensionProxy[] proxies = new ShallowAssemblyExtensionLocator(feedback, localizer, new ExtendedFile(directory)).IExtensionLocator_locateExtensionProxies();

			IExtensionProxy proxy = Assert.Single(proxies);
			Assert.Equal("TestExtension", proxy.IExtensionProxy_getName());
			Assert.Equal("agent", proxy.IExtensionProxy_getType());
			// The depends-on value is split at its comma and each part is trimmed.
			Assert.Equal(new string[] { "Core", "Other" }, proxy.IExtensionProxy_getDependencies());

			IExtension extension = proxy.IExtensionProxy_newInstance(feedback, null);
			// A null filter returns every plugin in the list, two here.
			Assert.Equal(2, extension.IExtension_getFilteredPluginList(null).Length);
			IPlugin tracer = Assert.Single(extension.IExtension_getFilteredPluginList("tracer"));
			Assert.Equal("Test Tracer", tracer.IPlugin_getName());
			Assert.Equal("Test.Extension.TracerFactory", tracer.IPlugin_getEntryPointClassName());
			Assert.Same(extension, tracer.IPlugin_getOwningExtension());
			// The extension's class loader must find the type written into the assembly.
			Assert.NotNull(extension.IExtension_getClassLoader().loadClass(tracer.IPlugin_getEntryPointClassName()));

			IPlugin service = Assert.Single(extension.IExtension_getFilteredPluginList("service"));
			Assert.Equal(2, service.IPlugin_getVersion());
			// The Order attribute is kept as the text "7".
			Assert.Equal("7", service.IPlugin_getAttributes().getValue("Order"));
			Assert.Equal("TestExtension", extension.IExtension_getAttributes().getValue(KExtensionConstants.kExtensionNameKey));
		}
	}
}
