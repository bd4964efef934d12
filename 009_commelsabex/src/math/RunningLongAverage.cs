namespace com.melsabex.math
{
	/// <summary>
	/// The average, count, minimum and maximum of a stream of long values, fed one value at a
	/// time or one already averaged group at a time (weighted by its count).
	/// </summary>
	public class RunningLongAverage
	{
		private long fTotal;
		private long fCount;
		private long fMinimum;
		private long fMaximum;

		public RunningLongAverage()
		{
		}

		/// <summary>Adds one value.</summary>
		public virtual void combineValue(long value)
		{
			combineValue(value, 1, value, value);
		}

		/// <summary>
		/// Adds a group of count values whose average, minimum and maximum are given; an empty
		/// group changes nothing.
		/// </summary>
		public virtual void combineValue(long average, long count, long minimum, long maximum)
		{
			if (count <= 0)
			{
				return;
			}
			if (fCount == 0)
			{
				fMinimum = minimum;
				fMaximum = maximum;
			}
			else
			{
				if (minimum < fMinimum)
				{
					fMinimum = minimum;
				}
				if (maximum > fMaximum)
				{
					fMaximum = maximum;
				}
			}
			fTotal += average * count;
			fCount += count;
		}

		/// <summary>The average so far, truncated toward zero; 0 when there are no values.</summary>
		public virtual long getAverage()
		{
			return fCount == 0 ? 0 : fTotal / fCount;
		}

		public virtual long getCount()
		{
			return fCount;
		}

		public virtual long getMinimum()
		{
			return fMinimum;
		}

		public virtual long getMaximum()
		{
			return fMaximum;
		}

		/// <summary>Restarts the minimum and maximum from the average; the values stay counted.</summary>
		public virtual void resetMinMax()
		{
			fMinimum = getAverage();
			fMaximum = fMinimum;
		}

		/// <summary>Forgets every value.</summary>
		public virtual void reset()
		{
			fTotal = 0;
			fCount = 0;
			fMinimum = 0;
			fMaximum = 0;
		}
	}
}
