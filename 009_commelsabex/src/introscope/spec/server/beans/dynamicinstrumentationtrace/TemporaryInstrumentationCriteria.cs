/*
 * Holds a single duration, which writeExternal and readExternal serialise as one long value. The
 * parameterless constructor leaves the duration at 0 until readExternal fills it in. Restoring an
 * instance from a stream therefore means constructing it with no arguments and then calling
 * readExternal.
 */
namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;

	public class TemporaryInstrumentationCriteria : ITemporaryInstrumentationCriteria
	{
		private const long serialVersionUID = -3518290156150237028L;

		private long fDuration;

		public TemporaryInstrumentationCriteria()
		{
		}

		public TemporaryInstrumentationCriteria(long duration)
		{
			fDuration = duration;
		}

		public virtual long getDuration()
		{
			return fDuration;
		}

		public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
		{

			out_Renamed.writeLong(fDuration);

		}

		public virtual void readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
		{

			// Must read exactly the one long that writeExternal writes.
			fDuration = in_Renamed.readLong();

		}
	}
}
