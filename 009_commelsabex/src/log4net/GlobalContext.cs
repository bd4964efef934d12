/*
 * Exposes one process-wide GlobalContextProperties instance, created in the static constructor and
 * given "log4net:HostName" from SystemInfo.HostName before any caller reads Properties.
 */
namespace log4net
{
	public sealed class GlobalContext
	{
		private GlobalContext()
		{
		}

        private static readonly log4net.Util.GlobalContextProperties s_properties;

        static GlobalContext()
        {
            s_properties = new log4net.Util.GlobalContextProperties();
            Properties["log4net:HostName"] = log4net.Util.SystemInfo.HostName;
        }

        public static log4net.Util.GlobalContextProperties Properties
		{
			get { return s_properties; }
		}
	}
}
