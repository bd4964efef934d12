/*
 * Inserts, before every ret of the target method, a static call to the transformation's
 * notification method that passes argument 0. The method reference is resolved once by class and
 * method name with the default calling convention, and the whole method is logged once, whatever
 * its number of returns.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
	using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
	using com.melsabex.diagnos.personality.dotnet.perwapi.model;
	using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
	using ICompilerLog = com.melsabex.diagnos.cmp.log.ICompilerLog;

	public class NoticeInstanceMethodCompletionMutation : AMethodMutation
	{
		private readonly com.melsabex.diagnos.cmp.transform.NoticeConstructorCompletionTransformation	fTransformation;

		public NoticeInstanceMethodCompletionMutation (ICompilerLog log, Ammunition ammunition, ModeledMethod method, com.melsabex.diagnos.cmp.transform.NoticeConstructorCompletionTransformation transformation)
			: base (log, ammunition, method)
		{
			fTransformation = transformation;
		}

		protected sealed override void doMutate (StackUseTracker stack)
		{
			patchReturns(stack);
			getLog().ICompilerLog_logNoticeConstructorCompletion(getTargetMethod(), fTransformation.getNotificationMethod().ToString());
		}

		/// <summary>
		/// Every ret gets the same call.
		/// </summary>
		private void patchReturns (StackUseTracker stack)
		{
			MethodRef noticeMethodRef = getAmmunition().getMethodRefFromName(fTransformation.getNotificationMethod().getClassName(),
																		fTransformation.getNotificationMethod().getMethodName(), CallConv.Default);

			VisitorApplier visitorApplier =
				new VisitorApplier (getTargetMethod().getBackingMethod().GetInstructions(),
								new OpcodeMatcher (Op.ret),
								new StaticMethodCallExitPatcher (stack, noticeMethodRef));
			visitorApplier.applyVisitor();
		}

		private class StaticMethodCallExitPatcher : ASimpleVisitingTransmogrifier
		{
			private readonly MethodRef fMethodToCall;

			public StaticMethodCallExitPatcher (StackUseTracker stack, MethodRef methodToCall)
				: base (stack)
			{
				fMethodToCall = methodToCall;
			}

			/// <summary>
			/// Only a prefix is added, so the ret and any return value under the pushed argument
			/// stay in place. The count comes from callStatic.
			/// </summary>
			public override int insertPrefix (Instructions instructions, CILInstruction matchedInstruction)
			{
				MethodCallBuilder methodCallBuilder = new MethodCallBuilder (getStack(), instructions, fMethodToCall);
				methodCallBuilder.pushArgumentByIndex(0);
				return methodCallBuilder.callStatic();
			}
		}
	}
}
