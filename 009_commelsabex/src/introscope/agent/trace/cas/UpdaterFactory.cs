/*
 * Hands out one shared instance of each of five IUpdater strategies. Each strategy applies a
 * measurement to an IGathererElement in its own way: combining the value, combining its negation,
 * replacing it, or only counting up or down at a given time. The strategy classes hold no fields,
 * so a single instance can serve all callers. In every four-argument update the end time is
 * ignored and only the start time reaches the element.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
	public class UpdaterFactory
	{
		private static readonly IUpdater kNonCombiningUpdater = new NonCombiningUpdater();

		/// <summary>
		/// Inside UpdaterFactory this resolves to the nested Updater class, not the abstract
		/// Updater of the same namespace.
		/// </summary>
		private static readonly IUpdater kUpdater = new Updater();

		private static readonly IUpdater kSubtractingUpdater = new SubtractingUpdater();

		private static readonly IUpdater kDecreaser = new Decreaser();

		private static readonly IUpdater kIncreaser = new Increaser();

		public static IUpdater getCombiningUpdater()
		{
			return kUpdater;
		}

		public static IUpdater getSubtractingUpdater()
		{
			return kSubtractingUpdater;
		}

		public static IUpdater getDecreasingUpdater()
		{
			return kDecreaser;
		}

		public static IUpdater getIncreasingUpdater()
		{
			return kIncreaser;
		}

		public static IUpdater getNonCombiningUpdater()
		{
			return kNonCombiningUpdater;
		}

		internal sealed class Increaser : IUpdater
		{

			/// <summary>
			/// The value is ignored. Only the start time is passed to increase.
			/// </summary>
			public void update(IGathererElement element, long value, long startTime, long endTime)
			{
				element.increase(startTime);
			}

			public void update(IGathererElement repository, long value, long time)
			{
				repository.increase(time);
			}
		}

		internal sealed class Decreaser : IUpdater
		{

			public void update(IGathererElement element, long value, long startTime, long endTime)
			{
				// Mirrors Increaser: the value is dropped and the start time goes to decrease.
				element.decrease(startTime);
			}

			public void update(IGathererElement repository, long value, long time)
			{
				repository.decrease(time);
			}
		}

		internal sealed class Updater : IUpdater
		{

			public void update(IGathererElement element, long value, long startTime, long endTime)
			{
				// The value is combined first and the time second, in every combining strategy.
				element.combineValue(value);
				element.combineTime(startTime);
			}

			public void update(IGathererElement repository, long value, long time)
			{
				repository.combineValue(value);
				repository.combineTime(time);
			}
		}

		internal sealed class SubtractingUpdater : IUpdater
		{
			public void update(IGathererElement element, long value, long startTime, long endTime)
			{
				// The value is negated before it is combined, so a value of 5 combines -5. In an
				// unchecked context, negating long.MinValue yields long.MinValue again.
				element.combineValue(-1 * value);
				element.combineTime(startTime);
			}

			public void update(IGathererElement repository, long value, long time)
			{
				repository.combineValue(-1 * value);
				repository.combineTime(time);
			}
		}

		internal sealed class NonCombiningUpdater : IUpdater
		{

			public void update(IGathererElement element, long value, long startTime, long endTime)
			{
				// setValue replaces the stored value instead of combining it, while the time is
				// still combined as in the other strategies.
				element.setValue(value);
				element.combineTime(startTime);
			}

			public void update(IGathererElement repository, long value, long time)
			{
				repository.setValue(value);
				repository.combineTime(time);
			}
		}
	}

}
