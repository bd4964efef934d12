using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// Base of the filters that extensions define: their settings are a map of named string
	/// parameters, which is what travels between server and agent.
	/// </summary>
	public abstract class ACustomTransactionTraceFilter : ATransactionTraceFilter, IFailFastTransactionTraceFilter
	{
		private const long serialVersionUID = -3350183712387650331L;

		private MapGlue fParameters;

		/// <summary>Serialization constructor.</summary>
		protected internal ACustomTransactionTraceFilter()
		{
			fParameters = new HashMapGlue();
		}

		protected internal ACustomTransactionTraceFilter(MapGlue parameters)
		{
			fParameters = parameters;
		}

		/// <summary>The type marker of the custom filters; each subclass reports its own type on an instance.</summary>
		public static int getFilterType()
		{
			return ICustomTransactionTraceFilter_Fields.kTypeMarker;
		}

		public virtual MapGlue getParameters()
		{
			return fParameters;
		}

		public abstract BooleanGlue shouldCollectHead(MapGlue parameters);

		public abstract bool shouldCollectFinal();

		/// <summary>Writes the count of parameters, then each name and value.</summary>
		public override void ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fParameters.size());
			IteratorGlue entries = fParameters.entrySet().iterator();
			while (entries.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) entries.next();
				out_Renamed.writeUTF((string) entry.getKey());
				out_Renamed.writeUTF((string) entry.getValue());
			}
		}

		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			ITransactionTraceFilter_write(out_Renamed);
		}

		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			fParameters = new HashMapGlue();
			int count = in_Renamed.readInt();
			for (int i = 0; i < count; i++)
			{
				string name = in_Renamed.readUTF();
				fParameters.put(name, in_Renamed.readUTF());
			}
		}
	}
}
