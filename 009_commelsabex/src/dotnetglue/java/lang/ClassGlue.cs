using System;
using System.IO;
using System.Reflection;

namespace com.melsabex.dotnetglue.java.lang
{
	/// <summary>
	/// The java.lang.Class calls the code makes, as statics over System.Type. Lookups that find
	/// nothing throw as the Java calls do: TypeLoadException for ClassNotFoundException,
	/// MissingMethodException for NoSuchMethodException.
	/// </summary>
	public class ClassGlue
	{
		public static Type forName(String className)
		{
			return forName(className, true, null);
		}

		/// <summary>
		/// The initialize flag is not used: .NET runs a static constructor on first use anyway.
		/// A null loader searches every loaded assembly.
		/// </summary>
		public static Type forName(String className, bool initialize, ClassLoaderGlue loader)
		{
			if (className == null)
			{
				throw new NullReferenceException("class name is null");
			}
			return ((loader != null) ? loader : new ClassLoaderGlue(null)).loadClass(className);
		}

		/// <summary>
		/// The loader of the type's assembly, the same instance for every type of one assembly.
		/// </summary>
		public static ClassLoaderGlue getClassLoader(Type type)
		{
			return ClassLoaderGlue.forAssemblyOf(type);
		}

		/// <summary>
		/// A name without a leading '/' is taken relative to the type's namespace, as in Java.
		/// </summary>
		public static Stream getResourceAsStream(Type type, String name)
		{
			String resolved;
			if (name.StartsWith("/"))
			{
				resolved = name.Substring(1);
			}
			else if (type.Namespace != null && type.Namespace.Length > 0)
			{
				resolved = type.Namespace.Replace('.', '/') + "/" + name;
			}
			else
			{
				resolved = name;
			}
			Stream result = getClassLoader(type).getResourceAsStream(resolved);
			if (result == null && !name.StartsWith("/"))
			{
				// a resource embedded under the assembly's default namespace rather than the type's
				result = getClassLoader(type).getResourceAsStream(name);
			}
			return result;
		}

		/// <summary>
		/// Public constructor with exactly these parameter types.
		/// </summary>
		public static ConstructorInfo getConstructor(Type type, Type[] parameterTypes)
		{
			ConstructorInfo result = type.GetConstructor(parameterTypes == null ? Type.EmptyTypes : parameterTypes);
			if (result == null)
			{
				throw new MissingMethodException(type.FullName, ".ctor");
			}
			return result;
		}

		/// <summary>
		/// Public method, declared or inherited, as Class.getMethod.
		/// </summary>
		public static MethodInfo getMethod(Type type, String name, Type[] parameterTypes)
		{
			MethodInfo result = type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static,
				null, parameterTypes == null ? Type.EmptyTypes : parameterTypes, null);
			if (result == null && type.IsInterface)
			{
				// interfaces do not report the methods of the interfaces they extend
				foreach (Type parent in type.GetInterfaces())
				{
					result = parent.GetMethod(name, parameterTypes == null ? Type.EmptyTypes : parameterTypes);
					if (result != null)
					{
						break;
					}
				}
			}
			if (result == null)
			{
				throw new MissingMethodException(type.FullName, name);
			}
			return result;
		}

		/// <summary>
		/// Method of any access declared by the type itself, as Class.getDeclaredMethod.
		/// </summary>
		public static MethodInfo getDeclaredMethod(Type type, String name, Type[] parameterTypes)
		{
			MethodInfo result = type.GetMethod(name,
				BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly,
				null, parameterTypes == null ? Type.EmptyTypes : parameterTypes, null);
			if (result == null)
			{
				throw new MissingMethodException(type.FullName, name);
			}
			return result;
		}

		/// <summary>
		/// Java wire name of a type to the .NET name. Nested names ('$' to '+') are handled by the
		/// caller; a generic type's arity marker ("List`1") has no Java form, so a Java name
		/// carries it unchanged and needs no mapping here.
		/// </summary>
		public static String mapComplexJavaClassNameToDotNet(String javaName)
		{
			return javaName;
		}

		/// <summary>
		/// Reverse of mapComplexJavaClassNameToDotNet.
		/// </summary>
		public static String mapComplexDotNetClassNameToJava(String dotNetName)
		{
			return dotNetName;
		}
	}
}
