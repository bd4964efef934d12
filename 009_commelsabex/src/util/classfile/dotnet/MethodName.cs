/*
 * Represents a method name with an optional signature. It is parsed from text of the form
 * name;descriptor, or built from a name and an IMethodSignature, or from a reflected MethodInfo.
 * The name is interned, and equality and hashing use the name alone. As a result, two names that
 * differ only in their signatures are equal and hash alike.
 */
using System;
using System.Reflection;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.classfile.dotnet
{
  public class MethodName : IMethodName
  {
    public const string kNameAndSignatureSeparator = ";";
    
    private readonly String fName;
    private readonly IMethodSignature fSignature;

    public static MethodName getMethodName(string name)
    {
      // Text containing the separator goes to the descriptor parser; without it, the whole string
      // becomes the name and there is no signature.
      int separatorIndex = name.IndexOf(kNameAndSignatureSeparator);
      if (separatorIndex >= 0)
      {
        return getMethodNameWithDescriptor(name);
      }
      else
      {
        return new MethodName(name);
      }
    }

    public static MethodName getMethodNameWithDescriptor(String nameAndDescriptor)
    {
      int separatorIndex = nameAndDescriptor.IndexOf(kNameAndSignatureSeparator);
       
      if (separatorIndex == -1)
      {
        throw new InvalidMethodNameException(new SimpleLocalizableMessage(nameAndDescriptor), nameAndDescriptor);
      }
      
      // Splits at the first separator only, so "run;a;b" gives the name "run" and the descriptor
      // "a;b".
      string name  = nameAndDescriptor.Substring(0, separatorIndex);
      string descriptor = nameAndDescriptor.Substring(separatorIndex + 1);
      
      return getMethodName(name, new MethodSignature(descriptor));
    }
    
    public static MethodName getMethodName(String name, IMethodSignature signature)
    {
      return new MethodName(name, signature);
    }

    /// <summary>
    /// The name of a reflected method; with withSignature, also its signature, built from its
    /// return and parameter types as ReflectedModeledMethod names them.
    /// </summary>
    public static MethodName getMethodName(MethodInfo method, bool withSignature)
    {
      if (!withSignature)
      {
        return new MethodName(method.Name);
      }
      // The cast throws InvalidCastException if the returned name is not a MethodName.
      return (MethodName) com.melsabex.introscope.autoprobe.dotnet.metadata.ReflectedModeledMethod.getMethodName(method);
    }
    
    private MethodName(String name) : this(name, null)
    {
    }

    private MethodName(String name, IMethodSignature signature)
    {
      fName = String.Intern(name);
      fSignature = signature;
    }
    
    public string getNameString()
    {
      return fName;
    }

    public bool hasSignature()
    {
      return fSignature != null;
    }

    public IMethodSignature getSignature()
    {
      return fSignature;
    }
    
    public string getNameAndSignatureString()
    {
      if (hasSignature())
      {
        // Rebuilds the name;descriptor form that getMethodNameWithDescriptor splits, using the
        // signature's own string after the separator.
        return getNameString() + kNameAndSignatureSeparator + getSignature().getSignatureString();
      }
      else
      {
        return getNameString();
      }
    }

    public override String ToString()
    {
      return getNameString();
    }
    
    public override bool Equals(object o)
    {
      if (this == o)
      {
        return true;
      }
      return o is MethodName && getNameString().Equals(((MethodName)o).getNameString());
    }
    
    public override int GetHashCode()
    {
      // Hashes only the name, which keeps it consistent with Equals.
      return getNameString().GetHashCode();
    }

    public static bool isProtected(MethodInfo m)
    {
      return false;
    }
  }

}
