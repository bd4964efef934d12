/*
 * Pairs an AgentMetric with a Frequency and a timesliced data value. Name, type, prefix, segment
 * and URL queries are all delegated to the held AgentMetric. Equality and hashing are built from
 * the held objects. Externalization writes and reads the three fields as objects, in one fixed
 * order.
 */
using System;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.wilyassert;
using com.melsabex.util;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.spec.metric
{
	/// <summary> This is a convenience class for a data-conduit class. It simply glues together an EMAgentAttribute
	/// with a data value.
	/// 
	/// </summary>
	/// <seealso cref="EMAgentAttributeTest">
	/// </seealso>
	/// <seealso cref="EMAgentAttributeTestSuite">
	/// 
	/// </seealso>
	// this is serializable as a part of the .state file.
	[Serializable]
	public sealed class AgentMetricData : SerializableGlue, ExternalizableGlue
	{

		private const long serialVersionUID = 875223861582088498L;

		public static readonly AgentMetricData[] kZeroLengthESETimeslicedBindingArray = new AgentMetricData[0];

		private AgentMetric fAgentMetric;

		private Frequency fFrequency;

		private ATimeslicedValue fTimeslicedValue;

		public AgentMetricData()
		{
		}

		/// <summary>
		/// The value must be an ATimeslicedValue, or the cast throws InvalidCastException.
		/// getDataValue and getTimeslicedValue both return this same object.
		/// </summary>
		public AgentMetricData(AgentMetric attribute, Frequency frequency, IMetricDataValue value_Renamed)
		{
			fAgentMetric = attribute;
			fFrequency = frequency;
			fTimeslicedValue = (ATimeslicedValue)value_Renamed;
		}

		/// <summary>
		/// Copies the three references, so the copy shares its metric, frequency and value objects
		/// with the source.
		/// </summary>
		public AgentMetricData(AgentMetricData toClone)
			: this(toClone.fAgentMetric, toClone.fFrequency, toClone.fTimeslicedValue)
		{
		}

		public AgentMetric getAgentMetric()
		{
			return fAgentMetric;
		}

		public AgentMetricPrefix getAgentMetricPrefix()
		{
			return getAgentMetric().getAgentMetricPrefix();
		}

		public Frequency getFrequency()
		{
			return fFrequency;
		}

		public IMetricDataValue getDataValue()
		{
			return fTimeslicedValue;
		}

		public ATimeslicedValue getTimeslicedValue()
		{
			return fTimeslicedValue;
		}

		public string getBindingURL()
		{
			// With a null builder, the metric allocates its own StringBuilder when its prefix is
			// non-empty. With an empty prefix it returns the bare attribute name.
			return getAgentMetric().getAttributeURL(null);
		}

		public string getAttributeName()
		{
			return getAgentMetric().getAttributeName();
		}

		public int getAttributeType()
		{
			return getAgentMetric().getAttributeType();
		}

		public string getSegment(int index)
		{
			return getAgentMetric().getSegment(index);
		}

		/// <summary>
		/// Frequency is left out of the hash. This still agrees with Equals, because objects that
		/// are equal also match on the two hashed fields; instances differing only in frequency
		/// simply share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			//Should be consistent with equals(java.lang.Object).
			return fAgentMetric.GetHashCode() ^ fTimeslicedValue.GetHashCode();
		}

		public override bool Equals(object o)
		{
			// A null argument also returns false, since the `is` test fails on null.
			if (!(o is AgentMetricData))
			{
				return false;
			}
			AgentMetricData other = (AgentMetricData)o;
			return fAgentMetric.Equals(other.fAgentMetric) && fFrequency.Equals(other.fFrequency) && fTimeslicedValue.Equals(other.fTimeslicedValue);
		}

		public override string ToString()
		{
			return getAgentMetric().ToString(null) + "  " + getDataValue();
		}

		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fAgentMetric);
			out_Renamed.writeObject(fFrequency);
			out_Renamed.writeObject(fTimeslicedValue);
		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
			// Fields must be read in the order writeExternal writes them: metric, frequency, then
			// value. Changing either method requires changing the other.
			fAgentMetric = (AgentMetric)in_Renamed.readObject();
			fFrequency = (Frequency)in_Renamed.readObject();
			fTimeslicedValue = (ATimeslicedValue)in_Renamed.readObject();
		}
	}
}
