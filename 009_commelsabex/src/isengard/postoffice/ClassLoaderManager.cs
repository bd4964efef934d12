using System;
using System.Runtime.CompilerServices;
using IKeyedClassLoader = com.melsabex.util.io.IKeyedClassLoader;
using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
using ArraysGlue = com.melsabex.dotnetglue.java.util.ArraysGlue;
using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
using CollectionsGlue = com.melsabex.dotnetglue.java.util.CollectionsGlue;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
using ConcurrentReaderHashMap = com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentReaderHashMap;
using DefaultedMap = com.melsabex.util.adt.DefaultedMap;

namespace com.melsabex.isengard.postoffice
{

	/// <summary>Manages a single KeyedClassLoader by consolidating several IKeyedClassLoaders and 
	/// providing access to the DefaultClassLoader. The KeyedClassLoader aggregates all 
	/// IKeyedClassLoaders, the default classloader and the bootstrap classloader as needed in
	/// response to class requests.  It uses classloaders to locate the associated classloader
	/// to get classes from.
	/// </summary>
	public sealed class ClassLoaderManager
	{
		/// <summary>name of the default classloader </summary>
		public const string kDefaultClassLoaderName = "";
		
		/// <summary>The map of registered classloaders, defaulted with the default classloader.
		/// Maps from classloader -> classloader name.  If there is a null key then
		/// the bootstrap classloader is registered.
		/// </summary>
		private MapGlue fRegisteredClassLoaders;
		
		/// <summary>The map of registered classloaders, keyed by a classloader identifier provided by
		/// the application.
		/// Maps from classloader name -> classloader reference.
		/// </summary>
		private MapGlue fRegisteredClassLoadersByClassName;
		
		/// <summary>The classloader used to locate classes for all non-standard class loads. This
		/// classloader is probably the app server classloader.
		/// </summary>
		private ClassLoaderGlue fDefaultClassLoader;
		
		/// <summary>The keyed classloader that is created by the ClassLoaderManager to manipulate the
		/// fKeyedClassLoaders and the DefaultClassLoader.
		/// </summary>
		private IKeyedClassLoader fKeyedClassLoader;
		
		/// <summary>the array of KeyedClassLoader objects known to the ClassLoaderManager</summary>
		private IKeyedClassLoader[] fKeyedClassLoaders;
		
		/// <summary>
		/// Provide the ClassLoaderManager with the DefaultClassLoader.  The BootstrapClassLoader
		/// may be registered by specifying null as the defaultClassLoader.
		/// </summary>
		/// <param name="defaultClassLoader">The default classloader.  May be null if only
		/// registerBootstrapClassLoader is being used.</param>
		public ClassLoaderManager(ClassLoaderGlue defaultClassLoader)
		{
			// The keyed loader array starts empty and is replaced whole on every add or remove,
			// never changed in place, so a loop already running over the old array sees a fixed
			// set of loaders.
			fKeyedClassLoaders = new IKeyedClassLoader[0];
			fKeyedClassLoader = new KeyedClassLoader(this);
			// An unknown loader maps to the default name, so a class from an unregistered loader
			// resolves to the default key and is not left without one.
			fRegisteredClassLoaders = CollectionsGlue.synchronizedMap(DefaultedMap.decorate(new HashMapGlue(), ClassLoaderManager.kDefaultClassLoaderName));
			fRegisteredClassLoadersByClassName = CollectionsGlue.synchronizedMap(new HashMapGlue());
			
			// A null default loader is allowed; the default name is then bound to a null key, the
			// same key the bootstrap entry uses below.
			fDefaultClassLoader = defaultClassLoader;
			registerDefaultClassLoader(fDefaultClassLoader);
			// This must run after the default registration; it puts the null key again, so with a
			// null default loader the final mapping for null is still the default name.
			registerBootstrapClassLoader();
		}
		
		/// <summary>
		/// Return the default class loader for the IJMX implementation.
		/// </summary>
		public ClassLoaderGlue getDefaultClassLoader()
		{
			return fDefaultClassLoader;
		}
		
		/// <summary>
		/// Get the collection of all registered classloaders.  The registered
		/// classloaders are most recent first.  The bootstrap classloader
		/// should either be null or at the end of the list.
		/// </summary>
		/// <returns>The collection of classloader names -> classloaders</returns>
		public MapGlue getRegisteredClassLoaders()
		{
			// Callers get a read-only view over the live map, so later registrations are visible
			// through it but cannot be made through it.
			return CollectionsGlue.unmodifiableMap(fRegisteredClassLoaders);
		}
		
		/// <summary>
		/// Get the collection of registered classloaders keyed by simple name.
		/// </summary>
		/// <returns>The collection of registered classloaders keyed by simple name.</returns>
		public MapGlue getRegisteredClassLoadersByClassName()
		{
			return CollectionsGlue.unmodifiableMap(fRegisteredClassLoadersByClassName);
		}
		
		/// <returns>KeyedClassLoader to be utilized by IJMX mechanism.</returns>
		public IKeyedClassLoader getKeyedClassLoader()
		{
			return fKeyedClassLoader;
		}
		
