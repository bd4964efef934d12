using System;

namespace com.melsabex.introscope.agent.bizdef
{
	
	/// <summary> This interface is used by the Business definition framework to get the type
	/// of object defined by rule created in Introscope.
	/// The BizDefFramework will match the parameter Type of the signature matched to
	/// the type of rule defined by customer. For each object type, the rule will define
	/// unique fields corresponding to set of parameter defined by the probe.
	/// 
	/// Example of parameters are Servlet, JDBC, JMS etc. 
	/// 
	/// </summary>
	public interface IBizParameterType
	{
		/// <summary> This function gets the supported type of parameter. The type should be specified
		/// by the <see cref="IBizParameterType"/> implementation.
		/// 
		/// The framework will pass the instance of object passed by the probe. It is the
		/// responsibility of agent extension development to get the value corresponding to
		/// the given type.
		/// 
		/// All matching rule will be treated as competing rule and the rule defined by
		/// customer with this type will be taken into account in order to create business
		/// transaction.
		/// </summary>
		/// <returns> name of the type.
		/// </returns>
		System.String getType();
	}
}
