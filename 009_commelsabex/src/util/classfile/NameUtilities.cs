using System;
using System.Reflection;
using com.melsabex.dotnetglue;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.util.classfile
{
	using System;
	
	/// <summary>
	/// A general set of utilities for working with Java class <i>and/or</i>
	/// method signatures in linear <code>String</code> format. If you feel
	/// compelled to add a bunch of methods to <i>this</i> class that are really
	/// tailored for <i>your</i> needs, then you should stop and consider why
	/// you're putting so much specialized code down into the ClassFile package
	/// instead of writing a controller/helper of some sort in the immediate
	/// client aspect. In general, method naming should conform to the following
	/// rule:
	/// 
	/// convert[Class|Method | ...](String)[Java|BCEL|...](MethodDescriptor|...)
	/// [class and/or method descriptor string]From[java|bcel|...]
	/// 
	/// which means that this class is should really reflect the minimal needs of
	/// BCI, and hide as much of the other "conversion overhead" as possible
	/// inside the clients of this class.
	/// </summary>
	public abstract class NameUtilities
	{
        /// <summary>
        /// The .NET name for an instance constructor, used where a method name is compared against
        /// constructors.
        /// </summary>
        public static readonly String kConstructorMethodName = ".ctor";

		private const string fAssemblyLeftMarker = "[";
		private const string fAssemblyRightMarker = "]";
		private const string fNamespaceSeparatorChar = ".";
		
		private NameUtilities()
		{
			// not instantiable
		}

		/// <summary>
		/// Perform String.intern() on the given class name
		/// </summary>
		/// <param name="javaFlavor"></param>
		/// <returns></returns>
		public static String convertClassNameStringJavaToNative(String javaFlavor)
		{
			// Interning lets equal names share one instance. A null argument is not accepted by
			// String.Intern.
			return String.Intern(javaFlavor);
		}

		/// <summary>
		/// Perform String.intern() on the given method name
		/// </summary>
		/// <param name="javaFlavor"></param>
		/// <returns></returns>
		public static String convertMethodDescriptorStringJavaToNative(String javaFlavor)
		{
			return String.Intern(javaFlavor);
		}
		
		/// <summary>
		/// Returns its input unchanged.
		/// </summary>
		public static String normalizeClassName(String className)
		{
			return className;
		}

		/// <summary>
		/// Returns -1 when there is no "]". Any "]" counts, not only one that closes a leading "[".
		/// </summary>
		public static int findContainerEndIndex(String className)
		{
			return className.IndexOf(']');
		}

		public static int findPackageEndIndex(String className)
		{
			// Returns -1 when the name has no namespace.
			return className.LastIndexOf('.');
		}
		
		public static String generateFullMethodName(String className,
		                                            String methodName,
		                                            String methodDescriptor)
		{
			// Example: class "A", method "m" and descriptor "()V" give "A::m;()V".
			return className + "::" + methodName + ";" + methodDescriptor;
		}

		public static String getFullClassName(Object obj)
		{
            // The cache is keyed by runtime type, so the first call for a type computes the name
            // and later calls reuse it.
            System.Type cls = obj.GetType();
            // Check the cache
            String resultString = (String)fullClassNameCache.get_Renamed(cls);
            if (resultString != null)
                return resultString;
            
            // Now we have to do it ourselves
            Assembly assembly = CoreCompat.GetAssembly(cls);
            // Example: for System.Byte in assembly "mscorlib", the result is
            // "[mscorlib]System.Byte".
            resultString = "[" + assembly.GetName().Name + "]" + cls.FullName;

            // And cache it
            fullClassNameCache.put(cls, resultString);
            return resultString;
		}

		public static String getClassNameWithAssembly(Object trackedObject)
		{
			Type trackedType = trackedObject.GetType();

            System.Reflection.Assembly assembly = com.melsabex.dotnetglue.CoreCompat.GetAssembly(trackedType);
            String assemblyName = assembly.GetName().Name;

            String className = trackedType.Name;

            // For a type with no namespace this produces "[asm]." followed by the name, because
            // Namespace is null. For a nested type it gives "Namespace.Inner" without the outer
            // type.
            className = "[" + assemblyName + "]" + trackedType.Namespace + "." + className;
			return className;
		}

		public static String getSimpleClassName(Object trackedObject)
		{
			Type trackedType = trackedObject.GetType();

			String className = trackedType.Name;

			// Unlike getFullClassName, this uses Namespace plus "." plus Name and carries no
			// assembly prefix.
			className = trackedType.Namespace + "." + className;
			return className;
		}
  		 
		/// <summary>
		/// fullClassName will now contain the full parsed class name. Assuming the class name is [System]System.Byte
		/// containerName will now contain &quot;[System]&quot;
		/// packageName will now contain &quot;System&quot;
		/// className will now contain &quot;Byte&quot;
		/// packageAndClassName will now contain &quot;System.Byte&quot;
		/// </summary>
		/// <param name="fullClassName"></param>
		/// <param name="containerName"></param>
		/// <param name="packageName"></param>
		/// <param name="className"></param>
		/// <param name="classPackageName"></param>
		private static void parseRuntimeFullClassName(String fullClassName, out String containerName, out String packageName, out String className, out String classPackageName)
		{
			containerName = "";
			packageName = "";
			className = "";
			classPackageName = "";
			String generic = ""; 

			// An empty or all-blank name makes className2[0] throw IndexOutOfRangeException.
			String className2 = fullClassName.Trim();

			// Strip off container name, if present.
			int indexOfEnd = className2.IndexOf(']');
			// A container is recognised only when the name starts with "[". A "]" found elsewhere
			// is left in place.
			if ((className2[0] == '[') && (indexOfEnd >= 0))
			{
				containerName = className2.Substring(0, (indexOfEnd + 1) - (0));
				className2 = className2.Substring(indexOfEnd + 1);
			}
			// After the container is removed, any remaining "[" starts the generic argument part.
			// That part is dropped from every output.
			int index = className2.IndexOf('[');
			if (index >= 0)
			{
				generic = className2.Substring(index);
				className2 = className2.Substring(0, (index) - (0));
			}
			// Strip off package name, if present.
			int pos = className2.LastIndexOf('.');
			if (pos >= 0)
			{
				className = className2.Substring(pos + 1);
				packageName = className2.Substring(0, (pos) - (0));
				classPackageName = packageName + "." + className;
			}
			else
			{
				// With no ".", the package stays empty and both names become the whole remainder.
				classPackageName = className = className2;
			}
		}
		
		public static System.String parseContainerName(System.String fullClassName)
		{
			System.String containerName, packageName, className, classPackageName;
			NameUtilities.parseRuntimeFullClassName(fullClassName, out containerName, out packageName, out className, out classPackageName);
			return containerName;
		}
		
		public static String parsePackageName(String fullClassName)
		{
			System.String containerName, packageName, className, classPackageName;
			NameUtilities.parseRuntimeFullClassName(fullClassName, out containerName, out packageName, out className, out classPackageName);
			return packageName;
		}

		public static String parseSimpleClassName(String fullClassName)
		{
			System.String containerName, packageName, className, classPackageName;
			NameUtilities.parseRuntimeFullClassName(fullClassName, out containerName, out packageName, out className, out classPackageName);
			return className;
		}

		public static String parsePackageAndClassName(String fullClassName)
		{
			System.String containerName, packageName, className, classPackageName;
			NameUtilities.parseRuntimeFullClassName(fullClassName, out containerName, out packageName, out className, out classPackageName);
			return classPackageName;
		}

        public static String stripGenericMarkers(String className)
        {
            const char kMarker = '`';
            int pos = 0;
            MelsabexStringBuilder resultSB = new MelsabexStringBuilder();
            int idx;

            // Example: "List`1" becomes "List", and "Dictionary`2+Entry" becomes
            // "Dictionary+Entry". Every backtick and the digits after it are removed.
            while ( (idx = className.IndexOf(kMarker, pos)) >= 0 )
            {
                resultSB.append(className.Substring(pos, idx - pos));
                // Skip over the number of generic parameters, "++" will step over
                // the ``-marker.
                pos = idx + 1;
                // The scan stops at the first non-digit, so only the count immediately after the
                // backtick is skipped.
                for (; pos < className.Length; pos++ )
                {
                    char clsNameCharAtPos = className[pos];
                    if (!Char.IsNumber(clsNameCharAtPos))
                        break;
                }
                
            }
            // Appends whatever follows the last marker, or the whole name when there is no marker.
            resultSB.append(className.Substring(pos));
            return resultSB.ToString();
        }

        /// <summary>
        /// Holds one entry per distinct runtime type seen. Nothing is ever removed from it.
        /// </summary>
        private static readonly ConcurrentHashMap fullClassNameCache = new ConcurrentHashMap();
    }
}
