namespace com.melsabex.util.resource
{
	/// <summary>Finds a resource in one place, reporting each attempt to the feedback.</summary>
	public interface IResourceFinder
	{
		/// <returns>the resource found, or null when this finder has none</returns>
		IResource IResourceFinder_findResource(IResourceFinderFeedback feedback);
	}
}
