/*
 * Generic parameter attributes, with variance in the low two bits and constraint bits above them.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum GenericParamAttr
	{
	  NonVariant = 0x0000,
	  Covariant = 0x0001,
	  Contravariant = 0x0002,
	  ReferenceType = 0x0004,
	  RequireDefaultCtor = 0x0010
	}
}
