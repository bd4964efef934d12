/*
 * Walks a method's instructions once, handing each instruction the matcher accepts to a visitor,
 * and marks notice mutations as applied when their matchers fire. Replacers and transmogrifiers
 * become visitors through TransmogrifyingVisitor, and Replacer turns a plain replacer into a
 * transmogrifier. TransmogrifyingVisitor uses the Instructions cursor and insert mode to put
 * prefix code before the match, optionally replace it, put suffix code after it, and step the
 * cursor past what it inserted.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util {
	
	using Assertion = com.melsabex.wilyassert.Assertion;
	using NoticeFieldAssignmentMutation = com.melsabex.diagnos.personality.dotnet.perwapi.mutate.NoticeFieldAssignmentMutation;
	using NoticeObjectCreationMutation = com.melsabex.diagnos.personality.dotnet.perwapi.mutate.NoticeObjectCreationMutation;
	using Instructions = com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions;
	using CILInstruction = com.melsabex.diagnos.personality.dotnet.perwapi.lib.CILInstruction;
	
	public class VisitorApplier {
		public VisitorApplier(Instructions instructions, int count, IInstructionMatcher matcher, IInstructionVisitor visitor) {
			this.fInstructions = instructions;
			this.fCount = count;
			this.fMatcher = matcher;
			this.fVisitor = visitor;
		}
		
		/// <summary>
		/// The count is taken from NumInstructions at construction, before any visiting inserts
		/// code, so the number of steps in applyVisitor does not grow with inserted instructions.
		/// </summary>
		public VisitorApplier(Instructions instructions, IInstructionMatcher matcher, IInstructionVisitor visitor) :this(instructions, instructions.NumInstructions(), matcher, visitor) {
		}
		
		public VisitorApplier(Instructions instructions, IInstructionMatcher matcher, IInstructionReplacer replacer) :this(instructions, matcher, new TransmogrifyingVisitor(new Replacer(replacer))) {
		}
		
		public VisitorApplier(Instructions instructions, IInstructionMatcher matcher, IInstructionTransmogrifier transmogrifier) :this(instructions, matcher, new TransmogrifyingVisitor(transmogrifier)) {
		}
		
		public void  applyVisitor() {
			fInstructions.ResetInstCounter();
			int i;
			for (i = 0; i < fCount; i++) {
				CILInstruction current = fInstructions.GetNextInstruction();
				if (fMatcher.matches(current)) {
					fVisitor.visit(fInstructions, current);
					// Each match through one of the two notice matchers flags that matcher's
					// mutation as applied; later matches set the flag again.
					if (fMatcher is NoticeFieldAssignmentMutation.InstructionMatcher) {
						NoticeFieldAssignmentMutation mutation = (NoticeFieldAssignmentMutation) ((NoticeFieldAssignmentMutation.InstructionMatcher) fMatcher).GetMutation();
						mutation.SetMutationStatus(true);
					}
					if (fMatcher is NoticeObjectCreationMutation.InstructionMatcher) {
						NoticeObjectCreationMutation mutation = (NoticeObjectCreationMutation) ((NoticeObjectCreationMutation.InstructionMatcher) fMatcher).GetMutation();
						mutation.SetMutationStatus(true);
					}
				}
			}
		}
		
		private readonly Instructions fInstructions;
		private readonly int fCount;
		private readonly IInstructionMatcher fMatcher;
		private readonly IInstructionVisitor fVisitor;
		
		
		public class TransmogrifyingVisitor:IInstructionVisitor {
			public TransmogrifyingVisitor(IInstructionTransmogrifier transmogrifier) {
				this.fTransmogrifier = transmogrifier;
			}
			public void  visit(Instructions instructions, CILInstruction current) {
				bool volatilePrefix = false;
				
				// Note instructions.InInsertMode() == false
				Assertion.melsabexAssert(!instructions.InInsertMode());
				// Steps the cursor back so insertion lands before the match; if the preceding
				// instruction is a volatile prefix the cursor steps back once more, keeping the
				// prefix next to the matched instruction.
				CILInstruction preceding = instructions.GetPrevInstruction();
				if (preceding != null && preceding.GetInstName().IndexOf("volatile") >= 0) { // move after "volatile."
					preceding = instructions.GetPrevInstruction();
					volatilePrefix = true;
				}
				// With no preceding instruction the match is first in the list, so the counter is
				// reset to insert at the very start.
				if (preceding == null)
                    instructions.ResetInstCounter();
				
                instructions.StartInsert();
                int inserted = fTransmogrifier.insertPrefix(instructions, current);
                instructions.EndInsert();
                preceding = instructions.GetNextInstruction(); // now current instruction again
                if (volatilePrefix) {
                    preceding = instructions.GetNextInstruction(); // jump past 'volatile' instruction again
                }
                // move counter back past inserted instructions
                // so that next insert operation is done before current instr
                int i;
                for (i = 0; i < inserted; i++)
                    preceding = instructions.GetNextInstruction();
                // On replacement the match is deleted at its position and replace returns how many
                // instructions take its place; if it returns 3 the cursor then advances twice, and
                // a return of 0 moves it not at all.
                if (fTransmogrifier.willReplace(instructions, current)) {
					// delete the current instruction
					instructions.ReplaceInstruction(current.GetPos());
					
					// put back the current instruction
					inserted = fTransmogrifier.replace(instructions, current);
					instructions.EndInsert();
					// again move counter back past inserted instructions
					// so that next insert operation is done _after_ current instr
					for (i = 0; i < inserted - 1; i++)
						preceding = instructions.GetNextInstruction();
				}
				else {
					// Without replacement the matched instruction stays and the transmogrifier's
					// visit is called on it.
					fTransmogrifier.visit(instructions, current);
				}
				instructions.StartInsert();
				inserted = fTransmogrifier.insertSuffix(instructions, current);
				instructions.EndInsert();
				
				// move counter forward, so that
				// next insert operation is done _after_ current instr
				for (i = 0; i < inserted; i++)
					preceding = instructions.GetNextInstruction();
			}
			private readonly IInstructionTransmogrifier fTransmogrifier;
		}
		
		
		/// <summary>
		/// Adapts an IInstructionReplacer into a transmogrifier that always replaces the match,
		/// adds no prefix or suffix, and does nothing in visit.
		/// </summary>
		public class Replacer:IInstructionTransmogrifier, IInstructionVisitor, IInstructionReplacer {
			public Replacer(IInstructionReplacer replacer):base() {
				this.fReplacer = replacer;
			}
			
			public virtual int insertPrefix(Instructions instructions, CILInstruction matchedInstruction) {
				return 0;
			}

			public bool willReplace(Instructions instructions, CILInstruction matchedInstruction) {
				return true;
			}
			
			public void visit(Instructions instructions, CILInstruction matchedInstruction) {
			}
			
			public virtual int replace(Instructions instructions, CILInstruction matchedInstruction) {
				return fReplacer.replace(instructions, matchedInstruction);
			}
			
			public virtual int insertSuffix(Instructions instructions, CILInstruction matchedInstruction) {
				return 0;
			}
			private readonly IInstructionReplacer fReplacer;
		}
	}
}
