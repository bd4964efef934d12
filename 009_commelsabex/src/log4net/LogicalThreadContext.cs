/*
 * Exposes static logical-thread properties and a stacks object built over them.
 */
namespace log4net
{
	public sealed class LogicalThreadContext
	{
		private LogicalThreadContext()
		{
		}

        private static readonly log4net.Util.LogicalThreadContextProperties s_properties = new log4net.Util.LogicalThreadContextProperties();
		/// <summary>
		/// Static initializers run in textual order, so s_properties is already set when it is
		/// passed here.
		/// </summary>
		private static readonly log4net.Util.LogicalThreadContextStacks s_stacks = new log4net.Util.LogicalThreadContextStacks(s_properties);

        public static log4net.Util.LogicalThreadContextProperties Properties
		{
			get { return s_properties; }
		}

        public static log4net.Util.LogicalThreadContextStacks Stacks
		{
			get { return s_stacks; }
		}
	}
}
