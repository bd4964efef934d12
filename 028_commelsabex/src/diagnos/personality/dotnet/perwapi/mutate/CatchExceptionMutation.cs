/*
 * Instruments every catch handler in one method. It collects the start instruction of each catch
 * block, matches exactly those instructions in the method body, and inserts a static call to
 * Ammunition's caught-exception trace method after each one. The call receives the top of the
 * stack plus two strings, the class's container-qualified name and the method's name. The extra
 * stack this needs is recorded in the shared StackUseTracker.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate { 
	public class CatchExceptionMutation : AMethodMutation {
		private readonly CatchExceptionTransformation fTransformation;
		
		public CatchExceptionMutation( ICompilerLog log, Ammunition ammunition, ModeledMethod method,
				CatchExceptionTransformation transformation ) : base( log, ammunition, method ) {
			fTransformation = transformation;
		}
		
		protected sealed override void doMutate(StackUseTracker stack) {
			// All handler starts are gathered into one list before the walk begins, so the
			// ExactMatcher has the full set to match against.
			System.Collections.ArrayList handlerStartList = new System.Collections.ArrayList();
			System.Collections.IEnumerator iter = PERWAPIGlue.enumerateCatchBlocks( getTargetMethod().getBackingMethod() );
			while( iter.MoveNext() ) {
				Catch handler = (Catch) iter.Current;
				handlerStartList.Add( handler.getHandlerStart() );
			}
			VisitorApplier v = new VisitorApplier( getTargetMethod().getBackingMethod().GetInstructions(),
				new ExactMatcher( handlerStartList ), new CatchPatcher( stack, this ) );
			v.applyVisitor();
		}
		
		private class CatchPatcher : ASimpleVisitingTransmogrifier {
			private readonly CatchExceptionMutation fMutation;
			public CatchPatcher( StackUseTracker stack, CatchExceptionMutation mutation ) : base( stack ) {
				fMutation = mutation;
			}
			
			/// <summary>
			/// Each insertion is also written to the compiler log; the line number passed is always
			/// -1 because of getLineNumber. The value from callStatic goes back to the visitor as
			/// this method's result.
			/// </summary>
			public override int insertSuffix( Instructions instructions, CILInstruction matchedInstruction ) {
				MethodRef traceCaughtException = fMutation.getAmmunition().getProbeBuilderEntryPoint_traceCaughtException();
				fMutation.getLog().ICompilerLog_logInstrumentation( fMutation.getTargetMethod(), fMutation.getLineNumber(),
					traceCaughtException.QualifiedName() );
				MethodCallBuilder builder = new MethodCallBuilder( getStack(), instructions, traceCaughtException );
				builder.pushTopOfStack();
				builder.pushString( fMutation.getTargetMethod().getModeledClass().getClassName().getContainerAndPackageAndNameString() );
				builder.pushString( fMutation.getTargetMethod().getMethodName().getNameString() );
				return builder.callStatic();
			}
		}
	}

}
