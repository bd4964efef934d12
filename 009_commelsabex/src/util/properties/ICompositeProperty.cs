namespace com.melsabex.util.properties
{
	/// <summary>
	/// A property whose value is made of parts that derived properties hand out one by one.
	/// </summary>
	public interface ICompositeProperty
	{
		/// <returns>the name of the property the parts come from</returns>
		string getPropertyName();
	}
}
