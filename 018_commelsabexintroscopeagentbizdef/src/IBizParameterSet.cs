namespace com.melsabex.introscope.agent.bizdef
{
	/// <summary> This interface represents the parameters passed by particular signature's
	/// probe. that parameters can be accessed by the corresponding name.
	/// 
	/// </summary>
	public interface IBizParameterSet
	{
		/// <summary> Returns the parameter corresponding to the given parameter type.
		/// </summary>
		/// <param name="fType">type of the rule parameter
		/// </param>
		/// <returns> The parameter corresponding to the rule parameter type else returns null
		/// </returns>
		IBizParameter get_Renamed(IBizParameterType fType);
	}
}
