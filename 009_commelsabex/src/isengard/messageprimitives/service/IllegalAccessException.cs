/*
 * Serializable service exception with an empty constructor and one that wraps a message and a
 * cause.
 */
namespace com.melsabex.isengard.messageprimitives.service {
[System.Serializable]
public class IllegalAccessException : ServiceException {
	private const long serialVersionUID = 8195110888515652145L;
	public IllegalAccessException() {
	}
	public IllegalAccessException(string string_Renamed, System.Exception e) : base(string_Renamed, e) {
	}
}
}
