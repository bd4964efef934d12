/*
 * Declares a custom attribute type that adds nothing to the library CustomAttribute; its
 * constructor passes the parent element, constructor method and value bytes straight through.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.model {
	
	using CustomAttribute = com.melsabex.diagnos.personality.dotnet.perwapi.lib.CustomAttribute;
	using Method = com.melsabex.diagnos.personality.dotnet.perwapi.lib.Method;
	using MetaDataElement = com.melsabex.diagnos.personality.dotnet.perwapi.lib.MetaDataElement;

	public class MelsabexCustomAttribute:CustomAttribute {
		
		public MelsabexCustomAttribute(MetaDataElement paren, Method constrType, byte[] val):base(paren, constrType, val) {
		}

	}
}
