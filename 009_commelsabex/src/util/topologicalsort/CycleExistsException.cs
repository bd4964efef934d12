/*
 * Signals a dependency cycle found during topological sorting; the message names one node on the
 * cycle.
 */
namespace com.melsabex.util.topologicalsort
{
    public class CycleExistsException : System.Exception
    {
        public CycleExistsException(string s) : base(s)
        {
        }
    }
}
