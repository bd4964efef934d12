/*
 * log4net appender that writes events to the ASP.NET trace of the current request, and drops them
 * when there is no request or tracing is off.
 */
using System.Web;
using log4net.Core;

namespace log4net.Appender 
{
	public class AspNetTraceAppender : AppenderSkeleton 
	{

		public AspNetTraceAppender() {}

		#region Override Implementation

		protected override void Append(LoggingEvent loggingEvent) 
		{
			if (HttpContext.Current != null && HttpContext.Current.Trace.IsEnabled) {
				// Warn and above go through Trace.Warn, lower levels through Trace.Write.
				if (loggingEvent.Level >= Level.Warn)
					HttpContext.Current.Trace.Warn(loggingEvent.LoggerName, RenderLoggingEvent(loggingEvent));
				else
					HttpContext.Current.Trace.Write(loggingEvent.LoggerName, RenderLoggingEvent(loggingEvent));
			}
		}
		protected override bool RequiresLayout 
		{
			get 
			{
                return true;
			}
		}
		#endregion

	}
}
