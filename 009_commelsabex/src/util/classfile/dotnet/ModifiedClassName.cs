/*
 * Represents a class name with a type suffix added to a wrapped base IClassName, such as "&" for a
 * reference type or "*" for a pointer type. Container and namespace come from the base. All four
 * string forms are the base's forms with the suffix appended, and they are computed once in the
 * constructor. Loose matching, equality and hashing each combine the base name with the suffix.
 */
using System;
using com.melsabex.util.feedback;
using com.melsabex.util.classfile;


namespace com.melsabex.util.classfile.dotnet
{
  public class ModifiedClassName : IClassName
  {
    private readonly IClassName fBaseName;
    private readonly string fNameSuffix;
    private readonly string packageAndNameString;

    private readonly string containerAndPackageAndNameString;

    private readonly string nameString;

    private readonly string reflectionFriendlyQualifiedNameString;



    public static IClassName getReferenceType(IClassName baseClassName) {
      return new ModifiedClassName(baseClassName, "&");
    }

    public static IClassName getPointerType(IClassName baseClassName) {
      return new ModifiedClassName(baseClassName, "*");
    }
    
    /// <summary>
    /// Splits a full name into base and suffix: "Foo*" with "*" yields the base "Foo". A name
    /// lacking the suffix throws InvalidOperationException. The base is resolved without an
    /// assembly.
    /// </summary>
    public static IClassName getModifiedClassName(String className, String nameSuffix)
    {
      if (!className.EndsWith(nameSuffix))
      {
        throw new InvalidOperationException("class name is missing the expected suffix");
      }
      string baseName = className.Substring(0, className.Length-nameSuffix.Length);
      
      return new ModifiedClassName(ClassName.getClassName(baseName), nameSuffix);
    }
    
    /// <summary>
    /// Same split as above, but the base is resolved within the given assembly.
    /// </summary>
    public static IClassName getModifiedClassName(IContainerName assemblyName, String className, String nameSuffix)
    {
      if (!className.EndsWith(nameSuffix))
      {
        throw new InvalidOperationException("class name is missing the expected suffix");
      }
      string baseName = className.Substring(0, className.Length-nameSuffix.Length);
      
      return new ModifiedClassName(ClassName.getClassName(assemblyName, baseName), nameSuffix);
    }
    
    
    internal ModifiedClassName(IClassName baseName, String nameSuffix)
    {
      fBaseName = baseName;
      // Interned so that identical suffixes share one string instance.
      fNameSuffix = String.Intern(nameSuffix);
      
      // would be fine to compute lazily, but we know we're going to need them all eventually...
      containerAndPackageAndNameString = fBaseName.getContainerAndPackageAndNameString() + getNameSuffix();
      packageAndNameString = fBaseName.getPackageAndNameString() + getNameSuffix();
      nameString = fBaseName.getNameString() + getNameSuffix();
      reflectionFriendlyQualifiedNameString = fBaseName.getReflectionFriendlyQualifiedNameString() + getNameSuffix();
    }

    protected string getNameSuffix()
    {
      return fNameSuffix;
    }

    public bool hasContainerName()
    {
      return fBaseName.hasContainerName();
    }

    public IContainerName getContainerName()
    {
      return fBaseName.getContainerName();
    }
    
    public IPackageName getPackageName()
    {
      return fBaseName.getPackageName();
    }
    
    public string getContainerAndPackageAndNameString()
    {
      return containerAndPackageAndNameString;
    }

    public string getPackageAndNameString()
    {
      return packageAndNameString;
    }
    
    public string getNameString()
    {
      return nameString;
    }

    public string getReflectionFriendlyQualifiedNameString() 
    {
      return reflectionFriendlyQualifiedNameString;
    }    
          
    /// <summary>
    /// A loose match needs another ModifiedClassName with the same suffix, after which the bases
    /// decide. So "Foo&amp;" never matches "Foo*" or a plain "Foo".
    /// </summary>
    public bool looselyMatches(IClassName candidate)
    {
      if (candidate is ModifiedClassName)
      {
        ModifiedClassName concreteCandidate = candidate as ModifiedClassName;
        if (getNameSuffix().Equals(concreteCandidate.getNameSuffix()))
        {
          return fBaseName.looselyMatches(concreteCandidate.fBaseName);
        }
      }
      return false;
    }
    
    public override String ToString()
    {
      return getContainerAndPackageAndNameString();
    }
    
    public override bool Equals(object o)
    {
      if (this == o)
      {
        return true;
      }

      if (o is ModifiedClassName)
      {
        ModifiedClassName c = (ModifiedClassName)o;
        // Both parts must be equal, so the same base with "&" and with "*" gives two unequal
        // names.
        return (fBaseName.Equals(c.fBaseName)) && getNameSuffix().Equals(c.getNameSuffix());
      }

      return false;
    }
    
    public override int GetHashCode()
    {
      // Adds the two hashes together, so equal names, which share both base and suffix, always
      // hash alike.
      return fBaseName.GetHashCode() + getNameSuffix().GetHashCode();
    }
  }
}
