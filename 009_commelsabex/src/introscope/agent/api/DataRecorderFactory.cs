/*
 * Hands out typed data recorders by metric name, reusing one already cached for the calling thread
 * and otherwise creating it through a per-type creator that asks the agent's accumulator factory
 * for the matching accumulator. Each public create method passes its creator to createDataRecorder
 * under a lock on the factory type. That method checks the cached recorder's type, discards it if
 * removed, creates a new one and caches it. Creation failures become this API's exceptions, and
 * when no agent is available a dummy recorder that ignores all recording is cached instead. The
 * cache is a per-thread hashtable, so recorders are reused only on the thread that obtained them.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.stat;

namespace com.melsabex.introscope.agent.api {
/**
 * 
 * DataRecorderFactory is responsible for returning DataRecorder instances.
 * Instances are returned according to the method used, and the metric
 * name which is provided.  Each DataRecorder Type has a method in this
 * class which accepts a metric name string.  
 * 
 * If a DataRecorder currently exists with a particular metric name, and 
 * it is of the type you are trying to create, this factory will return 
 * that DataRecorder.
 *
 * If a DataRecorder currently exists with a particular metric name, and 
 * it is of a different DataRecorder type from the one you are trying 
 * to create, this factory will notify you with a 
 * MetricNameAlreadyInUseException.
 *
 * If no agent exists to handle result values from this
 * factory, all recording actions performed on the removed 
 * metric recorder will be ignored.
 * */
public sealed class DataRecorderFactory
{
	private const string kNullMetricNameNotAllowedMessage = "null metric names are not allowed";
	/// <summary>
	/// The {0} placeholder is filled with the metric name by string.Format when a type mismatch is
	/// found.
	/// </summary>
	private const string kMetricNameAlreadyInUseMessage = "\"{0}\" is already in use by another DataRecorder of a different type";

	
	/// <summary>
	/// Although this is one static instance, it hands each thread its own hashtable, so lookups,
	/// inserts and removals affect only the calling thread's entries.
	/// </summary>
	private static readonly DataRecorderFactory.MetricNameToDataRecorderMap  fMetricNameToDataRecorderMap = new DataRecorderFactory.MetricNameToDataRecorderMap();
	/// <summary>
	/// One stateless creator per recorder type; each knows the interface to check against and the
	/// accumulator kind to request.
	/// </summary>
	private static readonly IDataRecorderCreator sLongAverageDataRecorderCreator = new LongAverageDataRecorderCreator();
	private static readonly IDataRecorderCreator sIntAverageDataRecorderCreator = new IntAverageDataRecorderCreator();
	private static readonly IDataRecorderCreator sLongCounterDataRecorderCreator = new LongCounterDataRecorderCreator();
	private static readonly IDataRecorderCreator sIntCounterDataRecorderCreator = new IntCounterDataRecorderCreator();
	private static readonly IDataRecorderCreator sIntRateDataRecorderCreator = new IntRateDataRecorderCreator();
	private static readonly IDataRecorderCreator sStringEventDataRecorderCreator = new StringEventDataRecorderCreator();
	private static readonly IDataRecorderCreator sTimestampDataRecorderCreator = new TimestampDataRecorderCreator();
	private static readonly IDataRecorderCreator sPerIntervalCounterDataRecorderCreator = new PerIntervalCounterDataRecorderCreator();
	      
	/**
	 * This constructor is made private to prevent others from creating this factory
	 * */
	private DataRecorderFactory() {
	} 
	
	/**
	 * Obtains a LongAverageDataRecorder with the provided metricName.
	 * */
	public static LongAverageDataRecorder createLongAverageDataRecorder(string metricName) {
		// Locks on the factory type; createDataRecorder takes the same lock again, which Monitor
		// allows because it is reentrant on the same thread.
		lock (typeof(DataRecorderFactory)) {
			return (LongAverageDataRecorder) createDataRecorder(sLongAverageDataRecorderCreator, metricName);
		}
	}

	/**
	 * Obtains an IntAverageDataRecorder with the provided metricName.
	 * */
	public static IntAverageDataRecorder createIntAverageDataRecorder(string metricName) {
		lock (typeof(DataRecorderFactory)) {
			return (IntAverageDataRecorder) createDataRecorder(sIntAverageDataRecorderCreator, metricName);
		}
	}

	/**
	 * Obtains a LongCounterDataRecorder with the provided metricName.
	 * */
	public static LongCounterDataRecorder createLongCounterDataRecorder(string metricName) {
		lock (typeof(DataRecorderFactory)) {
			return (LongCounterDataRecorder) createDataRecorder(sLongCounterDataRecorderCreator, metricName);
		}
	}

	/**
	 * Obtains an IntCounterDataRecorder with the provided metricName.
	 * */
	public static IntCounterDataRecorder createIntCounterDataRecorder(string metricName) {
		lock (typeof(DataRecorderFactory)) {
			return (IntCounterDataRecorder) createDataRecorder(sIntCounterDataRecorderCreator, metricName);
		}
	}