		/// <param name="clMap">to be added </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void  addKeyedClassLoader(IKeyedClassLoader clMap)
		{
			// Copies the current array into a list, appends, then publishes a new array; adding
			// the same loader twice gives two entries that are both consulted.
			ArrayListGlue ls;
			{
				object[] tempObject;
			    {
				    object[] tempArrayList;
				    object[] tempArray = fKeyedClassLoaders;
					tempArrayList = tempArray;
					tempObject = tempArrayList;
			    }
				
				
				ls = new ArrayListGlue((CollectionGlue) ArraysGlue.asList(tempObject));
			}
			
			ls.add(clMap);
			fKeyedClassLoaders = (IKeyedClassLoader[]) ls.toArray(new IKeyedClassLoader[0]);
		}
		
		/// <param name="clMap">to be removed </param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void  removeKeyedClassLoader(IKeyedClassLoader clMap)
		{
			ArrayListGlue ls;
			{
				object[] tempObject;
			    {
				    object[] tempArrayList;
				    object[] tempArray = fKeyedClassLoaders;
					tempArrayList = tempArray;
					tempObject = tempArrayList;
			    }
				
				
				ls = new ArrayListGlue((CollectionGlue) ArraysGlue.asList(tempObject));
			}
			
			// Only the first matching entry is removed; if the loader was never added, the array
			// is rebuilt unchanged.
			ls.remove(clMap);
			fKeyedClassLoaders = (IKeyedClassLoader[]) ls.toArray(new IKeyedClassLoader[0]);
		}
		
		/// <summary>
		/// Registers the classloader with this ClassLoaderManager which enables key class devivery from 
		/// Classloader that is not the default classloader.  This is the most recent
		/// classloader overriding any previously registered loaders.
		/// </summary>
		/// <param name="loader">The classloader to register</param>
		/// <param name="loaderName">The name of the classloader used to get classes by name.</param>
		/// <throws>ArgumentException If the passed classloader is the default classloader</throws>
		/// <throws>ArgumentException If the passed classloader is the bootstrap classloader</throws>
		public void registerClassLoader(ClassLoaderGlue loader, System.String loaderName)
		{
			// The empty name is reserved for the default loader; the name check runs before the
			// loader checks, so a reserved name is rejected first.
			if (ClassLoaderManager.kDefaultClassLoaderName.Equals(loaderName))
			{
				throw new System.ArgumentException("The classloader name: " + kDefaultClassLoaderName + 
					" is reserved for the default classloader.");
			}
			else if (fDefaultClassLoader != null && fDefaultClassLoader.Equals(loader))
			{
				throw new System.ArgumentException("The default classloader cannot be registered externally.");
			}
			else if (loader == null)
			{
				throw new System.ArgumentException("The bootstrap classloader cannot be registered externally.");
			}
			// Registering an existing name again replaces its loader in the by-name map, but the
			// entry for the earlier loader stays in the loader map.
			doUncheckedRegisterClassLoader(loader, loaderName);
		}
		
		/// <summary>
		/// Unregisters the classloader with the ClassLoaderManager.
		/// </summary>
		/// <param name="loader">The classloader to unregister</param>
		/// <param name="loaderName">The name of the classloader used to get classes by name.</param>
		/// <throws>ArgumentException If the passed classloader is the bootstrap classloader</throws>
		/// <throws>ArgumentException If the passed classloader is the default classloader</throws>
		public void unregisterClassLoader(ClassLoaderGlue loader, string loaderName)
		{
			if (loader == null)
			{
				throw new System.ArgumentException("The bootstrap classloader cannot be unregistered externally.");
			}
			else if (loader.Equals(fDefaultClassLoader) || "".Equals(loaderName))
			{
				throw new System.ArgumentException("The default classloader cannot be unregistered externally.");
			}
			
			// Both maps are updated separately; if the loader and the name given do not belong
			// together, each map loses a different entry.
			fRegisteredClassLoaders.remove(loader);
			fRegisteredClassLoadersByClassName.remove(loaderName);
		}
		
		/// <summary>
		/// Register the default classloader.
		/// </summary>
		/// <param name="loader">The defaultclassloader to register.</param>
		private void registerDefaultClassLoader(ClassLoaderGlue loader)
		{
			doUncheckedRegisterClassLoader(loader, ClassLoaderManager.kDefaultClassLoaderName);
		}
		
		/// <summary>Register the bootstrap class loader.  Since there is no programmatic way of getting
		/// a reference to the boot classloader the IJMX mechanism may not explicitly register
		/// the bootstrap classloader.  An external IJMX implementation may register this classloader.
		/// 
		/// Should only be called by the ClassLoaderManager constructor.
		/// </summary>
		private void registerBootstrapClassLoader()
		{
			// The boot classloader is registered with a default value
			fRegisteredClassLoaders.put(null, kDefaultClassLoaderName);
		}
		
