using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.adt;
namespace com.melsabex.introscope.agent.bizdef.operations
{
	/// <summary> This interface is used to sanitize the name of the corresponding BizDefRule.
	/// 
	/// Like if the case of UrlType plugin,  a pattern with name will create a business transaction 
	/// with that name.
	/// </summary>
	public interface IBizNameType:IBizOperation
	{
		
		/// <summary></summary>
		/// <param name="name">the rule pattern name to match against.</param>
		/// <param name="parameterMap">CaseSensitiveMap of parameter names and values</param>
		/// <param name="caseSensitivity">whether to test the pattern case sensitively</param>
		/// <param name="valueSensitivity">whether to test the value case sensitively</param>
		/// 
		/// <returns>List named parts of the pattern which actually matched.
		/// </returns>
		ListGlue matches(BizDefEncapsulatedPattern name, CaseSensitiveMap parameterMap, bool caseSensitivity, bool valueSensitivity);
	}
}
