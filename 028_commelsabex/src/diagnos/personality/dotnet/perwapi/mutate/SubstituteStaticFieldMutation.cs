/*
 * Redirects field accesses in the target method from the transformation's source field to its
 * replacement field. The matcher accepts any field instruction, whatever its opcode, whose field
 * name loosely matches the source field. The patcher then swaps in the replacement FieldRef in
 * place and logs the change. The replacement reference is resolved once, in the constructor, and
 * shared by every patched instruction. No instructions are inserted, so the stack tracker is never
 * touched here.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
    public class SubstituteStaticFieldMutation : AMethodMutation
    {
        /// <summary>
        /// Checks only the instruction's runtime type, so loads, stores and address-of forms of a
        /// matching field are all picked up.
        /// </summary>
        class InstructionMatcher : IInstructionMatcher
        {
            private readonly SubstituteStaticFieldMutation fMutation;
 
            public InstructionMatcher(SubstituteStaticFieldMutation mutation)
            {
                this.fMutation = mutation;
            }

            public bool matches(CILInstruction instruction)
            {
                if (instruction is FieldInstr)
                {
                    FieldInstr fieldInstr = (FieldInstr)instruction;
                    Field field = fieldInstr.GetField();
                    // Builds a fully qualified name from the instruction's Field and compares it
                    // with the configured source field through looselyMatches.
                    return com.melsabex.util.classfile.ClassFileUtilities.looselyMatches(fMutation.fTransformation.getSourceField(), ClassFileGlue.getFullyQualifiedFieldNameFromField(field));
                }
                return false;          
            }
        }

        /// <summary>
        /// A visiting transmogrifier with only visit overridden. willReplace stays false and no
        /// prefix or suffix is inserted.
        /// </summary>
        private class StaticFieldPatcher : ASimpleVisitingTransmogrifier
        {
            private readonly SubstituteStaticFieldMutation fMutation;
 
            public StaticFieldPatcher(StackUseTracker stack, SubstituteStaticFieldMutation mutation) :
                base(stack)
            {
                this.fMutation = mutation;
            }
  
            /// <summary>
            /// Edits the matched instruction in place, so the instruction count and branch targets
            /// are unaffected.
            /// </summary>
            public override void visit(Instructions instructions, CILInstruction matchedInstruction)
            {
				((FieldInstr)matchedInstruction).SetField(fMutation.fReplacementField);
				fMutation.getLog().ICompilerLog_logMemberReferenceChange(fMutation.fTransformation.getSourceField().ToString(), fMutation.fTransformation.getReplacementField().ToString());
             }
        }
                
        private readonly SubstituteStaticFieldTransformation fTransformation;
        private readonly FieldRef fReplacementField;
    
        public SubstituteStaticFieldMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method, SubstituteStaticFieldTransformation transformation) :
			base(log, ammunition, method)
        {
            fTransformation = transformation;
            // Resolving here rather than per match means every rewritten instruction shares one
            // FieldRef.
            fReplacementField = getAmmunition().getFieldRefFromName(fTransformation.getReplacementField());
        }

        protected sealed override void doMutate(StackUseTracker stack)
        {
			VisitorApplier modifyApplier = new VisitorApplier(getTargetMethod().getBackingMethod().GetInstructions(), new InstructionMatcher(this), new StaticFieldPatcher(stack, this));
			modifyApplier.applyVisitor();
        }
    }
}
