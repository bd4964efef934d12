using System;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.introscope.agent.bizdef.types
{
	
	/// <summary> This interface implements the matching algorithm as per the business logic.
	/// 
	/// </summary>
	public interface IBizActionType:IBizOperation
	{
		
		/// <summary></summary>
		/// <param name="pattern">string the rule pattern to match against</param>
		/// <param name="value_Renamed">string the value to be matched/subjected to a matching operaiton</param>
		/// <param name="caseSensitiveValue">whether to test the pattern case sensitively</param>
		/// 
		/// <returns>true in case of a match.
		/// </returns>
		bool matches(System.String pattern, System.String value_Renamed, bool caseSensitiveValue);
		
		/// <summary></summary>
		/// <param name="name">string the rule pattern name</param>
		/// <param name="pattern">string the rule pattern to match against</param>
		/// <param name="parameterMap">map of parameter names and values</param>
		/// <param name="caseSensitiveName">whether to test the name case sensitively</param>
		/// <param name="caseSensitiveValue">whether to test the value case sensitively</param>
		/// 
		/// <returns>true in case of a match.
		///</returns>
		bool matches(System.String name, System.String pattern, MapGlue parameterMap, bool caseSensitiveName, bool caseSensitiveValue);
	}
}
