/*
 * Describes an auto-tracing trigger made of a metric key (attribute URL plus attribute type) and
 * an elapsed-time threshold. The constructors build the key from a metric, from a URL, from an
 * existing key or from another trigger. Equality and hashing use only the key. The externalizable
 * form stores the key's URL and type, followed by the threshold.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using System;


namespace com.melsabex.introscope.spec.agent.beans.autotracing
{
	public class AgentMetricThresholdTriggerExt : IAutoTracingTriggerExt, com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue
	{
		private AgentMetric.AgentMetricKey fKey;
		private long fElapsedTimeThreshold;

		public AgentMetricThresholdTriggerExt()
		{
		}

		/// <summary>
		/// Builds the key from the metric's URL and type. The threshold keeps its default of 0.
		/// </summary>
		public AgentMetricThresholdTriggerExt(AgentMetric metric) : this(new AgentMetric.AgentMetricKey(metric.getAttributeURL(null),metric.getAttributeType()))
		{
		}

		public AgentMetricThresholdTriggerExt(AgentMetric metric, long threshold) : this(new AgentMetric.AgentMetricKey(metric.getAttributeURL(null),metric.getAttributeType()), threshold)
		{
		}

		private AgentMetricThresholdTriggerExt(AgentMetric.AgentMetricKey metricKey)
		{
			fKey = metricKey;
		}

		public AgentMetricThresholdTriggerExt(AgentMetric.AgentMetricKey metricKey, long threshold)
		{
			fKey = metricKey;
			fElapsedTimeThreshold = threshold;
		}

		/// <summary>
		/// The key gets the MetricTypes.kBindLaterType type instead of a type read from a metric.
		/// </summary>
		public AgentMetricThresholdTriggerExt(string url, long threshold) : this(new AgentMetric.AgentMetricKey(url, MetricTypes.kBindLaterType), threshold)
		{
		}

		/// <summary>
		/// Copies the threshold but shares the other trigger's key instance rather than building a
		/// new key.
		/// </summary>
		public AgentMetricThresholdTriggerExt(AgentMetricThresholdTriggerExt trigger) : this(trigger.fKey, trigger.fElapsedTimeThreshold)
		{
		}

		public long getElapsedTimeThreshold()
		{
			return fElapsedTimeThreshold;
		}

		public void setElapsedTimeThreshold(long threshold)
		{
			fElapsedTimeThreshold = threshold;
		}

		/// <summary>
		/// A null key hashes to 0. The threshold does not contribute, which keeps this consistent
		/// with equals.
		/// </summary>
		public int hashCode()
		{
			return fKey == null ? 0 : fKey.GetHashCode();
		}

		/// <summary>
		/// Two triggers are equal when they have the same runtime type and equal keys, or both keys
		/// are null. Triggers that differ only in threshold compare equal.
		/// </summary>
		public bool equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			if (this.GetType() != obj.GetType())
			{
				return false;
			}
			AgentMetricThresholdTriggerExt other = (AgentMetricThresholdTriggerExt)obj;
			if (fKey == null)
			{
				if (other.fKey != null)
				{
					return false;
				}
			}
			else if (!fKey.Equals(other.fKey))
			{
				return false;
			}
			return true;
		}

		public AgentMetric.AgentMetricKey getMetricKey()
		{
			return fKey;
		}

		public string toString()
		{
			return "AgentMetricThresholdTrigger [fMetric=" + fKey + ", fElapsedTimeThreshold=" + fElapsedTimeThreshold + "]";
		}

		/// <summary>
		/// The stream order is URL (as an object), type (as an int), then threshold (as a long).
		/// readExternal reads in exactly this order, so the two methods must change together.
		/// </summary>
		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
		    out_Renamed.writeObject(fKey.getAttributeURL());
		    out_Renamed.writeInt(fKey.getAttributeType());
		    out_Renamed.writeLong(fElapsedTimeThreshold);
			return;
		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
		    // Rebuilds a new key from the URL and type. The key object written out is not read
		    // back.
		    string URL = (string)in_Renamed.readObject();
            int type = in_Renamed.readInt();
		    fKey = new AgentMetric.AgentMetricKey(URL, type);
		    fElapsedTimeThreshold = in_Renamed.readLong();
			return;
		}

		private static long serialVersionUID = 5481867891373658614L;
	}
}
