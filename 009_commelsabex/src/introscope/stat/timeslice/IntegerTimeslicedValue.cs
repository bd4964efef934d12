/*
 * Numeric timesliced value backed by an int value, minimum and maximum. The constructors chain to
 * one master constructor that widens minimum and maximum to enclose the value; single-value forms
 * use the value for all three, and empty forms use zero. Equality and hashing combine the base
 * fields with the int fields, and the stream methods append the three ints after the base fields
 * in a fixed order that reading repeats.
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
  using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
  using IncompatibleTypesException = com.melsabex.introscope.spec.metric.IncompatibleTypesException;
  using NumberGlue = com.melsabex.dotnetglue.java.lang.NumberGlue;


  public sealed class IntegerTimeslicedValue : ANumericalTimeslicedValue
  {
    private const long serialVersionUID = -8895221953754867240L;
    public const int kApproximateMemorySize = 64;

    private int fValue;
    private int fMinimum;
    private int fMaximum;

    /// <summary>
    /// Clamping keeps minimum &lt;= value &lt;= maximum: value 5 with minimum 7 and maximum 3
    /// stores minimum 5 and maximum 5.
    /// </summary>
    public IntegerTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, long dataPointCount, bool dataIsAbsent, int value, int minimum, int maximum) : base(typeCookie, startTimestamp, stopTimestamp, blameStack, dataPointCount, dataIsAbsent)
    {
      fValue = value;
      fMinimum = (minimum <= value)? minimum : value;
      fMaximum = (maximum >= value)? maximum : value;
    }

    public IntegerTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, long dataPointCount, int value, int minimum, int maximum) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, dataPointCount, kDataIsPresent, value, minimum, maximum)
    {
    }

    /// <summary>
    /// One sample: count 1, data present, and the value used as its own minimum and maximum.
    /// </summary>
    public IntegerTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, int value) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, 1, kDataIsPresent, value, value, value)
    {
    }

    /// <summary>
    /// Like the single sample, but with a caller-chosen count; minimum and maximum are still set to
    /// the value.
    /// </summary>
    public IntegerTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, int value, long dataPointCount) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, dataPointCount, kDataIsPresent, value, value, value)
    {
    }

    /// <summary>
    /// Empty slice with count 0 and zero fields; dataIsAbsent picks a hole (true) or a zero value
    /// (false), which is how createHoleValue and createZeroValue use it.
    /// </summary>
    public IntegerTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, bool dataIsAbsent) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, 0, dataIsAbsent, 0, 0, 0)
    {
    }

    /// <summary>
    /// Fills every field through readExternalData, so the stream must be positioned at the type
    /// cookie that writeExternalData writes first.
    /// </summary>
    public IntegerTimeslicedValue(DataInputStreamGlue inputStream, BlameStackSnapshot blameStack)
    {
      readExternalData(inputStream, blameStack);
    }

    /// <summary>
    /// Leaves every field at its default; only readExternal or readExternalData fills it
    /// afterwards.
    /// </summary>
    public IntegerTimeslicedValue()
    {
    }

    /// <summary>
    /// return the value as a string representation.
    /// </summary>
    public override string getValueAsString()
    {
      return IntegerGlue.toString(getValue());
    }

    /// <summary>
    /// Reached only through the base getters after the absence check, so defaultValue is not used
    /// here.
    /// </summary>
    protected internal override double doGetNumericalValueAsDouble(double defaultValue)
    {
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

    public int getValue()
    {
      return fValue;
    }

    public int getMinimum()
    {
      return fMinimum;
    }

    public int getMaximum()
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
    /// Same cast-and-rethrow pattern as the numerical base, narrowed to this sealed type.
    /// </summary>
    public static IntegerTimeslicedValue checkedCast(IMetricDataValue abstractValue)
    {
      try
      {
        return (IntegerTimeslicedValue)abstractValue;
      }
      catch (System.InvalidCastException e)
      {
        throw new IncompatibleTypesException("Failed to cast the object: " + abstractValue + " to an IntegerTimeslicedValue", e);
      }
    }

    public override NumberGlue getValueWrapper()
    {
      return new IntegerGlue(getValue());
    }

    public override NumberGlue getMinimumWrapper()
    {
      return new IntegerGlue(getMinimum());
    }

    public override NumberGlue getMaximumWrapper()
    {
      return new IntegerGlue(getMaximum());
    }

    /// <summary>
    /// XORs the base hash (cookie, timestamps, count) with the value; minimum and maximum are not
    /// mixed in.
    /// </summary>
    public override int GetHashCode()
    {
      return base.hashCodeDNA() ^ fValue;
    }

    public override bool Equals(object o)
    {
      if (!(o is IntegerTimeslicedValue))
        return false;
      IntegerTimeslicedValue itd = (IntegerTimeslicedValue) o;
      if (!base.equalsDNA(itd))
        return false;
      // if both values are absent, they are the same no matter what additional data
      if ((dataIsAbsent()) && itd.dataIsAbsent())
        return true;
      return (getValue() == itd.getValue()) && (getMinimum() == itd.getMinimum()) && (getMaximum() == itd.getMaximum());
    }

    public override string ToString()
    {
      return "IntegerTimeslicedValue: " + base.ToString() + " val: " + fValue + " min: " + fMinimum + " max: " + fMaximum;
    }

    protected internal override void writeExternalData(DataOutputGlue @out)
    {
      // Base fields go first (cookie, two timestamps, count, absent flag), then value, minimum and
      // maximum; readExternalData reads in the same order, so the two methods must change
      // together.
      base.writeExternalData(@out);

      @out.writeInt(fValue);
      @out.writeInt(fMinimum);
      @out.writeInt(fMaximum);
    }

    protected internal override void readExternalData(DataInputGlue @in, BlameStackSnapshot blameStack)
    {
      base.readExternalData(@in, blameStack);

      fValue = @in.readInt();
      fMinimum = @in.readInt();
      fMaximum = @in.readInt();
    }
  }
}
