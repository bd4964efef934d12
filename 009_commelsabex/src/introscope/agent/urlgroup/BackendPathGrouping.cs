namespace com.melsabex.introscope.agent.urlgroup
{
	/// <summary>
	/// The URL groups of outgoing calls to backends (properties introscope.agent.backendpathgroup.*),
	/// one instance per process.
	/// </summary>
	public class BackendPathGrouping : AURLGrouping
	{
		public const string kPropertyPrefix = "introscope.agent.backendpathgroup";

		private static BackendPathGrouping sInstance;

		private BackendPathGrouping(IAgent agent) : base(agent, kPropertyPrefix)
		{
		}

		/// <summary>
		/// The instance, made from the first caller's agent.
		/// </summary>
		public static BackendPathGrouping GetInstance(IAgent agent)
		{
			lock (typeof(BackendPathGrouping))
			{
				if (sInstance == null)
				{
					sInstance = new BackendPathGrouping(agent);
				}
				return sInstance;
			}
		}
	}
}
