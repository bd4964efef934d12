/*
 * Appends the instructions for one method call to an instruction stream and keeps two counters
 * while doing so. Each push method emits the instructions for one argument and adds one to the
 * parameter count. Boxing or dereferencing adds an extra instruction but no parameter. callStatic
 * or callVirtual then emits the call, tells the StackUseTracker how many values were pushed, and
 * returns how many instructions were emitted in total. Callers push arguments in the callee's
 * parameter order and finish with exactly one call.
 */
using System;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using Type = com.melsabex.diagnos.personality.dotnet.perwapi.lib.Type;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    public class MethodCallBuilder
    {
        readonly StackUseTracker fStack;
        readonly Instructions fInstructions;
        readonly Method fMethod;
        /// <summary>
        /// Counts pushed values, not instructions. This is the figure reported to the stack
        /// tracker.
        /// </summary>
        uint fParameterCount;
        /// <summary>
        /// Counts every emitted instruction, including the final call. Transmogrifiers return this
        /// as their inserted length.
        /// </summary>
        int fInstructionCount;
    
        public MethodCallBuilder(StackUseTracker stack, Instructions instructions, Method method)
        {
            fStack = stack;
            fInstructions = instructions;
            fMethod = method;
            fParameterCount = 0;
            fInstructionCount = 0;
        }
        
        private void countParameter()
        {
            fParameterCount++;
        }

        private void countInstruction()
        {
            fInstructionCount++;
        }

        private void countParameterInstruction()
        {
            countParameter();
            countInstruction();
        }

        /// <summary>
        /// Reports the number of pushed arguments, since all of them are on the stack together just
        /// before the call.
        /// </summary>
        private void useStack()
        {
            fStack.useStack(fParameterCount);
        }
      
        private int finishCall(MethodOp op)
        {
            fInstructions.MethInst(op, fMethod);
            countInstruction();
            useStack();
            // Example: dup plus two ldstr plus the call gives useStack(3) and a return value of 4.
            return fInstructionCount;
        }
  
        public void pushTopOfStack()
        {
            // dup copies the current top value, and the original stays underneath for whatever
            // follows the inserted call.
            fInstructions.Inst(Op.dup);
            countParameterInstruction();
        }

        public void pushNull()
        {
            fInstructions.Inst(Op.ldnull);
            countParameterInstruction();
        }

        public void pushLocal(Local param)
        {
            fInstructions.LoadLocal(param.GetIndex());
            countParameterInstruction();
        }    

        public void pushString(String param)
        {
			fInstructions.ldstr(param);
            countParameterInstruction();
        }
 
        public void pushInt(int param)
        {
            fInstructions.PushInt(param);
            countParameterInstruction();
        }

        public void pushArgumentByIndex(int index)
        {
            fInstructions.LoadArg(index);
			countParameterInstruction();
        }

        public void pushBoxedArgumentByIndex(int index, Type type)
        {
            fInstructions.LoadArg(index);
            countParameterInstruction();
            // The box instruction adds one instruction but no parameter, so this argument costs
            // two instructions and one stack slot.
            fInstructions.Box(type);
            countInstruction();
        }

        public void pushByRefArgumentByIndex(int index, System.TypeCode typeCode)
        {
            fInstructions.LoadArg(index);
            countParameterInstruction();
            // Picks an indirect load by TypeCode. Boolean shares the signed-byte load and Char the
            // signed two-byte load. Any code not listed, including TypeCode.Empty, falls to the
            // reference load. Every branch adds exactly one instruction.
            switch (typeCode)
			{
				case System.TypeCode.Boolean:
				    fInstructions.DereferenceSignedByte();
				    countInstruction();
				    break;
				case System.TypeCode.SByte:
				    fInstructions.DereferenceSignedByte();
				    countInstruction();
				    break;
				case System.TypeCode.Char:
				    fInstructions.DereferenceSignedTwoByte();
				    countInstruction();
				    break;
				case System.TypeCode.Int16:
				    fInstructions.DereferenceSignedTwoByte();
				    countInstruction();
				    break;
				case System.TypeCode.Byte:
				    fInstructions.DereferenceUnsignedByte();
				    countInstruction();
				    break;
				case System.TypeCode.UInt16:
				    fInstructions.DereferenceUnsignedTwoByte();
				    countInstruction();
				    break;
				case System.TypeCode.Int32:
				    fInstructions.DereferenceSignedFourByte();
				    countInstruction();
				    break;
				case System.TypeCode.UInt32:
				    fInstructions.DereferenceUnsignedFourByte();
				    countInstruction();
				    break;
				case System.TypeCode.Int64:
				    fInstructions.DereferenceSignedEightByte();
				    countInstruction();
				    break;
				case System.TypeCode.UInt64:
				    fInstructions.DereferenceUnsignedEightByte();
				    countInstruction();
				    break;
				case System.TypeCode.Single:
				    fInstructions.DereferenceFourByteReal();
				    countInstruction();
				    break;
				case System.TypeCode.Double:
				    fInstructions.DereferenceEightByteReal();
				    countInstruction();
				    break;
				default:
				    fInstructions.DereferenceRef();
				    countInstruction();
				    break;
			}
        }

        public int callStatic()
        {
            // call binds to the method directly, while callvirt at 791 dispatches on the runtime
            // type of the receiver.
            return finishCall(MethodOp.call);
        }
 
        public int callVirtual()
        {
            return finishCall(MethodOp.callvirt);
        }
    }
}
