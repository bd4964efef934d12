/*
 * Each read of SiteName logs through CompatLog.Log and returns null.
 */
using com.melsabex.dotnetglue;

namespace System.Web.Hosting
{
    public class HostingEnvironment
    {
        public static string SiteName { get { CompatLog.Log("."); return null; } }
    }
}
