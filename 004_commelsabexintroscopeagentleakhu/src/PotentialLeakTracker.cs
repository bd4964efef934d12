namespace com.melsabex.introscope.agent.leakhunter {
  using System;

  using com.melsabex.util.adt;
  using com.melsabex.util.feedback;
  using com.melsabex.util.heartbeat;
  using com.melsabex.util.text;
  using com.melsabex.wilyassert;

  /// Handles all of the leak tracking activity. It has a hashmap of all the
  /// objects being tracked mapping each object to a TrackedLeakReference. The
  /// TrackedLeakReferences are all scanned periodically to determine whether they
  /// refer to potential leaks.
  /// 
  /// Notes on timeouts: the timeout is handled by a heartbeat behavior. If the
  /// tracker is still hunting when the timeout is reached, then it transitions
  /// to passive mode in pretty much the same way as it does when the potential
  /// leak limit is reached.
  internal sealed class PotentialLeakTracker {
    /// Nested class. PotentialLeakPoller is a worker class that periodically
    /// checks the tracked references for potential leaks.

    private class PotentialLeakPoller : ITimestampedRunnable {
      public PotentialLeakTracker Enclosing_Instance {
        get {
          return enclosingInstance;
        }

      }
      private PotentialLeakTracker enclosingInstance;

      public PotentialLeakPoller(PotentialLeakTracker enclosingInstance) {
        InitBlock(enclosingInstance);
      }

      private void InitBlock(PotentialLeakTracker enclosingInstance) {
        this.enclosingInstance = enclosingInstance;
      }

      public void ITimestampedRunnable_execute(long nowInMillis) {
        try {
          Enclosing_Instance.checkTrackedLeakReferences(nowInMillis);
        } catch (Exception e) {
          try {
            // Every error is caught, including one thrown by the error handler, so a failing check
            // never escapes into the shared heartbeat thread.
            AgentShim.handleError("LeakHunter error on potential leak check", e);
          } catch (Exception) {
          }
        }
      }
    }

    private class LeakHunterTimeoutHandler : ITimestampedRunnable {
      public PotentialLeakTracker Enclosing_Instance {
        get {
          return enclosingInstance;
        }

      }
      private PotentialLeakTracker enclosingInstance;

      public LeakHunterTimeoutHandler(PotentialLeakTracker enclosingInstance) {
        InitBlock(enclosingInstance);
      }

      private void InitBlock(PotentialLeakTracker enclosingInstance) {
        this.enclosingInstance = enclosingInstance;
      }

      public void ITimestampedRunnable_execute(long nowInMillis) {
        try {
          Enclosing_Instance.handleTimeout();
        } catch (Exception e) {
          try {
            Enclosing_Instance.getAgent().IAgent_safeReportError("LeakHunter error handling timeout", e);
          } catch (Exception) {
          }
        }
      }
    }

    private PotentialLeakHashMap fTrackedReferences;
    private IAgent fAgent;
    private LeakHunterSettings fSettings;
    private LeakHunterMetrics fGeneralMetrics;
    private LeakHunterLogFile fLogFile;
    private IntervalHeartbeat fHeartbeat;
    private int fPotentialLeakCount;
    private IGuaranteedCounter fTrackedReferenceCount;
    // In order to avoid flooding the log when the tracked reference limit is reached, the warning
    // message is only logged the first time. This usually happens when agent.package.exclude is
    // improperly set or when the potential leak limit is too high.
    private static volatile bool sTrackedReferenceLimitReached = false;

    /// <summary>
    /// Contructs a new tracker based on the provided agent, settings and log file.
    /// 
    /// NOTE: This constructor sets up a tracker, but leakhunter must be initialized
    /// in order for functionality to be enabled (see LeakHunterProbeSupport.startLeakHunting().
    /// </summary>
    internal PotentialLeakTracker(IAgent agent, LeakHunterSettings settings, LeakHunterLogFile logFile) {
      fTrackedReferences = new PotentialLeakHashMap();
      fAgent = agent;
      fSettings = settings;
      fGeneralMetrics = new LeakHunterMetrics(fSettings);
      fLogFile = logFile;
      fHeartbeat = agent.IAgent_getCommonHeartbeat();
      fPotentialLeakCount = 0;
      fTrackedReferenceCount = agent.IAgent_getGuaranteedCounter();
      // The counter is shared through the agent and is reset here, so the tracked reference limit
      // counts only this tracker's references.
      fTrackedReferenceCount.reset();

      /*
      * In a heartbeat, periodically call checkTrackedLeakReferences in order to
      * find the tracked references that have become potential leaks.
      */
      getHeartbeat().addBehavior(new PotentialLeakPoller(this), "LeakHunter Potential Leak Poller", true, fSettings.getPollPeriodInSeconds() * 1000, false);

      if (fSettings.getTimeoutInMinutes() > 0) {
        // Minutes are converted to milliseconds in long arithmetic. For example, 120 minutes gives
        // 7,200,000 ms.
        long timeoutInMillis = fSettings.getTimeoutInMinutes() * 1000L * 60L;
        // If timeoutInMillis overflows to a negative number then the timeout is not meaningful
        // In this case, use the default.
        if (timeoutInMillis < 0) {
          getAgent().IAgent_getModuleFeedback().warn(getAgent().IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Timeout_Invalid_Value",
              Convert.ToString(fSettings.getTimeoutInMinutes()), 
              Convert.ToString(timeoutInMillis),
              Convert.ToString(120)));
          // This fallback value is in milliseconds, although the warning message is built from the
          // number 120.
          timeoutInMillis = 120L;
        }
        // The trailing 1 appears to limit this behavior to a single run, which matches a timeout
        // that fires once.
        getHeartbeat().addBehavior(new LeakHunterTimeoutHandler(this), "LeakHunter Timeout Handler", true, timeoutInMillis, false, 1);
      }
    }

    private LeakHunterSettings getLeakHunterSettings() { return fSettings; }

    private LeakHunterLogFile getLeakHunterLogFile() { return fLogFile; }

    public IAgent getAgent() {
      return fAgent;
    }

    public IModuleFeedbackChannel getModuleFeedback() {
      return getLeakHunterSettings().getModuleFeedback();
    }

    public IStringLocalizer getStringLocalizer() {
      return getLeakHunterSettings().getStringLocalizer();
    }

    private int getPotentialLeakLimit() { return getLeakHunterSettings().getPotentialLeakLimit(); }

    private int getTrackedReferenceLimit() { return getLeakHunterSettings().getTrackedReferenceLimit(); }

    private IntervalHeartbeat getHeartbeat() { return fHeartbeat; }

    /// <summary>
    /// This is not synchronized so it does not guarantee that there are exactly
    /// potentialLeakCount potential leaks being tracked. However, it is useful
    /// for throttling lock contention and approximating limits on potential leaks.
    /// </summary>
    private int getPotentialLeakCount() { return fPotentialLeakCount; }

    /// <summary>
    /// Check whether the tracker is still tracking new references.
    /// 
    /// This method is thread-safe without synchronization. It's okay to have a
    /// little contention with fTrackedReferences.
    /// </summary>
    public bool isActive() { return fTrackedReferences.isActive(); }

    /// <summary>
    /// If trackedObject is already being tracked, then it returns the tracked
    /// leak reference with all of the tracking metadata related to this object.
    /// If the trackedObject is not being tracked and the tracker is active, then
    /// it creates a tracked leak reference with the given creator and starts
    /// tracking it, unless the tracked reference limit has been reached.
    /// </summary>
    public ITrackedLeakReference createIfNecessary(object trackedObject, ITrackedLeakReferenceCreator creator) {
      ITrackedLeakReference trackedLeakReference = fTrackedReferences.get_Renamed(trackedObject);

      if (trackedLeakReference == null && isActive()) {
        // The limit check comes before the reference is created, so no reference is built once the
        // limit is reached. The counter is read without a lock, so the limit can be exceeded
        // slightly.
        if (fTrackedReferenceCount.peek() >= getTrackedReferenceLimit()) {
          // Note: There _is_ a race condition here, but it is not a problem since worst case scenario
          // "N" warnings are emitted instead of only 1.
          if (!sTrackedReferenceLimitReached) {
            getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Tracked_Reference_Limit_Reached",
                Convert.ToString(getTrackedReferenceLimit())));
            sTrackedReferenceLimitReached = true;
          }
          return null;
        }

        ITrackedLeakReference fieldReferenceCreated = creator.createReference(trackedObject);

        if (fieldReferenceCreated != null) {
          trackedLeakReference = fTrackedReferences.put(trackedObject, fieldReferenceCreated);
          // put returns the existing value when another thread won the race, or null when
          // inactive. Only the thread whose own reference was inserted counts it.
          if (trackedLeakReference == fieldReferenceCreated) {
            fGeneralMetrics.addTrackedLeakReference(fieldReferenceCreated);
            fTrackedReferenceCount.next();
            Assertion.melsabexAssert(!Assertion.kOn || fGeneralMetrics.getTrackedLeakReferenceCount() > 0);
          }
        }
      }
      return trackedLeakReference;
    }

    /// <summary>
    /// Returns the tracked leak reference for the given object, or null if the
    /// object is not being tracked.
    /// </summary>
    public ITrackedLeakReference findLeakReference(object trackedObject) {
      return fTrackedReferences.get_Renamed(trackedObject);
    }

    /// <summary>
    /// Stops tracking the given reference, updates the metrics and tears the
    /// reference down.
    /// </summary>
    private void removeTrackedLeakReference(ITrackedLeakReference trackedLeakReference) {
      Assertion.melsabexAssert(!Assertion.kOn || getAgent().IAgent_getStringLocalizer() != null);
      if (trackedLeakReference != null) {
        fTrackedReferences.remove(trackedLeakReference);
        fGeneralMetrics.removeTrackedLeakReference(trackedLeakReference);
        // The potential-leak count is decremented only for references that were counted as leaks,
        // which keeps it in step with checkTrackedLeakReference.
        if (trackedLeakReference.ITrackedLeakReference_isPotentialLeak()) {
          --fPotentialLeakCount;
        }
        trackedLeakReference.ITrackedLeakReference_tearDown();
        fTrackedReferenceCount.prev();
      }
    }

    /// <summary>
    /// Synchronization is not handled inside this method, but by the hash map
    /// itself when access to fTrackedReferences is required. This method works on
    /// a snapshot of the ITrackedLeakReferences.
    /// </summary>
    private void checkTrackedLeakReferences(long nowInMillis) {
      ITrackedLeakReference[] trackedLeakReferencesSnapshot = fTrackedReferences.snapshot();
      for (int i = 0; i < trackedLeakReferencesSnapshot.Length; ++i) {
        checkTrackedLeakReference(trackedLeakReferencesSnapshot[i], nowInMillis);
        // The limit is checked after each reference, so at most one extra potential leak is
        // counted before the switch to passive mode.
        if (getPotentialLeakCount() >= getPotentialLeakLimit()) {
          handleOverPotentialLeakLimit();
          // The rest of the snapshot is still checked, but only for the references
          // that are still being tracked after the switch to passive mode.
          checkRemainingReferencesInSnapshot(trackedLeakReferencesSnapshot, i, nowInMillis);
          break;
        }
      }
    }

    /// <summary>
    /// No thread safety done in this method. The hash map protects itself when
    /// it is accessed.
    /// </summary>
    private void checkRemainingReferencesInSnapshot(ITrackedLeakReference[] trackedLeakReferencesSnapshot, int currentIndex, long nowInMillis) {
      for (int j = currentIndex + 1; j < trackedLeakReferencesSnapshot.Length; ++j) {
        ITrackedLeakReference trackedReference = trackedLeakReferencesSnapshot[j];
        /*
        * Only references that are still in the hash map are checked, so that references
        * removed when switching to passive mode are not used again. Not bullet proof because
        * the hash map may be altered even during this check, but its a reliable sanity check.
        */
        if (fTrackedReferences.contains(trackedReference)) {
          // The assertion fails whenever assertions are on and a remaining reference is still in
          // the map.
          Assertion.melsabexAssert(!Assertion.kOn || false);
          checkTrackedLeakReference(trackedReference, nowInMillis);
        }
      }
    }

    /// <summary>
    /// Note that thread-safety is not handled from this method. This method
    /// doesn't call anything that would affect fTrackedReferences except for
    /// removing invalid references, and the hash map locks when it needs to.
    /// </summary>
    private void checkTrackedLeakReference(ITrackedLeakReference reference, long nowInMillis) {
      if (reference.ITrackedLeakReference_isValidReference()) {
        // The leak state is read before and after the check, so each reference is counted as a
        // potential leak at most once, on its transition.
        bool wasPotentialLeak = reference.ITrackedLeakReference_isPotentialLeak();
        try {
          reference.ITrackedLeakReference_checkForLeak(nowInMillis);
        } catch (Exception e) {
          // The tracked object's type failed while being checked, so it is added to the
          // ignore list and will no longer be checked.
          object target = reference.ITrackedLeakReference_getReference().getTarget();
          if (target != null) {
            string className = target.GetType().FullName;
            // NOTE: Watch the total message length, since it can go beyond 256 characters, in which case it
            // would get truncated (so, tacking on another sentence could be prone to error if messages are too long!)
            getAgent().IAgent_getModuleFeedback().warn("Class " + className + " appears to have an unsafe size() method. " +
              "Objects of this type will no longer be checked. Add " + className + " to the list " +
              "of introscope.agent.leakhunter.ignore properties");
            getAgent().IAgent_getModuleFeedback().verbose(e);
            // The type is added to the ignore list only when the target is still alive, since the
            // class name comes from the live object.
            fSettings.addToIgnoreList(className);
          }
        }
        bool isPotentialLeak = reference.ITrackedLeakReference_isPotentialLeak();
        if (isPotentialLeak && !wasPotentialLeak) {
          fGeneralMetrics.addPotentialLeak(reference);
          ++fPotentialLeakCount;
        }
      } else {
        // An invalid reference is dropped from the map and its counters are decremented.
        removeTrackedLeakReference(reference);
      }
    }

    /// <summary>
    /// This is thread safe; it protects itself from concurrent transitions to passive
    /// mode and other things like that.
    /// </summary>
    private void handleOverPotentialLeakLimit() {
      if (isActive()) {
        getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Potential_Leak_Limit_Reached",
            Convert.ToString(getPotentialLeakLimit())));
        switchToPassiveMode();
      }
    }

    /// <summary>
    /// This is thread-safe.
    /// </summary>
    private void handleTimeout() {
      if (isActive()) {
        // The tracker is switched to passive mode even when disabled. Only the logging is skipped.
        if (fSettings.isEnabled()) { // If disabled, we're in a lurking state, and don't want to log or warn.
          getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Timeout_Occurred",
              Convert.ToString(getPotentialLeakCount())));
          getLeakHunterLogFile().logTimeout(getPotentialLeakCount());
        }
        switchToPassiveMode();
      }
    }

    /// <summary>
    /// Switches the tracked reference map to passive mode. Only the caller that
    /// actually makes the switch removes the references that are not potential leaks.
    /// </summary>
    public void switchToPassiveMode() {
      // setInactive returns true for exactly one caller, so a concurrent timeout and a
      // limit-reached switch never remove references twice.
      if (fTrackedReferences.setInactive()) {
        removeAllNonPotentialLeakReferences();
      }
    }

    /// <summary>
    /// Removes every tracked reference that is not a potential leak from the
    /// tracked reference map and tears it down, then updates the tracked
    /// reference count metric. Once the map is passive, no new references are
    /// added to it, so only the potential leaks remain tracked.
    /// </summary>
    private void removeAllNonPotentialLeakReferences() {
      ITrackedLeakReference[] snapshot = fTrackedReferences.snapshot();
      for (int i = 0; i < snapshot.Length; i++) {
        ITrackedLeakReference reference = snapshot[i];

        if (!reference.ITrackedLeakReference_isPotentialLeak()) {
          // Unlike removeTrackedLeakReference, this path does not decrement
          // fTrackedReferenceCount, and it does not remove the reference from fGeneralMetrics one
          // by one. The metric count is instead reset in bulk below.
          fTrackedReferences.remove(reference);
          reference.ITrackedLeakReference_tearDown();
        }
      }
      fGeneralMetrics.setTrackedLeakReferenceCount(fTrackedReferences.size());
    }

    public int debug_getTrackedLeakCount() {
      return fTrackedReferences.size();
    }
  }
}
