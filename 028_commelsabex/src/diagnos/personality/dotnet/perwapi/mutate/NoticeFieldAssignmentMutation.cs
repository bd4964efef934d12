/*
 * Reports stores to fields whose field type the tracer group's class matcher accepts.
 * InstructionMatcher picks stfld and stsfld instructions by the field's type name.
 * FieldAssignmentPatcher saves a copy of the value being stored into an object-typed local before
 * the store, boxing it where needed. After the store, it emits a call to the event noticer with
 * that local, an event name chosen by static or instance store, the field name and the enclosing
 * class name, and then logs the match.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
	using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
	using com.melsabex.diagnos.personality.dotnet.perwapi.model;
	using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
	using ICompilerLog = com.melsabex.diagnos.cmp.log.ICompilerLog;
	using ClassName = com.melsabex.util.classfile.dotnet.ClassName;

	public class NoticeFieldAssignmentMutation : AMethodMutation
	{
		private readonly com.melsabex.diagnos.cmp.transform.NoticeFieldAssignmentTransformation	fTransformation;
		/// <summary>
		/// Held for callers through GetMutationStatus and SetMutationStatus.
		/// </summary>
		private bool																	fMutatedByMe;

		public NoticeFieldAssignmentMutation (ICompilerLog log, Ammunition ammunition, ModeledMethod method, com.melsabex.diagnos.cmp.transform.NoticeFieldAssignmentTransformation transformation)
			: base (log, ammunition, method)
		{
			fTransformation = transformation;
		}

		public bool GetMutationStatus()
		{
			return fMutatedByMe;
		}

		public void SetMutationStatus(bool status)
		{
			fMutatedByMe = status;
		}

		protected sealed override void doMutate(StackUseTracker stack)
		{
			VisitorApplier visitorApplier =
							new VisitorApplier(getTargetMethod().getBackingMethod().GetInstructions(),
											new InstructionMatcher (this), new FieldAssignmentPatcher (stack, this));
			visitorApplier.applyVisitor();
		}

		public class InstructionMatcher : OpcodeMatcher
		{
			private readonly NoticeFieldAssignmentMutation fMutation;

			public InstructionMatcher (NoticeFieldAssignmentMutation mutation)
				: base (new FieldOp [] {FieldOp.stfld, FieldOp.stsfld})
			{
				fMutation = mutation;
			}

			public NoticeFieldAssignmentMutation GetMutation()
			{
				return fMutation;
			}

			/// <summary>
			/// A store matches only when its opcode matches and the class matcher accepts the
			/// field's type, not the class that declares the field.
			/// </summary>
			public override bool matches (CILInstruction instruction)
			{
				if (base.matches (instruction))
				{
					com.melsabex.diagnos.cmp.classmatcher.IClassMatcher classMatcher = fMutation.fTransformation.getTracerGroup().getClassMatcher();
					FieldInstr fieldInstr = instruction as FieldInstr;
					Field field = fieldInstr.GetField();
					string className = null;
					Type fieldType = field.GetFieldType();
					// The type's class name is used when present; otherwise its TypeName() is
					// used. Either form is then converted with ClassName.getClassName before
					// matching.
					com.melsabex.util.classfile.IClassName fieldClassName = fieldType.GetClassName();
					if (fieldClassName != null)
					{
						className = fieldClassName.ToString();
					}
					if ((className == null) || (fieldClassName == null))
					{
						className = fieldType.TypeName();
					}

					com.melsabex.util.classfile.IClassName convertedFieldClassName = ClassName.getClassName(className);
					bool matchResult = classMatcher.IClassMatcher_matches (convertedFieldClassName);
					return matchResult;
				}
				return false;
			}
		}

		private class FieldAssignmentPatcher : ASimpleVisitingTransmogrifier
		{
			private readonly NoticeFieldAssignmentMutation fMutation;
			private Local fTempLocal;

			public FieldAssignmentPatcher (StackUseTracker stack, NoticeFieldAssignmentMutation mutation)
				: base (stack)
			{
				fMutation = mutation;
			}

			/// <summary>
			/// The local is created and added to the method on first use only. Every matched store
			/// in the method shares it, since each saved value is consumed by the suffix right
			/// after its store.
			/// </summary>
			private Local getTempLocal ()
			{
				if (fTempLocal == null)
				{
					fTempLocal = new Local ("comwilyfieldassignment", fMutation.getAmmunition().getSystemObjectClass());
					fMutation.addLocal(fTempLocal);
				}
				return fTempLocal;
			}

			/// <summary>
			/// A primitive value type, a struct or a type parameter, whose value the object-typed
			/// local can only hold boxed.
			/// </summary>
			private static bool needsBox (Type type)
			{
				byte typeIndex = type.GetTypeIndex();
				return (typeIndex >= (byte)ElementType.Boolean && typeIndex <= (byte)ElementType.R8) || typeIndex == (byte)ElementType.ValueType
					|| typeIndex == (byte)ElementType.I || typeIndex == (byte)ElementType.U || typeIndex == (byte)ElementType.Var || typeIndex == (byte)ElementType.MVar;
			}

			public override int insertPrefix (Instructions instructions, CILInstruction matchedInstruction)
			{
				// The value being stored sits on top of the stack. A copy is saved before the
				// store consumes it, boxed first if it is a value. The returned count covers the
				// dup, the box and the stloc.
				Type fieldType = ((FieldInstr)matchedInstruction).GetField().GetFieldType();
				bool boxed = needsBox(fieldType);
				instructions.Inst(Op.dup);
				if (boxed)
				{
					instructions.Box(fieldType);
				}
				instructions.StoreLocal(getTempLocal().GetIndex());
				getStack().useStack(1);
				// Example: an int field emits dup, box and stloc, so 3; a string field emits dup
				// and stloc, so 2.
				return boxed ? 3 : 2;
			}

			/// <summary>
			/// Runs after the store. The event name comes from the opcode, and the enclosing class
			/// is the field's parent, named by TypeName() or, when that is null, by ClassName().
			/// </summary>
			public override int insertSuffix (Instructions instructions, CILInstruction matchedInstruction)
			{
				uint opcode = com.melsabex.diagnos.personality.dotnet.perwapi.ext.PERWAPIGlue.getOpcodeOrThrow(matchedInstruction);
				string eventName = (opcode == (uint)FieldOp.stsfld) ? "Static_Field_Assignment" : "Instance_Field_Assignment";
				FieldInstr fieldInstr = (FieldInstr)matchedInstruction;
				string fieldName = fieldInstr.GetField().Name();
				Class parentClass = fieldInstr.GetField().GetParentClass();
				string enclosingClassName = parentClass.TypeName();

				if (enclosingClassName == null)
					enclosingClassName = parentClass.ClassName();

				// The noticer call reads the value saved by insertPrefix. Its instruction count is
				// returned to the visitor, and one log entry is written per matched store.
				int numInserted = fMutation.getAmmunition().emitCallToEventNoticer (getStack(), fMutation.getTargetMethod(), getTempLocal(), fMutation.fTransformation.getEventNoticingClass(), eventName, fieldName, enclosingClassName);
				fMutation.getLog().ICompilerLog_logNoticeFieldAssignment (fMutation.getTargetMethod(), enclosingClassName, fieldName, fMutation.fTransformation.getEventNoticingClass());
				return numInserted;
			}
		}
	}
}
