/*
 * Serializable error thrown when a client's hub is not allowed to reach a service. It can carry a
 * message and a cause.
 */
namespace com.melsabex.isengard.messageprimitives.service {
[System.Serializable]
public class IllegalServiceAccessException : IsengardError {
	private const long serialVersionUID = 7889530704912802325L;
	public IllegalServiceAccessException() {
	}
	public IllegalServiceAccessException(string message, System.Exception t) : base(message, t) {
	}
	public IllegalServiceAccessException(string message) : base(message) {
	}
}
}
