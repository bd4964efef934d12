/*
 * Finds extension proxies through one or more locators, drops those whose type is outside an
 * optional mask or whose name was already seen, then sorts the rest by dependency and instantiates
 * them. Each extension gets a class loader built from the loaders of the extensions it depends on.
 * The loaded list is cached in fExtensionList, and the query methods build it on first use with no
 * mask, so loadExtensions must be called first if a mask is wanted. A static helper repeats the
 * class-loader wiring for extensions that already exist.
 */
namespace com.melsabex.util.@extension
{
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using System;
	using ModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using ValidationFeedbackChannel = com.melsabex.util.feedback.IValidationFeedbackChannel;
	using com.melsabex.util.topologicalsort;
	using StringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;

	/// <summary>
	/// The starting class for Extensions.
	/// 
	/// </summary>

	public class ExtensionBroker : IExtensionBroker
	{

		/// <summary>
		/// Result of the last load; it stays null until loadExtensions runs, which is what
		/// getExtensionsList checks to decide whether to load lazily.
		/// </summary>
		private ListGlue fExtensionList;
		private ModuleFeedbackChannel fFeedback;
		private StringLocalizer fLocalizer;
		/// <summary>
		/// Locators are queried in array order, which decides which proxy wins when two share a
		/// name.
		/// </summary>
		private IExtensionLocator[] fLocatorArray;
		private ClassLoaderGlue fParentClassloader;
		/// <summary>
		/// May be null, as the shorter constructors pass it; unexpected load errors then go only to
		/// fFeedback.
		/// </summary>
		private ValidationFeedbackChannel fValidationFeedbackChannel;

		/// <param name="locator">
		///            This Locator is the entry point to getting the
		///            plugins </param>
		public ExtensionBroker(ClassLoaderGlue parentClassloader, IExtensionLocator locator, ModuleFeedbackChannel feedback, StringLocalizer localizer) : this(parentClassloader, new IExtensionLocator[] {locator}, feedback, localizer)
		{
		}

		/// <param name="locatorArray">
		///            Array of Locators to load the plugins from </param>
		public ExtensionBroker(ClassLoaderGlue parentClassloader, IExtensionLocator[] locatorArray, ModuleFeedbackChannel feedback, StringLocalizer localizer) : this(parentClassloader, locatorArray, feedback, localizer, null)
		{
		}

		public ExtensionBroker(ClassLoaderGlue parentClassloader, IExtensionLocator[] locatorArray, ModuleFeedbackChannel feedback, StringLocalizer localizer, ValidationFeedbackChannel validationFeedbackChannel) : this(parentClassloader, locatorArray, feedback, localizer, validationFeedbackChannel, null)
		{
		}

		/// <summary>
		/// Only stores references; no locator is queried until extensions are loaded.
		/// </summary>
		public ExtensionBroker(ClassLoaderGlue parentClassloader, IExtensionLocator[] locatorArray, ModuleFeedbackChannel feedback, StringLocalizer localizer, ValidationFeedbackChannel validationFeedbackChannel, IndexedProperties properties)
		{
			this.fFeedback = feedback;
			this.fLocalizer = localizer;
			this.fLocatorArray = locatorArray;
			this.fParentClassloader = parentClassloader;
			this.fValidationFeedbackChannel = validationFeedbackChannel;
			// A static call, so the properties are not tied to this broker; they may be null when
			// reached through the shorter constructors.
			EagerAllPermissionsClassLoader.setProperties(properties);
		}

		/// <summary>
		/// This method will locate and load the Extensions based on the
		/// Locator(s) that were passed to the constructor
		/// </summary>
		public virtual void loadExtensions()
		{
			// A null mask loads every type.
			loadExtensions(null);
		}

