/*
 * Numeric timesliced value holding a long value, minimum and maximum, and otherwise following the
 * int variant. Constructors chain to a master constructor that stretches minimum and maximum to
 * cover the value, the double getters widen the longs, and serialization appends three longs after
 * the base fields. Equality compares the base fields, then the three longs unless both sides are
 * absent.
 */
using System;

namespace com.melsabex.introscope.stat.timeslice
{
  using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
  using IMetricDataValue = com.melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue;
  using Assertion = com.melsabex.wilyassert.Assertion;
  using DataInputGlue = com.melsabex.dotnetglue.java.io.DataInputGlue;
  using DataInputStreamGlue = com.melsabex.dotnetglue.java.io.DataInputStreamGlue;
  using DataOutputGlue = com.melsabex.dotnetglue.java.io.DataOutputGlue;
  using LongGlue = com.melsabex.dotnetglue.java.lang.LongGlue;
  using IncompatibleTypesException = com.melsabex.introscope.spec.metric.IncompatibleTypesException;
  using NumberGlue = com.melsabex.dotnetglue.java.lang.NumberGlue;


  public sealed class LongTimeslicedValue : ANumericalTimeslicedValue
  {
    private const long serialVersionUID = -7095446909091315484L;
    public const int kApproximateMemorySize = 80;

    private long fValue;
    private long fMinimum;
    private long fMaximum;

    /// <summary>
    /// Clamping: value 10 with minimum 12 and maximum 8 stores minimum 10 and maximum 10, since 10
    /// &lt; 12 and 10 &gt; 8.
    /// </summary>
    public LongTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, long dataPointCount, bool dataIsAbsent, long value, long minimum, long maximum) : base(typeCookie, startTimestamp, stopTimestamp, blameStack, dataPointCount, dataIsAbsent)
    {
      Assertion.melsabexAssert(false);
      fValue = value;
      fMinimum = (value < minimum)? value : minimum;
      fMaximum = (value > maximum)? value : maximum;
    }

    /// <summary>
    /// A single sample: count 1, present, and all three fields equal to the value.
    /// </summary>
    public LongTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, long value) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, 1, kDataIsPresent, value, value, value)
    {
    }

    /// <summary>
    /// Empty slice with count 0 and zero fields; the flag picks a hole or a zero value.
    /// </summary>
    public LongTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, bool dataIsAbsent) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, 0, dataIsAbsent, 0, 0, 0)
    {
    }

    /// <summary>
    /// Reads the cookie and all base fields again from the stream before the three longs, matching
    /// writeExternalData.
    /// </summary>
    public LongTimeslicedValue(DataInputStreamGlue inputStream, BlameStackSnapshot blameStack)
    {
      readExternalData(inputStream, blameStack);
      Assertion.melsabexAssert(false);
    }

    public LongTimeslicedValue()
    {
    }

    /// <summary>
    /// return the value as a string representation.
    /// </summary>
    public override string getValueAsString()
    {
      return Convert.ToString(getValue());
    }

    protected internal override double doGetNumericalValueAsDouble(double defaultValue)
    {
      // Conversion to double is exact only up to 2^53 in magnitude; larger longs are rounded.
      return getValue();
    }

    protected internal override double doGetNumericalMaxAsDouble(double defaultValue)
    {
      return getMaximum();
    }

    protected internal override double doGetNumericalMinAsDouble(double defaultValue)
    {
      return getMinimum();
    }

    public long getValue()
    {
      return fValue;
    }

    public long getMinimum()
    {
      return fMinimum;
    }

    public long getMaximum()
    {
      return fMaximum;
    }

    public override long getMinimumAsLong()
    {
      return fMinimum;
    }

    public override long getValueAsLong()
    {
      return fValue;
    }

    public override long getMaximumAsLong()
    {
      return fMaximum;
    }

    /// <summary>
    /// Rethrows a failed cast as IncompatibleTypesException; null passes through as null.
    /// </summary>
    public static LongTimeslicedValue checkedCast(IMetricDataValue abstractValue)
    {
      try
      {
        return (LongTimeslicedValue)abstractValue;
      }
      catch (System.InvalidCastException e)
      {
        throw new IncompatibleTypesException("Failed to cast the object: " + abstractValue + " to an LongTimeslicedValue", e);
      }
    }

    /// <summary>
    /// Boxes into a new LongGlue on each call.
    /// </summary>
    public override NumberGlue getValueWrapper()
    {
      return new LongGlue(getValue());
    }

    public override NumberGlue getMinimumWrapper()
    {
      return new LongGlue(getMinimum());
    }

    public override NumberGlue getMaximumWrapper()
    {
      return new LongGlue(getMaximum());
    }

    public override int GetHashCode()
    {
      // Only the low 32 bits of the value reach the hash, so values that differ only in their high
      // bits collide; the base part truncates timestamps and count the same way.
      return base.hashCodeDNA() ^ (int) fValue;
    }

    public override bool Equals(object o)
    {
      if (!(o is LongTimeslicedValue))
        return false;
      LongTimeslicedValue ltd = (LongTimeslicedValue) o;
      if (!base.equalsDNA(ltd))
        return false;
      // if both values are absent, they are the same no matter what additional data
      if ((dataIsAbsent()) && ltd.dataIsAbsent())
        return true;
      // All three longs must match once both sides share cookie, timestamps, count and absent
      // flag.
      return (getValue() == ltd.getValue()) && (getMinimum() == ltd.getMinimum()) && (getMaximum() == ltd.getMaximum());
    }

    public override string ToString()
    {
      return "LongTimeslicedValue: " + base.ToString() + " val: " + fValue + " min: " + fMinimum + " max: " + fMaximum;
    }

    protected internal override void writeExternalData(DataOutputGlue @out)
    {
      // The order is the base fields, then value, minimum and maximum as 8-byte longs;
      // readExternalData must mirror it.
      base.writeExternalData(@out);

      @out.writeLong(fValue);
      @out.writeLong(fMinimum);
      @out.writeLong(fMaximum);
    }

    protected internal override void readExternalData(DataInputGlue @in, BlameStackSnapshot blameStack)
    {
      base.readExternalData(@in, blameStack);

      fValue = @in.readLong();
      fMinimum = @in.readLong();
      fMaximum = @in.readLong();
    }
  }
}
