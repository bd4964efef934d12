namespace com.melsabex.util.properties
{
	/// <summary>
	/// A property whose value is derived from another property rather than read from the
	/// properties under its own name.
	/// </summary>
	public interface IDerivedProperty
	{
		/// <returns>the derived value, or null when the parent gives none</returns>
		string getValue();

		/// <returns>the name the derived value stands for</returns>
		string getPropertyName();
	}
}
