using System;

namespace com.melsabex.introscope.stat.timeslice
{
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using TypeInquisitor = com.melsabex.introscope.spec.metric.TypeInquisitor;
	using IMetricDataValue = com.melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue;
	using Assertion = com.melsabex.wilyassert.Assertion;
	using DataInputGlue = com.melsabex.dotnetglue.java.io.DataInputGlue;
	using DataInputStreamGlue = com.melsabex.dotnetglue.java.io.DataInputStreamGlue;
	using DataOutputGlue = com.melsabex.dotnetglue.java.io.DataOutputGlue;
	using DataOutputStreamGlue = com.melsabex.dotnetglue.java.io.DataOutputStreamGlue;
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
	using StringPool = com.melsabex.util.adt.StringPool;

	/// <summary>
	/// Base class of the timesliced data values.
	/// </summary>
	public abstract class ATimeslicedValue : ExternalizableGlue, SerializableGlue, IMetricDataValue
	{
		private const long serialVersionUID = -5118661875535113365L;

		/// <summary>
		/// Data is absent. An empty timestice value.
		/// </summary>
		public const bool kDataIsAbsent = true;

		/// <summary>
		/// Data is not absent. There is data present for this entity.
		/// </summary>
		
		public const bool kDataIsPresent = false;

		private int fTypeCookie;
		private long fStartTimestampInMillis;
		private long fStopTimestampInMillis;
		private BlameStackSnapshot fBlameStackSnapshot;
		private long fDataPointCount;
		private bool fDataIsAbsent;
		private bool fTreatZeroAsHole;

		/// <summary>
		/// The last argument is true for absent; pass kDataIsAbsent or kDataIsPresent. The
		/// zero-as-hole flag is derived from the type cookie here. The stream methods never write
		/// or read it; readExternalData derives it again from the type cookie it reads.
		/// </summary>
		protected internal ATimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, long dataPointCount, bool dataIsAbsent)
		{
			fTypeCookie = typeCookie;
			//truncate timestamps to seconds
			fStartTimestampInMillis = startTimestamp / 1000 * 1000;
			// For example, 12345 becomes 12000. Integer division moves negative values toward
			// zero, so -1500 becomes -1000.
			fStopTimestampInMillis = stopTimestamp / 1000 * 1000;
			fBlameStackSnapshot = blameStack;
			fDataPointCount = dataPointCount;
			fDataIsAbsent = dataIsAbsent;
			fTreatZeroAsHole = TypeInquisitor.isTreatZeroCountAsHole(typeCookie);
		}

		/// <summary>
		/// Used before deserialization. Fields stay at their defaults until readExternalData fills
		/// them.
		/// </summary>
		protected internal ATimeslicedValue()
		{
		}

		public long getStartTimestampInMillis()
		{
			return fStartTimestampInMillis;
		}

		public long getStopTimestampInMillis()
		{
			return fStopTimestampInMillis;
		}

		public int getType()
		{
			return fTypeCookie;
		}

		public virtual BlameStackSnapshot getBlameStackSnapshot()
		{
			return fBlameStackSnapshot;
		}

		public long getDataPointCount()
		{
			return fDataPointCount;
		}

		/// <summary>
		/// True for any nonzero count, whatever the absent flag says.
		/// </summary>
		public bool hasDataPoints()
		{
			return fDataPointCount != 0;
		}

		public virtual double getValueAsDouble(double defaultValue)
		{
			return defaultValue;
		}

		public virtual double getMaxAsDouble(double defaultValue)
		{
			return defaultValue;
		}

		public virtual double getMinAsDouble(double defaultValue)
		{
			return defaultValue;
		}

		/// <summary>
		/// Absent when flagged so, or when the type treats a zero count as a hole and the count is
		/// 0.
		/// </summary>
		public bool dataIsAbsent()
		{
			if (fDataIsAbsent || (fTreatZeroAsHole && getDataPointCount() == 0))
				return true;
			else
				return false;
		}

		/// <summary>
		/// This compares the raw stored flag, not dataIsAbsent(). A zero-count hole that is stored
		/// as present therefore differs from one stored as absent. Counts are ignored only when
		/// both stored flags are set.
		/// </summary>
		protected internal virtual bool equalsDNA(ATimeslicedValue toCompare)
		{
			if (fDataIsAbsent != toCompare.fDataIsAbsent)
				return false;

			return (fTypeCookie == toCompare.fTypeCookie && fStartTimestampInMillis == toCompare.fStartTimestampInMillis && fStopTimestampInMillis == toCompare.fStopTimestampInMillis && (getDataPointCount() == toCompare.getDataPointCount() || (fDataIsAbsent && toCompare.fDataIsAbsent)));
		}

		protected internal virtual int hashCodeDNA()
		{
			// The casts keep only the low 32 bits of the timestamps and the count.
			return fTypeCookie ^ (int) fStartTimestampInMillis ^ (int) fStopTimestampInMillis ^ (int) getDataPointCount();
		}

		public abstract string getValueAsString();

