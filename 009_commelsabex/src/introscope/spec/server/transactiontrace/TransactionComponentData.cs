namespace com.melsabex.introscope.spec.server.transactiontrace
{
	using System;
	using System.Text;
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.introscope.agent.profiling;
	using com.melsabex.introscope.spec.server.beans.event_Renamed;
	using com.melsabex.util;
	using com.melsabex.util.adt;
	using com.melsabex.wilyassert;
	using DataInputGlue = com.melsabex.dotnetglue.java.io.DataInputGlue;
	using DataOutputGlue = com.melsabex.dotnetglue.java.io.DataOutputGlue;
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using LinkedListGlue = com.melsabex.dotnetglue.java.util.LinkedListGlue;
	using MapEntryGlue = com.melsabex.dotnetglue.java.util.MapEntryGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;

	/// <summary>
	/// Represents a component of a transaction trace. This component
	/// is really just a holder for a method name, a start time, the
	/// duration time and any other labelled parameter data.
	/// 
	/// While the normal usage of this class is meant to be as a DataStruct,
	/// it extends Externalizable to implement a more efficient algorithm
	/// than done via self-defined serialized algorithm.
	/// </summary>
	public class TransactionComponentData : ExternalizableGlue, SerializableGlue, IEventDataNode
	{
		virtual public TraceProfiler.SampledMethodInfo MethodInfo
		{
			get
			{
				return methodInfo;
			}
			set
			{
				this.methodInfo = value;
			}
		}
		private const long serialVersionUID = 6882718901468459490L;

		/// <summary>
		/// Name of the method traced
		/// </summary>
		private string fResource;

		/// <summary>
		/// Time at which the method was entered
		/// </summary>
		private long fStartTime;

		private string fTimeZone;

		/// <summary>
		/// Duration spent in this method
		/// </summary>
		private long fDuration;

		/// <summary>
		/// Any other data, such as SQL, Parameters, etc.
		/// </summary>
		private MapGlue fParameters;

		/// <summary>
		/// All methods execution within the start time and the end time of this
		/// method. (Also is called subnodes.)
		/// </summary>
		private TransactionComponentData[] fCalledComponents;

		/// <summary>
		/// Used to speed up comparisons
		/// </summary>
		[NonSerialized]
		private int fHashCode = 0;

		/// <summary>
		/// Records the "depth" of the tree under this particular node.
		/// </summary>
		[NonSerialized]
		private int fMagnitude;

		/// <summary>
		/// Default value which is to be held in the fDataCreationGranularity state. Any new instance of
		/// TransactionComponentData should have this value set unless explicitly set otherwise.
		/// </summary>
		public const int kMillisecData = 0;

		/// <summary>
		/// Second possible value of the fDataCreationGranularity state. If the value is set to 1, it
		/// indicates that this instance of TransactionComponentData is being held in Microseconds and
		/// should be treated as such.
		/// </summary>
		public const int kMicrosecData = 1;

		/// <summary>
		/// Third possible value of the fDataCreationGranularity state. If the value is set to 2, it indicates
		/// that this instance of TransactionComponentData is being held in nanoseconds and should be treated
		/// as such.
		/// </summary>
		public const int kNanosecData = 2;

		/// <summary>
		/// Use as a key for the HashMap fParameters. All instantiations of the TransactionComponentData
		/// class will have this element in their Maps to record the Time-Granularity of the data held in
		/// the instance of TransactionComponentData.
		/// </summary>
		public const string kDataCreationKey = "DataCreationType";

		/// <summary>
		/// Contains the value which defines how this instance of TransactionComponentData stores its data
		/// to the server. This value can be any one of the three possible values: TransactionComponentData.kMillisecData,
		/// TransactionComponentData.kMicrosecData, TransactionComponentData.kNanosecData (values defined in the file)
		/// </summary>
		private int fDataCreationGranularity;

		public static readonly TransactionComponentData[] kNoCalledComponents = new TransactionComponentData[0];
		public static readonly HashMapGlue kNoParameters = new HashMapGlue(1);

		private class TTCalledComponentData
		{
			public TransactionComponentData fOwner;
			public TransactionComponentData[] fCalledComponents;
			public int fCount;
			public int fNextIndex;
		}

		/// <summary>
		/// In some cases it makes sense to use temporary transient storage for subnodes
		/// during the computation, then write the final result back to the regular
		/// storage fashion. This is solely intended to use with the Agent code, and should
		/// have no meaning in the other contexts.
		/// <para>
		/// Reasons to use this are to work around potential concurrency issues, and also
		/// to make use of known algorithm properties to do things like recalculate
		/// information without changing the storage footprint.
		/// </para>
		/// </summary>
		[NonSerialized]
		public ListGlue tempChildren;

		/// <summary>
		/// May not be set in all traces.
		/// </summary>
		private TraceProfiler.SampledMethodInfo methodInfo;

		/// <summary>
		/// Used by read(), where every field is then filled from the stream. The magnitude here is
		/// 1 and is not recomputed after reading.
		/// </summary>
		public TransactionComponentData()
		{
			fMagnitude = 1;
		}

		public static TransactionComponentData createMicroSecTransactionComponentData(string resource, long startTime, long duration)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration);
			// The factories set the granularity after construction, which overwrites the "0" that
			// the constructor wrote under kDataCreationKey. The stored times are not converted.
			// They are taken as already being in the chosen unit.
			tcd.setDataCreationType(kMicrosecData);
			return tcd;
		}

		public static TransactionComponentData createMilliSecTransactionComponentData(string resource, long startTime, long duration)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration);
			tcd.setDataCreationType(kMillisecData);
			return tcd;
		}

		public static TransactionComponentData createNanoSecTransactionComponentData(string resource, long startTime, long duration)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration);
			tcd.setDataCreationType(kNanosecData);
			return tcd;
		}

		public static TransactionComponentData createMicroSecTransactionComponentData(string resource, long startTime, long duration,
			MapGlue parameters)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters);
			tcd.setDataCreationType(kMicrosecData);
			return tcd;
		}

		public static TransactionComponentData createMilliSecTransactionComponentData(string resource, long startTime, long duration,
			MapGlue parameters)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters);
			tcd.setDataCreationType(kMillisecData);
			return tcd;
		}

		public static TransactionComponentData createNanoSecTransactionComponentData(string resource, long startTime, long duration,
			MapGlue parameters)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters);
			tcd.setDataCreationType(kNanosecData);
			return tcd;
		}

		public static TransactionComponentData createMicroSecTransactionComponentData(string resource, long startTime, long duration,
			HashMapGlue parameters)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters);
			tcd.setDataCreationType(kMicrosecData);
			return tcd;
		}

		public static TransactionComponentData createMilliSecTransactionComponentData(string resource, long startTime, long duration,
			HashMapGlue parameters)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters);
			tcd.setDataCreationType(kMillisecData);
			return tcd;
		}

		public static TransactionComponentData createNanoSecTransactionComponentData(string resource, long startTime, long duration,
			HashMapGlue parameters)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters);
			tcd.setDataCreationType(kNanosecData);
			return tcd;
		}

		public static TransactionComponentData createMicroSecTransactionComponentData(string resource, long startTime, long duration,
			TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, calledComponents);
			tcd.setDataCreationType(kMicrosecData);
			return tcd;
		}

		public static TransactionComponentData createMilliSecTransactionComponentData(string resource, long startTime, long duration,
			TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, calledComponents);
			tcd.setDataCreationType(kMillisecData);
			return tcd;
		}

		public static TransactionComponentData createNanoSecTransactionComponentData(string resource, long startTime, long duration,
			TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, calledComponents);
			tcd.setDataCreationType(kNanosecData);
			return tcd;
		}

		public static TransactionComponentData createMicroSecTransactionComponentData(string resource, long startTime, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters, calledComponents);
			tcd.setDataCreationType(kMicrosecData);
			return tcd;
		}

		public static TransactionComponentData createMilliSecTransactionComponentData(string resource, long startTime, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters, calledComponents);
			tcd.setDataCreationType(kMillisecData);
			return tcd;
		}

		public static TransactionComponentData createMicroSecTransactionComponentData(string resource, long startTime, string timeZone, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, timeZone, duration, parameters, calledComponents);
			tcd.setDataCreationType(kMicrosecData);
			return tcd;
		}

		public static TransactionComponentData createMilliSecTransactionComponentData(string resource, long startTime, string timeZone, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, timeZone, duration, parameters, calledComponents);
			tcd.setDataCreationType(kMillisecData);
			return tcd;
		}

		public static TransactionComponentData createNanoSecTransactionComponentData(string resource, long startTime, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, startTime, duration, parameters, calledComponents);
			tcd.setDataCreationType(kNanosecData);
			return tcd;
		}

		public static TransactionComponentData createMicroSecTransactionComponentData(string resource, int magnitude, long startTime, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, magnitude, startTime, duration, parameters, calledComponents);
			tcd.setDataCreationType(kMicrosecData);
			return tcd;
		}

		public static TransactionComponentData createMilliSecTransactionComponentData(string resource, int magnitude, long startTime, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, magnitude, startTime, duration, parameters, calledComponents);
			tcd.setDataCreationType(kMillisecData);
			return tcd;
		}

		public static TransactionComponentData createNanoSecTransactionComponentData(string resource, int magnitude, long startTime, long duration,
			MapGlue parameters, TransactionComponentData[] calledComponents)
		{
			TransactionComponentData tcd = new TransactionComponentData(resource, magnitude, startTime, duration, parameters, calledComponents);
			tcd.setDataCreationType(kNanosecData);
			return tcd;
		}

		public TransactionComponentData(string resource, HashMapGlue params_Renamed, BoundaryOnlyTransactionData[] bundledTransactions)
		{
			Assertion.melsabexAssert(false);

			if (resource == null)
			{
				fResource = "";
			}
			else
			{
				fResource = resource;
			}

			// A copy of the caller's map is taken. The bundled array is stored as given, and the
			// start time and duration stay at 0.
			fParameters = new HashMapGlue((MapGlue)params_Renamed);
			string dataGranularity = (new IntegerGlue(this.getDataCreationType())).ToString();
			fParameters.put(kDataCreationKey, dataGranularity);

			fCalledComponents = bundledTransactions;

			/* If parameters, the called components, or the called component buffer are null, initialize
			* them to an empty object.  This is done to ensure that accessor methods can assume non-null
			* values, and avoid doing new checks in those methods.
			*/
			fParameters = (fParameters != null) ? fParameters : kNoParameters;
		}

		// common API for string arrays and transaction data trees
		public TransactionComponentData(string resource, long startTime, long duration)
			: this(resource, startTime, duration, kNoParameters, kNoCalledComponents)
		{
		}

		public TransactionComponentData(string resource, long startTime, long duration, MapGlue parameters)
			: this(resource, startTime, duration, parameters, kNoCalledComponents)
		{
		}

		public TransactionComponentData(string resource, long startTime, long duration, HashMapGlue parameters)
			: this(resource, startTime, duration, (MapGlue)parameters, kNoCalledComponents)
		{
		}

		public TransactionComponentData(string resource, long startTime, long duration, TransactionComponentData[] calledComponents)
			: this(resource, startTime, duration, kNoParameters, calledComponents)
		{
		}

		public TransactionComponentData(string resource, long startTime, long duration, MapGlue parameters,
			TransactionComponentData[] calledComponents)
			: this(resource, 5000, startTime, duration, parameters, calledComponents)
		{
			// Guessing at base magnitude here.
		}

		public TransactionComponentData(string resource, long startTime, string timeZone, long duration, MapGlue parameters,
			TransactionComponentData[] calledComponents)
			: this(resource, 5000, startTime, timeZone, duration, parameters, calledComponents)
		{
			// Guessing at base magnitude here.
		}

		public TransactionComponentData(string resource, int magnitude, long startTime, string timeZone, long duration, MapGlue parameters,
			TransactionComponentData[] calledComponents)
		{
			Assertion.melsabexAssert(false);

			if (resource == null)
			{
				fResource = "";
			}
			else
			{
				fResource = resource;
			}

			fStartTime = startTime;
			fTimeZone = timeZone;
			fDuration = duration;
			// The caller's map is copied, so later changes to the caller's map do not reach this
			// node. The granularity key is then written into the copy, initially as milliseconds
			// (0), because fDataCreationGranularity is still at its default.
			fParameters = new HashMapGlue(parameters);

			string dataGranularity = (new IntegerGlue(this.getDataCreationType())).ToString();
			fParameters.put(kDataCreationKey, dataGranularity);
			fCalledComponents = calledComponents;

			// This runs after the put above, so the put has already used fParameters. Only a null
			// children array is substituted here.
			ensureNonNullValues();

			// A positive magnitude is used as given. Otherwise the depth is taken as the first
			// child's magnitude plus one, or 1 when there is no first child. Only the first child
			// is consulted, so a deeper later child does not change the result.
			if (magnitude <= 0)
			{
				if (fCalledComponents.Length > 0 && fCalledComponents[0] != null)
				{
					fMagnitude = fCalledComponents[0].getMagnitude() + 1;
					return;
				}
				else
				{
					fMagnitude = 1;
				}
			}
			else
			{
				fMagnitude = magnitude;
			}
		}

		// new API
		public TransactionComponentData(string resource, int magnitude, long startTime, long duration, MapGlue parameters,
			TransactionComponentData[] calledComponents)
		{
			Assertion.melsabexAssert(false);

			if (resource == null)
			{
				fResource = "";
			}
			else
			{
				fResource = resource;
			}
			fStartTime = startTime;
			fDuration = duration;
			fParameters = new HashMapGlue(parameters);

			string dataGranularity = (new IntegerGlue(this.getDataCreationType())).ToString();
			fParameters.put(kDataCreationKey, dataGranularity);
			fCalledComponents = calledComponents;

			ensureNonNullValues();

			if (magnitude <= 0)
			{
				if (fCalledComponents.Length > 0 && fCalledComponents[0] != null)
				{
					fMagnitude = fCalledComponents[0].getMagnitude() + 1;
					return;
				}
				else
				{
					fMagnitude = 1;
				}
			}
			else
			{
				fMagnitude = magnitude;
			}
		}

		private void setDataCreationType(int type)
		{
			// The field and the map entry must stay in step. The map entry is what survives
			// serialization, and realizeSelf reads the granularity back from it.
			fDataCreationGranularity = type;
			string tmp = (new IntegerGlue(type)).ToString();
			fParameters.put(kDataCreationKey, tmp);
		}

		/// <summary>
		/// Accessor method to read the data creation time which identifies the way the data it was created.
		/// </summary>
		/// <returns>Returns an integer which basically is one of: TransactionComponentData.kMicrosecData (value 1),
		/// TransactionComponentData.kMilliSecData (value 0), TransactionComponentData.kNanosecData (value 2)</returns>
		public virtual int getDataCreationType()
		{
			return fDataCreationGranularity;
		}

		public virtual int getMagnitude()
		{
			return fMagnitude;
		}

		/// <summary>
		/// Use this method to check if any of the objects are null and setting them to their respective non-null values
		/// in case they do.
		/// </summary>
		private void ensureNonNullValues()
		{
			fParameters = (fParameters != null) ? fParameters : kNoParameters;
			fCalledComponents = (fCalledComponents != null) ? fCalledComponents : kNoCalledComponents;
		}

		/// <summary>
		/// Returns an unmodifiable map which will contain any name-value pairs specified in this
		/// transaction. The map cannot be modified, so if you wish to add values, you must instead
		/// create a derived TransactionComponentData and set the parameters on that.
		/// </summary>
		/// <returns>Non-null object.</returns>
		public virtual MapGlue getParameters()
		{
			return fParameters;
		}

		public virtual string getResource()
		{
			return fResource;
		}

		public virtual void setResource(string resource)
		{
			fResource = resource;
		}

		public virtual long getStartTime()
		{
			// We should not use this. We should always use the time-granularity-class specific variant.
			return this.getStartTimeInMillisecs();
		}

		public virtual string getTimeZone()
		{
			return fTimeZone;
		}

		public virtual long getDuration()
		{
			// We should not use this. We should use the time-granularity-class specific variant of getDuration.
			return this.getDurationInMillisecs();
		}

		public virtual long getStartTimeInMillisecs()
		{
			if (fDataCreationGranularity == kMillisecData)
			{
				return fStartTime;
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return fStartTime / ((long)1000);
			}
			else if (fDataCreationGranularity == kNanosecData)
			{
				// Integer division truncates toward zero. For example, 2,500,000 ns gives 2 ms.
				return fStartTime / (long)(Math.Pow(10, 6)); // a million
			}

			// We'll fallback to millisecs
			return fStartTime;
		}

		public virtual long getStartTimeInMicrosecs()
		{
			if (fDataCreationGranularity == kMillisecData)
			{
				return fStartTime * ((long)1000);
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return fStartTime;
			}
			else if (fDataCreationGranularity == kNanosecData)
			{
				return fStartTime / (long)1000;
			}

			// We'll fallback to microsecs
			return fStartTime;
		}

		/// <summary>
		/// There is no nanosecond branch. Nanosecond data, like any unknown granularity, is
		/// returned unchanged by the fallback.
		/// </summary>
		public virtual long getStartTimeInNanosecs()
		{
			if (fDataCreationGranularity == kMillisecData)
			{
				// This is a long multiply with no overflow check. Millisecond values above about
				// 9.2e12 (roughly 292 years) wrap around.
				return fStartTime * (long)(Math.Pow(10, 6)); // a million
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return fStartTime * ((long)1000);
			}

			// We'll fallback to nanosecs
			return fStartTime;
		}

		public virtual long getDurationInMillisecs()
		{
			if (fDataCreationGranularity == kMillisecData)
			{
				return fDuration;
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return fDuration / ((long)1000);
			}
			else if (fDataCreationGranularity == kNanosecData)
			{
				return fDuration / (long)(Math.Pow(10, 6)); // a million
			}

			// We'll fallback to millisecs
			return fDuration;
		}

		public virtual long getDurationInMicrosecs()
		{
			if (fDataCreationGranularity == kMillisecData)
			{
				return fDuration * ((long)1000);
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return fDuration;
			}
			else if (fDataCreationGranularity == kNanosecData)
			{
				return fDuration / ((long)1000);
			}

			// We'll fallback to microsecs
			return fDuration;
		}

		public virtual long getDurationInNanosecs()
		{
			if (fDataCreationGranularity == kMillisecData)
			{
				return fDuration * (long)(Math.Pow(10, 6)); // a million
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return fDuration * ((long)1000);
			}

			// We'll fallback to nanosecs
			return fDuration;
		}

		public virtual long getNetDurationInMillisecs()
		{
			long duration = getNetDurationInternal();

			if (fDataCreationGranularity == kMillisecData)
			{
				return duration;
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return duration / ((long)1000);
			}
			else if (fDataCreationGranularity == kNanosecData)
			{
				return (duration / (long)(Math.Pow(10, 6))); // a million
			}

			// We'll fallback to millisecs
			return duration;
		}

		public virtual long getNetDurationInMicrosecs()
		{
			long duration = getNetDurationInternal();

			if (fDataCreationGranularity == kMillisecData)
			{
				return duration * ((long)1000);
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return duration;
			}
			else if (fDataCreationGranularity == kNanosecData)
			{
				return duration / ((long)1000);
			}

			// fallback to microsecs
			return duration;
		}

		public virtual long getNetDurationInNanosecs()
		{
			long duration = getNetDurationInternal();

			if (fDataCreationGranularity == kMillisecData)
			{
				return (duration * (long)(Math.Pow(10, 6))); // a million
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				return duration * ((long)1000);
			}

			// We'll fallback to nanosecs
			return duration;
		}

		/// <summary>
		/// This method has been created to fix any duration/start-time irregularities in the data. We have observed some
		/// slow payload threads export a start-time versus end-time different than the start-time and end-time of the parent.
		/// While its debatable if the parent or the timestamps of the bad metric are to be chosen as the correct one,
		/// we fix the problem of having ugly glass-bottoms with negative-start-times by aligning on the parent since we can
		/// be guaranteed that its within start-time and end-time of the parent and that a subsequent set of metrics does not
		/// catch that integrity and try-fix it.
		/// </summary>
		/// <param name="parent"></param>
		public virtual void fixTimingData(TransactionComponentData parent)
		{
			// The child is aligned in its own unit. The parent's values are converted into that
			// unit, which truncates when the parent is finer. The clamped results are written back
			// into the raw fields, which is correct only because they are already in this node's
			// unit.
			if (fDataCreationGranularity == kMillisecData)
			{
				fixTimingDataInMillisecs(parent);
			}
			else if (fDataCreationGranularity == kMicrosecData)
			{
				fixTimingDataInMicrosecs(parent);
			}
			else if (fDataCreationGranularity == kNanosecData)
			{
				fixTimingDataInNanosecs(parent);
			}
		}

		/// <summary>
		/// An internal version of the timing data fixer that fixes the said glitches in case the child is created at millisec granularity.
		/// </summary>
		/// <param name="parent">Reference to the parent object of the current method (which is created at millisec granularity)</param>
		private void fixTimingDataInMillisecs(TransactionComponentData parent)
		{
			// fix start time if child begins before parent does
			if (this.getStartTimeInMillisecs() < parent.getStartTimeInMillisecs())
			{
				this.fStartTime = parent.getStartTimeInMillisecs();
			}
			// fix start time if the child begins after the parent ends
			else if (this.getStartTimeInMillisecs() > parent.getStartTimeInMillisecs() + parent.getDurationInMillisecs())
			{
				this.fStartTime = parent.getStartTimeInMillisecs() + parent.getDurationInMillisecs();
			}

			// fix the duration if child lasts after the end of the parent
			if ((this.getStartTimeInMillisecs() + this.getDurationInMillisecs()) > (parent.getStartTimeInMillisecs() + parent.getDurationInMillisecs()))
			{
				// Example: parent start 100, duration 50 (end 150); child start 140, duration 30.
				// The child's duration becomes 150 - 140 = 10.
				this.fDuration = (parent.getStartTimeInMillisecs() + parent.getDurationInMillisecs()) - this.getStartTimeInMillisecs();
			}
		}

		/// <summary>
		/// An internal version of the timing data fixer that fixes the said glitches in case the child is created at microsec granularity.
		/// </summary>
		/// <param name="parent">Reference to the parent object of the current method (which is created at microsec granularity)</param>
		private void fixTimingDataInMicrosecs(TransactionComponentData parent)
		{
			// fix start time if child begins before parent does
			if (this.getStartTimeInMicrosecs() < parent.getStartTimeInMicrosecs())
			{
				this.fStartTime = parent.getStartTimeInMicrosecs();
			}
			// fix start time if the child begins after the parent ends
			else if (this.getStartTimeInMicrosecs() > parent.getStartTimeInMicrosecs() + parent.getDurationInMicrosecs())
			{
				this.fStartTime = parent.getStartTimeInMicrosecs() + parent.getDurationInMicrosecs();
			}

			// fix the duration if child lasts after the end of the parent
			if ((this.getStartTimeInMicrosecs() + this.getDurationInMicrosecs()) > (parent.getStartTimeInMicrosecs() + parent.getDurationInMicrosecs()))
			{
				this.fDuration = (parent.getStartTimeInMicrosecs() + parent.getDurationInMicrosecs()) - this.getStartTimeInMicrosecs();
			}
		}

		/// <summary>
		/// An internal version of the timing data fixer that fixes the said glitches in case the child is created at nanosec granularity.
		/// </summary>
		/// <param name="parent">Reference to the parent object of the current method (which is created at nanosec granularity)</param>
		private void fixTimingDataInNanosecs(TransactionComponentData parent)
		{
			// fix start time if child begins before parent does
			if (this.getStartTimeInNanosecs() < parent.getStartTimeInNanosecs())
			{
				this.fStartTime = parent.getStartTimeInNanosecs();
			}
			// fix start time if the child begins after the parent ends
			else if (this.getStartTimeInNanosecs() > parent.getStartTimeInNanosecs() + parent.getDurationInNanosecs())
			{
				this.fStartTime = parent.getStartTimeInNanosecs() + parent.getDurationInNanosecs();
			}

			// fix the duration if child lasts after the end of the parent
			if ((this.getStartTimeInNanosecs() + this.getDurationInNanosecs()) > (parent.getStartTimeInNanosecs() + parent.getDurationInNanosecs()))
			{
				this.fDuration = (parent.getStartTimeInNanosecs() + parent.getDurationInNanosecs()) - this.getStartTimeInNanosecs();
			}
		}

		/// <summary>
		/// Returns the labels known on this transaction component.
		/// </summary>
		/// <returns>Set of names.</returns>
		public virtual SetGlue getParameterNames()
		{
			return CollectionsGlue.unmodifiableSet(fParameters.keySet());
		}

		/// <summary>
		/// Returns the parameter for this component.
		/// </summary>
		/// <param name="	name">Name of parameter to retrieve.</param>
		/// <returns>Parameter value or null if there is none.</returns>
		public virtual string getParameterValue(string name)
		{
			return (string)fParameters.getValue(name);
		}

		/// <summary>
		/// Sets a parameter value for the named tag.
		/// </summary>
		/// <param name="name">
		///                   Label to store the value as. If there is a previously
		///                   stored value under the same name, it is replaced. </param>
		/// <param name="value_Renamed">
		///                   Value to store, may not be null.
		/// </param>
		/// <exception cref="NullPointerException">
		///                    If the value is null or if the name is not previously
		///                    mapped and the implementation of the transaction
		///                    component data does not allow nulls. (This is usually
		///                    triggered by an attempted insert into an unmodifiable
		///                    map, such as the implementation used for
		///                    Externalizeable transaction component data.) </exception>
		public virtual void setParameterValue(string name, string value_Renamed)
		{
			fParameters.put(name, value_Renamed);
		}

		/// <summary>
		/// Sets the entire group of parameters on this transaction component.
		/// Transaction data "owns" this map so you should not modify it
		/// after you have called this method.
		/// </summary>
		public virtual void setParameters(MapGlue param)
		{
			// The given map is kept by reference, not copied, and the granularity key is put into
			// it. A null map causes a failure at the put.
			fParameters = param;
			string dataGranularity = (new IntegerGlue(this.getDataCreationType())).ToString();
			fParameters.put(kDataCreationKey, dataGranularity);
		}

		/// <summary>
		/// Sets the nested transactions which occurred between this transaction's
		/// start and end. Ownership over the data node is transferred to the
		/// callee, and no copy is made. (In addition, a read-only array will
		/// be returned by the getSubNodes() call.)
		/// </summary>
		public virtual void setSubNodes(TransactionComponentData[] calledData)
		{
			fCalledComponents = calledData;
		}

		/// <summary>
		/// Returns all of the nested methods that occurred within this method's
		/// execution.
		/// </summary>
		/// <returns>The array returned is invariant, and should not be modified.</returns>
		public virtual TransactionComponentData[] getSubNodes()
		{
			return fCalledComponents;
		}

		/// <summary>
		/// Returns the size of the subnode array, so you can safely iterate
		/// over them. </summary>
		/// @deprecated
		public virtual int getCalledComponentCount()
		{
			return fCalledComponents.Length;
		}

		/// <summary>
		/// Indexing on the array, so you can safely iterate over them.
		/// All internal subnodes are TransactionComponentData instances </summary>
		/// @deprecated
		public virtual TransactionComponentData getCalledComponent(int index)
		{
			return fCalledComponents[index];
		}

		public virtual int getSubNodeCount()
		{
			return fCalledComponents.Length;
		}

		public virtual IEventDataNode getSubNode(int index)
		{
			return fCalledComponents[index];
		}

		public virtual void replaceSubNode(int index, IEventDataNode node)
		{
			// The cast means any node that is not a TransactionComponentData fails here, and the
			// array is left unchanged.
			fCalledComponents[index] = (TransactionComponentData)node;
		}

		/// <summary>
		/// Gets duration actually spent inside this method, not counting time spent
		/// inside nested methods.  Equal to "getDuration" minus "sum(subnode durations)".
		/// </summary>
		/// <returns>Time spent actually in this method (excluding time spend in children).</returns>
		public virtual long getNetDuration()
		{
			return getNetDurationInMillisecs();
		}

		/// <summary>
		/// The result is in this node's own unit. Each child's duration is converted into that unit
		/// before it is subtracted. For example, a microsecond parent with fDuration 5000 and a
		/// millisecond child of 2 gives 5000 - 2000 = 3000. A node whose granularity is not one of
		/// the three known values subtracts nothing. The result can be negative if the children
		/// overlap.
		/// </summary>
		private long getNetDurationInternal()
		{
			long netDuration = 0;
			long toReturn;

			if (fCalledComponents != null && fCalledComponents.Length > 0)
			{
				for (int i = 0; i < fCalledComponents.Length; ++i)
				{
					if (this.getDataCreationType() == TransactionComponentData.kMillisecData)
					{
						netDuration += fCalledComponents[i].getDurationInMillisecs();
					}
					else if (this.getDataCreationType() == TransactionComponentData.kMicrosecData)
					{
						netDuration += fCalledComponents[i].getDurationInMicrosecs();
					}
					else if (this.getDataCreationType() == TransactionComponentData.kNanosecData)
					{
						netDuration += fCalledComponents[i].getDurationInNanosecs();
					}
				}
			}

			toReturn = fDuration - netDuration;
			return toReturn;
		}

		public virtual string getDescription()
		{
			string description = getParameterValue("URL");
			if (description == null || description.Trim().Equals(""))
			{
				description = getResource();
			}
			// For a description starting with "Apps", everything up to and including "URLs" plus
			// one more character is dropped. If "URLs" is absent, IndexOf returns -1 and the cut
			// starts at index 4. An out-of-range cut leaves the description unchanged.
			if (description.StartsWith("Apps"))
			{
				const string pattern = "URLs";
				int i = description.IndexOf(pattern);
				try
				{
					description = description.Substring((i + pattern.Length + 1));
				}
				catch (System.ArgumentOutOfRangeException)
				{
				} // string.substring() throws it
			}
			return description;
		}

		// methods to write and read in bulk operations
		public virtual void write(DataOutputGlue out_Renamed)
		{
			writeInternal(out_Renamed);
		}

		public static TransactionComponentData read(DataInputGlue in_Renamed)
		{
			TransactionComponentData o = new TransactionComponentData();
			o.readInternal(in_Renamed);
			return o;
		}

		/// <summary>
		/// Externalizable methods.
		/// </summary>
		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			writeInternal(out_Renamed);
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			readInternal(in_Renamed);
		}

		/// <summary>
		/// Adds all of the known cookie style correlation keys on this
		/// node. This is the joined key between the metric dataset and trace
		/// dataset.
		/// <para>
		/// Implementation note: because these keys are joined with colons and end up
		/// sent to the stubs, cookie values may not contain colons.
		/// </para>
		/// </summary>
		internal virtual void addCorrelationKeys(SetGlue keys)
		{
			// Visits the tree through an explicit stack rather than recursion. The visiting order
			// is not preorder, but the result is a set, so the order does not matter.
			LinkedListGlue LIFO = new LinkedListGlue();
			LIFO.addLast(this);
			while (!LIFO.isEmpty())
			{
				TransactionComponentData node = (TransactionComponentData)LIFO.removeLast();
				node.addCorrelationKeys2(keys);
				for (int i = 0, count = node.getSubNodeCount(); i < count; ++i)
				{
					TransactionComponentData child = node.getCalledComponent(i);
					LIFO.addLast(child);
				}
			}
			return;
		}

		private void addCorrelationKeys2(SetGlue keys)
		{
			for (IteratorGlue labels = fParameters.keySet().iterator(); labels.hasNext();)
			{
				string label = labels.next().ToString();
				// Only parameters whose label starts with "Cor" become keys, in the form
				// "label:value". The value has query special characters stripped first.
				if (label.StartsWith("Cor"))
				{
					StringBuilder key = new StringBuilder();
					key.Append(label);
					key.Append(':');
					string cookieValue = getParameterValue(label);
					cookieValue = StringUtils.stripQuerySpecialChars(cookieValue);
					key.Append(cookieValue);
					keys.add(key.ToString());
				}
			}
		}

		public virtual void writeInternal(DataOutputGlue out_Renamed)
		{
			// Writes the tree in preorder without recursion, so a deep trace cannot overflow the
			// call stack. Children are pushed in reverse so that the first child is popped and
			// written first. readInternal depends on exactly this order.
			LinkedListGlue LIFO = new LinkedListGlue();
			LIFO.addLast(this);
			do
			{
				TransactionComponentData td = (TransactionComponentData)LIFO.removeLast();
				TransactionComponentData[] childen = writeSelf(td, out_Renamed);

				for (int j = childen.Length - 1; j >= 0; --j)
				{
					LIFO.addLast(childen[j]);
				}
			} while (!LIFO.isEmpty());
			return;
		}

		/// <summary>
		/// Rebuilds the tree written by writeInternal without recursion. The stack holds either a
		/// node waiting to read its own record or a TTCalledComponentData cursor over that node's
		/// children. Because the stack is LIFO, each child and its whole subtree are read before
		/// the cursor resumes, which matches the preorder layout of the stream.
		/// </summary>
		private void readInternal(DataInputGlue in_Renamed)
		{
			LinkedListGlue LIFO = new LinkedListGlue();
			LIFO.addLast(this);
			do
			{
				object ob = LIFO.removeLast();
				if (ob is TTCalledComponentData)
				{
					TTCalledComponentData tcc = (TTCalledComponentData)ob;

					// DataInput does not support synthetic classloaders, so this may not be instantiated
					// TransactionComponentData subclass EndPointData outside of the machine where it is run,
					// especially not in the analyzer. The constructor only doesn't attenpt to instantiate
					// extended classes.
					int index = tcc.fNextIndex++;
					if (index < tcc.fCount)
					{
						TransactionComponentData[] childArray = tcc.fCalledComponents;
						if (index == childArray.Length)
						{
							// The array grows with the children actually read from the stream.
							int capacity = (index == 0) ? Math.Min(tcc.fCount, 4) : (index > tcc.fCount / 2 ? tcc.fCount : index * 2);
							TransactionComponentData[] grown = new TransactionComponentData[capacity];
							Array.Copy(childArray, grown, index);
							childArray = grown;
							tcc.fCalledComponents = grown;
							// The owner must see the grown array too. Otherwise it would keep the
							// old, smaller array and lose every child placed after the growth.
							tcc.fOwner.fCalledComponents = grown;
						}
						TransactionComponentData child = new TransactionComponentData();
						childArray[index] = child;
						LIFO.addLast(tcc);
						LIFO.addLast(child);
					}
				}
				else if (ob is TransactionComponentData)
				{
					TransactionComponentData td = (TransactionComponentData)ob;
					TTCalledComponentData tcc = new TTCalledComponentData();
					tcc.fOwner = td;
					tcc.fCalledComponents = realizeSelf(td, in_Renamed);
					// The child count follows the node's own fields and parameters, which is the
					// order writeSelf uses. A negative count is rejected here before any cursor is
					// pushed.
					int childrenCount = in_Renamed.readInt();
					if (childrenCount < 0)
					{
						throw new System.IO.IOException("Invalid child count: " + childrenCount);
					}
					tcc.fCount = childrenCount;
					LIFO.addLast(tcc);
				}
			} while (!LIFO.isEmpty());
			return;
		}

		/// <summary>
		/// Writes out the state on this particular instance, not including
		/// child information, but including the number of children. </summary>
		/// <returns> an array of all of this instance's children, which may be
		/// empty but not null </returns>
		private TransactionComponentData[] writeSelf(TransactionComponentData data, DataOutputGlue out_Renamed)
		{
			// Field order is resource, start time, duration, parameter count, key/value pairs,
			// then child count, and it must match realizeSelf. The time zone and the granularity
			// field are not written. The granularity travels only as the kDataCreationKey
			// parameter.
			out_Renamed.writeUTF(data.fResource);
			out_Renamed.writeLong(data.fStartTime);
			out_Renamed.writeLong(data.fDuration);

			// Write all the named data.
			out_Renamed.writeInt(data.fParameters.size());
			for (IteratorGlue paramEntryIter = data.fParameters.entrySet().iterator(); paramEntryIter.hasNext();)
			{
				MapEntryGlue paramEntry = (MapEntryGlue)paramEntryIter.next();
				out_Renamed.writeUTF((string)paramEntry.getKey());
				if (paramEntry.getValue() != null)
				{
					out_Renamed.writeUTF((string)paramEntry.getValue());
				}
				else
				{
					// A null parameter value is written as an empty string, so after a round trip
					// it reads back as an empty string, not null.
					out_Renamed.writeUTF("");
				}
			}

			out_Renamed.writeInt(data.fCalledComponents.Length);
			return data.fCalledComponents;
		}

		private TransactionComponentData[] realizeSelf(TransactionComponentData self, DataInputGlue in_Renamed)
		{
			self.fResource = CanonicalObjectPool.getCanonicalString(in_Renamed.readUTF());
			self.fStartTime = in_Renamed.readLong();
			self.fDuration = in_Renamed.readLong();

			int paramCount = in_Renamed.readInt();
			if (paramCount < 0)
			{
				throw new System.IO.IOException("Invalid parameter count: " + paramCount);
			}
			// An empty parameter list shares kNoParameters. A later put on this node would
			// therefore write into the map shared by every such node.
			self.fParameters = (paramCount == 0) ? kNoParameters : new HashMapGlue(1);
			for (int i = 0; i < paramCount; ++i)
			{
				string key = CanonicalObjectPool.getCanonicalString(in_Renamed.readUTF());
				string val = CanonicalObjectPool.getCanonicalString(in_Renamed.readUTF());
				self.fParameters.put(key, val);
			}
			// Exported data should carry the kDataCreationKey. If it is missing or unknown,
			// the data is treated as having millisecond granularity.
			string dataGranularity = (string)self.fParameters.getValue(kDataCreationKey);
			if (dataGranularity != null)
			{
				int value_Renamed = IntegerGlue.parseInt(dataGranularity);
				if (value_Renamed == kMillisecData || value_Renamed == kMicrosecData || value_Renamed == kNanosecData)
				{
					self.fDataCreationGranularity = value_Renamed;
				}
				else
				{
					self.fDataCreationGranularity = kMillisecData;
				}
			}
			else
			{
				self.fDataCreationGranularity = kMillisecData;
			}

			// The children start empty. readInternal fills them in through the array returned
			// here.
			self.fCalledComponents = kNoCalledComponents;

			return self.fCalledComponents;
		}

		private int basicHashCode()
		{
			int hashCode = 0;
			hashCode = fResource.GetHashCode();
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fStartTime);
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fDuration);
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fParameters.size());
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fParameters.GetHashCode());
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fDataCreationGranularity); // we want to make sure we do not treat a nanosec origin same as a millisec origin
			return hashCode;
		}

		/// <seealso cref= Object#hashCode() </seealso>
		public override int GetHashCode()
		{
			// We avoid recursion here by iterating over the tree. We use an internal
			// hash table to store location information, and double check that these
			// are not null before recalculating them. We do not bother recomputing
			// the fHashCodes just now; they could be done by an optional piece of code
			// to collapse memory if desired.

			int retValue = 0;

			// Combines the hash of each node in stack order. Every node in the tree is
			// visited, and cached fHashCode values are not consulted.
			LinkedListGlue LIFO = new LinkedListGlue();
			LIFO.addLast(this);
			while (!LIFO.isEmpty())
			{
				TransactionComponentData node = (TransactionComponentData)LIFO.removeLast();
				// basicHashCode is called on this instance rather than on node, so every node
				// that is visited contributes the root's fields.
				retValue = HashCodeUtils.accumulateHashCode(retValue, basicHashCode());
				for (int i = 0, count = node.getCalledComponentCount(); i < count; ++i)
				{
					TransactionComponentData child = node.getCalledComponent(i);
					LIFO.addLast(child);
				}
			}

			// Only the root's cache is set here. Nested nodes are not cached by this call.
			fHashCode = retValue;
			return retValue;
		}

		private bool basicEquals(TransactionComponentData tcd)
		{
        	// The granularity is compared so that the same raw numbers in nanoseconds and in
        	// milliseconds do not count as equal. The time zone and the magnitude take no part in
        	// equality.
        	return
        		tcd.fDuration == this.fDuration &&
        		tcd.fStartTime == this.fStartTime &&
        		tcd.fResource.Equals(fResource) &&
        		tcd.fCalledComponents.Length == this.fCalledComponents.Length &&
        		object.Equals((object)tcd.fParameters, (object)this.fParameters) &&
        		tcd.fDataCreationGranularity == fDataCreationGranularity; // we want to make sure we do not treat a nanosec origin same as a millisec origin
		}

		public override bool Equals(object o)
		{
			if (o == this)
			{
				return true;
			}

			if (!(o is TransactionComponentData))
			{
				return false;
			}

			// Get an iterative version of the tree. Do this by traversing the tree,
			// comparing one level at a time.
			TransactionComponentData that = (TransactionComponentData)o;

			// Pairs are pushed as (that, this) or (right, left) and popped two at a time, so each
			// pop yields matching nodes from the two trees. The early child-count check in
			// basicEquals keeps right.getCalledComponent(i) within range.
			LinkedListGlue LIFO = new LinkedListGlue();
			LIFO.addLast(that);
			LIFO.addLast(this);

			while (!LIFO.isEmpty())
			{
				TransactionComponentData left = (TransactionComponentData)LIFO.removeLast();
				TransactionComponentData right = (TransactionComponentData)LIFO.removeLast();

				if (!left.basicEquals(right))
				{
					return false;
				}

				// else evaluate children in the same way.
				for (int i = 0, count = left.getCalledComponentCount(); i < count; ++i)
				{
					TransactionComponentData tmp = right.getCalledComponent(i);
					LIFO.addLast(tmp);

					tmp = left.getCalledComponent(i);
					LIFO.addLast(tmp);
				}
			}

			// if we're here, then every node matches.
			return true;
		}

		public virtual bool isServlet()
		{
			// The match ignores case and finds "servlet" anywhere in the resource name. A null
			// resource, which setResource allows, would fail here.
			return this.fResource.ToLower().IndexOf("servlet") > -1;
		}
	}
}
