using com.melsabex.wilyassert;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary> <p> The string constant gatherer is used to represent any kind of
	/// constant text that you will add to your code. It lets you
	/// specify a string value that it harvests every time the time-slice
	/// interval elapses.</p>
	/// 
	/// <p> Examples of constant text strings include things such as the
	/// name of a datasource, a handle for a particular kind of user,
	/// and so on.</p>
	/// 
	/// </summary>
	public class StringConstantGatherer : AConstantGatherer
	{
        /// <summary>
        /// Value field.  This is actually "both" the keeper of the string
        /// and a flag for data absent; in this case, a null value for the
        /// string field doubles as the data absent flag.
        /// </summary>
		private string fValue;

		/// <summary> <p> The basic constructor for the string constant gatherer. After
		/// you create one of these gatherers you are expected to
		/// provide a string via the setStringValue() method.</p>
		/// 
		/// </summary>
		/// <param name="startTimestamp">Start time of the first interval.
		/// 
		/// </param>
		public StringConstantGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary> Constructor used by the framework in scenarios involving the cloning of
		/// a gatherer, for example, in SingleFlowManager.findOrCreateAs().
		/// 
		/// This constructor should be regarded as an internal API and may go away or change
		/// in the future.
		/// 
		/// </summary>
		public StringConstantGatherer(int typeCookie, long startTimestamp, string constantValue) : this(typeCookie, startTimestamp)
		{
		    // this exact call sequence is imposed by the assertion logic in AEveryEventGatherer
			noteDataIsPresent();
			// noteDataIsPresent must come before setStringValue. Passing null still marks the data
			// as present.
			setStringValue(constantValue);
		}

	
		/// <summary> Queries the current string out of the gatherer -- this does not
		/// present it in a format that's recursive (to all other strings).
		/// 
		/// </summary>
		public virtual string getStringValue()
		{
			return fValue;
		}
	
		/// <summary> <p> This method allows you to set the "next" string that will be
		/// returned by the gatherer after its connected histories harvest its
		/// value. This is the primary method you will use to interact with a
		/// string gatherer from your own code.</p>
		/// 
		/// </summary>
		public virtual void  setStringValue(string newValue)
		{
			// No lock; the data is marked present and the string is harvested as is.
			if (isDataAbsent())
			{
				noteDataIsPresent();
			}
			fValue = newValue;
		}
		
		
		/// <summary> Harvests the current string together with the timestamps of the
		/// current interval. This is part of the protocol for AConstantGatherer.
		/// </summary>
		protected internal override ATimeslicedValue doConstantHarvest(long when, BlameStackSnapshot blameStack)
		{
			// An absent slice is reported even when a string has been set, if the base class says
			// data is absent.
			if (isDataAbsent())
			{
				return new StringTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true);
			}
			return new StringTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, getStringValue());
		}

		/// <summary> Used by subclasses to adjust their state when a combining gatherer adds a
		/// sub-time-slice to itself -- used to combined timeslices when the history
		/// gatherer batches events into longer timeslices internally.  This is part of
		/// aggregation support.
		/// </summary>
		protected internal override void  doAcceptAggregateTimeslicedValue(IMetricDataValue value_Renamed)
		{
			StringTimeslicedValue typedValue = StringTimeslicedValue.checkedCast(value_Renamed);
			// The aggregated string replaces the current one; the last slice accepted wins.
			setStringValue(typedValue.getString());
		}
	}	
}
