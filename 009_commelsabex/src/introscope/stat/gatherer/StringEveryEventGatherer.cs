using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary> <p> The string every-event gatherer is probably the most important kind of gatherer.
	/// It is used to represent constant text that will appear in
	/// EVERY timeslice interval.</p>
	/// 
	/// <p> Use this gatherer to represent information such as:</p>
	/// <ul>
	/// <li> RMI Server names</li>
	/// <li> Database JDBC URLs</li>
	/// <li> HTTPRequest URLs, </li>
	/// <li> JDBC Caller Method Names</li>
	/// <li> Caller class names</li>
	/// <li> Callee class names</li>
	/// <li> ClassLoader class names</li>
	/// <li> and so on<li>
	/// </ul>
	/// <p> Examples of useful gatherers of this type include gatherers that contain
	/// class names and URLs. The encode the number of occurrences of this string
	/// over a time-slice. When combined with StatCGs they can be used to track
	/// the invocations of URLs that result in exceptions, or that occur at the
	/// beginning of user operations (and so on).</p>
	/// 
	/// </summary>
	public class StringEveryEventGatherer : AEveryEventGatherer
	{
        /// <summary>
        /// A List of the most recent Strings that have been accumulated so far,
        /// up to kAccumulatedStringsLimit of them, in order to provide a history
        /// of the strings we have received during this reporting period.
		/// </summary>
		private ListGlue fAccumulatedStrings;

		/// <summary>
		/// This is a flag that indicates that accumulated strings need to be cleared on the next
		/// insert.  It's a flag that's used to make sure we get only the strings for a single interval.
		/// </summary>
		private bool fClearStringsOnNextInsert;
    
		/// <summary>
		/// Only the newest five strings per interval are kept; the oldest is dropped when a sixth
		/// arrives.
		/// </summary>
		public const int kAccumulatedStringsLimit = 5;


	    /// <summary> <p> The basic constructor. You should subclass this constructor if you're
	    /// adding a class that allows you to count a kind of event that includes an associated string
	    /// value. You should also create a factory for these new every-event gatherers as discussed
	    /// in <a href="ESEStatistics.html#standard-counters"> the chapter about Standard Counters</a>.</p>
	    /// 
	    /// </summary>
	    /// <param name="startTimestamp">Start time of the first interval.
	    /// 
	    /// </param>
		public StringEveryEventGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			Assertion.melsabexAssert(false);
			fAccumulatedStrings = new ArrayListGlue(kAccumulatedStringsLimit);
		}
  

		/// <summary>
		/// This is a method specific to every event metrics.  It must be sent every time you want to note down the occurrence of some string.
		/// </summary>
		public virtual void  addString(string newString)
		{
			lock (this)
			{
				// This must run before the add: it either empties the list left from an earlier
				// interval, or makes room below the limit.
				this.clearOnInsert();
				fAccumulatedStrings.add(newString);
				noteDataIsPresent();
				newDataPointsReceived();
			}
		}
    
		/// <summary> Used by a gatherer to harvest results in the every-event gatherer. This is
		/// part of the protocol for the AEveryEventGatherer base class from which
		/// every-event gatherers are derived.
		/// </summary>
		protected internal override ATimeslicedValue[] doHarvestEveryEventArray(long when, BlameStackSnapshot blameStack)
		{
			ATimeslicedValue[] retvalArray;
			// There are three outcomes: absent data gives one absent value; present data with an
			// empty list gives one value without a string; otherwise there is one value per stored
			// string, oldest first.
			if (isDataAbsent())
			{
				retvalArray = new ATimeslicedValue[]{new StringTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true)};
			}
			else if (fAccumulatedStrings.size() == 0)
			{
				// no data -- usually an error!
				retvalArray = new ATimeslicedValue[]{new StringTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, false)};
			}
			else
			{
				retvalArray = new ATimeslicedValue[fAccumulatedStrings.size()];
				for (int i = 0; i < fAccumulatedStrings.size(); i++)
				{
					// Every element gets the same interval timestamps and blame stack.
					retvalArray[i] = new StringTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, (string) fAccumulatedStrings.getValue(i));
				}
			}

			return retvalArray;
		}

		/// <summary> Used by a gatherer to reset itself when new data has not been received for a long
		/// enough interval that it should not be carried forward. The accumulated strings are
		/// cleared on the next insert.
		/// </summary>
		/// 
		protected internal override void  doResetEveryEventGatherer(long when)
		{
			// The list is not cleared here, so a harvest before the next insert still sees the old
			// strings.
			fClearStringsOnNextInsert = true;
		}


		protected internal override void  doReinitialize()
		{
			// nothing to do for string gatherers
		}


		private void  clearOnInsert()
		{
			if (fClearStringsOnNextInsert)
			{
				fClearStringsOnNextInsert = false;
				// The list is cleared and the method returns, so the new string becomes the only
				// entry and the limit check is not needed.
				fAccumulatedStrings.clear();
				return ;
			}
			if (fAccumulatedStrings.size() >= kAccumulatedStringsLimit)
			{
				// Removing index 0 drops the oldest string, keeping the list at
				// kAccumulatedStringsLimit after the add.
				fAccumulatedStrings.remove(0);
			}
		}

		
		/// <summary> When building up aggregated data in a history, used to accept the value of
		/// a subordinate timesliced value and accumulate its string.
		/// </summary>
		protected internal override void  doAcceptAggregateTimeslicedValue(IMetricDataValue value_Renamed)
		{
			// Slices with no data points are skipped; each other slice contributes one string
			// through addString, with the same limit and clearing rules.
			if (value_Renamed.getDataPointCount() != 0)
			{
				StringTimeslicedValue typedValue = StringTimeslicedValue.checkedCast(value_Renamed);
				this.addString(typedValue.getString());
			}
		}
	}
}
