namespace com.melsabex.introscope.agent.urlgroup
{
	/// <summary>
	/// The frontend URL groups (properties introscope.agent.urlgroup.*), one instance per process.
	/// </summary>
	public class URLGrouping : AURLGrouping
	{
		public const string kPropertyPrefix = "introscope.agent.urlgroup";

		private static URLGrouping sInstance;

		private URLGrouping(IAgent agent) : base(agent, kPropertyPrefix)
		{
		}

		/// <summary>
		/// The instance, made from the first caller's agent.
		/// </summary>
		public static URLGrouping GetInstance(IAgent agent)
		{
			lock (typeof(URLGrouping))
			{
				if (sInstance == null)
				{
					sInstance = new URLGrouping(agent);
				}
				return sInstance;
			}
		}
	}
}
