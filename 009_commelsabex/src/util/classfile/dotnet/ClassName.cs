/*
 * Represents a .NET type name split into an optional assembly, a namespace and an unqualified
 * name; the qualified and "[assembly]namespace.name" strings are computed in the constructors and
 * interned. The static getClassName factories inspect the text and hand it to a specialised class:
 * ModifiedClassName for '&' and '*' suffixes, ArrayClassName for a trailing ']', and
 * FunctionPointerClassName for a leading '{'. The assembly overload also sends generic names to
 * GenericClassName, and anything else becomes a plain ClassName. A static table maps C# keyword
 * aliases such as "int" to their System types, and equality and hashing use the assembly-qualified
 * string.
 */
using System;
using System.Collections;

namespace com.melsabex.util.classfile.dotnet
{
	public partial class ClassName : IClassName
	{
		/// <summary>
		/// Static field initializers run before this body, so kMscorlibAssemblyName and
		/// kSystemNamespaceName are already set when the alias entries are built. Each keyword maps
		/// to one shared instance, for example "int" to Int32 in namespace System; Hashtable.Add
		/// would throw on a repeated key.
		/// </summary>
		static ClassName()
		{
			Hashtable aliases = new Hashtable();
			aliases.Add("sbyte", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "SByte"));
			aliases.Add("byte", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Byte"));
			aliases.Add("short", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Int16"));
			aliases.Add("ushort", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "UInt16"));
			aliases.Add("int", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Int32"));
			aliases.Add("uint", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "UInt32"));
			aliases.Add("long", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Int64"));
			aliases.Add("ulong", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "UInt64"));
			aliases.Add("char", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Char"));
			aliases.Add("float", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Single"));
			aliases.Add("double", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Double"));
			aliases.Add("bool", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Boolean"));
			aliases.Add("decimal", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Decimal"));
			aliases.Add("object", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Object"));
			aliases.Add("string", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "String"));
			aliases.Add("void", new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "Void"));
			ClassName.kPrimitiveAliases = aliases;
		}
		private ClassName(IContainerName assemblyName, NamespaceName namespaceName, string unqualifiedName)
		{
			this.fAssemblyName = assemblyName;
			this.fNamespaceName = namespaceName;
			this.fUnqualifiedName = string.Intern(unqualifiedName);
			// The derived strings read the fields set just above, so these assignments must stay
			// in this order.
			this.fQualifiedName = string.Intern(this.buildQualifiedName());
			this.fAssemblyQualifiedName = string.Intern(this.buildAssemblyQualifiedName());
		}
		private ClassName(IContainerName assembly, string rawName)
		{
			this.fAssemblyName = assembly;
			// The assembly must be assigned before buildClassName runs, because it reads the
			// assembly when forming the assembly-qualified name.
			this.buildClassName(rawName);
		}
		private ClassName(string rawName)
		{
			// A leading '[' marks the "[Assembly]Namespace.Type" form, so "[Asm]Ns.Type" yields
			// assembly "Asm" and class text "Ns.Type". Without the bracket the name has no
			// assembly.
			if (rawName.StartsWith("["))
			{
				this.fAssemblyName = AssemblyName.getAssemblyName(this.parseAssemblyName(rawName));
				this.buildClassName(this.parseClassName(rawName));
				return;
			}
			this.fAssemblyName = null;
			this.buildClassName(rawName);
		}
		private ClassName(IContainerName assemblyName, string namespaceName, string unqualifiedName) : this(assemblyName, NamespaceName.getNamespaceName(namespaceName), unqualifiedName)
		{
		}
		private ClassName(string namespaceName, string unqualifiedName) : this(null, namespaceName, unqualifiedName)
		{
		}
		private string parseAssemblyName(string rawName)
		{
			if (!rawName.StartsWith("["))
			{
				throw new InvalidClassNameException(rawName);
			}
			int start = 0;
			int end = rawName.IndexOf("]");
			if (end == -1)
			{
				throw new InvalidClassNameException(rawName);
			}
			// The assembly name lies between the leading '[' and the first ']'. For "[Asm]X", end
			// is 4 and length is 3; an empty pair such as "[]X" gives length 0 and is rejected.
			int length = end - start - 1;
			if (length < 1)
			{
				throw new InvalidClassNameException(rawName);
			}
			string assemblyName = rawName.Substring(start + 1, length);
			return assemblyName;
		}
		private string parseClassName(string rawName)
		{
			if (!rawName.StartsWith("["))
			{
				throw new InvalidClassNameException(rawName);
			}
			int end = rawName.IndexOf("]");
			if (end == -1)
			{
				throw new InvalidClassNameException(rawName);
			}
			// Everything after the first ']' is the class text, so "[Asm]" with nothing after it
			// is rejected.
			int start = end + 1;
			if (start >= rawName.Length)
			{
				throw new InvalidClassNameException(rawName);
			}
			string className = rawName.Substring(start, rawName.Length - start);
			return className;
		}
		private void buildClassName(string rawName)
		{
			// The qualified name is the raw text as given, split at its last dot: "A.B.C" gives
			// namespace "A.B" and name "C", while a dotless name gets the namespace for null.
			this.fQualifiedName = string.Intern(rawName);
			int lastDot = this.fQualifiedName.LastIndexOf(".");
			if (lastDot == -1)
			{
				this.fUnqualifiedName = string.Intern(rawName);
				this.fNamespaceName = NamespaceName.getNamespaceName(null);
			}
			else
			{
				this.fUnqualifiedName = string.Intern(rawName.Substring(lastDot + 1, rawName.Length - lastDot - 1));
				this.fNamespaceName = NamespaceName.getNamespaceName(rawName.Substring(0, lastDot));
			}
			this.fAssemblyQualifiedName = string.Intern(this.buildAssemblyQualifiedName());
		}
		private string buildQualifiedName()
		{
			// Only the component constructor calls this; the raw-text constructors keep the given
			// text as the qualified name instead.
			return this.fNamespaceName.getNameString() + "." + this.fUnqualifiedName;
		}
		private string buildAssemblyQualifiedName()
		{
			if (this.fAssemblyName != null)
			{
				// With an assembly the result is "[" + assembly name + "]" + qualified name, the
				// same shape the raw-text constructor parses.
				return "[" + this.fAssemblyName.getNameString() + "]" + this.fQualifiedName;
			}
			return this.fQualifiedName;
		}
		public static IClassName getStandardClassName(IContainerName assemblyName, string namespaceName, string className)
		{
			return new ClassName(assemblyName, namespaceName, className);
		}
		public static IClassName getClassName(string className)
		{
			// Keyword aliases are checked first and return their shared instance; a missing key
			// yields null from the Hashtable indexer. The suffix tests then run in a fixed order,
			// so a name ending in '&' is treated as modified even if it also contains brackets.
			IClassName alias = (IClassName)ClassName.kPrimitiveAliases[className];
			if (alias != null)
			{
				return alias;
			}
			if (className.EndsWith("&"))
			{
				return ModifiedClassName.getModifiedClassName(className, "&");
			}
			if (className.EndsWith("*"))
			{
				return ModifiedClassName.getModifiedClassName(className, "*");
			}
			if (ArrayClassName.isArrayType(className))
			{
				return ArrayClassName.getArrayClassName(className);
			}
			if (FunctionPointerClassName.isFunctionPointer(className))
			{
				return FunctionPointerClassName.getFunctionPointerClassName(className);
			}
			return new ClassName(className);
		}
		public static IClassName getClassName(IContainerName assemblyName, string className)
		{
			// Unlike the single-argument overload, this one does no alias lookup and does
			// recognise generic names. Its function-pointer branch does not use assemblyName.
			if (className.EndsWith("&"))
			{
				return ModifiedClassName.getModifiedClassName(assemblyName, className, "&");
			}
			if (className.EndsWith("*"))
			{
				return ModifiedClassName.getModifiedClassName(assemblyName, className, "*");
			}
			if (ArrayClassName.isArrayType(className))
			{
				return ArrayClassName.getArrayClassName(assemblyName, className);
			}
			if (FunctionPointerClassName.isFunctionPointer(className))
			{
				return FunctionPointerClassName.getFunctionPointerClassName(className);
			}
			if (GenericClassName.isGenericType(className))
			{
				return GenericClassName.getGenericClassName(assemblyName, className);
			}
			return new ClassName(assemblyName, className);
		}
		public bool hasContainerName()
		{
			return this.fAssemblyName != null;
		}
		public IContainerName getContainerName()
		{
			return this.fAssemblyName;
		}
		public IPackageName getPackageName()
		{
			return this.fNamespaceName;
		}
		public string getContainerAndPackageAndNameString()
		{
			return this.fAssemblyQualifiedName;
		}
		public string getPackageAndNameString()
		{
			return this.fQualifiedName;
		}
		public string getNameString()
		{
			return this.fUnqualifiedName;
		}
		public string getReflectionFriendlyQualifiedNameString()
		{
			return this.getPackageAndNameString();
		}
		public bool looselyMatches(IClassName candidate)
		{
			// Qualified names must be equal. Assemblies are compared through
			// ClassFileUtilities.looselyMatches only when both sides have one, so a name without
			// an assembly matches the same name in any assembly.
			if (!this.getPackageAndNameString().Equals(candidate.getPackageAndNameString()))
			{
				return false;
			}
			return !this.hasContainerName() || !candidate.hasContainerName() || ClassFileUtilities.looselyMatches(this.getContainerName(), candidate.getContainerName());
		}
		public override string ToString()
		{
			return this.getContainerAndPackageAndNameString();
		}
		public override bool Equals(object o)
		{
			// Equality is on the assembly-qualified string, so names with the same qualified text
			// but different or absent assemblies are unequal here, unlike in looselyMatches.
			return this == o || (o is ClassName && this.getContainerAndPackageAndNameString().Equals(((ClassName)o).getContainerAndPackageAndNameString()));
		}
		public override int GetHashCode()
		{
			return this.getContainerAndPackageAndNameString().GetHashCode();
		}
		/// <summary>
		/// Field initializers run in textual order, so these two are set before
		/// kSystemValueTypeClassName and the static constructor use them.
		/// </summary>
		public static readonly IContainerName kMscorlibAssemblyName = AssemblyName.getAssemblyNameFromSimpleName("System.Private.CoreLib");
		public static readonly NamespaceName kSystemNamespaceName = NamespaceName.getNamespaceName("System");
		/// <summary>
		/// Filled only by the static constructor; its keys are C# keywords.
		/// </summary>
		private static Hashtable kPrimitiveAliases;
		public static readonly IClassName kSystemValueTypeClassName = new ClassName(ClassName.kMscorlibAssemblyName, ClassName.kSystemNamespaceName, "ValueType");
		private readonly IContainerName fAssemblyName;
		/// <summary>
		/// These fields are not readonly because buildClassName, a method called from the
		/// constructors, assigns them.
		/// </summary>
		private NamespaceName fNamespaceName;
		private string fAssemblyQualifiedName;
		private string fQualifiedName;
		private string fUnqualifiedName;
	}
}
