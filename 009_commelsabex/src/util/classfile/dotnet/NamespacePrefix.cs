/*
 * Parses a namespace prefix string into a namespace name plus a flag recording whether a trailing
 * "." was present. The flag lets getPrefixString give back the text it was parsed from. Equality
 * needs both the namespace and the flag to match.
 */
using System;

namespace com.melsabex.util.classfile.dotnet {

  public sealed class NamespacePrefix : IPackagePrefix
  {
    private IPackageName fPackage;
    private bool         fIncludesTrailingSeparator;

    private NamespacePrefix(IPackageName pkg, bool includesTrailingSeparator)
    {
      fPackage = pkg;
      fIncludesTrailingSeparator = includesTrailingSeparator;
    }

    public IPackageName getPackageName() { 
      return fPackage;
    }

    public bool includesTrailingSeparator()
    {
      return fIncludesTrailingSeparator;
    }

    public string getPrefixString() { 
      if (includesTrailingSeparator()) {
        return getPackageName().getNameString() + ".";
      } else {
        return getPackageName().getNameString();
      }
    }

    public override string ToString() { 
      return getPrefixString(); 
    }

    public override bool Equals(object obj) { 
      if (obj is NamespacePrefix) {
        NamespacePrefix prefix = (NamespacePrefix) obj;
        return (getPackageName().Equals(prefix.getPackageName())) && (includesTrailingSeparator() == prefix.includesTrailingSeparator());
      }
      return false;
    }


    public override int GetHashCode() { 
      // Hashes only the namespace, so prefixes that differ only in the flag share a hash. Equal
      // prefixes still always hash alike.
      return getPackageName().GetHashCode();
    }

    public static NamespacePrefix getNamespacePrefix(string prefix)
    {
      String cleanedPrefix = prefix;
      bool includesTrailingSeparator = false;

      // Only one trailing dot is removed: "System.IO." becomes namespace "System.IO" with the flag
      // set and prints back as "System.IO.", while "A.." keeps "A." as its namespace text.
      if (cleanedPrefix.EndsWith("."))
      {
        cleanedPrefix = cleanedPrefix.Substring(0, cleanedPrefix.Length-1);
        includesTrailingSeparator = true;
      }
      
      NamespaceName name = NamespaceName.getNonDefaultNamespaceName(cleanedPrefix);
      return new NamespacePrefix(name, includesTrailingSeparator);
    }
  }
}