	/**
	 * Obtains an IntRateDataRecorder with the provided metricName.
	 * */
	public static IntRateDataRecorder createIntRateDataRecorder(string metricName) {
		lock (typeof(DataRecorderFactory)) {
			return (IntRateDataRecorder) createDataRecorder(sIntRateDataRecorderCreator, metricName);
		}
	}
	
	/**
	 * Obtains a StringEventDataRecorder with the provided metricName.
	 * */
	public static StringEventDataRecorder createStringEventDataRecorder(string metricName) {
		lock (typeof(DataRecorderFactory)) {
			return (StringEventDataRecorder) createDataRecorder(sStringEventDataRecorderCreator, metricName);
		}
	}
	
	/**
	 * Obtains a TimestampDataRecorder with the provider metricName.
	 * */
	public static TimestampDataRecorder createTimestampDataRecorder(string metricName) {
		lock (typeof(DataRecorderFactory)) {
			return (TimestampDataRecorder) createDataRecorder(sTimestampDataRecorderCreator, metricName);
		}
	}
	
	/**
	 * Obtains a PerIntervalCounterDataRecorder with the provided metricName.
	 * */
	public static PerIntervalCounterDataRecorder createPerIntervalCounterDataRecorder(string metricName) {
		lock (typeof(DataRecorderFactory)) {
			return (PerIntervalCounterDataRecorder) createDataRecorder(sPerIntervalCounterDataRecorderCreator, metricName);
		}
	}

  
  /// <summary>
  /// Every accumulator factory and administrator lookup goes through the agent returned here, so
  /// recorder creation needs an agent at call time.
  /// </summary>
  private static IAgent getAgent()
  {
	return AgentShim.getAgent();
  }
  private static MetricRecordingAdministrator getMetricRecordingAdministrator()  {
    IAgent agent = getAgent();
    return agent.IAgent_getMetricRecordingAdministrator();
  }
  private static DataAccumulatorFactory getDataAccumulatorFactory()  {
    return getAgent().IAgent_getDataAccumulatorFactory();
  }

	
   /// <summary>
   /// Shared body of every create method; the cast in each caller relies on the creator having
   /// matched or produced that recorder type.
   /// </summary>
   private static DataRecorder createDataRecorder (IDataRecorderCreator creator, string metricName) {
    lock (typeof(DataRecorderFactory)) {
      DataRecorder dataRecorder = null;
      
      // A null name is rejected before the cache is touched, so nothing is created or stored for
      // it.
      if (metricName == null) {
        throw new IllegalMetricNameException(kNullMetricNameNotAllowedMessage);
      }
      
      try {
        // Looks only in the calling thread's map; a recorder cached by another thread is not seen
        // here.
        dataRecorder = (DataRecorder) fMetricNameToDataRecorderMap.getThreadLocalMap().getValue(metricName);
        
        // Runs before the removed check, so a cached recorder of another type raises
        // MetricNameAlreadyInUseException even if it has been removed; a null entry passes because
        // checkClass ignores null.
        creator.IDataRecorderCreator_checkCast(dataRecorder);
        
        // A removed recorder of the right type is dropped, so a fresh one is created and replaces
        // it in the map.
        if (dataRecorder != null && dataRecorder.isRemoved()) {
          dataRecorder = null;
        }
      }
      catch (System.InvalidCastException) {
        string msg = kMetricNameAlreadyInUseMessage;
	object[] temp1 = new object[]{metricName};
        throw new MetricNameAlreadyInUseException(string.Format(msg, temp1));
      }
      
      if (dataRecorder == null) {
        try {
          // Naming errors and type conflicts reported by the metric layer are translated into this
          // API's exceptions, which propagate without anything being cached.
          dataRecorder = creator.IDataRecorderCreator_createDataRecorder(metricName); 
        }
        catch (com.melsabex.introscope.spec.metric.BadlyFormedNameException e)  {
          throw new ImproperlyFormattedMetricNameException(e.Message);
        }
        catch (com.melsabex.introscope.spec.metric.ConflictingTypesException e) {
          throw new MetricNameAlreadyInUseException(e.Message);
        }
        catch (AgentNotAvailableException) {
          // With no agent a DummyDataRecorder stands in; it is cached like a real recorder and
          // never reports itself removed, so this thread keeps getting it until removeMetric
          // clears the entry.
          dataRecorder = new DummyDataRecorder(metricName);
        }
        
        // Reached only after a successful creation or the dummy fallback; the exceptions above
        // leave the map unchanged.
        fMetricNameToDataRecorderMap.getThreadLocalMap().put(metricName, dataRecorder);
      }
      
      return dataRecorder;
    }
  }

