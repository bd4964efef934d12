/*
 * Static helpers that sit between the agent and the PERWAPI reader model. They load a PEFile from
 * a file path or a stream, raise a method's max stack, test CIL instructions against opcode
 * numbers, recognise instance constructors by name and enumerate a method's catch handlers. Catch
 * enumeration goes through the nested CatchEnumerator, which walks the try blocks in order and,
 * inside each one, its handler blocks, yielding only the Catch handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.common;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.ext
{
    public abstract class PERWAPIGlue
    {
        private PERWAPIGlue()
        {
        }

        public static PEFile ReadPEFile(FileInfo file)
        {
            return com.melsabex.diagnos.personality.dotnet.perwapi.lib.PEFile.ReadPEFile(file.FullName);
        }

        /// <summary>
        /// A zero delta leaves the method untouched, so GetMaxStack is never called and a
        /// BackendMethod's body is not faulted in. Otherwise the delta is added: a max stack of 8
        /// with delta 3 becomes 11.
        /// </summary>
        public static void fixMaxStack(IBackendMethod m, uint deltaNeeded)
        {
            if (deltaNeeded > 0)
            {
                int original = m.GetMaxStack();
                int finalVal = original + (int)deltaNeeded;
                m.SetMaxStack(finalVal);
            }
        }

        /// <summary>
        /// An Instr returns its opcode widened to uint. For any other instruction the `as` cast
        /// yields null, so the GetOp call throws a NullReferenceException.
        /// </summary>
        public static uint getOpcodeOrThrow(CILInstruction instruction)
        {
            if (instruction is Instr)
            {
                Instr instr = instruction as Instr;
                return (uint)instr.GetOp();
            }
            else
            {
                Instr other = instruction as Instr;
                return (uint)other.GetOp();
            }
        }

        /// <summary>
        /// An instruction that is not an Instr never matches any opcode.
        /// </summary>
        public static bool matchesOpcode(CILInstruction instruction, uint whichOp)
        {
            bool result = false;

            if (instruction is Instr)
            {
                Instr instr = instruction as Instr;
                result = (uint) instr.GetOp() == whichOp;
            }

            return result;
        }

        /// <summary>
        /// Stops at the first matching entry; an empty array gives false.
        /// </summary>
        public static bool matchesAnyOpcode(CILInstruction instruction, uint[] whichOps)
        {
            for (int ix = 0; ix < whichOps.Length; ix++)
            {
                if (matchesOpcode(instruction, whichOps[ix]))
                {
                    return true;
                }
            }
            return false;
        }

        public static PEFile readPEFileFromStream(String fakeFileName, Stream peStream)
        {
            PEFile peFile = new PEFile(fakeFileName);
            PEReader pr = new PEReader(peFile, peStream, false);
            return peFile;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the method's name with the instance constructor name
        /// constant.
        /// </summary>
        public static bool methodIsInstanceConstructor(Method m)
        {
            return m.Name().Equals(KDotNetPersonalityConstants.kInstanceConstructorMethodNameString);
        }

        public static bool methodIsInstanceConstructor(IBackendMethod m)
        {
            return m.Name().Equals(KDotNetPersonalityConstants.kInstanceConstructorMethodNameString);
        }

        /// <summary>
        /// On a BackendMethod, GetInstructions reads the method body first if it has not been read
        /// yet.
        /// </summary>
        public static IEnumerator enumerateCatchBlocks(IBackendMethod m)
        {
            return new CatchEnumerator(m.GetInstructions());
        }

        /// <summary>
        /// Keeps two cursors: fTryBlocks over the method's try blocks and fHandlers over the
        /// handlers of the current try block. When fHandlers is null, every try block has been used
        /// up.
        /// </summary>
        class CatchEnumerator : IEnumerator
        {
            private Instructions fInstructions;
            private IEnumerator fTryBlocks;
            private IEnumerator fHandlers;
            private Catch fCurrent;

            public CatchEnumerator(Instructions instructions)
            {
                fInstructions = instructions;
                Reset();
            }

            private bool isEmpty()
            {
                return fHandlers == null;
            }

            #region IEnumerator Members

            /// <summary>
            /// Starts a fresh enumeration of the try blocks and places fHandlers on the first one's
            /// handlers, so the next MoveNext returns the first Catch. Current stays null until
            /// then.
            /// </summary>
            public void Reset()
            {
                fTryBlocks = fInstructions.enumerateTryBlocks();
                advanceTryBlock();
            }

            public object Current
            {
                get { return fCurrent; }
            }

            private void advanceTryBlock()
            {
                if (fTryBlocks.MoveNext())
                {
                    TryBlock t = (TryBlock)fTryBlocks.Current;
                    fHandlers = t.enumerateHandlerBlocks();
                }
                else
                {
                    fHandlers = null;
                }
            }

            /// <summary>
            /// Loops until a Catch is found or the try blocks run out, skipping handlers that are
            /// not Catch. Example: block A with handlers [non-catch, Catch X] and block B with
            /// [Catch Y] give X, then Y, then false. After that, every call returns false and
            /// Current is null.
            /// </summary>
            public bool MoveNext()
            {
                fCurrent = null;
                while ((fCurrent == null) && (!isEmpty()))
                {
                    if (fHandlers.MoveNext())
                    {
                        HandlerBlock h = (HandlerBlock)fHandlers.Current;
                        if (h is Catch)
                        {
                            fCurrent = (Catch)h;
                        }
                    }
                    else
                    {
                        advanceTryBlock();
                    }
                }
                return fCurrent != null; //Result is whether we've got another one.
            }

            #endregion
        }
    }
}
