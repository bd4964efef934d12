namespace com.melsabex.introscope.agent.transformer.dynamic
{
	using System;
	
	using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
	using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
	using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
	using IAgedMap = com.melsabex.util.adt.IAgedMap;
	using IClassName = com.melsabex.util.classfile.IClassName;
	/// <summary>
	/// the thread local class helper holds class info for a transforming class
	/// the transforming class can be defined and redefined without having to change
	/// any external output stream
	/// </summary>
	public class ThreadLocalClassHelper
	{
		
		/// <summary>
		/// Each thread keeps its own class, loader, delegate and helper, so transforms running on
		/// different threads never see one another's values.
		/// </summary>
		private static ThreadLocalGlue threadTransformClass = new ThreadLocalGlue();
		private static ThreadLocalGlue kInstrumentationHandle = new ThreadLocalGlue();
		//caching the loader that loads the class being transformed in a thread local variable to avoid loading the class by name of the loader
		private static ThreadLocalGlue threadTransformClassloader = new ThreadLocalGlue();
		
		private static ThreadLocalGlue kDeepInheritanceHelper = new ThreadLocalGlue();
		
		public static Type getClass(IClassName className)
		{
			Type c = (Type) threadTransformClass.getValue();
			// Returns the stored class only when its full name matches the requested name, so a
			// stale class from an earlier transform is not handed out for another name.
			if (c != null && c.FullName.Equals(className.getReflectionFriendlyQualifiedNameString()))
			{
				return c;
			}
			return null;
		}
		
		/// <summary>
		/// The loader is stored alongside the class so that the one-argument findClass can look
		/// classes up through the same loader.
		/// </summary>
		public static void  setInstrumentedClass(Type c, ClassLoaderGlue cl)
		{
			threadTransformClass.setValue(c);
			threadTransformClassloader.setValue(cl);
			
			if (c != null)
			{
				IAgedMap cache = getCache();
				
				if (cache != null)
				{
					//NOTE: Adding 'Class' together with the classloader identifier into aged map
					cache.addAged(ThreadLocalClassHelper.getLoaderIdentifier(cl) + c.FullName, c);
				}
			}
		}
		
		/// <summary>
		/// Clears only this thread's class and loader; the cache entry and the delegate stay.
		/// </summary>
		public static void  unsetInstrumentedClass()
		{
			threadTransformClass.setValue(null);
			threadTransformClassloader.setValue(null);
		}
		
		public static void  setInstrumentationHelper(IClassRedefinitionDelegate delegate_Renamed)
		{
			kInstrumentationHandle.setValue(delegate_Renamed);
		}
		
		private static IAgedMap getCache()
		{
			IDeepInheritanceHelper l_helper = getDeepInheritanceHelper();
			if (l_helper != null)
			{
				return l_helper.getClassCache();
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Appending the hash code keeps two loaders with equal ToString text apart in the cache
		/// key.
		/// </summary>
		private static System.String getLoaderIdentifier(ClassLoaderGlue loader)
		{
			if (loader != null)
			{
				// Not good, but looks like the only reliable method to retrieve the loader's identifier is to
				// call its toString() implementation...
				// Here we combined the toString and the hash code to distinguish between loaders
				return loader.ToString() + ";" + loader.GetHashCode().ToString();
			}
			else
			{
				return "nullLoader";
			}
		}
		
		/// <summary>
		/// <p>
		///   Find the requested Class using the agent's class redefinition delegate, if necessary.
		/// </p>
		/// <p> This method should not be called unless the agent is up and running, of course...</p>
		/// </summary>
		public static Type findClass(System.String className)
		{
			return ThreadLocalClassHelper.findClass(className, (ClassLoaderGlue) threadTransformClassloader.getValue());
		}
		
		/// <summary>
		/// <p>
		///  Find the requested Class using the agent's class redefinition delegate, if necessary.
		/// </p>
		/// <p> This method should not be called unless the agent is up and running, of course...</p>
		/// </summary>
		public static Type findClass(System.String className, ClassLoaderGlue loader)
		{
			// The cache may be null when no deep inheritance helper can be found; lookups then
			// always go to the delegate and nothing is remembered.
			IAgedMap cache = getCache();
			
			Object classGlue = null;
			
			System.String loaderIdentifier = ThreadLocalClassHelper.getLoaderIdentifier(loader);
			
			if (cache != null)
			{
				classGlue = cache.getAged(loaderIdentifier + className);
			}
			
			if (classGlue == null)
			{
				Object obj = kInstrumentationHandle.getValue();
				
				// Without a delegate registered on this thread the result is null and nothing is
				// cached, so a later call retries.
				if (obj != null && obj is IClassRedefinitionDelegate)
				{
					IClassRedefinitionDelegate classRedefinitionDelegate = (IClassRedefinitionDelegate) obj;
					// This could return null, in which case we should consider not going through
					// here again
					classGlue = classRedefinitionDelegate.getInstrumentableClass(className, loader);
					
					if (classGlue != null)
					{
						if (cache != null)
						{
							cache.addAged(loaderIdentifier + className, classGlue);
						}
					}
					else
					{
						//NOTE: Negative cache
						//Class was not found, remember negative answer for later attempts
						
						if (cache != null)
						{
							// A miss is stored as BooleanGlue.kFalse so later lookups for the same
							// loader and name return null without asking the delegate again, until
							// the aged entry expires.
							cache.addAged(loaderIdentifier + className, BooleanGlue.kFalse);
						}
					}
				}
			}
			else if (classGlue is BooleanGlue)
			{
				return null;
			}
			
			return (Type) classGlue;
		}
		
		/// <summary>
		/// <p>
		///   Returns the DIService's instance of <code>IDeepInheritanceHelper</code> if possible at all. If it fails
		///   for some reason 'null' is returned from the method.
		/// </p>
		/// </summary>
		public static IDeepInheritanceHelper getDeepInheritanceHelper()
		{
			// The helper is resolved once per thread and kept; a failed lookup stores nothing, so
			// each call retries until it succeeds.
			Object helper = kDeepInheritanceHelper.getValue();
			if (helper == null)
			{
				try
				{
					// Any exception along this chain, including a null link, is swallowed and
					// leads to a null return.
					helper = AgentShim.getAgent().IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationService().getDeepInheritanceHelper();
					
					kDeepInheritanceHelper.setValue(helper);
				}
				catch (System.Exception)
				{
				}
			}
			if (helper != null)
			{
				return (IDeepInheritanceHelper) helper;
			}
			else
			{
				return null;
			}
		}
	}
}
