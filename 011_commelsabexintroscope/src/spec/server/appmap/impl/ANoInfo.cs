/*
 * Stateless base for the no-info placeholders; its externalization reads and writes nothing.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.spec.server.appmap.impl
{
	public class ANoInfo : ExternalizableGlue
	{	
		public ANoInfo() : base()
		{
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
		}
	}
}