		/// <summary>
		/// This method will locate and load the Extensions based on the
		/// Locator(s) that were passed to the constructor
		/// </summary>
		public virtual void loadExtensions(string[] extensionTypeMask)
		{
			CollectionGlue typeFilter = null;

			if (extensionTypeMask != null)
			{
				// The mask becomes a collection so each proxy type can be tested with contains.
				typeFilter = ArraysGlue.asList(extensionTypeMask);
			}

			// Replaces any earlier result, so calling again reloads everything from the locators.
			fExtensionList = locateAndLoadExtensions(fLocatorArray, typeFilter);
		}

		/// <summary>
		/// returns all IExtension objects of a particular type
		/// </summary>
		/// <returns> Array of IExtension objects </returns>
		/// <seealso cref="IExtension.IExtension_getType"/>
		public virtual IExtension[] IExtensionBroker_getFilteredExtensionList(string extensionTypeFilter)
		{
			// Triggers a full unmasked load if nothing was loaded yet.
			IteratorGlue extIter = getExtensionsList().iterator();
			ListGlue filteredList = new ArrayListGlue();

			while (extIter.hasNext())
			{
				IExtension ext = (IExtension)extIter.next();
				// Exact, case-sensitive match on the type string.
				if (ext.IExtension_getType().Equals(extensionTypeFilter))
				{
					filteredList.add(ext);
				}
			}

			// The zero-length array gives toArray the element type, so the result casts to
			// IExtension[] and is empty rather than null when nothing matches.
			return (IExtension[])filteredList.toArray(KExtensionConstants.kZeroLengthExtensionArray);
		}

		/// <summary>
		/// returns all IPlugin objects of a particular type
		/// </summary>
		/// <returns> Array of IPlugin objects </returns>
		public virtual IPlugin[] IExtensionBroker_getFilteredPluginList(string extensionTypeFilter, string pluginTypeFilter)
		{
			ListGlue filteredList = new ArrayListGlue();

			IExtension[] extArray = IExtensionBroker_getFilteredExtensionList(extensionTypeFilter);

			ListGlue list = ArraysGlue.asList(extArray);
			IteratorGlue iter = list.iterator();

			while (iter.hasNext())
			{
				IExtension ext = (IExtension)iter.next();
				IPlugin[] pluginArray = ext.IExtension_getFilteredPluginList(pluginTypeFilter);

				ListGlue pluginList = ArraysGlue.asList(pluginArray);
				IteratorGlue pluginIter = pluginList.iterator();

				while (pluginIter.hasNext())
				{
					IPlugin plugin = (IPlugin)pluginIter.next();

					// Each extension pre-filters its plugins and the type is checked again here,
					// so only plugins whose type equals pluginTypeFilter are returned.
					if (plugin.IPlugin_getType().Equals(pluginTypeFilter))
					{
						filteredList.add(plugin);
					}
				}
			}

			return (IPlugin[])filteredList.toArray(KExtensionConstants.kZeroLengthPluginArray);
		}

		/// <summary>
		/// Returns all the Extensions that were found by the ExtensionBroker
		/// </summary>
		public IExtension[] IExtensionBroker_getExtensions()
		{
			ListGlue extensionsList = getExtensionsList();

			return (IExtension[])extensionsList.toArray(KExtensionConstants.kZeroLengthExtensionArray);
		}

		private ListGlue getExtensionsList()
		{
			if (fExtensionList == null)
			{
				loadExtensions();
			}

			return fExtensionList;
		}

