/*
 * Exposes static thread properties and a ThreadContextStacks built over them; s_properties must
 * stay declared first because s_stacks reads it during static initialization.
 */
namespace log4net
{
	public sealed class ThreadContext
	{
		private ThreadContext()
		{
		}

        private static readonly log4net.Util.ThreadContextProperties s_properties = new log4net.Util.ThreadContextProperties();
		private static readonly log4net.Util.ThreadContextStacks s_stacks = new log4net.Util.ThreadContextStacks(s_properties);

        public static log4net.Util.ThreadContextProperties Properties
		{
			get { return s_properties; }
		}

        public static log4net.Util.ThreadContextStacks Stacks
		{
			get { return s_stacks; }
		}
	}
}
