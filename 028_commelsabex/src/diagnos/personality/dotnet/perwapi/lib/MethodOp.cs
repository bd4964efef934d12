/*
 * CIL opcodes that take a method operand; values above 0xFF are 0xFE-prefixed two-byte opcodes.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum MethodOp
	{
	  jmp = 0x27,
	  call = 0x28,
	  callvirt = 0x6f,
	  newobj = 0x73,
	  ldtoken = 0xd0,
	  ldftn = 0xfe06,
	  ldvirtfn = 0xfe07
	}
}
