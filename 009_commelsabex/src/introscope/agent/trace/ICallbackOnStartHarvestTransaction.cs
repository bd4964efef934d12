namespace com.melsabex.introscope.agent.trace
{
  /// <summary>
  /// A hook called while a transaction is being harvested.
  /// </summary>
  public interface ICallbackOnStartHarvestTransaction {
	  
	  /**
	   * This method is called AFTER the starting agent element is collected, and BEFORE any child component is collected for the transaction.
	   */
	  void prepareOnStartHarvestTransaction();
  }
}
