/*
 * Adapts a library ClassDef to the IModeledClass view, fixing its name, superclass name,
 * value-type flag and method wrappers once at construction. Each declared method is wrapped in a
 * ModeledMethod that points back to this object, and getAllDeclaredMethods iterates over that
 * list. Interface and annotation queries read the backing class on each call and compare names
 * with looselyMatches. Equality and hash code depend only on the class name, so two instances over
 * definitions with matching names act as the same key.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.model {
	
	using ICompilerLog = com.melsabex.diagnos.cmp.log.ICompilerLog;
	using Assertion = com.melsabex.wilyassert.Assertion;
	using PrintWriterGlue = com.melsabex.dotnetglue.java.io.PrintWriterGlue;
	using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
	using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
	
	using CustomAttribute = com.melsabex.diagnos.personality.dotnet.perwapi.lib.CustomAttribute;
	using Class = com.melsabex.diagnos.personality.dotnet.perwapi.lib.Class;
	using ClassDef = com.melsabex.diagnos.personality.dotnet.perwapi.lib.ClassDef;
	using Method = com.melsabex.diagnos.personality.dotnet.perwapi.lib.Method;
	using MethodDef = com.melsabex.diagnos.personality.dotnet.perwapi.lib.MethodDef;
	using PEFile = com.melsabex.diagnos.personality.dotnet.perwapi.lib.PEFile;
	using TypeAttr = com.melsabex.diagnos.personality.dotnet.perwapi.lib.TypeAttr;
	using ElementType = com.melsabex.diagnos.personality.dotnet.perwapi.lib.ElementType;
	
	using ClassName = com.melsabex.util.classfile.dotnet.ClassName;
	using IClassName = com.melsabex.util.classfile.IClassName;
	using IModeledClass = com.melsabex.util.classfile.IModeledClass;
	using ClassFileUtilities = com.melsabex.util.classfile.ClassFileUtilities;
	
	public class ModeledClass:IModeledClass {
		
		public ModeledClass(PEFile sourceAssemblyDef, ClassDef targetClass, ICompilerLog log, ICompilerPersonality personality) {
			
			this.fPEFile = sourceAssemblyDef;
			
			this.fTargetType = targetClass;
			this.fTargetTypeName = fTargetType.GetClassName();
			this.fPersonality = personality;
			this.fLog = log;

			Class superClass = targetClass.SuperType;
			if (superClass != null) { // can be null for <Module>
				this.fSuperClassName = superClass.GetClassName();
				// A type counts as a value type if its base or the type itself loosely matches the
				// System.ValueType name; the assertion then requires this to agree with the type
				// index stored on the definition.
				this.fIsValueType = ClassFileUtilities.looselyMatches(ClassName.kSystemValueTypeClassName, fSuperClassName) || ClassFileUtilities.looselyMatches(ClassName.kSystemValueTypeClassName, fTargetTypeName);
				Assertion.melsabexAssert(fIsValueType == (targetClass.GetTypeIndex() == (byte)ElementType.ValueType));
			}
			// With no superclass, fSuperClassName stays null, which makes hasSuperClass false, and
			// fIsValueType keeps its default of false.
			this.fMethodList = new ArrayListGlue();
			// Wrappers are built only here, in the order GetMethods returns, so methods added to
			// the ClassDef later do not appear in getAllDeclaredMethods.
			MethodDef[] mdefs = fTargetType.GetMethods();
			for (int methodI = 0; methodI < mdefs.Length; methodI++) {
				((CollectionGlue) fMethodList).add(new ModeledMethod(fLog, this, mdefs[methodI]));
			}
		}
		
		public ICompilerPersonality getPersonality() {
			return fPersonality;
		}
		
		public ICompilerLog getLog() {
			return fLog;
		}
		
		public ClassDef getBackingClass() {
			return fTargetType;
		}
		
		/// <summary>
		/// Only interfaces listed directly on this definition are checked; interfaces reached
		/// through the superclass or through other interfaces are not examined.
		/// </summary>
		public bool inheritsDirectlyFromInterface(IClassName interfaceName) {
			Class[] interfaceClasses = getBackingClass().GetInterfaces();
			for (int i = 0; i < interfaceClasses.Length; i++) {
				if (ClassFileUtilities.looselyMatches(interfaceName, interfaceClasses[i].GetClassName())) {
					return true;
				}
			}
			return false;
		}
		
		public IteratorGlue getAllDeclaredMethods() {
			return ((CollectionGlue) fMethodList).iterator();
		}
		
		public IClassName getClassName() {
			return fTargetTypeName;
		}
		
		public bool hasSuperClass() {
			return (fSuperClassName != null);
		}
		
		public IClassName getSuperClassName() {
			return fSuperClassName;
		}
		
		public bool referencesClass(IClassName otherClass) {
			return true;
		}
		
		/// <summary>
		/// An attribute is identified by the class that declares its constructor method, so
		/// annotationName must name the attribute type itself.
		/// </summary>
		public bool containsAnnotation(IClassName annotationName) {
			CustomAttribute[] cattrs = getBackingClass().GetCustomAttributes();
			for (int i = 0; i < cattrs.Length; i++) {
				if (ClassFileUtilities.looselyMatches(annotationName, cattrs[i].GetMethodType().GetParentClass().GetClassName())) {
					return true;
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// Writes through to the backing ClassDef, so containsAnnotation and getCustomAttributes
		/// see the new attribute on their next call.
		/// </summary>
		public void  addCustomAttribute(Method ctorMeth, byte[] val) {
			getBackingClass().AddCustomAttribute(ctorMeth, val);
		}
		
		public CustomAttribute[] getCustomAttributes() {
			return (getBackingClass().GetCustomAttributes());
		}
		
		public bool isInterface() {
			TypeAttr attrs = fTargetType.GetAttributes();
			return ((attrs & TypeAttr.Interface) != 0);
		}
		
		public bool isValueType() {
			return fIsValueType;
		}
		
		public  override bool Equals(object o) {
			if (this == o) {
				return true;
			}
			
			return (o is ModeledClass) && (fTargetTypeName.Equals(((ModeledClass) o).fTargetTypeName));
		}
		
		public override int GetHashCode() {
			return fTargetTypeName.GetHashCode();
		}

		public bool isInstanceOf(IClassName interfaceName) {
			return false;
		}
		
		public void  debugDump(PrintWriterGlue log) {
		}
		
		private readonly PEFile fPEFile;
		private readonly ClassDef fTargetType;
		private readonly IClassName fTargetTypeName;
		private readonly IClassName fSuperClassName;
		private readonly ICompilerPersonality fPersonality;
		private readonly ICompilerLog fLog;
		private readonly ListGlue fMethodList;
		private readonly bool fIsValueType;
	}
}
