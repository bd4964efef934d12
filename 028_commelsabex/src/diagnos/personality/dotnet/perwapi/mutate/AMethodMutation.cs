/*
 * Base for mutations that rewrite the instructions of one modeled method. It holds the compiler
 * log, the Ammunition and the target method for subclasses. Subclasses supply doMutate, which
 * records how much extra stack their inserted code needs, and mutate then raises the backing
 * method's maximum stack depth by that amount.
 */
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;



namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate {
	public abstract class AMethodMutation : IMutation {
		private readonly ICompilerLog fLog;

		private readonly Ammunition fAmmunition;

		private readonly ModeledMethod fTargetMethod;

		protected AMethodMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method) {
			fLog = log;
			fAmmunition = ammunition;
			fTargetMethod = method;
		} 	
		
		protected Ammunition getAmmunition() {
			return fAmmunition;
		}
		
		protected ModeledMethod getTargetMethod() {
			return fTargetMethod;
		}
		
		protected ICompilerLog getLog() {
			return fLog;
		}

		/// <summary>
		/// A fresh tracker per call means each run counts only its own increase. Calling doMutate
		/// directly would skip the max-stack adjustment.
		/// </summary>
		public void mutate() {
			StackUseTracker stack = new StackUseTracker();
			doMutate( stack );
			PERWAPIGlue.fixMaxStack(getTargetMethod().getBackingMethod(), stack.getStackDepthIncrease() );
		}
		
		protected abstract void doMutate( StackUseTracker stack );
		
		protected void addLocal( Local newLocal ) {
			getTargetMethod().getBackingMethod().AddLocal( newLocal );
		}
		
		protected void addLocal_Optimized( Local newLocal ) {
			getTargetMethod().getBackingMethod().AddLocal_Optimized( newLocal );
		}
		
		protected int getLineNumber() {
			// Cannot get this until we store debug symbols for them.
			return -1;
		}
	}
}
