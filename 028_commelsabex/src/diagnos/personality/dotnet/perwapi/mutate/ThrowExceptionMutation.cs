/*
 * Instruments every throw in the target method with a trace call placed just before it.
 * ThrowPatcher uses MethodCallBuilder to duplicate the exception on the stack and push the
 * declaring class name and the method name as strings. It then emits a static call to the probe
 * builder's traceThrownException entry point. The throw itself is kept, and it still finds the
 * original exception under the duplicated copy.
 */
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
    public class ThrowExceptionMutation : AMethodMutation
    {
        private class ThrowPatcher : ASimpleVisitingTransmogrifier
        {
            private readonly ThrowExceptionMutation fMutation;

            public ThrowPatcher(StackUseTracker stack, ThrowExceptionMutation mutation) :
                base(stack)
            {
                fMutation = mutation;
            }
   
            public override int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
            {
                // The trace entry point comes from the ammunition on each match rather than being
                // cached.
                MethodRef traceThrownExceptionMethod = fMutation.getAmmunition().getProbeBuilderEntryPoint_traceThrownException();
          
                fMutation.getLog().ICompilerLog_logInstrumentation(fMutation.getTargetMethod(), fMutation.getLineNumber(), traceThrownExceptionMethod.QualifiedName());

                MethodCallBuilder callBuilder = new MethodCallBuilder(getStack(), instructions, traceThrownExceptionMethod);
                // dup rather than a reload, because the exception is only on the stack. The
                // original copy stays for the throw that follows.
                callBuilder.pushTopOfStack(); // the exception coming out of the throw
                callBuilder.pushString(fMutation.getTargetMethod().getModeledClass().getClassName().getContainerAndPackageAndNameString()); // store class
                callBuilder.pushString(fMutation.getTargetMethod().getMethodName().getNameString()); // store method
             
                // Three pushes plus the call give four inserted instructions. The tracker is told
                // three parameters were used, and the returned 4 becomes the prefix length.
                return callBuilder.callStatic();
           }
        }
   
        private readonly ThrowExceptionTransformation fTransformation;
    
        public ThrowExceptionMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method, ThrowExceptionTransformation transformation) :
			base(log, ammunition, method)
        {
            fTransformation = transformation;
        }

        protected sealed override void doMutate(StackUseTracker stack)
        {
            // Only throwOp is matched. Rethrow is a separate opcode and would not be picked up by
            // this matcher.
            VisitorApplier injectApplier = new VisitorApplier(getTargetMethod().getBackingMethod().GetInstructions(), new OpcodeMatcher(Op.throwOp), new ThrowPatcher(stack, this));
            injectApplier.applyVisitor();
        }
    }
}