		/// <summary>
		/// locate and load any Extensions that were encountered by any of the
		/// IExtensionLocators passed in to the constructor
		/// </summary>
		private ListGlue locateAndLoadExtensions(IExtensionLocator[] locatorArray, CollectionGlue typeFilter)
		{
			// Keyed by extension name so duplicates across locators can be detected.
			MapGlue extensionProxies = new HashMapGlue();

			for (int i = 0; i < locatorArray.Length; i++)
			{
				IExtensionProxy[] proxyArray = locatorArray[i].IExtensionLocator_locateExtensionProxies();

				foreach (IExtensionProxy extensionProxy in proxyArray)
				{
					// With a mask, proxies of other types are skipped and only reported at verbose
					// level.
					if (typeFilter != null && !typeFilter.contains(extensionProxy.IExtensionProxy_getType()))
					{
						// just verbose, probably not an error to have other types in the directory
						fFeedback.verbose("Ignoring extension " + extensionProxy.IExtensionProxy_getName() + " of type " + extensionProxy.IExtensionProxy_getType() + ".");
					}
					else
					{
						// The first proxy seen for a name is kept and later ones are warned about
						// and dropped; for example, if locators A and B both report x, A's proxy
						// is used.
						if (extensionProxies.containsKey(extensionProxy.IExtensionProxy_getName()))
						{
							fFeedback.warn(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Extension_Duplicate_Message", new string[] {extensionProxy.IExtensionProxy_getName()}));
						}
						else
						{
							fFeedback.debug("adding extension proxy " + extensionProxy.IExtensionProxy_getName());
							extensionProxies.put(extensionProxy.IExtensionProxy_getName(), extensionProxy);
						}
					}
				}
			}

			return loadExtensionsFromProxies(extensionProxies);
		}

		/// <summary>
		/// Loads the plugins into 2 phases. First extensions without dependencies
		/// are loaded with the parentClassLoader. Extensions with any dependencies
		/// are going to be loaded by a 'dependend classloader', which is initiate
		/// by the classloader of their extension they depend on.
		/// </summary>
		/// <param name="extensionProxies"> The proxies of the extensions, mapped by extensionname </param>
		private ListGlue loadExtensionsFromProxies(MapGlue extensionProxies)
		{
			// Copied into a list because the sort reorders it in place.
			ListGlue sortedProxies = new ArrayListGlue(extensionProxies.values());

			try
			{
				// Sorting puts every extension after those it depends on, so their class loaders
				// are already in loadedExtensions when it is reached. If a cycle is found, the
				// error is reported and loading continues with the list in whatever order it then
				// has.
				TopologicalSorter.sort(sortedProxies);
			}
			catch (CycleExistsException e)
			{
				fFeedback.error("Cycle exists in proxy list", e);
			}

			MapGlue loadedExtensions = new HashMapGlue();

			for (int i = 0; i < sortedProxies.size(); i++)
			{
				IExtensionProxy proxy = (IExtensionProxy)sortedProxies.getValue(i);
				string extensionName = proxy.IExtensionProxy_getName();
				string[] dependencies = proxy.IExtensionProxy_getDependencies();

				IExtension extension = null;
				fFeedback.debug("Extension Name ### ->" + extensionName);
				fFeedback.debug("Dependency ->" + (dependencies == null ? "null" : SupportClass.CollectionToString((object)ArraysGlue.asList(dependencies))));
				fFeedback.debug("Loaded Extensions ########### ->" + SupportClass.CollectionToString((object)loadedExtensions));

				// An extension with no dependencies is loaded directly under the broker's parent
				// class loader.
				if (dependencies == null || dependencies.Length == 0)
				{
					extension = loadExtension(proxy, fParentClassloader);
				}
				else
				{
					ClassLoaderGlue[] classLoaderArray = new ClassLoaderGlue[dependencies.Length];

					for (int j = 0; j < dependencies.Length; j++)
					{
						// A dependency that failed to load or was never found is absent from the
						// map, so its slot stays null and an error is reported.
						IExtension dependendExtension = (IExtension)loadedExtensions.getValue(dependencies[j]);

						if (dependendExtension != null)
						{
							classLoaderArray[j] = dependendExtension.IExtension_getClassLoader();
						}
						else
						{
							fFeedback.error(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Extension_Invalid_Dependency_Message", new string[] {extensionName, dependencies[j]}));
						}
					}

					ClassLoaderGlue classLoader = null;

					// One dependency reuses that extension's loader as is; two or more are
					// combined, so depending on A and C gives a delegating loader over A's and C's
					// loaders.
					if (classLoaderArray.Length == 1)
					{
						classLoader = classLoaderArray[0];
					}
					else
					{
						classLoader = new UnsecureDelegatingClassLoader(classLoaderArray);
					}
					extension = loadExtension(proxy, classLoader);
				}

				// Failed loads return null and are left out, so anything depending on them reports
				// an invalid dependency.
				if (extension != null)
				{
					loadedExtensions.put(proxy.IExtensionProxy_getName(), extension);
				}
			}

			// Built from the map, so the order follows the map rather than the sorted order.
			return new ArrayListGlue(loadedExtensions.values());
		}

		/// <summary>
		/// Returns null instead of throwing; a known invalid extension produces a localized
		/// warning, and anything else an error on both channels.
		/// </summary>
		private IExtension loadExtension(IExtensionProxy extensionProxy, ClassLoaderGlue parentClassLoader)
		{
			try
			{
				return extensionProxy.IExtensionProxy_newInstance(fFeedback, parentClassLoader);
			}
			catch (InvalidExtensionException e)
			{
				string message = e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(fLocalizer);
				fFeedback.warn(message);
			}
			catch (System.Exception e)
			{
				fFeedback.error("Unexpected error loading extension ", e);
				logErrorValidationFeedback("Unexpected error loading extension ", e);
			}
			return null;
		}

		private void logErrorValidationFeedback(string message, System.Exception cause)
		{
			// The validation channel is optional.
			if (fValidationFeedbackChannel != null)
			{
				fValidationFeedbackChannel.error(message, cause);
			}
		}

		/// <summary>
		/// dependencies are sorted
		/// 
		/// </summary>
		public static void finalizeClassLoaderDependencies(ModuleFeedbackChannel feedback, IExtension[] extensions, ClassLoaderGlue parentLoader)
		{
			// Maps each extension name to that extension's own class loader, filled as each one is
			// wired so later dependents can find it.
			MapGlue loadedExtensions = new HashMapGlue();

			try
			{
				// extArray refers to the same array as extensions, so the sorted order is what the
				// loop below walks; on a cycle the error is reported and the loop still runs.
				ITopologicalSortNode[] extArray = extensions;
				TopologicalSorter.sort(extArray);
			}
			catch (CycleExistsException e)
			{
				feedback.error("Extensions contain circular dependency", e);
			}

			for (int i = 0; i < extensions.Length; i++)
			{
				ClassLoaderGlue extensionsClassLoader;
				string[] dependencies = extensions[i].IExtension_getDependencies();

				// Same loader choice as during loading: the given parent loader when there are no
				// dependencies, the single dependency's loader, or a delegating loader over
				// several.
				if (dependencies == null || dependencies.Length == 0)
				{
					extensionsClassLoader = parentLoader;
				}
				else
				{
					ClassLoaderGlue[] classLoaderArray = new ClassLoaderGlue[dependencies.Length];

					for (int j = 0; j < dependencies.Length; j++)
					{
						classLoaderArray[j] = (ClassLoaderGlue)loadedExtensions.getValue(dependencies[j]);

						// A missing dependency leaves a null entry in the array that is passed on.
						if (classLoaderArray[j] == null)
						{
							feedback.error("Extension Depending Error. Extension: " + extensions[i].IExtension_getName() + " depends on extension " + dependencies[j] + " which wasn't found");
						}
					}

					if (classLoaderArray.Length == 1)
					{
						extensionsClassLoader = classLoaderArray[0];
					}
					else
					{
						extensionsClassLoader = new UnsecureDelegatingClassLoader(classLoaderArray);
					}
				}

				try
				{
					extensions[i].IExtension_setParentClassLoader(extensionsClassLoader);
				}
				catch (InvalidExtensionException e)
				{
					feedback.error("Invalid extension", e);
				}
				// Stored after the parent is set, and stored even if setting it failed.
				loadedExtensions.put(extensions[i].IExtension_getName(), extensions[i].IExtension_getClassLoader());
			}
		}
	}

}
