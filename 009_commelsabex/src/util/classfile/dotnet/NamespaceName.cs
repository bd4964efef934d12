using System;
using com.melsabex.util.text;

namespace com.melsabex.util.classfile.dotnet
{
	/// <summary>
	/// A namespace name such as "System.Collections". The default (global) namespace has the
	/// empty name. Equality and hashing go by the interned name text.
	/// </summary>
	public sealed class NamespaceName : IPackageName
	{
		private const string kDefaultNamespaceNameString = "";

		private static readonly NamespaceName sDefaultNamespaceName = new NamespaceName(kDefaultNamespaceNameString);

		private readonly string fName;

		private NamespaceName(string name)
		{
			fName = string.Intern(name);
		}

		/// <summary>The namespace of that name; null or "" give the default namespace.</summary>
		public static NamespaceName getNamespaceName(string namespaceName)
		{
			if (namespaceName == null || namespaceName.Length == 0)
			{
				return sDefaultNamespaceName;
			}
			return getNonDefaultNamespaceName(namespaceName);
		}

		/// <summary>
		/// The namespace of that name, which must not be the default namespace: null, "", or a name
		/// with an empty part ("A..B", ".A", "A.") throws InvalidPackageNameException.
		/// </summary>
		public static NamespaceName getNonDefaultNamespaceName(string namespaceName)
		{
			if (namespaceName == null || namespaceName.Length == 0)
			{
				throw new InvalidPackageNameException(new SimpleLocalizableMessage("Class_File_Invalid_Package_Name"), namespaceName);
			}
			foreach (string part in namespaceName.Split('.'))
			{
				if (part.Length == 0)
				{
					throw new InvalidPackageNameException(new SimpleLocalizableMessage("Class_File_Invalid_Package_Name"), namespaceName);
				}
			}
			return new NamespaceName(namespaceName);
		}

		public string getNameString()
		{
			return fName;
		}

		public bool isDefaultPackage()
		{
			return fName.Length == 0;
		}

		public override string ToString()
		{
			return fName;
		}

		public override bool Equals(object obj)
		{
			return this == obj || (obj is NamespaceName && fName.Equals(((NamespaceName) obj).fName));
		}

		public override int GetHashCode()
		{
			return fName.GetHashCode();
		}
	}
}
