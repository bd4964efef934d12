/*
 * Chooses the IL indirect-load opcode whose size and signedness match a value type, for reading
 * that value from an address. The indexer forwards to the static GetOpCode, which builds a shared
 * table on its first call. Any type missing from the table gets the signed one-byte load.
 */
using System;
using System.Collections;
using System.Reflection.Emit;

namespace NMock.Dynamic
{

	public class BoxingOpCodes
	{
		private static IDictionary boxingOpCodes;

		public OpCode this[Type aType] {
			get {
				return GetOpCode(aType);
			}
		}

		private static OpCode GetOpCode(Type aType) {
			if (boxingOpCodes == null) {
                boxingOpCodes = new Hashtable();

				boxingOpCodes[typeof(sbyte)]			= OpCodes.Ldind_I1;
				boxingOpCodes[typeof(short)]			= OpCodes.Ldind_I2;
				boxingOpCodes[typeof(int)]			= OpCodes.Ldind_I4;
				boxingOpCodes[typeof(long)]			= OpCodes.Ldind_I8;

				boxingOpCodes[typeof(byte)]			= OpCodes.Ldind_U1;
				boxingOpCodes[typeof(ushort)]			= OpCodes.Ldind_U2;
				boxingOpCodes[typeof(uint)]			= OpCodes.Ldind_U4;
				// IL has no unsigned eight-byte indirect load, so ulong uses the signed eight-byte
				// one, which reads the same bits.
				boxingOpCodes[typeof(ulong)]			= OpCodes.Ldind_I8;

				boxingOpCodes[typeof(float)]			= OpCodes.Ldind_R4;
				boxingOpCodes[typeof(double)]			= OpCodes.Ldind_R8;

				// char is read as an unsigned 16-bit value, and bool as a signed single byte.
				boxingOpCodes[typeof(char)]			= OpCodes.Ldind_U2;
				boxingOpCodes[typeof(bool)]            = OpCodes.Ldind_I1;
			}

			if (boxingOpCodes.Contains(aType)) {
				return (OpCode)boxingOpCodes[aType];
			}
			else {
				// For example, decimal or any reference type falls through to here and gets
				// Ldind_I1.
				return OpCodes.Ldind_I1;
			}
		}
	}
}
