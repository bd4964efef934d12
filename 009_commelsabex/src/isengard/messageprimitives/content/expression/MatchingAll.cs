namespace com.melsabex.isengard.messageprimitives.content.expression
{
	/// <summary>
	/// The content filter that lets every content through.
	/// </summary>
	public class MatchingAll : IContentFilter
	{
		public MatchingAll()
		{
		}
	}
}
