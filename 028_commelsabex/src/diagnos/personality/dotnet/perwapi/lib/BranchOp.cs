/*
 * CIL branch opcodes. Short forms 0x2b–0x37 take a one-byte offset, and long forms 0x38–0x44 take
 * a four-byte offset. Each long form is its short form plus 13, for example br_s 0x2b and br 0x38.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum BranchOp
	{
	  br_s = 0x2b,
	  brfalse_s = 0x2c,
	  brtrue_s = 0x2d,

	  beq_s = 0x2e,
	  bge_s = 0x2f,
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
	  brtrue = 0x3a,
	  beq = 0x3b,
	  bge = 0x3c,
	  bgt = 0x3d,
	  ble = 0x3e,
	  blt = 0x3f,
	  bne_un = 0x40,
	  bge_un = 0x41,
	  bgt_un = 0x42,
	  ble_un = 0x43,
	  blt_un = 0x44,
	  /// <summary>
	  /// Here the order is reversed: the long form leave is one below leave_s.
	  /// </summary>
	  leave = 0xdd,
	  leave_s = 0xde
	}
}