		/// <summary>
		/// No checks are performed to ensure that the classloader being registered is not
		/// already registered.  This allows the several of the reserved classloaders to be
		/// registered through one mechanism.
		/// 
		/// Called by registerClassLoader, registerDefaultClassLoader and
		/// registerBootstrapClassLoader.
		/// </summary>
		private void  doUncheckedRegisterClassLoader(ClassLoaderGlue loader, System.String loaderName)
		{
			// The registered classloaders are consulted in reverse order and thus the most recent
			// registered classloader is the last one to be registered.
			fRegisteredClassLoaders.put(loader, loaderName);
			// Both maps are written on each registration so that lookup by class and lookup by key
			// stay in step.
			fRegisteredClassLoadersByClassName.put(loaderName, loader);
		}
		
		/// <summary>
		/// KeyedClassLoader used by the ClassLoaderManager.  This class allows for the
		/// uniqueness of classes loaded from different classloaders or shared classloaders.
		/// </summary>
		private class KeyedClassLoader : IKeyedClassLoader
		{
			private void  InitBlock(ClassLoaderManager enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private ClassLoaderManager enclosingInstance;
			public ClassLoaderManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>Performance optimization</summary>
			private ConcurrentReaderHashMap fClassCache;
			
			/// <summary>
			/// Create the KeyedClassLoader.
			/// </summary>
			public KeyedClassLoader(ClassLoaderManager enclosingInstance)
			{
				InitBlock(enclosingInstance);
				fClassCache = new ConcurrentReaderHashMap();
			}
			
			/// <summary>
			/// Derive the ClassLoader key to be used by the passed in class.  This
			/// method will find the classloader that is associated with the classloader that defines the
			/// passed in class.
			/// </summary>
			/// <param name="clazz">the class to get the classloader key for</param>
			/// <returns>the classloader key for the class</returns>
			public System.String getClassLoaderKey(System.Type clazz)
			{
				// Performance step, clients frequently request the same classes repeatedly
				System.String key = (System.String) fClassCache.get_Renamed(clazz);
				
				// A null result means not cached; null keys are never treated as a cache hit, so
				// such a lookup runs again each time.
				if (key != null)
				{
					//found in classnamekey cache
					return key;
				}
				
				// classloader keys lookup steps,  performance note: very few fKeyedClassLoaders are expected
				// to be configured, thus daisy chaining is not too horrible
				foreach (IKeyedClassLoader keyedClassLoader in getClassLoaderMaps())
				{
					// Keyed loaders are asked in array order and the first non-null key wins, so a
					// loader added earlier takes precedence.
					key = keyedClassLoader.getClassLoaderKey(clazz);
					if (key != null)
					{
						//found in fKeyedClassLoaders
						fClassCache.put(clazz, key);
						return key;
					}
				}
				
				// default, get the name used to register the originating ClassLoader (eg BootStrap)
				ClassLoaderGlue classLoader = ClassGlue.getClassLoader(clazz);
				// Falls back to the name registered for the class's own loader, which through the
				// defaulted map is the default name for any loader not registered.
				key = (System.String) Enclosing_Instance.fRegisteredClassLoaders.getValue(classLoader);
				fClassCache.put(clazz, key);
				//found in registered classloaders
				return key;
			}
			
			/// <summary>
			/// Returns the same array as reference.
			/// </summary>
			private IKeyedClassLoader[] getClassLoaderMaps()
			{
				// The live array is returned without a copy; this is fine only because add and
				// remove always swap in a new array.
				return Enclosing_Instance.fKeyedClassLoaders;
			}

			/// <summary>Load the class with the given name (fully qualified) using the classloader associated
			/// with the given key.  First, check all the Classloader Maps and then use the default.
			/// </summary>
			/// <returns>the class associated with the className and the classLoaderKey</returns>
			/// <param name="className">the fully qualified name of the class to return</param>
			/// <param name="classLoaderKey">a unique value used to get the correct classloader for this class</param>
			/// <throws>ClassNotFoundException if the class could not be found using the associated classloader.</throws>
			public System.Type forName(System.String classLoaderKey, System.String className)
			{
				// First check all the mappings.
				foreach (IKeyedClassLoader keyedClassLoader in getClassLoaderMaps())
				{
					// Keyed loaders are asked first and the first non-null type is used before the
					// registered loaders are tried.
					System.Type clazz = keyedClassLoader.forName(classLoaderKey, className);
					if (clazz != null)
					{
						return clazz;
					}
				}
				// Otherwise, retrieve the correct classLoader, or default if unspecified.
				ClassLoaderGlue loader = (ClassLoaderGlue) Enclosing_Instance.fRegisteredClassLoadersByClassName.getValue(classLoaderKey);
				// A missing key or the empty default key, when the default loader was registered
				// as null, both end here and load through the default loader.
				if (loader == null)
				{
					// This is the case where DefaultClassLoader is specified, or no key found
					return ClassGlue.forName(className, true, Enclosing_Instance.fDefaultClassLoader);
				}
				else
				{
					return ClassGlue.forName(className, true, loader);
				}
			}
		}
	}
}
