/*
 * Numbers of the CLI metadata tables, as held in the high byte of a metadata token; a TypeDef
 * token, for example, has high byte 0x02. The numbering skips values that have no member here, so
 * code must not assume that every value below MaxMDTable names a table.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum MDTable
	{
	  Module = 0x00,
	  TypeRef = 0x01,
	  TypeDef = 0x02,
	  Field = 0x04,
	  Method = 0x06,
	  Param = 0x08,
	  InterfaceImpl = 0x09,
	  MemberRef = 0x0a,
	  Constant = 0x0b,
	  CustomAttribute = 0x0c,
	  FieldMarshal = 0x0d,
	  DeclSecurity = 0x0e,
	  ClassLayout = 0x0f,
	  FieldLayout = 0x10,
	  StandAloneSig = 0x11,
	  EventMap = 0x12,
	  Event = 0x14,
	  PropertyMap = 0x15,
	  Property = 0x17,
	  MethodSemantics = 0x18,
	  MethodImpl = 0x19,
	  ModuleRef = 0x1a,
	  TypeSpec = 0x1b,
	  ImplMap = 0x1c,
	  FieldRVA = 0x1d,
	  Assembly = 0x20,
	  AssemblyProcessor = 0x21,
	  AssemblyOS = 0x22,
	  AssemblyRef = 0x23,
	  AssemblyRefProcessor = 0x24,
	  AssemblyRefOS = 0x25,
	  File = 0x26,
	  ExportedType = 0x27,
	  ManifestResource = 0x28,
	  NestedClass = 0x29,
	  GenericParam = 0x2a,
	  MethodSpec = 0x2b,
	  GenericParamConstraint = 0x2c,
	  /// <summary>
	  /// One past GenericParamConstraint, the highest table listed.
	  /// </summary>
	  MaxMDTable = 0x2d
	}
}
