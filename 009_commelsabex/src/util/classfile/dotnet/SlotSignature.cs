/*
 * Describes a slot's type as a wrapped IClassName and answers questions about that type. Each
 * is-check runs ClassFileUtilities.looselyMatches against a class-name constant from
 * KDotNetConstants. The primitive flag is computed once, at construction, from the twelve numeric,
 * char and boolean checks. isAnyReference is its inverse, and the two array checks refine that
 * further. The signature string is the container-qualified class name, and equality and hashing
 * both use that string.
 */
using System;

using com.melsabex.util.classfile;

namespace com.melsabex.util.classfile.dotnet
{
  public class SlotSignature : ISlotSignature
  {
    private readonly IClassName fClassName;
    private readonly bool fIsPrimitive;
    
    public static ISlotSignature getVoidSignature()
    {
      // Each call builds a new instance, so callers compare void signatures with Equals or isVoid
      // rather than by reference.
      return new SlotSignature("[mscorlib]System.Void");
    }
    
    public static ISlotSignature getSlotSignatureFromPossiblyQualifiedClassNameString(string descriptor)
    {
      return new SlotSignature(descriptor);
    }
    
    public static ISlotSignature getSlotSignatureFromClassName(IClassName name)
    {
      return new SlotSignature(name);
    }
    
    private SlotSignature(String possiblyqualifiedsignature) : this(ClassName.getClassName(possiblyqualifiedsignature))
    {
    }
    
    private SlotSignature(IClassName className)
    {
      fClassName = className;
      // Must run after fClassName is assigned, because every is-check reads it. Since the class
      // name is readonly, the result can be cached.
      fIsPrimitive = computeIsPrimitive();
    }

    public bool looselyMatches(ISlotSignature candidate)
    {
      // The candidate is expected to be a SlotSignature, since its wrapped class name is read
      // directly.
      SlotSignature concreteCandidate = candidate as SlotSignature;
      
      return ClassFileUtilities.looselyMatches(fClassName, concreteCandidate.fClassName);
    }
    
    public string getSignatureString()
    {
      return fClassName.getContainerAndPackageAndNameString();
    }

    public Type getSignatureType()
    {
      // Type.GetType receives the name without an assembly, so it looks only in the executing
      // assembly and the core library, and returns null when the type is not found there.
      return Type.GetType(fClassName.getPackageAndNameString());
    }
    
    private bool computeIsPrimitive()
    {
      // Object and String are not in this list, so both count as references.
      return (
        isSInt8() || isSInt16() || isSInt32() || isSInt64() ||
        isUInt8() || isUInt16() || isUInt32() || isUInt64() ||
        isFloat() || isDouble() ||
        isChar() || isBoolean()
        );
    }

    public bool isSInt8()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemSInt8ClassName, fClassName);
    }
    
    public bool isSInt16()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemSInt16ClassName, fClassName);
    }
    
    public bool isSInt32()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemSInt32ClassName, fClassName);
    }
    
    public bool isSInt64()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemSInt64ClassName, fClassName);
    }
    
    public bool isUInt8()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemUInt8ClassName, fClassName);
    }
    
    public bool isUInt16()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemUInt16ClassName, fClassName);
    }
    
    public bool isUInt32()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemUInt32ClassName, fClassName);
    }
    
    public bool isUInt64()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemUInt64ClassName, fClassName);
    }
    
    public bool isDouble()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemDoubleClassName, fClassName);
    }
    
    public bool isFloat()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemSingleClassName, fClassName);
    }
    
    public bool isVoid()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemVoidClassName, fClassName);
    }
    
    public bool isBoolean()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemBooleanClassName, fClassName);
    }
    
    public bool isChar()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemCharClassName, fClassName);
    }
    
    public bool isExactlyObject()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemObjectClassName, fClassName);
    }

    public bool isString()
    {
      return ClassFileUtilities.looselyMatches(KDotNetConstants.kSystemStringClassName, fClassName);
    }
    
    public bool isNonArrayReference()
    {
      return (isAnyReference() && !isArrayReference());
    }
    
    public bool isArrayReference()
    {
      // Arrays are recognized by a name ending in "]", as with "System.Int32[]". Primitives are
      // excluded first through isAnyReference.
      return (isAnyReference() && fClassName.getPackageAndNameString().EndsWith("]"));
    }
    
    public bool isAnyReference()
    {
      return !fIsPrimitive;
    }
    
    public override String ToString()
    {
      return getSignatureString();
    }
    
    public override bool Equals(object o)
    {
      if (this == o)
      {
        return true;
      }

      // Two signatures are equal only when their full container-and-package-and-name strings match
      // exactly.
      return o is SlotSignature && getSignatureString().Equals(((SlotSignature)o).getSignatureString());
    }
    
    public override int GetHashCode()
    {
      return getSignatureString().GetHashCode();
    }
  }
}
