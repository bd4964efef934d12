using System;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.adt
{
	
	/// <summary>
	/// A hash set of ordered object pairs compared by reference, using chained buckets. It is not
	/// synchronized.
	/// </summary>
	public sealed class TwoObjectIdentityHashSet
	{
		private sealed class Entry
		{
			internal int fHashcode;
			internal Object fValue1;
			internal Object fValue2;
			internal Entry fNext;

			internal Entry(int hashcode, Object value1, Object value2, Entry next)
			{
				this.fHashcode = hashcode;
				this.fValue1 = value1;
				this.fValue2 = value2;
				this.fNext = next;
			}
		}

		private const int kDefaultInitialCapacity = 11;
		private const float kLoadFactor = 0.75f;

		// Where the data is stored.
		private Entry[] fTable;
		private int fCount;

		/// <summary>
		/// Constructs a new set using the default initial capacity and default
		/// load factor.  The default capacity and load factor are 11 and
		/// 0.75.
		/// </summary>
		public TwoObjectIdentityHashSet() : this(kDefaultInitialCapacity)
		{
		}

		/// <summary>
		/// Constructs a new set using the specified initial capacity and the
		/// default load factor of 0.75.
		/// </summary>
		/// <param name="initialCapacity">
		///    The initial capacity of the set.
		///</param>
		public TwoObjectIdentityHashSet(int initialCapacity)
		{
			if (initialCapacity < 1)
				throw new System.ArgumentException("Capacity must be positive: " + initialCapacity);
			fTable = new Entry[initialCapacity];
			fCount = 0;
		}

		/// <summary>
		/// Gets the number of items currently in the set.
		/// </summary>
		public int size()
		{
			return fCount;
		}

		/// <summary>
		/// Adds the pair of values to the set and returns true, or returns false if the pair is
		/// already in the set (using reference equality).
		/// </summary>
		/// <param name="value1">The first object of the pair.</param>
		/// <param name="value2">The second object of the pair.</param>
		/// <returns>True if the entry was added, false otherwise.</returns>
		public bool add(Object value1, Object value2)
		{
			// The identity hashes of both objects are added together. Overflow wraps, and the sign
			// bit is masked off when the bucket is chosen. Swapped pairs land in the same bucket
			// but are still different entries.
			var hashcode = SystemGlue.identityHashCode(value1) + SystemGlue.identityHashCode(value2);
			var index = (hashcode & int.MaxValue) % fTable.Length;

			var entry = fTable[index];
			while (entry != null)
			{
				if (entry.fValue1 == value1 && entry.fValue2 == value2)
				{
					return false;
				}
				entry = entry.fNext;
			}

			entry = fTable[index];
			var newEntry = new Entry(hashcode, value1, value2, entry);
			fTable[index] = newEntry;
			fCount++;

			// The table grows once the count exceeds 0.75 of its length. With 11 slots, the 9th
			// add triggers a rehash to 23.
			if (fCount > fTable.Length * kLoadFactor)
			{
				// Need to make a bigger table and rehash everything.
				rehash();
			}

			return true;
		}

		/// <summary>
		/// Deletes the pair of values from the set, and returns true, or returns false if the
		/// pair is not present (using reference equality).
		/// </summary>
		/// <param name="value1">The first object of the pair.</param>
		/// <param name="value2">The second object of the pair.</param>
		/// <returns>True if the pair was removed, false otherwise.</returns>
		public bool remove(Object value1, Object value2)
		{
			var hashcode = SystemGlue.identityHashCode(value1) + SystemGlue.identityHashCode(value2);
			var index = (hashcode & int.MaxValue) % fTable.Length;

			Entry prev = null;
			for (var entry = fTable[index]; entry != null; entry = entry.fNext)
			{
				if (entry.fValue1 == value1 && entry.fValue2 == value2)
				{
					if (prev == null)
						fTable[index] = entry.fNext;
					else
						prev.fNext = entry.fNext;
					fCount--;
					return true;
				}
				prev = entry;
			}

			return false;
		}

		/// <summary>
		/// Check whether the set contains the pair of values, using reference
		/// equality.
		/// </summary>
		/// <param name="value1">The first object of the pair.</param>
		/// <param name="value2">The second object of the pair.</param>
		/// <returns>True if the pair is in the set, false otherwise.</returns>
		public bool contains(Object value1, Object value2)
		{
			var hashcode = SystemGlue.identityHashCode(value1) + SystemGlue.identityHashCode(value2);
			var index = (hashcode & int.MaxValue) % fTable.Length;

			var entry = fTable[index];
			while (entry != null)
			{
				if (entry.fValue1 == value1 && entry.fValue2 == value2)
				{
					return true;
				}
				entry = entry.fNext;
			}

			return false;
		}

		/// <summary>
		/// Increases the capacity and rehashes the set to reduce the
		/// number of collisions that we anticipate in the set.
		/// </summary>
		private void rehash()
		{
			// The new size is double plus one, which keeps it odd: 11, 23, 47 and so on.
			int newLength = fTable.Length * 2 + 1;
			var newTable = new Entry[newLength];

			for (var i = 0; i < fTable.Length; i++)
			{
				var entry = fTable[i];
				Entry prev = null;
				while (entry != null) {
					prev = entry;
					entry = entry.fNext;

					// The stored hash is reused, so identity hashes do not need to be computed
					// again.
					var newIndex = (prev.fHashcode & int.MaxValue) % newLength;
					var oldTop = newTable[newIndex];
					prev.fNext = oldTop;
					newTable[newIndex] = prev;
				}
			}

			fTable = newTable;
		}
	}
}
