namespace com.melsabex.introscope.agent.leakhunter {
  using System;

  using com.melsabex.dotnetglue.java.lang;
  using com.melsabex.dotnetglue.java.util;
  using com.melsabex.introscope.agent.stat;
  using com.melsabex.util.heartbeat;
  using com.melsabex.wilyassert;

  /// <summary>
  /// A wrapper class for a group of metrics related to a potential leak. Instances
  /// of this type are used by LeakHunterMetricManager to manage metrics.
  /// </summary>
  internal class PotentialLeakMetrics {
    private IAgent fAgent;
    private string fPotentialLeakID;
    private IStringConstantDataAccumulator fClassNameDataAccumulator;
    private IStringConstantDataAccumulator fAllocationMethodDataAccumulator;
    private ILongConstantDataAccumulator fAllocationTimestampDataAccumulator;
    private IStringConstantDataAccumulator fAllocationStackTraceDataAccumulator;
    private IIntegerFluctuatingCounterDataAccumulator fCurrentSizeDataAccumulator;
    private IStringEveryEventDataAccumulator fCurrentlyLeakingDataAccumulator;
    private ListGlue fFieldNameDataAccumulators;
    private bool fTornDown;

    /// <summary>
    /// Build a new grouping of metrics for the given potential leak. The
    /// allocation method, allocation timestamp and allocation stack trace
    /// metrics are only created when a value is known. The metrics live
    /// until tearDown is called.
    /// </summary>
    internal PotentialLeakMetrics(IAgent agent, string potentialLeakID, string className,
            string allocationMethod, long allocationTimestamp, string allocationStackTrace,
            string[] assignedFields, int currentSize, bool isCurrentlyLeaking) {
      fAgent = agent;
      fPotentialLeakID = potentialLeakID;
      fTornDown = false;

      DataAccumulatorFactory factory = agent.IAgent_getDataAccumulatorFactory();

      fClassNameDataAccumulator = factory.safeGetStringConstantDataAccumulator(
          buildMetricNameFromSuffix(KLeakHunterMetricNames.kPotentialLeakClassNameSuffix), className);
      // The allocation method, timestamp and stack trace metrics are optional. Null or a negative
      // timestamp means unknown, and tearDown skips those that were not created.
      fAllocationMethodDataAccumulator = allocationMethod == null ? null : factory.safeGetStringConstantDataAccumulator(
          buildMetricNameFromSuffix(KLeakHunterMetricNames.kPotentialLeakAllocationMethodNameSuffix), allocationMethod);
      fAllocationTimestampDataAccumulator = allocationTimestamp < 0 ? null : factory.safeGetTimestampConstantDataAccumulator(
          buildMetricNameFromSuffix(KLeakHunterMetricNames.kPotentialLeakAllocationTimeSuffix), allocationTimestamp);
      fAllocationStackTraceDataAccumulator = allocationStackTrace == null ? null : factory.safeGetStringConstantDataAccumulator(
          buildMetricNameFromSuffix(KLeakHunterMetricNames.kPotentialLeakAllocationStackTraceSuffix), allocationStackTrace);
      fCurrentSizeDataAccumulator = factory.safeGetIntegerFluctuatingCounterDataAccumulator(
          buildMetricNameFromSuffix(KLeakHunterMetricNames.kPotentialLeakCurrentSizeSuffix));
      fCurrentlyLeakingDataAccumulator = factory.safeGetStringEveryEventDataAccumulator(
          buildMetricNameFromSuffix(KLeakHunterMetricNames.kPotentialLeakCurrentlyLeakingSuffix));
      fFieldNameDataAccumulators = new ArrayListGlue();
      addAssignedFields(assignedFields);

      // Set initial values last!
      updateSize(currentSize);
      // The initial values are written only after every accumulator exists, so no update reaches a
      // metric that is not yet created.
      updateCurrentlyLeaking(isCurrentlyLeaking);
    }

    private string buildMetricNameFromSuffix(string suffix) {
      return KLeakHunterMetricNames.kPotentialLeakPrefix + fPotentialLeakID + suffix;
    }

