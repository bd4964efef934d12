/*
 * Dumps a CLR method body, given as the signed byte array of its IL, to an EmergencyLog one line
 * at a time. logMethod reads the tiny or fat header to find where the code starts and how long it
 * is, then hands that range to logCode. logCode walks the instruction stream opcode by opcode and
 * logs each instruction with its decoded operand. logPadding then moves to the next 4-byte
 * boundary, and for fat bodies flagged with more sections, logSection is called repeatedly, each
 * call decoding one exception-handling section and reporting through a ref flag whether another
 * follows. Bytes past the last section, and optionally the whole buffer, are logged raw, with
 * small static helpers turning sbytes into unsigned bytes, little-endian integers, hex text and
 * metadata tokens.
 */
using System;

using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.introscope.autoprobe.dotnet {
    /**
     * Provides an EmergencyLog attached System.Reflection.MethodInfo.(V2.0+)
     */
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ILLogger {
        private ILLogger() {
        } //no public constructor

        /**
         * Logs a method to the specified EmergencyLog
         * 
         * @param log
         * @param name Name of the method
         * @param bytes Bytes of IL as provide by <code>System.Runtime.InteropServices.System.Reflection.MethodInfo.c.GetMethodBody().GetILAsByteArray()</code>
         */
        public static void logMethod(EmergencyLog log, string name, sbyte[] bytes, bool shouldLogRawBytes) {
            // Null or empty input logs one line and stops, so every later step can read bytes[0]
            // without a length check.
            if (bytes == null || bytes.Length == 0) {
                log.log(name + " No Bytes Available");
                return;
            }

            int start = 0;              //start of code buffer
            int codeSize = 0;           //size of code buffer
            // Only a fat header can set this, so tiny bodies never have their trailing sections
            // decoded.
            bool moreSections = false;  //flag if more method sections follow code buffer

            // The low two bits of the first byte choose the header format: 2 is tiny and 3 is fat.
            // Any other value matches neither branch and leaves start and codeSize at 0, so no
            // code is decoded and the whole buffer ends up in the Extra Bytes dump.
            sbyte formatByte = bytes[0];
            if ((formatByte & MethodBodyFormat) == TINY) {
                start = 1;
                // In a tiny header the upper six bits are the code size. For example, 0x1A & 3 = 2
                // selects tiny, and 0x1A >> 2 = 6 bytes of code starting at index 1.
                codeSize = u(formatByte) >> 2;

                log.log(name + " Tiny Format (total size = {0})", bytes.Length);
                log.log(name + " codeSize = {0}", codeSize);
            }

            if ((formatByte & MethodBodyFormat) == FAT) {
                // The fat header is 12 bytes: flags and size in bytes 0-1, max stack in 2-3,
                // little-endian code size in 4-7 and the local signature token in 8-11. Code start
                // is fixed at 12 rather than taken from the logged headerSize.
                start = 12;
                codeSize = toInt(bytes[4], bytes[5], bytes[6], bytes[7]);
                moreSections = bit(bytes[0], MET_MoreSects);

                log.log(name + " Fat Format (total size = {0})", bytes.Length);
                log.log(name + " formatByte (hex) = {0}", hex(bytes[0]));
                log.log(name + " moreSections = {0}", moreSections);
                log.log(name + " initLocals = {0}", bit(bytes[0], MET_InitLocals));
                // The high nibble of the second byte counts 4-byte words, so 0x30 gives 3 * 4 =
                // 12.
                log.log(name + " headerSize = {0}", (u(bytes[1]) >> 4) * 4);
                log.log(name + " maxStack = {0}", toShort(bytes[2], bytes[3]));
                log.log(name + " codeSize = {0}", codeSize);
                log.log(name + " locVarSig (hex) = {0} {1} {2} {3}", hex(bytes[8]), hex(bytes[9]), hex(bytes[10]), hex(bytes[11]));
            }

            // Instructions are logged by array index, so a tiny body's first instruction appears
            // at [1] and a fat body's at [12].
            logCode(log, name, bytes, start, codeSize);

            // Sections begin on a 4-byte boundary measured from index 0. For example, a tiny body
            // with 6 code bytes ends at 7, so one padding byte at 7 is logged and 8 is returned.
            int nextSection = logPadding(log, name, bytes, start + codeSize, 4); //4 byte boundaries

            // Each call moves nextSection past one section and rewrites moreSections from that
            // section's flags. The loop ends when a section clears the flag or when logSection
            // meets an unknown section kind and returns its own start.
            while (moreSections) {
                nextSection = logSection(log, name, bytes, nextSection, ref moreSections);
            }


            // Whatever lies after the last decoded section is logged byte by byte; when the header
            // format was unrecognised, this is the whole buffer.
            if (nextSection < bytes.Length) {
                logRawBytes(log, name, "Extra Bytes:", bytes, nextSection, bytes.Length);
            }

            // The raw dump does not depend on decoding and repeats every byte from index 0.
            if (shouldLogRawBytes) {
                logRawBytes(log, name, "Raw Bytes:", bytes, 0, bytes.Length);
            }
        } //end logMethod

        /// <summary>
        /// The loop's i++ steps over the opcode byte, and each case adds its operand width to i so
        /// the next iteration lands on the next opcode.
        /// </summary>
        private static void logCode(EmergencyLog log, string name, sbyte[] bytes, int start, int codeSize) {
            // Only the whole code range is checked. When the header claims more code than the
            // array holds, nothing is decoded, but the caller still goes on to padding and
            // sections from start + codeSize.
            if (start + codeSize > bytes.Length) {
                log.log(name + " ERROR: code size is bigger than the buffer");
                return;
            }

            log.log(name + " Code:");
            for (int i = 0, offset; i < codeSize; i++) {
                offset = i + start;
                // Every byte is cast to Op. Values with no named member still cast, fall to the
                // default case and print as a number.
                Op op = (Op)u(bytes[offset]);

                String opMsg = "UNKNOWN";
                switch (op) {
                    // These opcodes take no inline operand: the enum name is printed and i is not
                    // advanced any further.
                    case Op.nop:
                    case Op.ldarg_0:
                    case Op.ldarg_1:
                    case Op.ldarg_2:
                    case Op.ldarg_3:
                    case Op.ldloc_0:
                    case Op.ldloc_1:
                    case Op.ldloc_2:
                    case Op.ldloc_3:
                    case Op.stloc_0:
                    case Op.stloc_1:
                    case Op.stloc_2:
                    case Op.stloc_3:
                    case Op.ldnull:
                    case Op.ldc_i4_m1:
                    case Op.ldc_i4_0:
                    case Op.ldc_i4_1:
                    case Op.ldc_i4_2:
                    case Op.ldc_i4_3:
                    case Op.ldc_i4_4:
                    case Op.ldc_i4_5:
                    case Op.ldc_i4_6:
                    case Op.ldc_i4_7:
                    case Op.ldc_i4_8:
                    case Op.dup:
                    case Op.pop:
                    case Op.ret:
                    case Op.ldind_i1:
                    case Op.ldind_u1:
                    case Op.ldind_i2:
                    case Op.ldind_u2:
                    case Op.ldind_i4:
                    case Op.ldind_u4:
                    case Op.ldind_i8:
                    case Op.ldind_i:
                    case Op.ldind_r4:
                    case Op.ldind_r8:
                    case Op.ldind_ref:
                    case Op.stind_ref:
                    case Op.stind_i1:
                    case Op.stind_i2:
                    case Op.stind_i4:
                    case Op.stind_i8:
                    case Op.stind_r4:
                    case Op.stind_r8:
                    case Op.add:
                    case Op.sub:
                    case Op.mul:
                    case Op.div:
                    case Op.div_un:
                    case Op.rem:
                    case Op.rem_un:
                    case Op.and:
                    case Op.or:
                    case Op.xor:
                    case Op.shl:
                    case Op.shr:
                    case Op.shr_un:
                    case Op.neg:
                    case Op.not:
                    case Op.conv_i1:
                    case Op.conv_i2:
                    case Op.conv_i4:
                    case Op.conv_i8:
                    case Op.conv_r4:
                    case Op.conv_r8:
                    case Op.conv_u4:
                    case Op.conv_u8:
                    case Op.conv_r_un:
                    case Op.conv_ovf_i1_un:
                    case Op.conv_ovf_i2_un:
                    case Op.conv_ovf_i4_un:
                    case Op.conv_ovf_i8_un:
                    case Op.conf_ovf_u1_un:
                    case Op.conv_ovf_u2_un:
                    case Op.conv_ovf_u4_un:
                    case Op.conv_ovf_u8_un:
                    case Op.conv_ovf_i_un:
                    case Op.conv_ovf_u_un:
                    case Op.ldlen:
                    case Op.ldelem_i1:
                    case Op.ldelem_u1:
                    case Op.ldelem_i2:
                    case Op.ldelem_u2:
                    case Op.ldelem_i4:
                    case Op.ldelem_u4:
                    case Op.ldelem_i8:
                    case Op.ldelem_i:
                    case Op.ldelem_r4:
                    case Op.ldelem_r8:
                    case Op.ldelem_ref:
                    case Op.stelem_i:
                    case Op.stelem_i1:
                    case Op.stelem_i2:
                    case Op.stelem_i4:
                    case Op.stelem_i8:
                    case Op.stelem_r4:
                    case Op.stelem_r8:
                    case Op.stelem_ref:
                    case Op.conv_ovf_i1:
                    case Op.conv_ovf_u1:
                    case Op.conv_ovf_i2:
                    case Op.conv_ovf_u2:
                    case Op.conv_ovf_i4:
                    case Op.conv_ovf_u4:
                    case Op.conv_ovf_i8:
                    case Op.conv_ovf_u8:
                    case Op.ckfinite:
                    case Op.conv_u2:
                    case Op.conv_u1:
                    case Op.conv_i:
                    case Op.conv_ovf_i:
                    case Op.conv_ovf_u:
                    case Op.add_ovf:
                    case Op.add_ovf_un:
                    case Op.mul_ovf:
                    case Op.mul_ovf_un:
                    case Op.sub_ovf:
                    case Op.sub_ovf_un:
                    case Op.endfinally:
                    case Op.stind_i:
                    case Op.conv_u:
                        opMsg = op.ToString();
                        break;
                    // break and throw are C# keywords, so their enum names carry a suffix and the
                    // printed text is spelled out here.
                    case Op.breakOp:
                        opMsg = "break";
                        break;
                    case Op.throwOp:
                        opMsg = "throw";
                        break;
                    //1 byte operand
                    case Op.ldc_i4_s:
                    case Op.br_s:
                    case Op.brfalse_s:
                    case Op.brtrue_s:
                    case Op.beq_s:
                    case Op.bge_s:
                    case Op.bgt_s:
                    case Op.ble_s:
                    case Op.blt_s:
                    case Op.bne_un_s:
                    case Op.bge_un_s:
                    case Op.bgt_un_s:
                    case Op.ble_un_s:
                    case Op.blt_un_s:
                    case Op.leave_s:
                        // These operands are printed as signed bytes straight from the sbyte
                        // array, so a branch byte of 0xFE shows as -2. The displacement is shown
                        // as stored and is not turned into an absolute offset.
                        opMsg = String.Format("{0} {1}", op, bytes[offset + 1]);
                        i++; //1
                        break;
                    case Op.ldarg_s:
                    case Op.ldarga_s:
                    case Op.starg_s:
                    case Op.ldloc_s:
                    case Op.ldloca_s:
                    case Op.stloc_s:
                        // Argument and local indexes are unsigned, so they pass through u and 0xFF
                        // prints as 255.
                        opMsg = String.Format("{0} {1}", op, u(bytes[offset + 1]));
                        i++; //1
                        break;
                    //4 byte operand
                    case Op.ldc_i4:
                    case Op.br:
                    case Op.brfalse:
                    case Op.brtrue:
                    case Op.beq:
                    case Op.bge:
                    case Op.bgt:
                    case Op.ble:
                    case Op.blt:
                    case Op.bne_un:
                    case Op.bge_un:
                    case Op.bgt_un:
                    case Op.ble_un:
                    case Op.blt_un:
                    case Op.leave:
                        // toInt reads the four operand bytes little-endian, so a backward branch
                        // stored as FE FF FF FF prints as -2.
                        opMsg = String.Format("{0} {1}", op, toInt(bytes, offset + 1));
                        i += 4;
                        break;
                    case Op.ldc_i8:
                        opMsg = String.Format("{0} {1}", op, toLong(bytes, offset + 1));
                        i += 8;
                        break;
                    case Op.ldc_r4:
                        // Float constants are not decoded and only the opcode byte is shown. The 4
                        // or 8 operand bytes are still skipped so decoding stays aligned with the
                        // instruction stream.
                        opMsg = String.Format("UNIMPLEMENTED {0} (0x{1})", op, hex(bytes[offset]));
                        i += 4;
                        break;
                    case Op.ldc_r8:
                        opMsg = String.Format("UNIMPLEMENTED {0} (0x{1})", op, hex(bytes[offset]));
                        i += 8;
                        break;
                    case Op.switchOp: //N
                        opMsg = String.Format("UNIMPLEMENTED {0} (0x{1})", op, hex(bytes[offset]));
                        // A switch operand is a 4-byte count N followed by N 4-byte targets, so
                        // for N = 3 the loop skips 4 + 12 = 16 bytes after the opcode.
                        int switchSize = toInt(bytes, offset + 1);
                        i += 4 + 4 * switchSize;
                        break;
                    //Token operand
                    case Op.jmp:
                    case Op.call:
                    case Op.calli:
                    case Op.callvirt:
                    case Op.cpobj:
                    case Op.ldobj:
                    case Op.ldstr:
                    case Op.newobj:
                    case Op.castclass:
                    case Op.isinst:
                    case Op.unbox:
                    case Op.ldfld:
                    case Op.ldflda:
                    case Op.stfld:
                    case Op.ldsfld:
                    case Op.ldsflda:
                    case Op.stsfld:
                    case Op.stobj:
                    case Op.box:
                    case Op.newarr:
                    case Op.ldelema:
                    case Op.refanyval:
                    case Op.mkrefany:
                    case Op.ldtoken:
                    case Op.ldelem:
                    case Op.stelem:
                    case Op.unbox_any:
                        // Each of these takes a 4-byte metadata token, printed through token.
                        opMsg = String.Format("{0} {1}", op, token(bytes, offset + 1));
                        i += 4;
                        break;
                    case Op.twoByteOp: // (0xFE)
                        // 0xFE is a prefix and the real opcode is the next byte. The i++ below
                        // accounts for that byte, so operand reads in this switch begin at offset
                        // + 2.
                        TwoByteOp tobOp = (TwoByteOp)u(bytes[offset + 1]);
                        i++;

                        switch (tobOp) {
                            case TwoByteOp.arglist:
                            case TwoByteOp.ceq:
                            case TwoByteOp.cgt:
                            case TwoByteOp.cgt_un:
                            case TwoByteOp.clt:
                            case TwoByteOp.clt_un:
                            case TwoByteOp.localloc:
                            case TwoByteOp.endfilter:
                            case TwoByteOp.volatile_:
                            case TwoByteOp.tail_:
                            case TwoByteOp.cpblk:
                            case TwoByteOp.initblk:
                            case TwoByteOp.rethrow:
                            case TwoByteOp.refanytype:
                                opMsg = tobOp.ToString();
                                break;
                            case TwoByteOp.unaligned_: //U1
                                opMsg = String.Format("{0} {1}", tobOp, u(bytes[offset + 2]));
                                i++;
                                break;
                            case TwoByteOp.ldarg:
                            case TwoByteOp.ldarga:
                            case TwoByteOp.starg:
                            case TwoByteOp.ldloc:
                            case TwoByteOp.ldloca:
                            case TwoByteOp.stloc:
                                // The index is a 2-byte little-endian unsigned value taken from
                                // the two bytes after the opcode pair.
                                opMsg = String.Format("{0} {1}", tobOp, toShort(bytes[offset + 2], bytes[offset + 3]));
                                i += 2;
                                break;
                            case TwoByteOp.ldftn:
                            case TwoByteOp.ldvirtftn:
                            case TwoByteOp.initobj:
                            case TwoByteOp.constrained_:
                                opMsg = String.Format("{0} {1}", tobOp, token(bytes, offset + 2));
                                i += 4;
                                break;
                            case TwoByteOp.sizeofOp: //inline token
                                opMsg = String.Format("sizeof {0}", token(bytes, offset + 2));
                                i += 4;
                                break;
                            default:
                                // For an unrecognised second byte only the two opcode bytes are
                                // consumed, so any operand bytes it has would be decoded as the
                                // following opcodes.
                                opMsg = String.Format("UNIMPLEMENTED {0} (0x{1}{2})", tobOp, hex(bytes[offset]), hex(bytes[offset + 1]));
                                break;
                        }//end switch opTwoCode
                        break;
                    default:
                        // An unknown single-byte opcode consumes only itself, so decoding resumes
                        // at the very next byte.
                        opMsg = String.Format("UNIMPLEMENTED {0} (0x{1})", op, hex(bytes[offset]));
                        break;
                }//end switch opCode

                log.log(name + "[{0}]: {1}", offset, opMsg);
            }//end for
        }

        /// <summary>
        /// Logs each byte from start until the index is a multiple of increment or reaches the
        /// buffer end, and returns the first index not logged. When start is already aligned,
        /// nothing is logged and start is returned.
        /// </summary>
        private static int logPadding(EmergencyLog log, String name, sbyte[] bytes, int start, int increment) {
            int i;
            for (i = start; i % increment != 0 && i < bytes.Length; i++) { //4 byte boundaries
                log.log(name + " [{0}]: Padding ({1})", i, hex(bytes[i]));
            }
            return i;
        }

        /// <summary>
        /// Decodes one section header and its clauses at start, sets hasMoreSections from that
        /// header, and returns start + dataSize as the start of the next section.
        /// </summary>
        private static int logSection(EmergencyLog log, String name, sbyte[] bytes, int start, ref bool hasMoreSections) {
            // Only exception-handling sections are understood. Any other kind clears the flag to
            // end the caller's loop, and returning start lets the caller dump the rest as extra
            // bytes.
            if (!bit(bytes[start], CorILMethod_Sect_EHTable)) {
                log.log(name + "ERROR: unknown section format {0}", hex(bytes[start]));
                hasMoreSections = false;
                return start;
            }

            hasMoreSections = bit(bytes[start], CorILMethod_Sect_MoreSects);
            int dataSize;
            if (!bit(bytes[start], CorILMethod_Sect_FatFormat)) {
                //small structures
                dataSize = u(bytes[start + 1]);
                // dataSize includes the 4-byte section header, so 16 gives (16 - 4) / 12 = 1
                // clause. Any remainder is dropped by integer division.
                int numClauses = (dataSize - 4) / 12;
                log.log(name + " Tiny Format Exception Handler");
                log.log(name + " dataSize = {0}", dataSize);
                log.log(name + " numClauses = {0}", numClauses);
                log.log(name + " padding = {0} {1}", hex(bytes[start + 2]), hex(bytes[start + 3]));
                for (int i = 0, offset; i < numClauses; i++) {
                    offset = start + 4 + i * 12;
                    // Only the first flags byte goes to the clause helpers. A small clause has 2
                    // bytes of flags, try offset 2, try length 1, handler offset 2, handler length
                    // 1, then a 4-byte token or filter offset.
                    sbyte flag = bytes[offset];
                    log.log(name + " {0} ({1} {2})", getClauseType(flag), hex(bytes[offset]), hex(bytes[offset + 1]));
                    log.log(name + "   TryOffset = {0}, TryLength = {1}", toShort(bytes[offset + 2], bytes[offset + 3]), u(bytes[offset + 4]));
                    log.log(name + "   HandlerOffset = {0}, HandlerLength = {1}", toShort(bytes[offset + 5], bytes[offset + 6]), u(bytes[offset + 7]));
                    log.log(name + "   {0}: {1}", getClauseTokenType(flag), token(bytes, offset + 8));
                }
            }//endif small
            else {
                // A fat section stores a 3-byte little-endian dataSize in bytes 1-3, followed by
                // clauses of six 4-byte fields each.
                dataSize = threeByteInt(bytes[start + 1], bytes[start + 2], bytes[start + 3]);
                // For example, a dataSize of 28 gives (28 - 4) / 24 = 1 clause.
                int numClauses = (dataSize - 4) / 24;
                log.log(name + " Fat Format Exception Handler");
                log.log(name + " dataSize = {0}", dataSize);
                log.log(name + " numClauses = {0}", numClauses);
                for (int i = 0, offset; i < numClauses; i++) {
                    offset = start + 4 + i * 24;
                    sbyte flag = bytes[offset];
                    log.log(name + " {0} ({1} {2} {3} {4})", getClauseType(flag), hex(bytes[offset]), hex(bytes[offset + 1]), hex(bytes[offset + 2]), hex(bytes[offset + 3]));
                    log.log(name + "   TryOffset = {0}, TryLength = {1}", toUInt(bytes, offset + 4), toUInt(bytes, offset + 8));
                    log.log(name + "   HandlerOffset = {0}, HandlerLength = {1}", toUInt(bytes, offset + 12), toUInt(bytes, offset + 16));
                    log.log(name + "   {0}: {1}", getClauseTokenType(flag), token(bytes, offset + 20));
                }
            }

            // The next section is taken to start immediately after this one's dataSize bytes, with
            // no realignment.
            return start + dataSize;
        }

        /// <summary>
        /// A flag of 0 means a typed catch. Otherwise bits 1, 2 and 4 are tested in that order and
        /// the first one set wins, so 0x06 reports Finally.
        /// </summary>
        private static String getClauseType(sbyte flag) {
            if (flag == 0)
                return "Exception";
            if (bit(flag, 1))
                return "Filter";
            if (bit(flag, 2))
                return "Finally";
            if (bit(flag, 4))
                return "Fault";

            return "Unknown";
        }

        /// <summary>
        /// Names the last 4-byte field of a clause to match getClauseType: a class token for typed
        /// handlers, a filter code offset for filters, and Padding for finally and fault. The value
        /// is still printed through token either way.
        /// </summary>
        private static String getClauseTokenType(sbyte flag) {
            if (flag == 0)
                return "ClassToken";
            if (bit(flag, 1))
                return "FilterOffset";
            if (bit(flag, 2))
                return "Padding";
            if (bit(flag, 4))
                return "Padding";

            return "Unknown";
        }

        /// <summary>
        /// Logs one header line, then each byte from start up to but not including finish as its
        /// index and two hex digits.
        /// </summary>
        private static void logRawBytes(EmergencyLog log, String name, String header, sbyte[] bytes, int start, int finish) {
            log.log("{0} {1}", name, header);
            for (int i = start; i < finish; i++) {
                log.log(name + "[{0}]: {1}", i, hex(bytes[i]));
            }
        }

        /// <summary>
        /// Reinterprets the signed byte as unsigned, so in the default unchecked context -1 becomes
        /// 255 and -128 becomes 128. All bit tests and multi-byte values pass through here so sign
        /// extension never leaks into shifts.
        /// </summary>
        private static byte u(sbyte signed) {
            return (byte)signed;
        }

        /// <summary>
        /// True when any bit of mask is set in the unsigned byte.
        /// </summary>
        private static bool bit(sbyte signed, int mask) {
            return (u(signed) & mask) != 0;
        }

        /// <summary>
        /// Always gives two uppercase digits, so -1 gives "FF" and 10 gives "0A".
        /// </summary>
        private static String hex(sbyte signed) {
            return u(signed).ToString("X2");
        }

        //bit manipulation
        private static ushort toShort(sbyte signed1, sbyte signed2) {
            // The first argument is the low byte, so (0x08, 0x01) gives 0x0108 = 264.
            return (ushort)(((int)u(signed2) << 8) + u(signed1));
        }

        private static int threeByteInt(sbyte signed1, sbyte signed2, sbyte signed3) {
            // A little-endian 24-bit value from 0 to 16,777,215, never negative.
            return (u(signed3) << 16) + (u(signed2) << 8) + u(signed1);
        }

        private static uint toUInt(sbyte[] b, int i) {
            return toUInt(b[i], b[i + 1], b[i + 2], b[i + 3]);
        }

        /// <summary>
        /// Reads the four bytes at i, i+1, i+2 and i+3 as a signed little-endian value.
        /// </summary>
        private static int toInt(sbyte[] b, int i) {
            return toInt(b[i], b[i + 1], b[i + 2], b[i + 3]);
        }

        private static uint toUInt(sbyte signed1, sbyte signed2, sbyte signed3, sbyte signed4) {
            // The unsigned counterpart of toInt, so FE FF FF FF gives 4294967294.
            return ((uint)u(signed4) << 24) + ((uint)u(signed3) << 16) + ((uint)u(signed2) << 8) + u(signed1);
        }

        private static int toInt(sbyte signed1, sbyte signed2, sbyte signed3, sbyte signed4) {
            // The top byte is shifted as an int, so any high byte of 0x80 or more makes the result
            // negative; FE FF FF FF gives -2.
            return (u(signed4) << 24) + (u(signed3) << 16) + (u(signed2) << 8) + u(signed1);
        }

        private static long toLong(sbyte[] b, int i) {
            // Takes the low 32 bits from i and the high 32 bits from i+4, combines them unsigned,
            // then reinterprets the result as long, so eight 0xFF bytes give -1.
            return (long)(((ulong)toUInt(b, i + 4) << 32) + toUInt(b, i));
        }

        private static string token(sbyte[] b, int i) {
            // Prints the four little-endian bytes most significant first, with the top byte in
            // parentheses. In an ECMA-335 metadata token that byte is the table and the rest is
            // the row, so bytes 01 00 00 0A print as "(0A)000001".
            return String.Format("({0}){1}{2}{3}", hex(b[i + 3]), hex(b[i + 2]), hex(b[i + 1]), hex(b[i + 0]));
        }

        //c# Op codes
        private enum Op : byte {
            /// <summary>
            /// Values are the single-byte IL opcodes. logCode casts each code byte to this type and
            /// picks the operand width by member. Names that clash with C# keywords carry an Op
            /// suffix, and 0xFE introduces a two-byte opcode.
            /// </summary>
            nop = 0x00,
        breakOp = 0x01,
        ldarg_0 = 0x02,
        ldarg_1 = 0x03,
        ldarg_2 = 0x04,
        ldarg_3 = 0x05,
        ldloc_0 = 0x06,
        ldloc_1 = 0x07,
        ldloc_2 = 0x08,
        ldloc_3 = 0x09,
        stloc_0 = 0x0A,
        stloc_1 = 0x0B,
        stloc_2 = 0x0C,
        stloc_3 = 0x0D,
        ldarg_s = 0x0E,
        ldarga_s = 0x0F,
        starg_s = 0x10,
        ldloc_s = 0x11,
        ldloca_s = 0x12,
        stloc_s = 0x13,
        ldnull = 0x14,
        ldc_i4_m1 = 0x15,
        ldc_i4_0 = 0x16,
        ldc_i4_1 = 0x17,
        ldc_i4_2 = 0x18,
        ldc_i4_3 = 0x19,
        ldc_i4_4 = 0x1A,
        ldc_i4_5 = 0x1B,
        ldc_i4_6 = 0x1C,
        ldc_i4_7 = 0x1D,
        ldc_i4_8 = 0x1E,
        ldc_i4_s = 0x1F,
        ldc_i4 = 0x20,
        ldc_i8 = 0x21,
        ldc_r4 = 0x22,
        ldc_r8 = 0x23,
        dup = 0x25,
        pop = 0x26,
        jmp = 0x27,
        call = 0x28,
        calli = 0x29,
        ret = 0x2A,
        br_s = 0x2B,
        brfalse_s = 0x2C,
        brtrue_s = 0x2D,
        beq_s = 0x2E,
        bge_s = 0x2F,
        bgt_s = 0x30,
        ble_s = 0x31,
        blt_s = 0x32,
        bne_un_s = 0x33,
        bge_un_s = 0x34,
        bgt_un_s = 0x35,
        ble_un_s = 0x36,
        blt_un_s = 0x37,
        br = 0x38,
        brfalse = 0x39,
        brtrue = 0x3A,
        beq = 0x3B,
        bge = 0x3C,
        bgt = 0x3D,
        ble = 0x3E,
        blt = 0x3F,
        bne_un = 0x40,
        bge_un = 0x41,
        bgt_un = 0x42,
        ble_un = 0x43,
        blt_un = 0x44,
        switchOp = 0x45,
        ldind_i1 = 0x46,
        ldind_u1 = 0x47,
        ldind_i2 = 0x48,
        ldind_u2 = 0x49,
        ldind_i4 = 0x4A,
        ldind_u4 = 0x4B,
        ldind_i8 = 0x4C,
        ldind_i = 0x4D,
        ldind_r4 = 0x4E,
        ldind_r8 = 0x4F,
        ldind_ref = 0x50,
        stind_ref = 0x51,
        stind_i1 = 0x52,
        stind_i2 = 0x53,
        stind_i4 = 0x54,
        stind_i8 = 0x55,
        stind_r4 = 0x56,
        stind_r8 = 0x57,
        add = 0x58,
        sub = 0x59,
        mul = 0x5A,
        div = 0x5B,
        div_un = 0x5C,
        rem = 0x5D,
        rem_un = 0x5E,
        and = 0x5F,
        or = 0x60,
        xor = 0x61,
        shl = 0x62,
        shr = 0x63,
        shr_un = 0x64,
        neg = 0x65,
        not = 0x66,
        conv_i1 = 0x67,
        conv_i2 = 0x68,
        conv_i4 = 0x69,
        conv_i8 = 0x6A,
        conv_r4 = 0x6B,
        conv_r8 = 0x6C,
        conv_u4 = 0x6D,
        conv_u8 = 0x6E,
        callvirt = 0x6F,
        cpobj = 0x70,
        ldobj = 0x71,
        ldstr = 0x72,
        newobj = 0x73,
        castclass = 0x74,
        isinst = 0x75,
        conv_r_un = 0x76,
        // UNUSED 0x77
        // UNUSED 0x78
        unbox = 0x79,
        throwOp = 0x7A,
        ldfld = 0x7B,
        ldflda = 0x7C,
        stfld = 0x7D,
        ldsfld = 0x7E,
        ldsflda = 0x7F,
        stsfld = 0x80,
        stobj = 0x81,
        conv_ovf_i1_un = 0x82,
        conv_ovf_i2_un = 0x83,
        conv_ovf_i4_un = 0x84,
        conv_ovf_i8_un = 0x85,
        conf_ovf_u1_un = 0x86,
        conv_ovf_u2_un = 0x87,
        conv_ovf_u4_un = 0x88,
        conv_ovf_u8_un = 0x89,
        conv_ovf_i_un = 0x8A,
        conv_ovf_u_un = 0x8B,
        box = 0x8C,
        newarr = 0x8D,
        ldlen = 0x8E,
        ldelema = 0x8F,
        ldelem_i1 = 0x90,
        ldelem_u1 = 0x91,
        ldelem_i2 = 0x92,
        ldelem_u2 = 0x93,
        ldelem_i4 = 0x94,
        ldelem_u4 = 0x95,
        ldelem_i8 = 0x96,
        ldelem_i = 0x97,
        ldelem_r4 = 0x98,
        ldelem_r8 = 0x99,
        ldelem_ref = 0x9A,
        stelem_i = 0x9B,
        stelem_i1 = 0x9C,
        stelem_i2 = 0x9D,
        stelem_i4 = 0x9E,
        stelem_i8 = 0x9F,
        stelem_r4 = 0xA0,
        stelem_r8 = 0xA1,
        stelem_ref = 0xA2,
        ldelem = 0xA3,
        stelem = 0xA4,
        unbox_any = 0xA5,
        // UNUSED '0xA6'..'0xB2'
        conv_ovf_i1 = 0xB3,
        conv_ovf_u1 = 0xB4,
        conv_ovf_i2 = 0xB5,
        conv_ovf_u2 = 0xB6,
        conv_ovf_i4 = 0xB7,
        conv_ovf_u4 = 0xB8,
        conv_ovf_i8 = 0xB9,
        conv_ovf_u8 = 0xBA,
        // UNUSED '0xBB'..'0xC1'
        refanyval = 0xC2,
        ckfinite = 0xC3,
        // UNUSED '0xC4'..'0xC5'
        mkrefany = 0xC6,
        // UNUSED '0xC7'..'0xCF'
        ldtoken = 0xD0,
        conv_u2 = 0xD1,
        conv_u1 = 0xD2,
        conv_i = 0xD3,
        conv_ovf_i = 0xD4,
        conv_ovf_u = 0xD5,
        add_ovf = 0xD6,
        add_ovf_un = 0xD7,
        mul_ovf = 0xD8,
        mul_ovf_un = 0xD9,
        sub_ovf = 0xDA,
        sub_ovf_un = 0xDB,
        endfinally = 0xDC,
        leave = 0xDD,
        leave_s = 0xDE,
        stind_i = 0xDF,
        conv_u = 0xE0,
        // UNUSED '0xE1'..'0xEF'
        // OPERAND (0xF0)
        // OPERAND (0xF1)
        // OPERAND (0xF2)
        // OPERAND (0xF3)
        // OPERAND (0xF4)
        // OPERAND (0xF5)
        // OPERAND (0xF6)
        // OPERAND (0xF7)
        // OPERAND (0xF8)
        // OPERAND (0xF9)
        // OPERAND (0xFA)
        // OPERAND (0xFB)
        // OPERAND (0xFC)
        // OPERAND (0xFD)
        twoByteOp = 0xFE,
        // UNUSED (0xFF)
    }

    /// <summary>
    /// Holds the second byte of opcodes that follow the 0xFE prefix. The underscore-suffixed
    /// members are instruction prefixes, which logCode logs as entries of their own before the
    /// instruction they modify.
    /// </summary>
    private enum TwoByteOp : byte {
            arglist = 0x00,
        ceq = 0x01,
        cgt = 0x02,
        cgt_un = 0x03,
        clt = 0x04,
        clt_un = 0x05,
        ldftn = 0x06,
        ldvirtftn = 0x07,
        // UNUSED '0x08'
        ldarg = 0x09,
        ldarga = 0x0A,
        starg = 0x0B,
        ldloc = 0x0C,
        ldloca = 0x0D,
        stloc = 0x0E,
        localloc = 0x0F,
        // UNUSED '0x10'
        endfilter = 0x11,
        unaligned_ = 0x12,//UNALIGNED
        volatile_ = 0x13,//VOLATILE
        tail_ = 0x14, //TAIL
        initobj = 0x15,
        constrained_ = 0x16,
        cpblk = 0x17,
        initblk = 0x18,
        // UNUSED '0x19'
        rethrow = 0x1A,
        // UNUSED '0x1B'
        sizeofOp = 0x1C,
        refanytype = 0x1D,
        // UNUSED 0x1E..0xFF
    }

        //Info copied from corhdr.h
        // CorILMethodFlags
        private const int CorILMethod_FatFormat = 0x3;

        /// <summary>
        /// FAT and TINY are compared against formatByte &amp; MethodBodyFormat, that is, the two
        /// low bits of the first header byte.
        /// </summary>
        private const int FAT = CorILMethod_FatFormat;
        private const int MethodBodyFormat = 0x3;
        private const int TINY = 0x2;
        /// <summary>
        /// These are flag bits in the first byte of a fat header: 0x10 requests zero-initialised
        /// locals, and 0x8 says sections follow the code.
        /// </summary>
        private const int MET_InitLocals = 0x10;
        private const int MET_MoreSects = 0x8;

        // flags in the first byte of an Section header
        private const int CorILMethod_Sect_EHTable = 0x1;         // exception handling section
        /// <summary>
        /// 0x40 selects 24-byte clauses with a 3-byte size instead of 12-byte clauses with a 1-byte
        /// size. A set 0x80 bit tells logSection that another section follows.
        /// </summary>
        private const int CorILMethod_Sect_FatFormat = 0x40;      // fat format
        private const int CorILMethod_Sect_MoreSects = 0x80;      // there is another attribute after this one
    }//end ILLogger
}
