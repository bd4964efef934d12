/*
 * Assembly hash algorithm identifiers, where 0 means no hash.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum HashAlgorithmType
	{
	  None = 0,
	  SHA1 = 0x8004
	}
}
