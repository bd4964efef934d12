/*
 * A chained hash table that maps a (component, blamed metric, type) triple to a data accumulator.
 * Each key hashes to a bucket holding a singly linked list of Entry nodes. put prepends a node and
 * doubles the table plus one once the count passes three quarters of the bucket count. get_Renamed
 * walks that bucket's chain and compares all three key parts. put does not look for an existing
 * key, so size counts every put.
 */
using System;

namespace com.melsabex.introscope.agent.blame
{
    using IDataAccumulator = com.melsabex.introscope.agent.stat.IDataAccumulator;
    using HashCodeUtils = com.melsabex.util.HashCodeUtils;

    internal sealed class BlamedMetricCache
	{
		/// <summary>
		/// The table starts with 95 buckets, so the first rehash happens on the 72nd put, because
		/// 72 &gt; 95 * 0.75 = 71.25.
		/// </summary>
		private const int kDefaultInitialCapacity = 95;
        private const float kLoadFactor = 0.75f;

        private BlamedMetricCache.Entry[] fTable;
        private int fCount;

        public BlamedMetricCache()
        {
            fTable = new BlamedMetricCache.Entry[kDefaultInitialCapacity];
            fCount = 0;
        }
		
		public int size()
		{
			return fCount;
		}
		
		public void  put(String component, String blamedMetric, int type, IDataAccumulator accumulator)
		{
			int hashcode = calculateHashCode(component, blamedMetric, type);
			// Masking with Int32.MaxValue clears the sign bit, so a negative hash still gives an
			// index from 0 to Length - 1.
			int index = (hashcode & System.Int32.MaxValue) % fTable.Length;
			BlamedMetricCache.Entry next = fTable[index];
			BlamedMetricCache.Entry entry = new Entry(hashcode, component, blamedMetric, type, accumulator, next);
			fTable[index] = entry;
			fCount++;
			
			if (fCount > fTable.Length * kLoadFactor)
			{
				rehash();
			}
		}
		
		public IDataAccumulator get_Renamed(String component, String blamedMetric, int type)
		{
			int hashcode = calculateHashCode(component, blamedMetric, type);
			// A matching hash alone is not enough, because different triples can share a bucket;
			// every key part is compared.
			for (BlamedMetricCache.Entry entry = fTable[(hashcode & System.Int32.MaxValue) % fTable.Length];entry != null; entry = entry.fNext)
			{
				if (entry.fComponent.Equals(component) && entry.fBlamedMetric.Equals(blamedMetric) && entry.fType == type)
				{
					return entry.fValue;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Starts from 17 and folds in each part in a fixed order. A null component or blamedMetric
		/// throws on GetHashCode.
		/// </summary>
		private int calculateHashCode(String component, String blamedMetric, int type)
		{
			int hash = 17;
			hash = HashCodeUtils.accumulateHashCode(hash, component.GetHashCode());
			hash = HashCodeUtils.accumulateHashCode(hash, blamedMetric.GetHashCode());
			hash = HashCodeUtils.accumulateHashCode(hash, HashCodeUtils.hashInt(type));
			return hash;
		}
		
		private void  rehash()
		{
			// Growth goes 95 to 191 to 383, and the size stays odd. Every entry is re-bucketed
			// using its stored hash.
			BlamedMetricCache.Entry[] newTable = new BlamedMetricCache.Entry[fTable.Length * 2 + 1];
			
			for (int i = 0; i < fTable.Length; i++)
			{
				BlamedMetricCache.Entry entry = fTable[i];
				BlamedMetricCache.Entry nextEntry = null;
				for (; entry != null; entry = nextEntry)
				{
					// fNext is saved before the node is relinked onto the new bucket head, because
					// relinking overwrites it.
					nextEntry = entry.fNext;
					int newIndex = (entry.fHashcode & System.Int32.MaxValue) % newTable.Length;
					
					BlamedMetricCache.Entry next = newTable[newIndex];
					entry.fNext = next;
					newTable[newIndex] = entry;
				}
			}
			
			fTable = newTable;
		}
		
		private sealed class Entry
		{
			internal Entry(int hashcode, String component, String blamedMetric, int type, IDataAccumulator value, BlamedMetricCache.Entry next)
			{
				fHashcode = hashcode;
				fComponent = component;
				fBlamedMetric = blamedMetric;
				fType = type;
				fValue = value;
				fNext = next;
			}
			
			/// <summary>
			/// Cached so rehash can re-bucket without recomputing the triple's hash.
			/// </summary>
			public int fHashcode;
			public String fComponent;
			public String fBlamedMetric;
			public int fType;
			public IDataAccumulator fValue;
			public BlamedMetricCache.Entry fNext;
		}
	}
}
