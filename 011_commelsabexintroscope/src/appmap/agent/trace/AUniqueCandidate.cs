/*
 * Wraps a fixed sequence of objects as a value-equal key. Two candidates are equal when their
 * element arrays match position by position, and the hash code is folded from the same elements in
 * order. At construction, each null element is replaced by one shared placeholder, so nulls
 * compare equal to each other and hashing never sees null. A metric-enabled copy puts a metric
 * name in front and sets a flag, and getMetric later reads that name back.
 */
using System;

namespace com.melsabex.introscope.appmap.agent.trace
{
	using IUniqueCandidate = com.melsabex.introscope.spec.agent.beans.appmap.IUniqueCandidate;
	using HashCodeUtils = com.melsabex.util.HashCodeUtils;

	public class AUniqueCandidate : IUniqueCandidate
	{
		private readonly object[] fArray;
		private readonly bool fHasMetric;

		private static readonly NullObject kNullObject = new NullObject();

		private class NullObject
		{
		}

		/// <summary>
		/// The passed array is stored, not copied, and its null slots are overwritten in place. An
		/// array given to getInstance(object[]) is therefore changed for the caller as well.
		/// </summary>
		private AUniqueCandidate(object[] array, bool hasMetric)
		{
			fArray = array;
			fHasMetric = hasMetric;
			for (int i = 0; i < array.Length; i++)
			{
				if (fArray[i] == null)
				{
					fArray[i] = kNullObject;
				}
			}
		}

		public static AUniqueCandidate getInstance(object[] array)
		{
			return new AUniqueCandidate(array, false);
		}


		public static AUniqueCandidate getInstance(object o)
		{
			object[] value = new object[]{o};
			return new AUniqueCandidate(value, false);
		}

		public static AUniqueCandidate getInstance(object o, object o2)
		{
			object[] value = new object[]{o, o2};
			return new AUniqueCandidate(value, false);
		}


		public static AUniqueCandidate getInstance(object o, object o2, object o3)
		{
			object[] value = new object[] {o, o2, o3};
			return new AUniqueCandidate(value, false);
		}


		public static AUniqueCandidate getInstance(object o, object o2, object o3, object o4)
		{
			object[] value = new object[] {o, o2, o3, o4};
			return new AUniqueCandidate(value, false);
		}


		public static AUniqueCandidate getInstance(object o, object o2, object o3, object o4, object o5, object o6)
		{
			object[] value = new object[] {o, o2, o3, o4, o5, o6};
			return new AUniqueCandidate(value, false);
		}


		public override bool Equals(object o)
		{
			if (o == null)
			{
				return false;
			}
			if (!(o is AUniqueCandidate))
			{
				return false;
			}

			 AUniqueCandidate candidate = (AUniqueCandidate)o;
			// fHasMetric is not compared, so a metric-enabled candidate equals a plain one with
			// the same elements.
			return System.Linq.Enumerable.SequenceEqual(fArray, candidate.fArray);
		}

		public override int GetHashCode()
		{
			int code = HashCodeUtils_Fields.SEED;
			for (int i = 0; i < fArray.Length; i++)
			{
				code = HashCodeUtils.unsafeAccumulateHashCode(code, fArray[i]);
			}
			return code;
		}

		public virtual IUniqueCandidate getMetricEnabledCandidateFromCandidate(string metric)
		{
			// Example: elements {A, B} with metric "m" give {"m", A, B}. The metric always sits at
			// index 0, which is where getMetric reads it.
			object[] values = new object[fArray.Length + 1];
			Array.Copy(fArray, 0, values, 1, fArray.Length);
			values[0] = metric;
			return new AUniqueCandidate(values, true);
		}

		public virtual string getMetric()
		{
			if (fHasMetric)
			{
				return fArray[0].ToString();
			}
			return null;
		}

		private class HashCodeUtils_Fields
		{
			public static readonly int SEED = 17;
		}

	}
}
