using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
	/**
	 * This mutation wraps field assignments of the specified field name, field type, and owner
	 * name with an event noticing method call.
	 */
	public class NoticeFieldAssignmentMutation : AMethodMutation
	{
		private readonly NoticeFieldAssignmentTransformation fTransformation;
		private bool fMutatedByMe;

		public NoticeFieldAssignmentMutation(ICompilerLog log, Ammunition ammunition, ModeledMethod method, NoticeFieldAssignmentTransformation transformation)
						: base(log, ammunition, method)
		{
			fTransformation = transformation;
		}

		public bool GetMutationStatus() {
			return fMutatedByMe;
		}

		public void SetMutationStatus(bool status) {
			fMutatedByMe = status;
		}

		protected sealed override void doMutate(StackUseTracker stack)
		{
			new VisitorApplier(getTargetMethod().getBackingMethod().GetInstructions(),
				new InstructionMatcher(this),
				new FieldAssignmentPatcher(stack, this)).applyVisitor();
		}

		/**
		 * This nugget matches a field assignment if it matches the regular expression criterea in the
		 * class matcher the transformation group supports.
		 */
		public class InstructionMatcher : OpcodeMatcher
		{
			private readonly NoticeFieldAssignmentMutation fMutation;
	
			public InstructionMatcher(NoticeFieldAssignmentMutation mutation)
							: base(new FieldOp[] { FieldOp.stfld, FieldOp.stsfld })
			{
				fMutation = mutation;
			}

			public NoticeFieldAssignmentMutation GetMutation() {
				return fMutation;
			}
	
			public override bool matches(CILInstruction instruction)
			{
				if (base.matches(instruction))
				{
					IClassMatcher matcher = fMutation.fTransformation.getTracerGroup().getClassMatcher();
					FieldInstr finstr = (instruction as FieldInstr);
					Field f = finstr.GetField();
					string aBase = null;
					Type type = f.GetFieldType();
					IClassName className = type.GetClassName();
					if (className != null) {
						aBase = className.ToString();
					}
					// When no class name is available, the type's own type name is used instead.
					if ((aBase == null) || (className == null)) {
						aBase = type.TypeName();
					}
					IClassName cn = ClassName.getClassName(aBase);
					return matcher.IClassMatcher_matches(cn);
				}
				return false;
			}
		}
	
		/**
		 * This patches matched field assignments, inserting instructions to route the assignment event
		 * back to the eventnoticer.
		 */
		private class FieldAssignmentPatcher : ASimpleVisitingTransmogrifier
		{
			private readonly NoticeFieldAssignmentMutation fMutation;
			private Local fTempLocal;
	
			public FieldAssignmentPatcher(StackUseTracker stack, NoticeFieldAssignmentMutation mutation) : base(stack)
			{
				fMutation = mutation;
			}
	
			/// <summary>
			/// One temp local of type object is created lazily and shared by every patched
			/// assignment in the method.
			/// </summary>
			private Local getTempLocal()
			{
				if (fTempLocal == null)
				{
					fTempLocal = new Local("comwilyfieldassignment", fMutation.getAmmunition().getSystemObjectClass());
					fMutation.addLocal(fTempLocal);
				}
				return (fTempLocal);
			}
	
			/// <summary>
			/// A primitive value type, a struct or a type parameter, whose value the object-typed
			/// local can only hold boxed.
			/// </summary>
			private static bool needsBox(Type type)
			{
				byte typeIndex = type.GetTypeIndex();
				return (typeIndex >= (byte)ElementType.Boolean && typeIndex <= (byte)ElementType.R8) || typeIndex == (byte)ElementType.ValueType
					|| typeIndex == (byte)ElementType.I || typeIndex == (byte)ElementType.U || typeIndex == (byte)ElementType.Var || typeIndex == (byte)ElementType.MVar;
			}

			public override int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
			{
				//The normal field assignment pattern:
				//ldarg.0    VAL
    		//stfld      x.class::'y' int32

				//becomes:
				//ldarg.0
				//dup
				//box        int32   (a value is boxed for the object local)
				//stloc.0     comwilyfieldassignment
				//ldarg.0
    		//stfld      x.class::'y' int32
				Type fieldType = ((FieldInstr)matchedInstruction).GetField().GetFieldType();
				bool boxed = needsBox(fieldType);
 				instructions.Inst(Op.dup);
				if (boxed) {
					instructions.Box(fieldType);
				}
				instructions.StoreLocal(getTempLocal().GetIndex());
				// The prefix adds two instructions (three with the box) and briefly needs one
				// extra stack slot.
				getStack().useStack(1);
				//Not exactly right, as the stack still has the normal values on it, but it limits the stack footprint
				return boxed ? 3 : 2;
			}
	
			public override int insertSuffix(Instructions instructions, CILInstruction matchedInstruction)
			{
				//The normal field assignment pattern:
				//ldarg.0    VAL
    		//stfld      x.class::'y' int32

				//becomes:
				//ldarg.0
				//dup
				//stloc.0    comwilyfieldassignment
				//ldarg.0
    		//stfld      x.class::'y' int32
				//ldloc.0
				//ldstr    "instance/static"		<-- instruction type == static/instance
				//ldstr      "y"							<- f-name
				//ldstr      "x.class"				<- owner
				//call       void X.Y.EventNoticer::noticedInstanceOrStaticFieldAssignment(object, string, string, string)>

				//or for a static assignment w/o stloc/dup ldarg
				//ldarg.0
    		//stsfld      x.class::'y' int32
				//ldnull
				//ldstr    "instance/static"		<-- instruction type == static/instance
				//ldstr      "y"							<- f-name
				//ldstr      "x.class"				<- owner
				//call       void X.Y.EventNoticer::noticedInstanceOrStaticFieldAssignment(object, string, string, string)>

				//since the prefix method prepares the needed entry, we return 1 plus whatever the nominal method entry would return.
  			uint opcode = PERWAPIGlue.getOpcodeOrThrow(matchedInstruction);
  			// 0x80 is treated as stsfld; every other matched opcode counts as an instance
  			// assignment.
  			string assignmentWordDesc = (opcode == (uint)FieldOp.stsfld) ? "Static_Field_Assignment" : "Instance_Field_Assignment";

  			//Get details of the field assignment
  			FieldInstr finstr = ((FieldInstr) matchedInstruction);
  			string word = finstr.GetField().Name();
  			Class containingClass = finstr.GetField().GetParentClass();
  			string containingClassDesc = containingClass.TypeName();
  			// When TypeName gives no name, ClassName is used as the owner description.
  			if (containingClassDesc == null) {
  				containingClassDesc = containingClass.ClassName();
  			}
  			
				//Insert call to notice instance or static field assignment
				int count = (fMutation.getAmmunition().emitCallToEventNoticer(getStack(), fMutation.getTargetMethod(),
								getTempLocal(), fMutation.fTransformation.getEventNoticingClass(),
								assignmentWordDesc, word, containingClassDesc));
				fMutation.getLog().ICompilerLog_logNoticeFieldAssignment(fMutation.getTargetMethod(), containingClassDesc, word, fMutation.fTransformation.getEventNoticingClass());
				return (count);
	  	}
		}
	}
}
