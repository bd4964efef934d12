using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{

	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using Callback = com.melsabex.isengard.messageprimitives.callback.Callback;
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

	public abstract class ABaseDINotification : IBaseDINotification
	{

		/// <summary>
		/// Guarded by the lock on this, so that closing runs executeOnClosing at most once.
		/// </summary>
		private bool fIsClosed;
		private Callback fParentCallback;

		protected internal abstract void receiveResult(DynamicInstrumentationResult result);

		public abstract void executeOnClosing();

		public abstract Type getCharacterizingClass();

		/// <summary>
		/// This method is part of the closing protocol. we should settle for one place where the closing is
		/// done. Otherwise we produce lots of extra traffic.
		/// </summary>
		/// <returns> whether this instance has already been closed </returns>
		private bool isClosed()
		{
			lock (this)
			{
				return fIsClosed;
			}
		}

		/// <summary>
		/// This method is part of the closing protocol. we should settle for one place where the closing is
		/// done. Otherwise we produce lots of extra traffic.
		/// </summary>
		/// <returns> whether this instance had already been closed before this call </returns>
		private bool setClosed()
		{
			lock (this)
			{
				// Reads the old value and sets the flag in the same lock, so exactly one caller
				// sees false.
				bool result = fIsClosed;
				fIsClosed = true;
				return result;
			}
		}

		public void executeOnResult(DynamicInstrumentationResult result)
		{

			receiveResult(result);
			// The last result closes both this notification and its parent callback. A null result
			// throws before this point is reached.
			if (result.isLastResult().booleanValue())
			{
				close();
			}

		}

		public void closing()
		{

			// Only the first call continues. Later calls, or calls that race with it, return
			// without running executeOnClosing again.
			if (setClosed())
			{
				return;
			}

			executeOnClosing();

		}

		internal virtual void setParentCallback(Callback callback)
		{
			fParentCallback = callback;
		}

		private void close()
		{

			// Marks this instance closed first, then closes the parent callback and drops the
			// reference to it.
			closing();

			if (fParentCallback != null)
			{
				fParentCallback.close();
			}
			fParentCallback = null;

		}

	}
}
