/*
 * Calling convention bits: the low bits select a single convention, and Generic and Instance are
 * separate flags. InstanceExplicit is Instance 0x20 plus 0x40.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	using System;

	[Flags]
	public enum CallConv
	{
	  Default = 0x0000,
	  Cdecl = 0x0001,
	  Stdcall = 0x0002,
	  Thiscall = 0x0003,
	  Fastcall = 0x0004,
	  Vararg = 0x0005,
	  Generic = 0x0010,
	  Instance = 0x0020,
	  InstanceExplicit = 0x0060
	}
}
