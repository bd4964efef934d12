/*
 * Write logs through CompatLog.Log and ignores its argument, so nothing is written out.
 */
using com.melsabex.dotnetglue;

namespace System.Web.UI
{
    public class HtmlTextWriter
    {
        public void Write(string value) { CompatLog.Log("."); }
    }
}
