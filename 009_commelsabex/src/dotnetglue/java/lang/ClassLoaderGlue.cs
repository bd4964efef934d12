using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace com.melsabex.dotnetglue.java.lang
{
	/// <summary>
	/// Mirrors java.lang.ClassLoader over assemblies: a loader stands for the assembly of the type
	/// it is made with, and looks there first, then in every assembly loaded in the domain.
	/// Resources are the assembly's manifest resources (a Java path "a/b/c.txt" is the manifest
	/// name "a.b.c.txt", or any name ending in ".c.txt" under a namespace prefix) or files beside
	/// the assembly or under the application base directory.
	/// </summary>
	public class ClassLoaderGlue
	{
		/// <summary>
		/// One loader per assembly, so loaders of types in one assembly compare equal by reference.
		/// </summary>
		private static readonly Hashtable sLoaders = new Hashtable();

		private readonly Assembly fAssembly;

		/// <summary>
		/// A null type gives a loader bound to no assembly, which searches all loaded assemblies.
		/// </summary>
		public ClassLoaderGlue(Type type)
		{
			fAssembly = (type == null) ? null : type.Assembly;
		}

		/// <summary>
		/// The loader of the core library, standing for Java's system class loader.
		/// </summary>
		public static ClassLoaderGlue getSystemClassLoader()
		{
			return forAssemblyOf(typeof(object));
		}

		internal static ClassLoaderGlue forAssemblyOf(Type type)
		{
			lock (sLoaders)
			{
				ClassLoaderGlue loader = (ClassLoaderGlue)sLoaders[type.Assembly];
				if (loader == null)
				{
					loader = new ClassLoaderGlue(type);
					sLoaders[type.Assembly] = loader;
				}
				return loader;
			}
		}

		/// <summary>
		/// Finds a type by its full .NET name (nested types with '+'); throws TypeLoadException,
		/// Java's ClassNotFoundException, when no assembly has it.
		/// </summary>
		public Type loadClass(String name)
		{
			Type result = null;
			if (fAssembly != null)
			{
				result = fAssembly.GetType(name, false);
			}
			if (result == null)
			{
				result = Type.GetType(name, false);
			}
			if (result == null)
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					result = a.GetType(name, false);
					if (result != null)
					{
						break;
					}
				}
			}
			if (result == null)
			{
				throw new TypeLoadException("Class " + name + " not found");
			}
			return result;
		}

		/// <summary>
		/// Null when no manifest resource and no file has that name.
		/// </summary>
		public Stream getResourceAsStream(String name)
		{
			if (name == null)
			{
				return null;
			}
			String manifestName = name.TrimStart('/').Replace('/', '.').Replace('\\', '.');
			foreach (Assembly a in searchedAssemblies())
			{
				if (a.IsDynamic)
				{
					continue;
				}
				Stream s = a.GetManifestResourceStream(manifestName);
				if (s != null)
				{
					return s;
				}
				foreach (String resource in a.GetManifestResourceNames())
				{
					if (resource.EndsWith("." + manifestName, StringComparison.Ordinal))
					{
						return a.GetManifestResourceStream(resource);
					}
				}
			}
			String path = findFile(name);
			return (path == null) ? null : new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// A file Uri for a resource that is a file; null otherwise, also for manifest resources,
		/// which have no location.
		/// </summary>
		public Uri getResource(String name)
		{
			String path = findFile(name);
			return (path == null) ? null : new Uri(path);
		}

		public static Stream getSystemResourceAsStream(String name)
		{
			return getSystemClassLoader().getResourceAsStream(name);
		}

		public static Uri getSystemResource(String name)
		{
			return getSystemClassLoader().getResource(name);
		}

		private IList searchedAssemblies()
		{
			ArrayList result = new ArrayList();
			if (fAssembly != null)
			{
				result.Add(fAssembly);
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a != fAssembly)
				{
					result.Add(a);
				}
			}
			return result;
		}

		private String findFile(String name)
		{
			if (name == null)
			{
				return null;
			}
			String relative = name.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
			ArrayList directories = new ArrayList();
			if (fAssembly != null && !fAssembly.IsDynamic && fAssembly.Location.Length > 0)
			{
				directories.Add(Path.GetDirectoryName(fAssembly.Location));
			}
			directories.Add(AppDomain.CurrentDomain.BaseDirectory);
			foreach (String directory in directories)
			{
				String candidate = Path.Combine(directory, relative);
				if (File.Exists(candidate))
				{
					return Path.GetFullPath(candidate);
				}
			}
			return null;
		}
	}
}