		public abstract override bool Equals(object o);

		public abstract override int GetHashCode();

		public override string ToString()
		{
			return "type: 0x" + System.Convert.ToString(fTypeCookie, 16) + " absent: " + dataIsAbsent() + " count: " + getDataPointCount() + " start: " + getStartTimestampInMillis() + " stop: " + getStopTimestampInMillis();
		}

		/// <summary>
		///  write the object to the output stream, including an object type identifier. </summary>
		/// <exception cref="IOException"> if there is a problem saving it </exception>
		public virtual void write(DataOutputStreamGlue stream)
		{
			writeExternalData(stream);
		}

		/// <summary>
		/// Return a newly created timesliced data value whose content is read from stream. </summary>
		/// <param name="typeCookie"> the object value type </param>
		/// <param name="inputStream"> the stream to read data from </param>
		/// <returns> the new timesliced value object. </returns>
		/// <exception cref="IOException"> if there is a problem restoring it </exception>
		public static ATimeslicedValue newFromStream(int typeCookie, DataInputStreamGlue inputStream)
		{
			return newFromStream(typeCookie, inputStream, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		/// <summary>
		/// Types are tried in the order integer, long, string. An unknown type throws IOException
		/// before anything is read from the stream.
		/// </summary>
		public static ATimeslicedValue newFromStream(int typeCookie, DataInputStreamGlue inputStream, BlameStackSnapshot blameStack)
		{
			if (TypeInquisitor.isInteger(typeCookie))
				return new IntegerTimeslicedValue(inputStream, blameStack);
			if (TypeInquisitor.isLong(typeCookie))
				return new LongTimeslicedValue(inputStream, blameStack);
			if (TypeInquisitor.isString(typeCookie))
				return new StringTimeslicedValue(inputStream, blameStack);
			throw new System.IO.IOException("unsupported type");
		}

		public static ATimeslicedValue createHoleValue(int typeCookie, long startTime, long endTime)
		{
			// Builds an absent value with count 0 and a zero or empty value.
			return createValue(typeCookie, startTime, endTime, true);
		}

		public static ATimeslicedValue createZeroValue(int typeCookie, long startTime, long endTime)
		{
			// Builds a present value with count 0. For types that treat zero as a hole,
			// dataIsAbsent() still reports it absent.
			return createValue(typeCookie, startTime, endTime, false);
		}

		public static readonly ATimeslicedValue[] kZeroLengthTimeslicedValueArray = new ATimeslicedValue[] {};

		/// <summary>
		/// For an unknown type this calls the assertion and then returns null, so callers must
		/// handle null.
		/// </summary>
		private static ATimeslicedValue createValue(int typeCookie, long startTime, long endTime, bool dataIsAbsent)
		{
			if (TypeInquisitor.isInteger(typeCookie))
			{
				return new IntegerTimeslicedValue(typeCookie, startTime, endTime, BlameStackSnapshot.kEmptyBlameStackSnapshot, dataIsAbsent);
			}
			else if (TypeInquisitor.isLong(typeCookie))
			{
				return new LongTimeslicedValue(typeCookie, startTime, endTime, BlameStackSnapshot.kEmptyBlameStackSnapshot, dataIsAbsent);
			}
			else if (TypeInquisitor.isString(typeCookie))
			{
				return new StringTimeslicedValue(typeCookie, startTime, endTime, BlameStackSnapshot.kEmptyBlameStackSnapshot, dataIsAbsent);
			}
			else
			{
				Assertion.melsabexFail("Unsupported type.");
				return null;
			}
		}

		/// <summary>
		/// Write all fields except the blame stack snapshot.
		/// </summary>
		protected internal virtual void writeExternalData(DataOutputGlue @out)
		{
			// readExternalData must read fields in exactly this order, and subclasses append their
			// fields after these. The blame stack and the zero-as-hole flag are not written.
			@out.writeInt(fTypeCookie);
			@out.writeLong(fStartTimestampInMillis);
			@out.writeLong(fStopTimestampInMillis);
			@out.writeLong(fDataPointCount);
			@out.writeBoolean(fDataIsAbsent);
		}

		/// <summary>
		/// The blame stack is supplied by the caller because it is never part of the stream.
		/// </summary>
		protected internal virtual void readExternalData(DataInputGlue @in, BlameStackSnapshot blameStack)
		{
			fTypeCookie = @in.readInt();
			fStartTimestampInMillis = @in.readLong();
			fStopTimestampInMillis = @in.readLong();
			fDataPointCount = @in.readLong();
			fDataIsAbsent = @in.readBoolean();
			fBlameStackSnapshot = blameStack;
			fTreatZeroAsHole = TypeInquisitor.isTreatZeroCountAsHole(fTypeCookie);
		}

		public void writeExternal(ObjectOutputGlue @out)
		{
			writeExternalData(@out);
		}

		public void readExternal(ObjectInputGlue @in)
		{
			// Values restored this way always get the empty blame snapshot.
			readExternalData(@in, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}
	}
}
