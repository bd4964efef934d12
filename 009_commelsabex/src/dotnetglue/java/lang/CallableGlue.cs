namespace com.melsabex.dotnetglue.java.lang
{
	/// <summary>
	/// Mirrors java.util.concurrent.Callable: a task that returns a result.
	/// </summary>
	public interface CallableGlue<T>
	{
		T call();
	}
}
