/*
 * Describes one dynamically instrumented method: its metadata token, its MethodInfo and that of
 * the enclosing method it is traced under; new entries start temporary, with id -1, label dynamic
 * and no group set.
 */
using System.Reflection;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	public class DynamicallyInstrumentedMethodInfo
	{
		public int methodToken;
		public System.Reflection.MethodInfo methodInfo;
		public System.Reflection.MethodInfo enclosingMethodInfo;
		public bool isTemporary;
		public string label;
		public string group;
		public int id; 
        public DynamicallyInstrumentedMethodInfo(int methTok, MethodInfo methInfo, MethodInfo enclosing )
        {
            methodToken = methTok;
            methodInfo = methInfo;
            enclosingMethodInfo = enclosing;
            isTemporary = true;
            id = -1;
            label = "dynamic";
        }
	}
}
