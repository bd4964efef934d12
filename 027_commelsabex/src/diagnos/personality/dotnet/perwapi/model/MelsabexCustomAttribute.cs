/*
 * Passes the parent element, constructor method and value bytes unchanged to CustomAttribute,
 * adding no behaviour of its own.
 */
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.model
{
	public class MelsabexCustomAttribute : CustomAttribute
	{
		public MelsabexCustomAttribute(MetaDataElement paren, Method constrType, byte[] val) : base(paren, constrType, val)
		{}
	}
}
