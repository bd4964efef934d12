using System;
namespace com.melsabex.introscope.agent.bizdef
{
	
	/// <summary> This interface represents the rule pattern matched against the parameters
	/// passed by particular signature's probe.
	/// 
	/// </summary>
	public interface IBizRulePattern
	{
		/// <summary> This function is used to get the unique identifier of the BizDefRulePattern..
		/// </summary>
		/// <returns>The identifier of the BizDefRulePattern.
		/// </returns>
		long getId();
		
		/// <summary> This function gets the name of the BizDefRulePattern as specified by the
		/// user while creating a rule on MOM.
		/// </summary>
		/// <returns>Name of the BizDefRulePattern.
		/// </returns>
		System.String getName();
		
		/// <summary> Sets the name of the BizDefRulePattern.</summary>
		/// <param name="name">string bizdef name if any set by user.
		///</param>
		void  setName(System.String name);
		
		/// <summary> This function is used to get the wildcard expression which is matched
		/// against object passed by the probe. 
		/// 
		/// The BizDef framework ask's the type plugin to get the matching value.
		/// 
		/// </summary>
		/// <returns>The wildcard expression of pattern
		/// </returns>
		System.String getPattern();
		
		/// <summary> Sets the pattern of the BizDefRulePattern.</summary>
		/// <param name="name">string pattern for bizrule matching.</param>
		///
		void  setPattern(System.String name);
		
		/// <summary> This function is used to get the Parameter type which should correspond to
		/// the type return by.
		/// <see cref="IBizParameterType"/>.getType();
		/// 
		/// </summary>
		/// <returns>The object of type IBizParameterType.
		/// 
		/// </returns>
		IBizParameterType getType();
		
		/// <summary> Sets the parameter type of the BizDefRulePattern.</summary>
		/// <param name="type">parameterType of bizdef rule.</param>
		///
		void  setType(IBizParameterType type);
		
		/// <summary> This function gets the operation type specified by the user while
		/// creating a Business definition rule.
		/// 
		/// </summary>
		/// <returns>The type of operation which will be performed by the agent.
		/// </returns>
		IBizOperationType getAction();
		
		/// <summary> Sets the operation type of the BizDefRulePattern.</summary>
		/// <param name="action">operation type of bizdef rule.</param>
		///
		void  setAction(IBizOperationType action);
		
		/// <summary> This function gets the type corresponding to the name of the BizDefRulePattern
		/// defined by the user.
		/// </summary>
		/// <returns>The name type of the rule.
		/// </returns>
		IBizOperationType getNameType();
		
		/// <summary> Sets the name type of the BizDefRulePattern.</summary>
		/// <param name="nameType">IBizOperationType to determine 
		/// the type of the bizdef NameType.</param>
		///
		void  setNameType(IBizOperationType nameType);
		
		/// <summary></summary>
		/// <returns>True if rule name matching is case sensitive else returns false.
		/// </returns>
		bool getCaseSensitiveName();
		
		/// <summary></summary>
		/// <returns>True if rule value matching is case sensitive else returns false.
		/// </returns>
		bool getCaseSensitiveValue();
	}
}
