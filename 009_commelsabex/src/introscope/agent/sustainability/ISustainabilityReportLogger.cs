using com.melsabex.dotnetglue.java.util;
using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;

namespace com.melsabex.introscope.agent.sustainability
{
    /// <summary>
    /// Receives sustainability report entries to write out.
    /// </summary>
    public interface ISustainabilityReportLogger
	{
		/// <summary> Write the sustainability report to the log
		/// </summary>
		/// <param name="reportEntries">The report entries to write
		/// </param>
		void log(ListGlue reportEntries);
	}
}
