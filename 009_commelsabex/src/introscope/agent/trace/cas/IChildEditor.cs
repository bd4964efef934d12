namespace com.melsabex.introscope.agent.trace.cas
{
   /// <summary>
	/// Represents a role/interface (a visitor) to be played on a transaction element.
	/// It can remove the subtree.
	/// </summary>
	public interface IChildEditor
	{
		/// <summary>
		/// Returns true when the visited element should be removed from the subtree.
		/// </summary>
		bool  removeElement(ITransactionElement e, System.Object key);
		/// <summary>
		/// Called after an element has been removed, with the element that was taken out.
		/// </summary>
		void  onPostRemove(ITransactionElement removed);
	}
}
