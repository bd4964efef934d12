/*
 * Inserts a call to the transformation's substitution method before every ret in the target
 * method. The value about to be returned therefore passes through that call before the method
 * exits. The substitution method is resolved once with the default calling convention and emitted
 * with a plain call opcode. StaticMethodCallExitPatcher only inserts a prefix and never replaces
 * the ret, so the method keeps one ret per original return point.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
    public class SubstituteObjectResultMutation : AMethodMutation
    { 
        /// <summary>
        /// Prefix-only transmogrifier: the matched ret stays in place, and the call is emitted just
        /// ahead of it.
        /// </summary>
        private class StaticMethodCallExitPatcher : ASimpleVisitingTransmogrifier
        {
            private readonly SubstituteObjectResultMutation fMutation;
            private readonly MethodRef fMethodToCall;

            public StaticMethodCallExitPatcher(StackUseTracker stack, SubstituteObjectResultMutation mutation, MethodRef methodToCall) :
                base(stack)
            {
                this.fMutation = mutation;
                this.fMethodToCall = methodToCall;
            }

            public override int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
            {
				instructions.MethInst(MethodOp.call, fMethodToCall);
                // The inserted call adds no net stack use beyond what the tracker already holds
                // for the return path.
                getStack().useNoStack();
                fMutation.getLog().ICompilerLog_logInstrumentation(fMutation.getTargetMethod(), fMutation.getLineNumber(), fMutation.fTransformation.getSubstitutionMethod().ToString());
              
                // One call instruction was inserted. The applier receives that count.
                return 1;
            }
        }
        
        private readonly SubstituteObjRefResultTransformation fTransformation;
    
        public SubstituteObjectResultMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method, SubstituteObjRefResultTransformation transformation) :
  			base(log, ammunition, method)
        {
            fTransformation = transformation;
        }

        protected sealed override void doMutate(StackUseTracker stack)
        {
            Instructions instructions = getTargetMethod().getBackingMethod().GetInstructions();
          
            // cannot do stack manipulation across instruction insert boundaries
            // can end up tracking bad data, make an error worth catching
            Assertion.wilyAssert(!instructions.InInsertMode());

            FullyQualifiedMethodName callSig = fTransformation.getSubstitutionMethod();
            // CallConv.Default is the convention the call is resolved with. That fits the plain
            // call opcode, which does no virtual dispatch.
            MethodRef method = getAmmunition().getMethodRefFromName(callSig, CallConv.Default);
 
            IInstructionTransmogrifier patcher = new StaticMethodCallExitPatcher(stack, this, method);
            // Only ret is matched, so a method with three return points gets three inserted calls.
            IInstructionMatcher ret = new OpcodeMatcher(Op.ret);
            VisitorApplier patcherApplier = new VisitorApplier(instructions, ret, patcher);
            patcherApplier.applyVisitor();
        }
    }
}
