/*
 * Inserts a static call to the transformation's notification method ahead of ret instructions in
 * the target method, passing argument 0. doMutate patches the returns before logging the notice.
 * patchReturns resolves the method reference, then hands it to a VisitorApplier that pairs an
 * Op.ret matcher with the exit patcher.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
	public class NoticeInstanceMethodCompletionMutation : AMethodMutation
	{
		private readonly NoticeConstructorCompletionTransformation fTransformation;
	
		public NoticeInstanceMethodCompletionMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method, NoticeConstructorCompletionTransformation transformation)
						: base(log, ammunition, method)
		{
			fTransformation = transformation;
		}

		protected sealed override void doMutate(StackUseTracker stack)
		{
			patchReturns(stack);
			getLog().ICompilerLog_logNoticeConstructorCompletion(getTargetMethod(), fTransformation.getNotificationMethod().ToString());
		}
	
		private void patchReturns(StackUseTracker stack)
		{
			// Resolved once, with the default calling convention, and shared by all patched
			// returns.
			MethodRef targetMethod = getAmmunition().getMethodRefFromName(fTransformation.getNotificationMethod().getClassName(), fTransformation.getNotificationMethod().getMethodName(), CallConv.Default);
	
			new VisitorApplier(getTargetMethod().getBackingMethod().GetInstructions(),
				new OpcodeMatcher(Op.ret),
				new StaticMethodCallExitPatcher(stack, targetMethod)).applyVisitor();
		}
	
		private class StaticMethodCallExitPatcher : ASimpleVisitingTransmogrifier
		{
			private readonly MethodRef fMethodToCall;
	
			public StaticMethodCallExitPatcher(StackUseTracker stack, MethodRef methodToCall) : base(stack)
			{
				fMethodToCall = methodToCall;
			}
	
			/// <summary>
			/// Inserted as a prefix so the call runs before ret leaves the method; the returned
			/// instruction count comes from the call builder.
			/// </summary>
			public override int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
			{
				MethodCallBuilder mcb = new MethodCallBuilder(getStack(), instructions, fMethodToCall);
				mcb.pushArgumentByIndex(0);	//argument 0 must be 'this' for the completion to be meaningful
				return (mcb.callStatic());
			}
		}
	}
}
