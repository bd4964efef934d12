/*
 * get runs the callable synchronously on every call and sets the done flag only once call returns
 * without throwing.
 */
namespace com.melsabex.dotnetglue.java.lang
{
	public class FutureTaskGlue<T>
	{
		private readonly CallableGlue<T> action;
		private bool _isDone;

		public FutureTaskGlue(CallableGlue<T> action)
		{
			this.action = action;
		}

		public bool isDone()
		{
			return _isDone;
		}

		public T get(long timeoutInMsecs)
		{
			T result = action.call();
			_isDone = true;
			return result;
		}
	}
}
