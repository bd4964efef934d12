/*
 * CIL field opcodes; ldtoken shares its value with MethodOp.ldtoken.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum FieldOp
	{
	  ldfld = 0x7b,
	  ldflda = 0x7c,
	  stfld = 0x7d,
	  ldsfld = 0x7e,
	  ldsflda = 0x7f,
	  stsfld = 0x80,
	  ldtoken = 0xd0
	}
}
