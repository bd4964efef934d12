using System;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.introscope.agent.bizdef.types
{
	
	/// <summary> This interface is used to sanitize the name of the corresponding BizDefRule.
	/// 
	/// </summary>
	public interface IBizNameType:IBizOperation
	{
		
		/// <summary></summary>
		/// <param name="name">string pattern (portion) to be matched by a specific implementation of the BizDefNameType plugin</param>
		/// <param name="parameterMap">map of parameter names and values</param>
		/// <param name="caseSensitivity">whether to test the name case sensitively</param>
		/// 
		/// <returns>true in case of a match.
		/// </returns>
		bool matches(System.String name, MapGlue parameterMap, bool caseSensitivity);
	}
}
