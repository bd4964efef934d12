using com.melsabex.util.finder;

namespace com.melsabex.util.properties
{
	/// <summary>
	/// Finds a set of properties (such as the agent profile) in one place, reporting each
	/// attempt to the feedback.
	/// </summary>
	public interface IIndexedPropertiesFinder
	{
		/// <returns>the properties found, or null when this finder has none</returns>
		IndexedProperties IIndexedPropertiesFinder_findProperties(IIndexedPropertiesFinderFeedback feedback);
	}
}
