using System;
using com.melsabex.util.text;

namespace com.melsabex.util.classfile.dotnet
{
	/// <summary>
	/// The name of an assembly as a class name carries it in brackets, for example "mscorlib" or
	/// "System.Web, Version=4.0.0.0, Culture=neutral". The simple name is the part before the
	/// first comma. Equality and hashing go by the whole interned name text.
	/// </summary>
	public sealed class AssemblyName : IContainerName
	{
		private const char kDisplayNameSeparator = ',';

		private readonly string fName;

		private readonly string fSimpleName;

		private AssemblyName(string name)
		{
			fName = string.Intern(name);
			int separator = name.IndexOf(kDisplayNameSeparator);
			fSimpleName = string.Intern(separator < 0 ? name : name.Substring(0, separator).Trim());
		}

		/// <summary>
		/// The assembly of that name; null for a null name (a class with no assembly). An empty
		/// name throws InvalidContainerNameException.
		/// </summary>
		public static IContainerName getAssemblyName(string assemblyName)
		{
			if (assemblyName == null)
			{
				return null;
			}
			string trimmed = assemblyName.Trim();
			if (trimmed.Length == 0 || trimmed[0] == kDisplayNameSeparator)
			{
				throw new InvalidContainerNameException(new SimpleLocalizableMessage("Class_File_Invalid_Class_Name"), assemblyName);
			}
			return new AssemblyName(trimmed);
		}

		/// <summary>The assembly named by its simple name alone, without version or culture.</summary>
		public static IContainerName getAssemblyNameFromSimpleName(string simpleName)
		{
			return getAssemblyName(simpleName);
		}

		public string getNameString()
		{
			return fName;
		}

		public string getSimpleName()
		{
			return fSimpleName;
		}

		public override string ToString()
		{
			return fName;
		}

		public override bool Equals(object obj)
		{
			return this == obj || (obj is AssemblyName && fName.Equals(((AssemblyName) obj).fName));
		}

		public override int GetHashCode()
		{
			return fName.GetHashCode();
		}
	}
}
