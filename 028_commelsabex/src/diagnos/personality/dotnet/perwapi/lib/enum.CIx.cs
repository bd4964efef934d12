/*
 * Coded index kinds, numbered consecutively from 0.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal enum CIx
	{
	  TypeDefOrRef = 0,
	  HasConstant = 1,
	  HasCustomAttr = 2,
	  HasFieldMarshal = 3,
	  HasDeclSecurity = 4,
	  MemberRefParent = 5,
	  HasSemantics = 6,
	  MethodDefOrRef = 7,
	  MemberForwarded = 8,
	  Implementation = 9,
	  CustomAttributeType = 10,
	  ResolutionScope = 11,
	  TypeOrMethodDef = 12,
	  /// <summary>
	  /// Equals the number of kinds listed before it.
	  /// </summary>
	  MaxCIx = 13
	}
}
