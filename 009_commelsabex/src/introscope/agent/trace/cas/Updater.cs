namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Takes an element out of the repository, lets a subclass change it, then offers it back.
	/// </summary>
	public abstract class Updater
	{
		private IRepository structure = null;

		/// <param name="bookmark"> the element taken from the repository that is to be updated before it is
		/// offered back. </param>
		protected internal abstract void executeUpdate(ISharedElement bookmark);


		public Updater(IRepository structure)
		{
			this.structure = structure;
		}

		public void update()
		{
			// Nothing locks between take and offer here; the repository decides how concurrent
			// updates combine.
			ISharedElement val = structure.get_Renamed();
			executeUpdate(val);
			structure.offer(val);
		}
	}
}
