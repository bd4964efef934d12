/*
 * Wraps one data accumulator and the shared metric recording administrator to give concrete data
 * recorders their common behavior. The name, reinitialization and harvesting go through the
 * accumulator's metric and gatherer. Shutoff state is read and written on the administrator, keyed
 * by that metric. Both collaborators are fixed at construction, and every method except isRemoved
 * dereferences the accumulator without a null check.
 */
using System;
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.agent.api 
{
abstract class ADataRecorderImpl : DataRecorder {
  private IDataAccumulator fBackingDataAccumulator;
  private MetricRecordingAdministrator fMetricRecordingAdministrator;
  
  internal ADataRecorderImpl(IDataAccumulator backingAccumulator, MetricRecordingAdministrator metricRecordingAdministrator) {
    fBackingDataAccumulator = backingAccumulator;
    fMetricRecordingAdministrator = metricRecordingAdministrator;
  }
  
  /** @see DataRecorder#getMetricName() */
  public String getMetricName() {
     return getBackingDataAccumulator().IDataAccumulator_getMetric().getAttributeURL(null);
  }
  
  /** @see DataRecorder#reinitialize() */
  public void reinitialize() {
    getBackingDataAccumulator().IDataAccumulator_getGatherer().IGatherer_reinitialize();
  }
  
  /** @see DataRecorder#isShutoff() */
  public bool isShutoff() {
    return getMetricRecordingAdministrator().isMetricShutOff(getBackingDataAccumulator().IDataAccumulator_getMetric());
  }

  public virtual void setShutoffState(bool isShutOff)
  {
	getMetricRecordingAdministrator().setShutOffState(getBackingDataAccumulator().IDataAccumulator_getMetric(), isShutOff);
  }	
  
  /** @see DataRecorder#isRemoved() */
  public virtual bool isRemoved() {
    // Null-guarded, so a recorder built without an accumulator reports false rather than throwing.
    return fBackingDataAccumulator != null && fBackingDataAccumulator.isRemoved();
  }
  
  private MetricRecordingAdministrator getMetricRecordingAdministrator() {
    return fMetricRecordingAdministrator;
  }
  
  protected internal IDataAccumulator getBackingDataAccumulator() {
    return this.fBackingDataAccumulator;
  }
  
  internal ATimeslicedValue[] debug_retrieveCurrentValues() {
    // Harvests and resets the gatherer at the current time in milliseconds, so the returned values
    // are no longer held by the gatherer afterwards.
    return getBackingDataAccumulator().IDataAccumulator_getGatherer().IGatherer_harvestAndReset(com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis());
  }
}
}
