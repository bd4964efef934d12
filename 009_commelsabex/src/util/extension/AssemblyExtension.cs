/*
 * Wraps an extension assembly found by AssemblyExtensionProxy: the constructor loads the assembly
 * through the proxy and then builds one Plugin per label in the manifest's plugin list, so a load
 * failure or a badly described plugin stops construction with InvalidExtensionException. Each
 * Plugin reads its required attributes and copies its prefixed attributes from the proxy's parsed
 * manifest. Most other members pass manifest data from the proxy through; the class loader is made
 * on first request and kept, while the string localizer and the filtered plugin list are built
 * anew on each call.
 */
using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.extension
{
	/// <summary>
	/// A loaded extension assembly and the plugins its manifest lists
	/// (<see cref="KExtensionConstants.kExtensionPluginsListKey"/>: labels; each plugin's
	/// Name, Type, Version and Entry-Point-Class are under
	/// <see cref="KExtensionConstants.buildPluginAttributeKeyPrefix"/>).
	/// </summary>
	public class AssemblyExtension : IExtension
	{
		/// <summary>A plugin of the extension, as its manifest describes it.</summary>
		private sealed class Plugin : IPlugin
		{
			private AssemblyExtension fExtension;
			private string fLabel;
			private string fName;
			private string fType;
			private int fVersion;
			private string fEntryPointClassName;
			private PropertiesGlue fAttributes;

			internal Plugin(AssemblyExtension extension, string label)
			{
				fExtension = extension;
				fLabel = label;
				// The prefix is built from this half-made plugin, so fExtension and fLabel are
				// assigned first; every attribute read below depends on it.
				string prefix = KExtensionConstants.buildPluginAttributeKeyPrefix(this);
				AssemblyExtensionProxy proxy = extension.fProxy;
				// Required attributes are read in this order, so the first one missing is the one
				// reported.
				fName = getRequired(prefix, KExtensionConstants.kPluginNameKeySuffix);
				fType = getRequired(prefix, KExtensionConstants.kPluginTypeKeySuffix);
				fEntryPointClassName = getRequired(prefix, KExtensionConstants.kPluginEntryPointClassKeySuffix);
				string version = getRequired(prefix, KExtensionConstants.kPluginVersionKeySuffix);
				// int.TryParse needs a whole integer: "3" gives 3, while "3.0" or "v3" throws
				// InvalidExtensionException naming the file, the label and the text.
				if (!int.TryParse(version, out fVersion))
				{
					string path = proxy.getFile().getAbsolutePath();
					throw new InvalidExtensionException("Invalid version " + version + " of plugin " + label + " in " + path, new FormattedLocalizableMessage("Extension_Invalid_Plugin_Version_Message", new string[] { path, label, version }));
				}
				fAttributes = new PropertiesGlue();
				EnumerationGlue names = proxy.getAttributes().propertyNames();
				while (names.hasMoreElements())
				{
					string name = (string) names.nextElement();
					// Every main attribute under this plugin's prefix is copied with the prefix
					// cut off, so prefix + "Icon" is stored as "Icon". The required attributes are
					// copied too, and values are taken untrimmed, unlike those from getRequired.
					if (name.StartsWith(prefix))
					{
						fAttributes.setProperty(name.Substring(prefix.Length), proxy.getAttributes().getProperty(name));
					}
				}
			}

			private string getRequired(string prefix, string suffix)
			{
				// getAttribute trims the value and turns an empty one into null, so a blank
				// required attribute counts as missing.
				string value = fExtension.fProxy.getAttribute(prefix + suffix);
				if (value == null)
				{
					string path = fExtension.fProxy.getFile().getAbsolutePath();
					throw new InvalidExtensionException("Missing attribute " + prefix + suffix + " in " + path, new FormattedLocalizableMessage("Extension_Missing_Plugin_Manifest_Attribute_Message", new string[] { path, fLabel, prefix + suffix }));
				}
				return value;
			}

			public string IPlugin_getLabel()
			{
				return fLabel;
			}

			public string IPlugin_getName()
			{
				return fName;
			}

			public string IPlugin_getType()
			{
				return fType;
			}

			public int IPlugin_getVersion()
			{
				return fVersion;
			}

			public string IPlugin_getEntryPointClassName()
			{
				return fEntryPointClassName;
			}

			public IExtension IPlugin_getOwningExtension()
			{
				return fExtension;
			}

			public IStringDictionaryReader IPlugin_getAttributes()
			{
				return new PropertiesStringDictionaryReader(fAttributes);
			}

			public override string ToString()
			{
				return fName + " (" + fType + ", " + fEntryPointClassName + ")";
			}
		}

		private AssemblyExtensionProxy fProxy;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private ClassLoaderGlue fParentClassLoader;
		private ClassLoaderGlue fClassLoader;
		private Assembly fAssembly;
		private IPlugin[] fPlugins;
		private int fRank;

		/// <exception cref="InvalidExtensionException">when the assembly can't be loaded or a plugin is described wrongly</exception>
		public AssemblyExtension(AssemblyExtensionProxy proxy, IModuleFeedbackChannel feedback, IStringLocalizer localizer, ClassLoaderGlue parentClassLoader)
		{
			fProxy = proxy;
			fFeedback = feedback;
			fLocalizer = localizer;
			fParentClassLoader = parentClassLoader;
			string path = proxy.getFile().getAbsolutePath();
			try
			{
				// The proxy loads the assembly with Assembly.LoadFrom on its first getAssembly
				// call and keeps it; any exception here is wrapped with the file path.
				fAssembly = proxy.getAssembly();
			}
			catch (Exception e)
			{
				throw new InvalidExtensionException("Extension assembly " + path + " can't be loaded", e, new FormattedLocalizableMessage("Extension_Invalid_Jar_File_Message", new string[] { path }));
			}
			// A manifest without the plugin list gives no labels and so no plugins; a Plugin that
			// throws ends this constructor.
			string[] labels = AssemblyExtensionProxy.splitList(proxy.getAttribute(KExtensionConstants.kExtensionPluginsListKey));
			fPlugins = new IPlugin[labels.Length];
			for (int i = 0; i < labels.Length; i++)
			{
				fPlugins[i] = new Plugin(this, labels[i]);
			}
		}

		public virtual AssemblyExtensionProxy GetAssemblyExtensionProxy()
		{
			return fProxy;
		}

		public virtual void IExtension_setParentClassLoader(ClassLoaderGlue loader)
		{
			fParentClassLoader = loader;
		}

		public virtual string IExtension_getName()
		{
			return fProxy.IExtensionProxy_getName();
		}

		public virtual Assembly IExtension_getAssembly()
		{
			return fAssembly;
		}

		public virtual string IExtension_getClassloaderKey()
		{
			return fProxy.getAttribute(KExtensionConstants.kExtensionClassloaderKey);
		}

		public virtual string IExtension_getType()
		{
			return fProxy.IExtensionProxy_getType();
		}

		/// <returns>the manifest's extension version; the current version when it gives none</returns>
		public virtual int IExtension_getVersion()
		{
			string version = fProxy.getAttribute(KExtensionConstants.kExtensionVersionKey);
			// The proxy's constructor already rejected a version that doesn't parse as an integer
			// or differs from kCurrentVersion, so int.Parse here sees only such a value or none.
			return version == null ? KExtensionConstants.kCurrentVersion : int.Parse(version);
		}

		/// <returns>the path of the extension assembly</returns>
		public virtual string IExtension_getSource()
		{
			return fProxy.getFile().getAbsolutePath();
		}

		public virtual string[] IExtension_getDependencies()
		{
			return fProxy.IExtensionProxy_getDependencies();
		}

		/// <summary>
		/// The loader of the extension assembly's types. It stands for the assembly through one
		/// of its types; an assembly without types has its parent's loader.
		/// </summary>
		public virtual ClassLoaderGlue IExtension_getClassLoader()
		{
			lock (this)
			{
				// Made once under the lock and then reused: a parent set later through
				// IExtension_setParentClassLoader doesn't change a loader already made.
				if (fClassLoader == null)
				{
					Type type = firstType(fAssembly);
					// With no loadable type, the parent loader stands in, or, without a parent, a
					// loader made from a null type.
					fClassLoader = type != null ? new ClassLoaderGlue(type) : (fParentClassLoader != null ? fParentClassLoader : new ClassLoaderGlue(null));
				}
				return fClassLoader;
			}
		}

		/// <summary>
		/// The bundles the manifest lists (<see cref="KExtensionConstants.kExtensionLocalizedResourceListKey"/>)
		/// come first, then the fallback; an extension without bundles uses the fallback alone.
		/// </summary>
		public virtual IStringLocalizer IExtension_getStringLocalizer(IStringLocalizer fallback)
		{
			string[] bundles = AssemblyExtensionProxy.splitList(fProxy.getAttribute(KExtensionConstants.kExtensionLocalizedResourceListKey));
			if (bundles.Length == 0)
			{
				return fallback;
			}
			// A new localizer is built on each call, over the extension's class loader, which this
			// call makes if it doesn't exist yet.
			return new ExtensionStringLocalizer(new MultipleResourceBundleStringLocalizer(fFeedback, IExtension_getClassLoader(), bundles, false), fallback);
		}

		/// <returns>the plugins of the given type; all of them for a null filter</returns>
		public virtual IPlugin[] IExtension_getFilteredPluginList(string pluginFilter)
		{
			ArrayListGlue plugins = new ArrayListGlue();
			for (int i = 0; i < fPlugins.Length; i++)
			{
				// The filter is compared with string.Equals, so it must match the plugin type
				// exactly, case included; matches keep manifest order.
				if (pluginFilter == null || pluginFilter.Equals(fPlugins[i].IPlugin_getType()))
				{
					plugins.add(fPlugins[i]);
				}
			}
			IPlugin[] result = new IPlugin[plugins.size()];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (IPlugin) plugins.getValue(i);
			}
			return result;
		}

		/// <returns>the main attributes of the manifest</returns>
		public virtual IStringDictionaryReader IExtension_getAttributes()
		{
			return new PropertiesStringDictionaryReader(fProxy.getAttributes());
		}

		public virtual string ITopologicalSortNode_getId()
		{
			return IExtension_getName();
		}

		public virtual string[] ITopologicalSort_getDependencies()
		{
			return IExtension_getDependencies();
		}

		public virtual void ITopologicalSort_setRank(int rank)
		{
			fRank = rank;
		}

		public override string ToString()
		{
			return IExtension_getName() + " (" + IExtension_getSource() + ")";
		}

		private static Type firstType(Assembly assembly)
		{
			Type[] types;
			try
			{
				// GetTypes throws ReflectionTypeLoadException when some types can't load, and its
				// Types array then holds null in their places. The first non-null entry is taken,
				// and an assembly with none gives null.
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			foreach (Type type in types)
			{
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}
}
