/*
 * Operand kinds for instructions, numbered from 0 to 9.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal enum IType
	{
	  op = 0,
	  methOp = 1,
	  fieldOp = 2,
	  typeOp = 3,
	  specialOp = 4,
	  int8Op = 5,
	  uint8Op = 6,
	  uint16Op = 7,
	  int32Op = 8,
	  branchOp = 9
	}
}
