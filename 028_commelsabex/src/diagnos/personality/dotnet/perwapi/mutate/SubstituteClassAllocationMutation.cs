/*
 * Redirects the constructors used by one modeled method from the transformation's source class to
 * its replacement class. doMutate runs two passes over the backing method's instructions. The
 * first pass picks newobj instructions whose constructor belongs to the source class. The second
 * picks call instructions that invoke an instance constructor of that class. Both passes share one
 * MethodProviderTypeChanger, which re-parents the referenced Method to the replacement ClassRef in
 * place and logs each substitution. No instructions are added or removed, so neither pass changes
 * the stack depth.
 */
using System;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{   
    public class SubstituteClassAllocationMutation : AMethodMutation
    {
        /// <summary>
        /// Accepts a newobj only when the parent class of its constructor, read through
        /// GetClassName, equals the transformation's source class. The cast to MethInstr relies on
        /// the base opcode check having already accepted a newobj.
        /// </summary>
        private class TypedNewObjMatcher: OpcodeMatcher
        {
            private readonly SubstituteClassAllocationMutation fMutation;

            public TypedNewObjMatcher(SubstituteClassAllocationMutation mutation) : 
                base(MethodOp.newobj)
            {
                this.fMutation = mutation;
            }

            public override bool matches(CILInstruction instruction)
            {
                // Any opcode other than newobj fails here, and no class is looked up for it.
                if (base.matches(instruction))
                {
                    MethInstr methInstr = (MethInstr)instruction;
                    Method method = methInstr.GetMethod();
                    Class klazz = method.GetParentClass();
                    IClassName className = klazz.GetClassName();
					IClassName targetMethodClass = fMutation.fTransformation.getSourceClass();
                    if (targetMethodClass.Equals(className))
                        return true;
                }
                return false;
            }
        }  

        /// <summary>
        /// Accepts a call instruction only when its target is an instance constructor of the source
        /// class. Calls to other methods of that class are left untouched.
        /// </summary>
        private class TypedConstructorInvokeMatcher: OpcodeMatcher
        {
            private readonly SubstituteClassAllocationMutation fMutation;

            public TypedConstructorInvokeMatcher(SubstituteClassAllocationMutation mutation) : 
                base(MethodOp.call)
            {
                this.fMutation = mutation;
            }

            public override bool matches(CILInstruction instruction)
            {
                if (base.matches(instruction))
                {
                    MethInstr methInstr = (MethInstr)instruction;
                    Method method = methInstr.GetMethod();
                    Class klazz = method.GetParentClass();
                    // Unlike the newobj matcher, this builds the class name from the parent's
                    // TypeName string through ClassName.getClassName before comparing it.
                    IClassName className = ClassName.getClassName(klazz.TypeName());
					IClassName targetMethodClass = fMutation.fTransformation.getSourceClass();
                    if (targetMethodClass.Equals(className))
                        if (PERWAPIGlue.methodIsInstanceConstructor(method))
                            return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Changes the owning class of each matched method reference. The replacement ClassRef is
        /// resolved once per changer and shared by every match in both passes.
        /// </summary>
        private class MethodProviderTypeChanger: ASimpleVisitor
        {
            private readonly SubstituteClassAllocationMutation fMutation;
            private readonly ClassRef fReplacementClass;
 
            public MethodProviderTypeChanger(StackUseTracker stack, SubstituteClassAllocationMutation mutation) :
                base(stack)
            {
                fMutation = mutation;
                fReplacementClass = fMutation.getAmmunition().getClassRefFromName(fMutation.fTransformation.getReplacementClass());
            }

            public override void visit(Instructions instructions, CILInstruction matchedInstruction)
            {
				MethInstr methInstr = (MethInstr)matchedInstruction;
                // Captured before SetParent, because afterwards the parent is the replacement
                // class and the log could no longer show the original name.
                String originalClassName = methInstr.GetMethod().GetParentClass().TypeName();
				// Mutates the Method object held by the instruction rather than emitting a new
				// instruction, so branch targets and instruction counts stay unchanged.
				methInstr.GetMethod().SetParent(fReplacementClass);
                // Nothing is pushed, so the tracker records no stack use.
                getStack().useNoStack();
				fMutation.getLog().ICompilerLog_logClassSubstitution(fMutation.getTargetMethod(), fMutation.getLineNumber(), originalClassName, fMutation.fTransformation.getReplacementClass().getContainerAndPackageAndNameString());
             }
        }

        private readonly SubstituteClassTransformation fTransformation;
   
        public SubstituteClassAllocationMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method, SubstituteClassTransformation transformation) :
            base(log, ammunition, method)
        {
            fTransformation = transformation;
        }
  
        protected sealed override void doMutate(StackUseTracker stack)
        {
            Instructions instructions = getTargetMethod().getBackingMethod().GetInstructions();
            IInstructionVisitor methodProviderTypeChanger = new MethodProviderTypeChanger(stack, this);
 
	        // The newobj pass runs first, then the constructor-call pass, and both passes reuse
	        // the same changer instance.
	        VisitorApplier newAppplier = new VisitorApplier(instructions, new TypedNewObjMatcher(this), methodProviderTypeChanger);
	        newAppplier.applyVisitor();
 
	        VisitorApplier constructorApplier = new VisitorApplier(instructions, new TypedConstructorInvokeMatcher(this), methodProviderTypeChanger);
	        constructorApplier.applyVisitor();
        }
    }
}
