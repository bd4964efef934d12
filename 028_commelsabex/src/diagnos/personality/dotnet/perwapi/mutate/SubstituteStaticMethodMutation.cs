/*
 * Redirects method references in the target method from the transformation's source method to its
 * replacement. Any method instruction whose referenced method loosely matches the source method's
 * fully qualified name is rewritten in place to point at the replacement MethodRef. The
 * replacement is resolved once in the constructor with the default calling convention. Each
 * rewrite is logged with both fully qualified names. No instructions are added, and the opcode is
 * kept, so a matched callvirt or newobj keeps that opcode.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
    public class SubstituteStaticMethodMutation : AMethodMutation
    {
        /// <summary>
        /// Matches on the instruction's runtime type, so call, callvirt, newobj and any other
        /// MethInstr form are all candidates.
        /// </summary>
        class InstructionMatcher : IInstructionMatcher
        {
            private readonly SubstituteStaticMethodMutation fMutation;

            public InstructionMatcher(SubstituteStaticMethodMutation mutation)
            {
                this.fMutation = mutation;
            }

            public bool matches(CILInstruction instruction)
            {
                if (instruction is MethInstr)
                {
                    MethInstr invoke = (MethInstr)instruction;
                    Method method = invoke.GetMethod();
                    // Compares the configured source method with a fully qualified name built from
                    // the instruction's Method, using looselyMatches.
                    return com.melsabex.util.classfile.ClassFileUtilities.looselyMatches(fMutation.fTransformation.getSourceMethod(), ClassFileGlue.getFullyQualifiedMethodNameFromMethod(method));
                }
                return false;          
            }
        }

        /// <summary>
        /// Overrides only visit, so the matched instruction is kept and edited rather than
        /// replaced.
        /// </summary>
        private class StaticMethodPatcher : ASimpleVisitingTransmogrifier
        {
            private readonly SubstituteStaticMethodMutation fMutation;
 
            public StaticMethodPatcher(StackUseTracker stack, SubstituteStaticMethodMutation mutation) :
                base(stack)
            {
                this.fMutation = mutation;
            }
  
            public override void visit(Instructions instructions, CILInstruction matchedInstruction)
            {
                ((MethInstr)matchedInstruction).SetMethod(fMutation.fReplacementMethod);
				fMutation.getLog().ICompilerLog_logMemberReferenceChange(fMutation.fTransformation.getSourceMethod().getFullyQualifiedNameString(), fMutation.fTransformation.getReplacementMethod().getFullyQualifiedNameString());
             }
        }
                
        private readonly SubstituteStaticMethodTransformation fTransformation;
        private readonly MethodRef fReplacementMethod;
    
        public SubstituteStaticMethodMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method, SubstituteStaticMethodTransformation transformation) :
			base(log, ammunition, method)
        {
            fTransformation = transformation;
            // Resolved once and reused for every matched instruction in the method.
            fReplacementMethod = getAmmunition().getMethodRefFromName(fTransformation.getReplacementMethod(), CallConv.Default);
        }

        protected sealed override void doMutate(StackUseTracker stack)
        {
			VisitorApplier modifyApplier = new VisitorApplier(getTargetMethod().getBackingMethod().GetInstructions(), new InstructionMatcher(this), new StaticMethodPatcher(stack, this));
			modifyApplier.applyVisitor();
        }
    }
}
