/*
 * CIL opcodes that carry an integer operand. Values above 0xFF are two-byte opcodes whose first
 * byte is 0xFE, for example ldarg 0xfe09.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum IntOp
	{
	  ldarg_s = 0x0e,
	  ldarga_s = 0x0f,
	  starg_s = 0x10,
	  ldloc_s = 0x11,
	  ldloca_s = 0x12,
	  stloc_s = 0x13,
	  ldc_i4_s = 0x1f,
	  ldc_i4 = 0x20,
	  ldarg = 0xfe09,
	  ldarga = 0xfe0a,
	  starg = 0xfe0b,
	  ldloc = 0xfe0c,
	  ldloca = 0xfe0d,
	  stloc = 0xfe0e,
	  unaligned = 0xfe12
	}
}
