/*
 * Runtime exception type with a no-argument constructor and a message constructor that passes its
 * message to AChainingRuntimeException.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
	using AChainingRuntimeException = com.melsabex.util.exception.AChainingRuntimeException;

	public class TransactionTransitionException : AChainingRuntimeException
	{
	  private const long serialVersionUID = 1L;

	  public TransactionTransitionException() : base()
	  {
	  }

	  public TransactionTransitionException(string @string) : base(@string)
	  {
	  }
	}

}
