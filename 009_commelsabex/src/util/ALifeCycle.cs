using System;

namespace com.melsabex.util
{
	/// <summary>
	/// The states of a life cycle (see ILifeCycle_Fields) around the subclass's doStart and
	/// doStop: start runs doStart once from stopped, stop runs doStop once from started. When
	/// either throws, the state is FAILED and the exception goes on to the caller.
	/// </summary>
	public abstract class ALifeCycle : ILifeCycle
	{
		private readonly object fLock = new object();
		private int fState = ILifeCycle_Fields.STOPPED;

		protected ALifeCycle()
		{
		}

		/// <summary>What starting means to the subclass.</summary>
		protected internal abstract void doStart();

		/// <summary>What stopping means to the subclass.</summary>
		protected internal abstract void doStop();

		/// <summary>Starts when stopped (or failed); does nothing otherwise.</summary>
		public virtual void start()
		{
			lock (fLock)
			{
				if (fState != ILifeCycle_Fields.STOPPED && fState != ILifeCycle_Fields.FAILED)
				{
					return;
				}
				fState = ILifeCycle_Fields.STARTING;
			}
			try
			{
				doStart();
				setState(ILifeCycle_Fields.STARTED);
			}
			catch (Exception)
			{
				setState(ILifeCycle_Fields.FAILED);
				throw;
			}
		}

		/// <summary>Stops when started; does nothing otherwise.</summary>
		public virtual void stop()
		{
			lock (fLock)
			{
				if (fState != ILifeCycle_Fields.STARTED)
				{
					return;
				}
				fState = ILifeCycle_Fields.STOPPING;
			}
			try
			{
				doStop();
				setState(ILifeCycle_Fields.STOPPED);
			}
			catch (Exception)
			{
				setState(ILifeCycle_Fields.FAILED);
				throw;
			}
		}

		/// <returns>true while started or on the way there</returns>
		public virtual bool isRunning()
		{
			int state = getState();
			return state == ILifeCycle_Fields.STARTED || state == ILifeCycle_Fields.STARTING;
		}

		public virtual bool isStarted()
		{
			return getState() == ILifeCycle_Fields.STARTED;
		}

		public virtual bool isStarting()
		{
			return getState() == ILifeCycle_Fields.STARTING;
		}

		public virtual bool isStopping()
		{
			return getState() == ILifeCycle_Fields.STOPPING;
		}

		public virtual bool isStopped()
		{
			return getState() == ILifeCycle_Fields.STOPPED;
		}

		public virtual bool isFailed()
		{
			return getState() == ILifeCycle_Fields.FAILED;
		}

		private int getState()
		{
			lock (fLock)
			{
				return fState;
			}
		}

		private void setState(int state)
		{
			lock (fLock)
			{
				fState = state;
			}
		}
	}
}
