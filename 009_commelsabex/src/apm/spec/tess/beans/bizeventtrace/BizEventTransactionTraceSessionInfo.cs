/*
 * Carries the settings of one business event transaction trace session and streams them through
 * the externalizable glue. The data is ids, definition name, defect value, threshold, duration and
 * start time, written and read in one fixed order.
 */
using System;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.apm.spec.tess.beans.bizeventtrace
{

	public class BizEventTransactionTraceSessionInfo : ExternalizableGlue, SerializableGlue
	{

		private long bizEventId;

		private string tranSetDefName;

		private long transSetGroupId;

		private int defectDefValue;

		private int thresholdTime;

		private int tranTraceDuration;

		private DateTime startTime;

		public virtual long getBizEventId()
		{
			return bizEventId;
		}

		public virtual void setBizEventId(long bizEventId)
		{
			this.bizEventId = bizEventId;
		}

		public virtual string getTranSetDefName()
		{
			return tranSetDefName;
		}

		public virtual void setTranSetDefName(string tranSetDefName)
		{
			this.tranSetDefName = tranSetDefName;
		}

		public virtual long getTransSetGroupId()
		{
			return transSetGroupId;
		}

		public virtual void setTransSetGroupId(long transSetGroupId)
		{
			this.transSetGroupId = transSetGroupId;
		}

		public virtual int getDefectDefValue()
		{
			return defectDefValue;
		}

		public virtual void setDefectDefValue(int defectDefValue)
		{
			this.defectDefValue = defectDefValue;
		}

		public virtual int getThresholdTime()
		{
			return thresholdTime;
		}

		public virtual void setThresholdTime(int thresholdTime)
		{
			this.thresholdTime = thresholdTime;
		}

		public virtual int getTranTraceDuration()
		{
			return tranTraceDuration;
		}

		public virtual void setTranTraceDuration(int tranTraceDuration)
		{
			this.tranTraceDuration = tranTraceDuration;
		}

		public virtual DateTime getStartTime()
		{
			return startTime;
		}

		public virtual void setStartTime(ref DateTime startTime)
		{
			// ref only reads the caller's value; the field gets a copy.
			this.startTime = startTime;
		}

		public BizEventTransactionTraceSessionInfo()
		{
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			// Mirrors writeExternal field by field: event id, set name, group id, defect value,
			// threshold, duration, start ticks; no version number leads them.
			bizEventId = in_Renamed.readLong();
			tranSetDefName = in_Renamed.readUTF();
			transSetGroupId = in_Renamed.readLong();
			defectDefValue = in_Renamed.readInt();
			thresholdTime = in_Renamed.readInt();
			tranTraceDuration = in_Renamed.readInt();
			// Only the tick count crosses the stream, so the DateTime rebuilt here has Kind
			// Unspecified whatever Kind was written, while the ticks come back unchanged.
			startTime = new DateTime(in_Renamed.readLong());
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeLong(bizEventId);
			out_Renamed.writeUTF(tranSetDefName);
			out_Renamed.writeLong(transSetGroupId);
			out_Renamed.writeInt(defectDefValue);
			out_Renamed.writeInt(thresholdTime);
			out_Renamed.writeInt(tranTraceDuration);
			// Ticks are .NET 100-nanosecond units, not milliseconds, so the reading side must
			// rebuild the value with the DateTime constructor, as readExternal does.
			out_Renamed.writeLong(startTime.Ticks);
		}
	}
}
