namespace com.melsabex.introscope.agent.trace.cas
{
   /// <summary>
	/// Represents a role/interface (a visitor) to be played on a transaction element.
	/// It can only read the subtree.
	/// </summary>
	public interface IChildRead
	{
		/// <summary>
		/// Called once per visited child; it must not change the subtree.
		/// </summary>
		void readElement(ITransactionElement e);
	}
}
