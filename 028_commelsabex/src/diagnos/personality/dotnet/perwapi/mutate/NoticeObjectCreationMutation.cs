/*
 * Reports object creations. InstructionMatcher accepts a newobj only when the tracer group's class
 * matcher accepts the class declaring the called constructor. ObjectCreationPatcher then emits,
 * right after that newobj, a call to the event noticer that reports the new object as
 * "Object_Created" with empty strings for the two remaining arguments. It also logs the created
 * class's name for each match.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
	using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
	using com.melsabex.diagnos.personality.dotnet.perwapi.model;
	using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
	using ICompilerLog = com.melsabex.diagnos.cmp.log.ICompilerLog;

	public class NoticeObjectCreationMutation : AMethodMutation
	{
		private readonly com.melsabex.diagnos.cmp.transform.NoticeObjectCreationTransformation fTransformation;
		/// <summary>
		/// Held for callers through GetMutationStatus and SetMutationStatus.
		/// </summary>
		private bool fMutatedByMe;

		public NoticeObjectCreationMutation (ICompilerLog log, Ammunition ammunition, ModeledMethod method, com.melsabex.diagnos.cmp.transform.NoticeObjectCreationTransformation transformation) : base(log, ammunition, method)
		{
			fTransformation = transformation;
		}

		public bool GetMutationStatus () // Returns true if this mutator mutated this method
		{
			return fMutatedByMe;
		}

		public void SetMutationStatus (bool status)
		{
			fMutatedByMe = status;
		}

		protected sealed override void doMutate(StackUseTracker stack)
		{
			VisitorApplier visitorApplier = new VisitorApplier(getTargetMethod().getBackingMethod().GetInstructions(), new InstructionMatcher(this), new ObjectCreationPatcher(stack, this));
			visitorApplier.applyVisitor();
		}

		public class InstructionMatcher : OpcodeMatcher
		{
			private readonly NoticeObjectCreationMutation fMutation;

			public InstructionMatcher (NoticeObjectCreationMutation mutation) : base(MethodOp.newobj)
			{
				fMutation = mutation;
			}

			public NoticeObjectCreationMutation GetMutation()
			{
				return fMutation;
			}

			/// <summary>
			/// Matching is by the constructor's declaring class, taken from the newobj's method
			/// reference.
			/// </summary>
			public override bool matches (CILInstruction instruction)
			{
				if (base.matches(instruction))
				{
					MethInstr callInstr = instruction as MethInstr;
					Method method = callInstr.GetMethod();
					Class parentClass = method.GetParentClass();
					com.melsabex.util.classfile.IClassName className = parentClass.GetClassName();

					if (fMutation.fTransformation.getTracerGroup().getClassMatcher().IClassMatcher_matches(className))
					{
						return true;
					}
				}
				return false;
			}
		}

		private class ObjectCreationPatcher : ASimpleVisitingTransmogrifier
		{
			private readonly NoticeObjectCreationMutation fMutation;

			public ObjectCreationPatcher (StackUseTracker stack, NoticeObjectCreationMutation mutation) : base(stack)
			{
				fMutation = mutation;
			}

			/// <summary>
			/// Right after newobj the new object is on top of the stack, and the noticer helper
			/// works from that stack value rather than from a local.
			/// </summary>
			public override int insertSuffix (Instructions instructions, CILInstruction matchedInstruction)
			{
				MethInstr methInstr = (MethInstr) matchedInstruction;
				Method calledMethod = methInstr.GetMethod();
				Class calledClass = calledMethod.GetParentClass();
				// The name is used only for the log entry.
				com.melsabex.util.classfile.IClassName calledClassName = com.melsabex.util.classfile.dotnet.ClassName.getClassName(calledClass.ClassName());
				int numInserted = fMutation.getAmmunition().emitCallToEventNoticerDupTopOfStack(getStack(), fMutation.getTargetMethod(), fMutation.fTransformation.getEventNoticingClass(), "Object_Created", "", "");
				fMutation.getLog().ICompilerLog_logNoticeObjectCreation(fMutation.getTargetMethod(), calledClassName.getContainerAndPackageAndNameString(), fMutation.fTransformation.getEventNoticingClass());
				return numInserted;
			}
		}
	}
}
