using System;
using com.melsabex.introscope.agent.bizdef.adt;
namespace com.melsabex.introscope.agent.bizdef.operations
{
	
	/// <summary> This interface implements the matching algorithm as per the business logic.
	/// 
	/// </summary>
	public interface IBizAction:IBizOperation
	{
		
		/// <summary></summary>
		/// <param name="pattern">the rule pattern to match against.</param>
		/// <param name="value_Renamed">the value to be matched.</param>
		/// <param name="caseSensitiveValue">whether the value should be tested case sensitively</param>
		/// <returns>True if the rule pattern match against the value resulted in 
		/// a positive match.</returns>
		bool matches(BizDefEncapsulatedPattern pattern, System.String value_Renamed, bool caseSensitiveValue);
		
		/// <param name="parameter">the parameter object</param>
		/// <param name="name">the rule pattern name to match against</param>
		/// <param name="pattern">the rule pattern to match against</param>
		/// <param name="parameterMap">CaseSensitiveMap of parameter names and values</param>
		/// <param name="caseSensitiveName">whether to test the name portion of the pattern case sensitively</param>
		/// <param name="caseSensitiveValue">whether to test the value portion of the pattern case sensitively</param>
		///  
		/// <returns>true in case of a match.
		/// </returns>
		bool matches(System.Object parameter, BizDefEncapsulatedPattern name, BizDefEncapsulatedPattern pattern, CaseSensitiveMap parameterMap, bool caseSensitiveName, bool caseSensitiveValue);
	}
}
