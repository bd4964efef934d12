/*
 * Wraps one backing method so the class-file model can query its name, signature, flags and
 * attributes. Most queries forward to the backing method on each call, while the name is taken
 * once in the constructor through ClassFileGlue. isComplex answers whether the body contains a
 * MethInstr, computing it on the first request by walking the instruction list and caching the
 * answer in two flags.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.model {
	
	using ICompilerLog = com.melsabex.diagnos.cmp.log.ICompilerLog;
	using Assertion = com.melsabex.wilyassert.Assertion;
	using KDotNetPersonalityConstants = com.melsabex.diagnos.personality.dotnet.common.KDotNetPersonalityConstants;
	using ClassFileGlue = com.melsabex.diagnos.personality.dotnet.perwapi.ext.ClassFileGlue;
	using PERWAPIGlue = com.melsabex.diagnos.personality.dotnet.perwapi.ext.PERWAPIGlue;
	using CILInstruction = com.melsabex.diagnos.personality.dotnet.perwapi.lib.CILInstruction;
	using CustomAttribute = com.melsabex.diagnos.personality.dotnet.perwapi.lib.CustomAttribute;
	using MethInstr = com.melsabex.diagnos.personality.dotnet.perwapi.lib.MethInstr;
	using IClassName = com.melsabex.util.classfile.IClassName;
	using IMethodName = com.melsabex.util.classfile.IMethodName;
	using IMethodSignature = com.melsabex.util.classfile.IMethodSignature;
	using IModeledClass = com.melsabex.util.classfile.IModeledClass;
	using IModeledMethod = com.melsabex.util.classfile.IModeledMethod;
	using ClassFileUtilities = com.melsabex.util.classfile.ClassFileUtilities;
	
	public class ModeledMethod:IModeledMethod {
		
		public ModeledMethod(ICompilerLog log, IModeledClass modeledClass, IBackendMethod backingMethod) {
			this.fLog = log;
			this.fModeledClass = modeledClass;
			this.fBackingMethod = backingMethod;
			this.fMethodName = ClassFileGlue.getMethodNameFromMethod(backingMethod);
			fIsComplexChecked = fIsComplex = false;
		}
		
		public IModeledClass getModeledClass() {
			return fModeledClass;
		}
		
		public IMethodName getMethodName() {
			return fMethodName;
		}
		
		public IMethodSignature getSignature() {
			return fMethodName.getSignature();
		}
		
		public bool isEntryPoint() {
			return getBackingMethod().HasEntryPoint();
		}
		
		public bool isStatic() {
			return getBackingMethod().IsStatic();
		}
		
		public bool isInstanceConstructor() {
			return PERWAPIGlue.methodIsInstanceConstructor(getBackingMethod());
		}
		
		public virtual bool containsAnnotation(IClassName annotationName) {
			CustomAttribute[] cattrs = getBackingMethod().GetCustomAttributes();
			for (int i = 0; i < cattrs.Length; i++) {
				if (ClassFileUtilities.looselyMatches(annotationName, cattrs[i].GetMethodType().GetParentClass().GetClassName())) {
					return true;
				}
			}
			return false;
		}
		
		public bool isClassConstructor() {
			// A class constructor is recognised by its name string alone, compared exactly with
			// the personality's constant.
			return getMethodName().getNameString().Equals(KDotNetPersonalityConstants.kClassConstructorMethodNameString);
		}
		
		private bool isAbstract() {
			return getBackingMethod().IsAbstract();
		}
		
		private bool isCIL() {
			return getBackingMethod().IsCIL();
		}
		
		public bool hasBytecode() {
			// Abstract and non-CIL methods never count as having bytecode, whatever their
			// instructions.
			bool answer = isCIL() && !isAbstract() && fBackingMethod.HasInstructions();
			return answer;
		}

		public bool isComplex() {
			// The first call stores both the answer and the checked flag; later calls return the
			// stored answer without walking again, so a body changed after the first call is not
			// re-examined.
			if (fIsComplexChecked == false) {
				fIsComplex = isComplexImpl();
				fIsComplexChecked = true;
			}
			return fIsComplex;
		}
		
		public bool isComplex(bool includeRestricted) {
			return isComplex();
		}
		
		private bool isComplexImpl() {
			// Methods without CIL instructions are never complex, and neither are class or
			// instance constructors.
			if (isCIL() == false || fBackingMethod.HasInstructions() == false)
				return false;
			
            // trivial exclusions
            if (isClassConstructor() || isInstanceConstructor())
                return false;
			Instructions insts = fBackingMethod.GetInstructions();
            // The walk resets the shared instruction counter and then advances it, so the cursor
            // is left wherever the walk stopped, not where an earlier caller had it.
            insts.ResetInstCounter();
            int instructionsCount = insts.NumInstructions();
            for (int inst = 0; inst < instructionsCount; inst++)
            {
                CILInstruction current = insts.GetNextInstruction();
                // The first MethInstr found ends the walk with true; null entries are passed over.
                if (current != null && current is MethInstr)
                {
                    return true;
                }
            }
			return false;
		}
		
		public bool isRemote() {
			Assertion.unimplemented("ModeledMethod.isRemote() test is not implemented");
			return false;
		}
		
		public IBackendMethod getBackingMethod() {
			return fBackingMethod;
		}
		
		
		private readonly ICompilerLog fLog;
		private readonly IModeledClass fModeledClass;
		private readonly IBackendMethod fBackingMethod;
		private readonly IMethodName fMethodName;

		// expensive computation with many walking instruction
		private bool fIsComplexChecked;
		private bool fIsComplex;
	}
}
