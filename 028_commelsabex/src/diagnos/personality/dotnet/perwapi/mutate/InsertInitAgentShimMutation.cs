/*
 * Inserts a static call to the probe builder's agent shim initializer at the start of the target
 * method, passing the declaring class's full name, and logs the insertion.
 */
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.diagnos.cmp.log;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
    public class InsertInitAgentShimMutation : AMethodMutation
    {
        public InsertInitAgentShimMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod targetMethod) : base(log, ammunition, targetMethod)
        {
        }

        protected sealed override void doMutate(StackUseTracker stack)
        {
            Instructions ilist = getTargetMethod().getBackingMethod().GetInstructions();
            // Resetting the counter before StartInsert puts the new instructions at offset 0, the
            // offset then reported to the log; StartInsert and EndInsert must bracket every added
            // instruction.
            ilist.ResetInstCounter();
            ilist.StartInsert();
            MethodCallBuilder mcb = new MethodCallBuilder(stack, ilist, getAmmunition().getProbeBuilderEntryPoint_initializeAgentShim());
            mcb.pushString(getTargetMethod().getModeledClass().getClassName().getContainerAndPackageAndNameString());
            mcb.callStatic();
            ilist.EndInsert();
            getLog().ICompilerLog_logStartupCallInsertion(getTargetMethod(), 0, getAmmunition().getProbeBuilderEntryPointImplementor());
        }
    }
}
