/*
 * Timesliced value holding a string, cut to a fixed maximum length when built from a value. The
 * stream form writes the base fields and then the string only when the data-point count is
 * nonzero; reading follows the same rule, substitutes an empty string when the count is zero, and
 * pools the result. Equality compares the base fields, then the strings, treating two nulls as
 * equal.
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
  using IncompatibleTypesException = com.melsabex.introscope.spec.metric.IncompatibleTypesException;
  using StringPool = com.melsabex.util.adt.StringPool;


  public sealed class StringTimeslicedValue : ATimeslicedValue
  {
    private const long serialVersionUID = 2342661181400697633L;
    public const int kApproximateMemorySize = 64;

    private string fValue;
    /// <summary>
    /// Strings of this length or longer are cut to exactly this many chars.
    /// </summary>
    public const int kTruncationLength = 21845;

    /// <summary>
    /// Empty slice with count 0 and the empty string; the flag picks a hole or a zero value.
    /// </summary>
    public StringTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, bool dataIsAbsent) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, 0, dataIsAbsent, "")
    {
    }

    /// <summary>
    /// One sample: count 1 and present.
    /// </summary>
    public StringTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, string value) : this(typeCookie, startTimestamp, stopTimestamp, blameStack, 1, kDataIsPresent, value)
    {
    }

    public StringTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, long dataPointCount, bool dataIsAbsent, string value) : base(typeCookie, startTimestamp, stopTimestamp, blameStack, dataPointCount, dataIsAbsent)
    {           
      Assertion.melsabexAssert(false);

      Assertion.melsabexAssert(false);
      // A null value throws in truncate when its Length is read.
      fValue = truncate(value);
    }

    // must be static, as it is called from the constructor chain
    private static string truncate(string s)
    {
      // With a 30000-char input only the first 21845 chars are kept; a 100-char input is returned
      // as is.
      if (s.Length >= kTruncationLength)
      {
        s = s.Substring(0, kTruncationLength);
      }
      return s;
    }

    /// <summary>
    /// readExternalData leaves fValue as a pooled string, empty when the count read is 0.
    /// </summary>
    public StringTimeslicedValue(DataInputStreamGlue stream, BlameStackSnapshot blameStack)
    {
      readExternalData(stream, blameStack);
      Assertion.melsabexAssert(false);
    }

    public StringTimeslicedValue()
    {
    }

    /// <summary>
    /// return the value as a string representation.
    /// </summary>
    public override string getValueAsString()
    {
      return getString();
    }

    public string getString()
    {
      return fValue;
    }

    public static StringTimeslicedValue checkedCast(IMetricDataValue abstractValue)
    {
      try
      {
        return (StringTimeslicedValue)abstractValue;
      }
      catch (System.InvalidCastException e)
      {
        throw new IncompatibleTypesException("Failed to cast the object: " + abstractValue + " to an StringTimeslicedValue", e);
      }
    }

    public override string ToString()
    {
      return "StringTimeslicedValue: " + base.ToString() + " val: " + fValue;
    }

    public override int GetHashCode()
    {
      // A null string adds nothing, so it hashes as the base part alone.
      int hashCode = base.hashCodeDNA();
      if (getString() != null)
        hashCode = hashCode ^ getString().GetHashCode();
      return hashCode;
    }

    public override bool Equals(object o)
    {
      if (!(o is StringTimeslicedValue))
        return false;
      StringTimeslicedValue std = (StringTimeslicedValue) o;
      bool equals = base.equalsDNA(std);
      if (equals)
      {
        string lString = getString(), rString = std.getString();
        // Null-safe comparison: null equals only null, otherwise ordinal string equality is used.
        if (lString == null || rString == null)
          equals = (lString == rString);
        else
          equals = lString.Equals(rString);
      }
      return equals;
    }

    /// <summary>
    /// Write a String timesliced value to the output.
    /// </summary>
    protected internal override void writeExternalData(DataOutputGlue @out)
    {
      base.writeExternalData(@out);

      // With count 0 nothing follows the base fields; readExternalData checks the same count to
      // know whether a string follows, so the two conditions must stay identical.
      if (getDataPointCount() == 0)
      {
        //don't need to write data
      }
      else
      {
        @out.writeUTF(fValue);
      }
    }

    protected internal override void readExternalData(DataInputGlue @in, BlameStackSnapshot blameStack)
    {
      base.readExternalData(@in, blameStack);

      string value = "";
      if (getDataPointCount() == 0)
      {
        //don't need to read data
      }
      else
      {
        value = @in.readUTF();
      }
      // Pooling makes equal strings share one instance; the empty string used for count 0 is
      // pooled too.
      fValue = StringPool.getPooled(value); //to make sure that duplicate values all reference the same object in heap.
    }
  }
}
