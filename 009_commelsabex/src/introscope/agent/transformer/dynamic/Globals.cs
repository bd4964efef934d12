using System;
using System.Reflection;
using System.Reflection.Emit;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	/// <summary>
	/// Opcode tables of the IL reader: one for the one-byte opcodes and one for the second byte
	/// of the two-byte (0xFE-prefixed) opcodes.
	/// </summary>
	public class Globals
	{
		public static OpCode[] sSingleByteOpCodes;
		public static OpCode[] sMultiByteOpCodes;

		/// <summary>
		/// Fills the tables from the opcodes the framework declares; later calls do nothing.
		/// </summary>
		public static void LoadOpCodes()
		{
			lock (typeof(Globals))
			{
				if (sSingleByteOpCodes != null)
				{
					return;
				}
				OpCode[] singleByte = new OpCode[0x100];
				OpCode[] multiByte = new OpCode[0x100];
				foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					if (field.FieldType != typeof(OpCode))
					{
						continue;
					}
					OpCode code = (OpCode) field.GetValue(null);
					ushort value = (ushort) code.Value;
					if (value < 0x100)
					{
						singleByte[value] = code;
					}
					else if ((value & 0xff00) == 0xfe00)
					{
						multiByte[value & 0xff] = code;
					}
				}
				sMultiByteOpCodes = multiByte;
				sSingleByteOpCodes = singleByte;
			}
		}
	}
}
