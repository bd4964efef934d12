/*
 * Field attribute bits. The low three bits hold a single access level, not independent flags:
 * Private|FamAndAssem gives 0x3, which is Assembly.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	using System;

	[Flags]
	public enum FieldAttr
	{
	  Default = 0x0000,
	  Private = 0x0001,
	  FamAndAssem = 0x0002,
	  Assembly = 0x0003,
	  Family = 0x0004,
	  FamOrAssem = 0x0005,
	  Public = 0x0006,
	  Static = 0x0010,
	  /// <summary>
	  /// Public 0x06 combined with Static 0x10.
	  /// </summary>
	  PublicStatic = 0x0016,
	  Initonly = 0x0020, //ReadOnly in ilasm
	  Literal = 0x0040,
	  Notserialized = 0x0080,
	  SpecialName = 0x0200,
	  RTSpecialName = 0x0400
	}
}
