/*
 * Walks a method's instruction list from the start and hands each instruction accepted by a
 * matcher to a visitor, which may insert or replace code in place. The replacer and transmogrifier
 * constructors wrap their argument into a TransmogrifyingVisitor. That visitor brackets each match
 * with prefix, replacement and suffix edits, and moves the shared instruction cursor past what it
 * inserted so the outer loop's next read continues beyond the edited code.
 */
using System;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
	
	public class VisitorApplier
	{
		private readonly Instructions fInstructions;
		/// <summary>
		/// This is the number of GetNextInstruction reads the loop makes; the shorter constructor
		/// captures NumInstructions once, before any edits.
		/// </summary>
		private readonly int fCount;
		private readonly IInstructionMatcher fMatcher;
		private readonly IInstructionVisitor fVisitor;
		
		public VisitorApplier(Instructions instructions, int count, IInstructionMatcher matcher, IInstructionVisitor visitor)
		{
			fInstructions = instructions;
			fCount = count;
			fMatcher = matcher;
			fVisitor = visitor;
		}
		
		public VisitorApplier(Instructions instructions, IInstructionMatcher matcher, IInstructionVisitor visitor):this(instructions, instructions.NumInstructions(), matcher, visitor)
		{
		}
		
		public VisitorApplier(Instructions instructions, IInstructionMatcher matcher, IInstructionReplacer replacer):this(instructions, matcher, new TransmogrifyingVisitor(new Replacer(replacer)))
		{
		}
		
		public VisitorApplier(Instructions instructions, IInstructionMatcher matcher, IInstructionTransmogrifier transmogrifier):this(instructions, matcher, new TransmogrifyingVisitor(transmogrifier))
		{
		}
		
		public void  applyVisitor()
		{
			// Rewinds the shared cursor to the first instruction before the walk begins.
			fInstructions.ResetInstCounter();
			for (int i = 0; i < fCount; i++)
			{
				CILInstruction ci = fInstructions.GetNextInstruction();
				if (fMatcher.matches(ci))
				{
					fVisitor.visit(fInstructions, ci);
					// For the two notice-mutation matchers, a completed visit marks the owning
					// mutation's status true; other matchers leave no such record.
					if (fMatcher is NoticeFieldAssignmentMutation.InstructionMatcher)
					{
						IMutation m = ((NoticeFieldAssignmentMutation.InstructionMatcher) fMatcher).GetMutation();
						((NoticeFieldAssignmentMutation) m).SetMutationStatus(true);
					}
					if (fMatcher is NoticeObjectCreationMutation.InstructionMatcher)
					{
						IMutation m = ((NoticeObjectCreationMutation.InstructionMatcher) fMatcher).GetMutation();
						((NoticeObjectCreationMutation) m).SetMutationStatus(true);
					}
				}
			}
		}

		
		
		public class TransmogrifyingVisitor : IInstructionVisitor
		{
			private readonly IInstructionTransmogrifier fTransmogrifier;
			
			public TransmogrifyingVisitor(IInstructionTransmogrifier transmogrifier)
			{
				fTransmogrifier = transmogrifier;
			}
			
			public void  visit(Instructions instructions, CILInstruction current)
			{
				bool volatileEncountered = false;
                Assertion.melsabexAssert(!instructions.InInsertMode());
                // Steps back one instruction so the prefix is inserted ahead of the matched one.
                // If that earlier instruction's name contains volatile, it steps back again so the
                // prefix also lands before that instruction.
                CILInstruction next = instructions.GetPrevInstruction();
				// if prior insn is volatile statement, we need to reposition ourself
				if ((next != null) && (next.GetInstName().IndexOf("volatile") >= 0))
				{
					
					next = instructions.GetPrevInstruction();
					volatileEncountered = true;
				}
				// At the start of the list there is no previous instruction, so the cursor is
				// rewound instead.
				if (next == null)
				{
					instructions.ResetInstCounter();
				}
				instructions.StartInsert();
				int offset = fTransmogrifier.insertPrefix(instructions, current);
				instructions.EndInsert();
				// Moves forward again, past the volatile instruction when there is one and past
				// the offset prefix instructions just inserted.
				next = instructions.GetNextInstruction();
				if (volatileEncountered)
				{
					next = instructions.GetNextInstruction();
				}
				for (int i = 0; i < offset; i++)
				{
					next = instructions.GetNextInstruction();
				}
				if (fTransmogrifier.willReplace(instructions, current))
				{
					// ReplaceInstruction is followed directly by replace and EndInsert, with no
					// StartInsert on this path. The cursor then advances one fewer than the
					// replacement count; for example, a replace returning 3 advances it twice.
					instructions.ReplaceInstruction(current.GetPos());
					offset = fTransmogrifier.replace(instructions, current);
					
					instructions.EndInsert();
					
					for (int i = 0; i < offset - 1; i++)
					{
						next = instructions.GetNextInstruction();
					}
				}
				else
				{
					fTransmogrifier.visit(instructions, current);
				}
				instructions.StartInsert();
				// Suffix instructions are inserted after the current one and then stepped over,
				// offset reads in all.
				offset = fTransmogrifier.insertSuffix(instructions, current);
				instructions.EndInsert();
				for (int i = 0; i < offset; i++)
				{
					next = instructions.GetNextInstruction();
				}
			}
		}
		
		/// <summary> Wrapper for an <c>InstructionReplacer</c>. Allows us to change the replace
		/// function without changing the visitor.
		/// This default implementation simply invokes the replacer's replace method.
		/// </summary>
		public class Replacer : IInstructionTransmogrifier
		{
			private readonly IInstructionReplacer fReplacer;
			
			public Replacer(IInstructionReplacer replacer)
			{
				fReplacer = replacer;
			}
			
			/// <summary>
			/// The default prefix and suffix insert nothing and return 0, so the visitor moves the
			/// cursor only for the replacement.
			/// </summary>
			public virtual int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
			{
				return 0;
			}
			
			public bool willReplace(Instructions instructions, CILInstruction matchedInstruction)
			{
				return true;
			}
			
			public void  visit(Instructions instructions, CILInstruction matchedInstruction)
			{
			}
			
			public virtual int replace(Instructions instructions, CILInstruction matchedInstruction)
			{
				return fReplacer.replace(instructions, matchedInstruction);
			}
			
			public virtual int insertSuffix(Instructions instructions, CILInstruction matchedInstruction)
			{
				return 0;
			}
		}
	}
}
