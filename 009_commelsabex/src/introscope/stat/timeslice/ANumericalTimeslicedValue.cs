/*
 * Abstract base for numeric timesliced values. The three public double getters return the caller's
 * default when dataIsAbsent() reports true, and otherwise defer to the subclass hooks, so those
 * hooks never see absent data. Subclasses also expose value, minimum and maximum as longs and as
 * NumberGlue wrappers.
 */
using System;

namespace com.melsabex.introscope.stat.timeslice
{
  using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
  using IncompatibleTypesException = com.melsabex.introscope.spec.metric.IncompatibleTypesException;
  using IMetricDataValue = com.melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue;
  using NumberGlue = com.melsabex.dotnetglue.java.lang.NumberGlue;


  public abstract class ANumericalTimeslicedValue : ATimeslicedValue
  {
    private const long serialVersionUID = 3829464707201367433L;

    /// <summary>
    /// A direct cast whose InvalidCastException is rethrown as IncompatibleTypesException carrying
    /// the object's text; a null argument casts to null and is returned.
    /// </summary>
    public static ANumericalTimeslicedValue checkedCastToNumericalValue(IMetricDataValue abstractValue)
    {
      try
      {
        return (ANumericalTimeslicedValue)abstractValue;
      }
      catch (System.InvalidCastException e)
      {
        throw new IncompatibleTypesException("Failed to cast the object: " + abstractValue + " to an ANumericalTimeslicedValue", e);
      }
    }

    public override double getValueAsDouble(double defaultValue)
    {
      // Absent also covers a zero data-point count when the type cookie marks zero as a hole, so
      // such a value returns defaultValue even if it is flagged present.
      if (dataIsAbsent())
        return defaultValue;

      return doGetNumericalValueAsDouble(defaultValue);
    }

    public override double getMaxAsDouble(double defaultValue)
    {
      if (dataIsAbsent())
        return defaultValue;

      return doGetNumericalMaxAsDouble(defaultValue);
    }

    public override double getMinAsDouble(double defaultValue)
    {
      if (dataIsAbsent())
        return defaultValue;

      return doGetNumericalMinAsDouble(defaultValue);
    }

    protected internal abstract double doGetNumericalValueAsDouble(double defaultValue);

    protected internal abstract double doGetNumericalMaxAsDouble(double defaultValue);

    protected internal abstract double doGetNumericalMinAsDouble(double defaultValue);

    public abstract long getMinimumAsLong();

    public abstract long getValueAsLong();

    public abstract long getMaximumAsLong();

    public abstract NumberGlue getValueWrapper();

    public abstract NumberGlue getMinimumWrapper();

    public abstract NumberGlue getMaximumWrapper();

    /// <summary>
    /// The last argument goes straight to the base as its absent flag, whatever its name here.
    /// </summary>
    protected internal ANumericalTimeslicedValue(int typeCookie, long startTimestamp, long stopTimestamp, BlameStackSnapshot blameStack, long dataPointCount, bool dataIsPresent) : base(typeCookie, startTimestamp, stopTimestamp, blameStack, dataPointCount, dataIsPresent)
    {
    }

    protected internal ANumericalTimeslicedValue()
    {
    }
  }
}
