namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	using System;

	/// <summary>
	/// Access levels 1 to 6 in the low three bits are an enumerated value, so mask with 0x7 and
	/// compare. The combined members are sums of members above. For example, PublicStaticFinal 0x36
	/// is 0x06|0x10|0x20, and SpecialRTSpecialName 0x1800 is 0x0800|0x1000.
	/// </summary>
	[Flags]
	public enum MethAttr
	{
	  Default = 0x0000,
	  Private = 0x0001,
	  FamAndAssem = 0x0002,
	  Assembly = 0x0003,
	  Family = 0x0004,
	  FamOrAssem = 0x0005,
	  Public = 0x0006,
	  Static = 0x0010,
	  PublicStatic = 0x0016,
	  Final = 0x0020,
	  PublicStaticFinal = 0x0036,
	  Virtual = 0x0040,
	  PrivateVirtual = 0x0041,
	  PublicVirtual = 0x0046,
	  HideBySig = 0x0080,
	  NewSlot = 0x0100,
	  Abstract = 0x0400,
	  SpecialName = 0x0800,
	  RTSpecialName = 0x1000, //CLI provides 'special' behavior, depending upon the name of the method
	  SpecialRTSpecialName = 0x1800,
	  RequireSecObject = 0x8000 // Method calls another method containing security code.
	}
}