    private string buildFieldNameMetricNameFromIndex(int index) {
      string result = buildMetricNameFromSuffix(KLeakHunterMetricNames.kPotentialLeakFieldNameSuffix);
      // The first field keeps the plain metric name. Later fields get " #2", " #3" and so on.
      if (index > 1) { // We don't decorate the first field name (for backward compatibility)
        result = result + " #" + Convert.ToString(index);
      }
      return result;
    }


    /// <summary>
    /// This method must NOT be called after a tear down.
    /// </summary>
    public virtual void updateValues(int currentSize, bool isCurrentlyLeaking) {
      updateSize(currentSize);
      updateCurrentlyLeaking(isCurrentlyLeaking);
    }

    private void updateSize(int currentSize) {
      // Metrics that the agent has shut off are skipped, but the accumulator is still removed at
      // tearDown.
      if (!fAgent.IAgent_isMetricShutOff(fCurrentSizeDataAccumulator.IDataAccumulator_getMetric())) {
        fCurrentSizeDataAccumulator.IIntegerCounterDataAccumulator_setValue(currentSize);
      }
    }

    private void updateCurrentlyLeaking(bool isCurrentlyLeaking) {
      if (!fAgent.IAgent_isMetricShutOff(fCurrentlyLeakingDataAccumulator.IDataAccumulator_getMetric())) {
        string isCurrentlyLeakingString = (isCurrentlyLeaking ? BooleanGlue.kTrue : BooleanGlue.kFalse).ToString();
        fCurrentlyLeakingDataAccumulator.IStringEveryEventDataAccumulator_addString(
            isCurrentlyLeakingString);
      }
    }

    private void addAssignedFields(string[] fields) {
      // The array may be padded with nulls, and the first null ends the list. The array itself
      // must not be null.
      for (int i = 0; i < fields.Length && fields[i] != null; i++) {
        addAssignedField(fields[i]);
      }
    }

    /// <summary>
    /// Add a new field to a metrics grouping. NOTE: This method must NOT be called
    /// after tearDown is called, and this must be synchronized.
    /// </summary>
    public virtual void addAssignedField(string field) {
      lock (this) {
        if (!fTornDown) {
          // The index is 1-based and taken from the number of fields already added, so fields are
          // numbered in the order they arrive.
          int index = fFieldNameDataAccumulators.size() + 1;
          IStringConstantDataAccumulator accumulator = fAgent.IAgent_getDataAccumulatorFactory().safeGetStringConstantDataAccumulator(
              buildFieldNameMetricNameFromIndex(index), FieldRecord.getFullyQualifiedFieldName(field));
          fFieldNameDataAccumulators.add(accumulator);
        }
      }
    }

    /// <summary>
    /// Tears down all metrics in this grouping. If tearDown has already been called,
    /// this method does nothing.
    /// </summary>
    public virtual void tearDown() {
      lock (this) {
        if (!fTornDown) {
          // The flag is set first and under the lock, so a repeated or concurrent tearDown, or a
          // later addAssignedField, does nothing.
          fTornDown = true;
          DataAccumulatorFactory factory = fAgent.IAgent_getDataAccumulatorFactory();
          factory.removeDataAccumulator(fClassNameDataAccumulator);
          if (fAllocationMethodDataAccumulator != null) {
            factory.removeDataAccumulator(fAllocationMethodDataAccumulator);
          }
          if (fAllocationTimestampDataAccumulator != null) {
            factory.removeDataAccumulator(fAllocationTimestampDataAccumulator);
          }
          if (fAllocationStackTraceDataAccumulator != null) {
            factory.removeDataAccumulator(fAllocationStackTraceDataAccumulator);
          }
          factory.removeDataAccumulator(fCurrentSizeDataAccumulator);
          factory.removeDataAccumulator(fCurrentlyLeakingDataAccumulator);
          for (IteratorGlue iter = fFieldNameDataAccumulators.iterator(); iter.hasNext();) {
            IDataAccumulator accumulator = (IDataAccumulator)iter.next();
            factory.removeDataAccumulator(accumulator);
          }
        }
      }
    }
  }
}
