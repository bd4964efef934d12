/*
 * Presents a ClassDef read from a PE file through the IModeledClass model, caching the class name,
 * the superclass name and a value-type flag at construction. The constructor also wraps each
 * MethodDef in a ModeledMethod that points back to this instance, so getAllDeclaredMethods
 * iterates a list fixed at creation. Interface, annotation and attribute queries go to the backing
 * ClassDef on each call, with names compared through ClassFileUtilities.looselyMatches. Equality
 * and hashing use the class name alone.
 */
using System;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality.dotnet.perwapi.cil;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.model
{
	public class ModeledClass : IModeledClass
	{
		private readonly PEFile fPEFile;
		private readonly ClassDef fTargetType;
		private readonly IClassName fTargetTypeName;
		private readonly IClassName fSuperClassName;
		private readonly ICompilerPersonality fPersonality;
        private readonly ICompilerLog fLog;
        private readonly ListGlue fMethodList;
        private readonly bool fIsValueType;
        		
		public ModeledClass
		(
			PEFile sourceAssemblyDef, 
			ClassDef targetClass,
            ICompilerLog log,
			ICompilerPersonality personality
		)
		{
			fPEFile = sourceAssemblyDef;

			fTargetType = targetClass;
			fTargetTypeName = fTargetType.GetClassName();
			fPersonality = personality;
            fLog = log;

			Class superClass = targetClass.SuperType;
			// A class with no super type keeps fSuperClassName null, which hasSuperClass reports,
			// and fIsValueType stays false.
			if (superClass != null)
			{
				fSuperClassName = superClass.GetClassName();                

                // It is a value type if the superclass or the class itself loosely matches
                // System.ValueType. The assertion cross-checks this against the type index, which
                // must equal ELEMENT_TYPE_VALUETYPE exactly when the flag is set.
                fIsValueType = ClassFileUtilities.looselyMatches(ClassName.kSystemValueTypeClassName, fSuperClassName)
                    || ClassFileUtilities.looselyMatches(ClassName.kSystemValueTypeClassName, fTargetTypeName);

                // we should get the same info from getTypeIndex (== 17) in the conditional expression above
                Assertion.melsabexAssert(fIsValueType == (targetClass.GetTypeIndex() == Constants.ELEMENT_TYPE_VALUETYPE));
            }

            fMethodList = new ArrayListGlue();
			
			MethodDef[] methods = fTargetType.GetMethods();				
			foreach (MethodDef method in methods)
			{				
				// Each ModeledMethod receives this instance while its constructor is still
				// running.
				fMethodList.add(new ModeledMethod(fLog, this, method) );
			}
        }

		public ICompilerPersonality getPersonality()
		{
			return fPersonality;
		}
		
		public ICompilerLog getLog()
		{
			return fLog;
		}

		public ClassDef getBackingClass()
		{
			return fTargetType;
		}	

		public bool inheritsDirectlyFromInterface( IClassName interfaceName )
		{
			Class[] interfaces = getBackingClass().GetInterfaces();
			for (int i = 0; i < interfaces.Length; i++)
			{
				// Checks the interfaces returned by GetInterfaces in order and stops at the first
				// loose name match.
				if (ClassFileUtilities.looselyMatches(interfaceName, interfaces[i].GetClassName()) )
				{
					return true;
				}
			}
			return false;
		}
		
		public IteratorGlue getAllDeclaredMethods()
		{
			return fMethodList.iterator();
		}

		public IClassName getClassName()
		{
			return fTargetTypeName;
		}

		public bool hasSuperClass()
		{
			return (fSuperClassName != null);
		}

		public IClassName getSuperClassName()
		{
			return fSuperClassName;
		}

		public bool referencesClass(IClassName otherClass)
		{
			// Always answers true, so callers cannot use it to rule out a reference.
			return true; // We don't have a facility to answer this yet
		}
		
		public bool containsAnnotation(IClassName annotationName)
		{
			CustomAttribute[] attributes = getBackingClass().GetCustomAttributes();
			foreach (CustomAttribute attribute in attributes)
			{
                // An attribute matches when the class declaring its constructor loosely matches
                // the given name.
                if (ClassFileUtilities.looselyMatches(annotationName, attribute.GetMethodType().GetParentClass().GetClassName()))
				{
					return true;
				}
			}

			return false;
		}

		public void addCustomAttribute(Method ctorMeth, byte[] val)
		{
			getBackingClass().AddCustomAttribute(ctorMeth, val);
		}

		public CustomAttribute[] getCustomAttributes()
		{
			return getBackingClass().GetCustomAttributes();
		}
		
		public bool isInterface()
		{
			TypeAttr attr = fTargetType.GetAttributes();
			return (attr & TypeAttr.Interface) != 0;
		}

		public bool isValueType()
		{
            return fIsValueType;
		}
		
		public override bool Equals(Object o)
		{
			if ( this == o )
			{
				return true;
			}

			// Two instances are equal when their class names are equal, even if they wrap
			// different ClassDef objects, which keeps this consistent with GetHashCode.
			return (( o is ModeledClass ) && fTargetTypeName.Equals( ((ModeledClass)o).fTargetTypeName )); 
		}
		
		public override int GetHashCode()
		{
			return fTargetTypeName.GetHashCode();
		}

		public bool isInstanceOf(IClassName interfaceName)
		{
			return false;  // Not defined for .NET
		}

		// This method is used for debugging purposes
		public void debugDump(PrintWriterGlue log) 
		{
		}
	}
}