  /// <summary>
  /// Null passes silently; otherwise the runtime type must be the expected type or derive from or
  /// implement it. Example: a LongCounterDataRecorderImpl checked against
  /// typeof(IntAverageDataRecorder) throws unless that class also implements it.
  /// </summary>
  internal static void checkClass(DataRecorder objectToCheck, System.Type expectedClass) {
    if (objectToCheck != null && !expectedClass.IsAssignableFrom(objectToCheck.GetType())) {
      throw new System.InvalidCastException("Expected " + expectedClass.FullName + " received " + objectToCheck.GetType().FullName);
    }
  }
		
	/**
	 * If a DataRecorder EXISTS who's getMetricName() value matches the provided argument, the
	 * metric value will be removed and this factory will no longer return that Data Recorder.
	 * If no such factory exists, this method is a no-op.
	 * */
	public static void removeMetric(string metricName)  {
		// Removes the entry only from the calling thread's map, then asks the accumulator factory
		// to remove the metric; recorders cached on other threads stay in their own maps.
		lock (typeof(DataRecorderFactory)) {
			fMetricNameToDataRecorderMap.getThreadLocalMap().remove(metricName);
			getDataAccumulatorFactory().removeMetric(metricName);
		}
	}

 /// <summary>
 /// Pairs the type check for a cached recorder with construction of a new one, so
 /// createDataRecorder handles every recorder type the same way.
 /// </summary>
 private interface IDataRecorderCreator
 {
 	void IDataRecorderCreator_checkCast(DataRecorder recorder);
 	DataRecorder IDataRecorderCreator_createDataRecorder(string metricName);
 }

	private sealed class LongAverageDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(LongAverageDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    // Each creator looks up the agent's accumulator factory and administrator afresh, so
	    // creation needs the agent at this moment.
	    return new LongAverageDataRecorderImpl(getDataAccumulatorFactory().getLongAverageDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	private sealed class IntAverageDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(IntAverageDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    return new IntAverageDataRecorderImpl(getDataAccumulatorFactory().getIntegerAverageDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	private sealed class LongCounterDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(LongCounterDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    // Counter recorders use the fluctuating counter accumulators, while the per-interval
	    // recorder below uses the long interval counter accumulator.
	    return new LongCounterDataRecorderImpl(getDataAccumulatorFactory().getLongFluctuatingCounterDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	private sealed class IntCounterDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(IntCounterDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    return new IntCounterDataRecorderImpl(getDataAccumulatorFactory().getIntegerFluctuatingCounterDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	private sealed class IntRateDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(IntRateDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    return new IntRateDataRecorderImpl(getDataAccumulatorFactory().getIntegerRateDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	private sealed class StringEventDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(StringEventDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    return new StringEventDataRecorderImpl(getDataAccumulatorFactory().getStringEveryEventDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	private sealed class TimestampDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(TimestampDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    return new TimestampDataRecorderImpl(getDataAccumulatorFactory().getTimestampDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	private sealed class PerIntervalCounterDataRecorderCreator : IDataRecorderCreator {
	  public void IDataRecorderCreator_checkCast(DataRecorder recorder) {
	    checkClass(recorder, typeof(PerIntervalCounterDataRecorder));
	  }
	  public DataRecorder IDataRecorderCreator_createDataRecorder(string metricName) {
	    return new PerIntervalCounterDataRecorderImpl(getDataAccumulatorFactory().getLongIntervalCounterDataAccumulator(metricName), getMetricRecordingAdministrator());
	  }
	}

	/// <summary>
	/// Holds one ThreadLocalGlue whose initialValue supplies a new HashtableGlue, so each thread
	/// receives a hashtable of its own.
	/// </summary>
	private class MetricNameToDataRecorderMap {
	   public MetricNameToDataRecorderMap() {
	    threadLocal = new AnonymousClassThreadLocal(this);
	  }
	  private class AnonymousClassThreadLocal : ThreadLocalGlue {
	    public AnonymousClassThreadLocal(DataRecorderFactory.MetricNameToDataRecorderMap enclosingInstance) {
	      InitBlock(enclosingInstance);
	    }
	    private void InitBlock(DataRecorderFactory.MetricNameToDataRecorderMap enclosingInstance) {
	      this.enclosingInstance = enclosingInstance;
	    }
	    private DataRecorderFactory.MetricNameToDataRecorderMap enclosingInstance;
	    public DataRecorderFactory.MetricNameToDataRecorderMap Enclosing_Instance {
	      get {
		return enclosingInstance;
	      }
		
	    }
	    protected override System.Object initialValue() {
	      return new HashtableGlue();
	    }
	  }
	  
	  private ThreadLocalGlue threadLocal;

	  /// <summary>
	  /// The returned table belongs to the calling thread.
	  /// </summary>
	  public HashtableGlue getThreadLocalMap() {
	    return (HashtableGlue)threadLocal.getValue();
	  }
	}
}
}
