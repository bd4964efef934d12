using System.Threading;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Two ints packed in one long (first in the high half, second in the low half), so that
	/// both change together in one compare-and-set: a value and the count of its updates, or a
	/// minimum and a maximum.
	/// </summary>
	public class DoubleIntInLong
	{
		private long fValue;

		public DoubleIntInLong()
		{
		}

		/// <summary>A copy of other's current pair.</summary>
		public DoubleIntInLong(DoubleIntInLong other)
		{
			fValue = Interlocked.Read(ref other.fValue);
		}

		public static int getFirst(long packed)
		{
			return (int) (packed >> 32);
		}

		public static int getSecond(long packed)
		{
			return (int) packed;
		}

		private static long pack(int first, int second)
		{
			return ((long) first << 32) | (uint) second;
		}

		public virtual int getFirst()
		{
			return getFirst(Interlocked.Read(ref fValue));
		}

		public virtual int getSecond()
		{
			return getSecond(Interlocked.Read(ref fValue));
		}

		public virtual void set_Renamed(int first, int second)
		{
			Interlocked.Exchange(ref fValue, pack(first, second));
		}

		public virtual void reset()
		{
			Interlocked.Exchange(ref fValue, 0);
		}

		/// <summary>Adds value to the first and counts one update in the second; returns the new first.</summary>
		public virtual int add(int value_Renamed)
		{
			while (true)
			{
				long current = Interlocked.Read(ref fValue);
				int first = getFirst(current) + value_Renamed;
				if (Interlocked.CompareExchange(ref fValue, pack(first, getSecond(current) + 1), current) == current)
				{
					return first;
				}
			}
		}

		/// <summary>add(1).</summary>
		public virtual int increase()
		{
			return add(1);
		}

		/// <summary>add(-1).</summary>
		public virtual int decrease()
		{
			return add(-1);
		}

		/// <summary>Widens the range: the first becomes at most value, the second at least value.</summary>
		public virtual void setMinMax(int value_Renamed)
		{
			while (true)
			{
				long current = Interlocked.Read(ref fValue);
				int min = getFirst(current);
				int max = getSecond(current);
				if (value_Renamed >= min && value_Renamed <= max)
				{
					return;
				}
				long next = pack(value_Renamed < min ? value_Renamed : min, value_Renamed > max ? value_Renamed : max);
				if (Interlocked.CompareExchange(ref fValue, next, current) == current)
				{
					return;
				}
			}
		}
	}
}
