/*
 * Wraps a .NET class name that may carry a backtick generic marker. The constructor strips the
 * markers, resolves the remaining definition name through ClassName, and then precomputes the
 * three display strings from that wrapped name. The constructor sets the parameter list to the
 * shared empty array, so the cached strings come out equal to the wrapped name's own strings and
 * getParamCount returns zero. Container and namespace queries go straight to the wrapped name. The
 * companion GenericParameterName stands for a generic parameter identified only by its position.
 */
using System;

using com.melsabex.util.feedback;
using com.melsabex.util.classfile;



namespace com.melsabex.util.classfile.dotnet
{
  public class GenericClassName : IClassName
  {
    /// <summary>
    /// Zero-length array shared by every instance as its parameter list, so no instance allocates
    /// its own.
    /// </summary>
    private static IClassName[] kEmptyParamList = new IClassName[0];
    
    /// <summary>
    /// Builds a placeholder for a type's generic parameter at the given position; its name string
    /// is "!" plus the index, so index 0 gives "!0".
    /// </summary>
    public static IClassName getGenericTypeParameter(int index)
    {
      return new GenericParameterName(true, index);
    }

    /// <summary>
    /// Builds a placeholder for a method's generic parameter, named with a double "!!", so index 1
    /// gives "!!1".
    /// </summary>
    public static IClassName getGenericMethodParameter(int index)
    {
      return new GenericParameterName(false, index);
    }

    private string fOriginalClassNameStr;
    private IClassName[] fParamList;
    /// <summary>
    /// Cached length of fParamList, set once in the constructor and returned by getParamCount.
    /// </summary>
    private int fParamSize = 0;
    private IClassName fClassName;

    private string fNameString;
    private string fPackageAndNameString;
    private string fContainerAndPackageAndNameString;
    
    private GenericClassName(IContainerName assemblyName, String className)
    {
      fOriginalClassNameStr = className;
      fParamList = kEmptyParamList;

      fParamSize = fParamList.Length;

      // The class name must be resolved first, because each of the three string builders below
      // starts from fClassName and would fail on null.
      generateClassName(assemblyName, className);
      generateNameString();
      generatePackageAndNameString();
      generateContainerAndPackageAndNameString();
    }    

    public static bool isGenericType(String className) 
    {
      // Only a backtick after the first character counts: "List`1" finds it at index 4 and returns
      // true, while "`1" finds it at 0 and returns false.
      if (className.IndexOf('`') > 0)
      {
        return true;
      }
      return false;
    }


    private void generateClassName(IContainerName assemblyName, String className)
    {
      // The generic markers are removed before the lookup, so the wrapped name is the plain
      // definition name rather than the marked one.
      fClassName = ClassName.getClassName(assemblyName, NameUtilities.stripGenericMarkers(className));
    }
    
    public static IClassName getGenericClassName(IContainerName assemblyName, String className)
    {
      return new GenericClassName(assemblyName, className);
    }
    
    private void generateNameString()
    {
      MelsabexStringBuilder sb = new MelsabexStringBuilder(fClassName.getNameString());

      for (int i=0; i<fParamList.Length; i++)
      {
        if (i > 1)
        {
          sb.append(",");
        }
        
        sb.append("<");

        sb.append(fParamList[i].getNameString());

        sb.append(">");
                
      }
      
      fNameString = sb.ToString();
    }
    
    private void generatePackageAndNameString()
    {
      MelsabexStringBuilder sb = new MelsabexStringBuilder(fClassName.getPackageAndNameString());

      for (int i=0; i<fParamList.Length; i++)
      {
        if (i > 1)
        {
          sb.append(",");
        }
        
        sb.append("<");

        sb.append(fParamList[i].getPackageAndNameString());

        sb.append(">");
                
      }
      
      fPackageAndNameString = sb.ToString();
    }

    private void generateContainerAndPackageAndNameString()
    {
      MelsabexStringBuilder sb = new MelsabexStringBuilder(fClassName.getContainerAndPackageAndNameString());

      if (fParamList.Length != 0)
      {
        sb.append("<");
      }
      
      for (int i=0; i<fParamList.Length; i++)
      {
        if (i > 1)
        {
          sb.append(",");
        }

        sb.append("!" + (i-1));
                
      }
      
      if (fParamList.Length != 0)
      {
        sb.append(">");
      }
      
      fContainerAndPackageAndNameString = sb.ToString();      
    }
    
    
    public IClassName getClassNameForDef()
    {
      return fClassName;
    }

    public IClassName[] getParams()
    {
      return fParamList;      
    }

    public bool hasContainerName()
    {
      return fClassName.hasContainerName();
    }

    public IContainerName getContainerName()
    {
      return fClassName.getContainerName();
    }

    public IPackageName getPackageName()
    {
      return fClassName.getPackageName();
    }

    public string getNameString()
    {
      return fNameString; 
    }

    public string getPackageAndNameString()
    {
      return fPackageAndNameString; 
    }

    public string getContainerAndPackageAndNameString()
    {
      return fContainerAndPackageAndNameString;
    }

    public string getReflectionFriendlyQualifiedNameString() 
    {
      return fContainerAndPackageAndNameString; 
    }

    public int getParamCount()
    {
      return fParamSize;
    }

    /// <summary>
    /// Any candidate that is not a GenericClassName is accepted. A GenericClassName candidate must
    /// have the same parameter count and a definition name that loosely matches this one.
    /// </summary>
    public bool looselyMatches(IClassName candidate)
    {
      if (candidate is GenericClassName)
      {
        GenericClassName concreteCandidate = candidate as GenericClassName;

        if (concreteCandidate.getParamCount() != getParamCount())
        {
          return false;
        }            
        if (!fClassName.looselyMatches(concreteCandidate.getClassNameForDef()))
        {
          return false;
        }
      }
      return true;
    }
    
    public override String ToString()
    {
      return getContainerAndPackageAndNameString(); 
    }
  }

  /// <summary>
  /// Names a generic parameter by kind and position alone, with no container or namespace. Every
  /// string form below is therefore the bare "!n" or "!!n" name.
  /// </summary>
  class GenericParameterName : IClassName
  {
    private readonly bool fIsTypeParameter;
    private readonly int fIndex;

    internal GenericParameterName(bool isTypeParameter, int index)
    {
      fIsTypeParameter = isTypeParameter;
      fIndex = index;
    }

    public bool isTypeParameter()
    {
      return fIsTypeParameter;
    }
    
    public int getIndex()
    {
      return fIndex;
    }
    
    public bool hasContainerName()
    {
      return false;
    }

    public IContainerName getContainerName()
    {
      return AssemblyName.getAssemblyName(null);
    }

    public IPackageName getPackageName()
    {
      return NamespaceName.getNamespaceName(null);
    }

    public string getNameString()
    {
      if (fIsTypeParameter)
      {
        return "!" + fIndex;
      }
      else
      {
        return "!!" + fIndex;
      }
    }

    public string getPackageAndNameString()
    {
      return getNameString();
    }

    public string getContainerAndPackageAndNameString()
    {
      return getNameString();
    }

    public string getReflectionFriendlyQualifiedNameString() 
    {
      return getNameString();
    }

    public bool looselyMatches(IClassName candidate)
    {
      if (candidate is GenericParameterName)
      {
        GenericParameterName concreteCandidate = candidate as GenericParameterName;
        // Comparing the name strings checks both kind and index, so "!1" does not match "!!1", and
        // "!0" does not match "!1".
        return getNameString().Equals(concreteCandidate.getNameString());
      }
      else
      {
        return false;
      }
    }

  }
}
