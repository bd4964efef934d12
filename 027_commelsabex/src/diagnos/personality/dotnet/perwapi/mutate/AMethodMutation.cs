using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
	/// <summary>
	/// This abstract class attempts to provide a DRY implementation
	/// of the boiler-plate code that is common to all probe building
	/// classes.  It calls back some methods to let subclasses customize
	/// the mutate behavior.
	/// </summary>
	public abstract class AMethodMutation : IMutation
	{
		private readonly ICompilerLog fLog;
		private readonly Ammunition fAmmunition;
		private readonly ModeledMethod fTargetMethod;

        /// <summary>
        /// Subclasses emit probe code here and record on the tracker how much extra stack that code
        /// needs.
        /// </summary>
        protected abstract void doMutate(StackUseTracker stack);

        protected AMethodMutation( ICompilerLog log, Ammunition ammunition, ModeledMethod method)
        {
            fLog = log;
            fAmmunition = ammunition;
            fTargetMethod = method;
        }           		

		protected Ammunition getAmmunition()
		{
			return fAmmunition;
		}
	
		protected ModeledMethod getTargetMethod()
		{
			return fTargetMethod;
		}	
		
		protected ICompilerLog getLog()
		{
			return fLog;
		}
		
		public void mutate()
		{
			StackUseTracker tracker = new StackUseTracker();

            // doMutate must run first, so the tracker holds the full stack increase before max
            // stack is raised from it.
            doMutate(tracker);

			PERWAPIGlue.fixMaxStack(getTargetMethod().getBackingMethod(), tracker.getStackDepthIncrease());
		}		

		protected void addLocal(Local newLocal)
		{
			// This goes through BackendMethod.AddLocal, which also registers the type reference of
			// a class-typed local.
			getTargetMethod().getBackingMethod().AddLocal(newLocal);
		}

		protected void addLocal_Optimized(Local newLocal)
		{
			getTargetMethod().getBackingMethod().AddLocal_Optimized(newLocal);
		}

		protected int getLineNumber()
		{
			// No line information is available, so this always returns -1.
			return -1;
		}
		
	}
}
