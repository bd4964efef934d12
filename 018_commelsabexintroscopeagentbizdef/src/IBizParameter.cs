using System;
using com.melsabex.introscope.agent.bizdef.adt;
namespace com.melsabex.introscope.agent.bizdef
{
	
	/// <summary> This interface represents the parameter passed to the IBizRulePattern
	/// associated with the current transaction. The object implementing this interface
	/// returns the type, name and value of the corresponding parameter.
	/// 
	/// </summary>
	public interface IBizParameter
	{
		/// <summary> This function is used to get the type of the parameter.
		/// </summary>
		/// <returns>The object of type IBizParameterType
		/// </returns>
		IBizParameterType getType();
		
		/// <summary> This function is used to get the name of the parameter.
		/// </summary>
		/// <returns>the name of the parameter in which rule will apply
		/// </returns>
		System.String getName();
		
		/// <summary> This function is used to get the value of the parameter using a given key
		/// used by <see cref="IBizRulePattern"/>
		/// 
		/// </summary>
		/// <param name="key">the key of the given parameter
		/// </param>
		/// <returns>the value of the parameter.
		/// </returns>
		System.String getValue(System.String key);
		
		/// <summary> This function is used to get the value of the parameter used by <see cref="IBizRulePattern"/>
		/// 
		/// </summary>
		/// <returns>the value of the parameter.
		/// </returns>
		System.String getValue();
		
		/// <summary> This function is used to the get the map of parameter names and values
		/// in order to facilitate matching of custom rules
		/// 
		/// </summary>
		/// <returns>
		/// A CaseSensitiveMap of paramter names and values
		/// </returns>
		CaseSensitiveMap getValues();
	}
}
