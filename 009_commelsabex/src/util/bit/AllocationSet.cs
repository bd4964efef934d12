using System;
using Console = System.Console;
namespace com.melsabex.util.bit
{
	public sealed class AllocationSet
	{
		private const int kBitsPerLongDivisor = 6;
		
		/*Stores a bitset telling us which bits are allocated. We maintain the convention
		* that zero implies allocated slot and 1 implies free slot. The polarity here only
		* matters when we allocate new bits or reset the allocation set, so internal clients
		* don't have to know about it.
		*/
		private long[] m_allocSet;
		
		// Poor man's random number generator
		private long m_seed;
		
		// Number of bits allocated in m_allocSet
		private int m_numAllocs;
		
		public AllocationSet(int storageSizeBits)
		{
			// One long per unit of storageSizeBits, so capacity is storageSizeBits * 64 slots,
			// e.g. 2 gives 128.
			m_allocSet = new long[storageSizeBits];
			clear();
			m_seed = 1234567890L;
		}
		
		/// <summary>Clear the set and reset it to be able to allocate up to Storage Size</summary>
		public void  clear()
		{
			lock (this)
			{
				// Filling with -1 marks every slot free in one pass. m_numAllocs is reset
				// here.
				SupportClass.ArraySupport.Fill(m_allocSet, - 1L); // set to all 1s. 0 means allocated
				m_numAllocs = 0;
			}
			// this is an optmization instead of setting each bits
		}
		
		/// <summary> Finds a bit that is free and sets it to not free.
		/// If no bits are free then the return value is -1
		/// </summary>
		public int findFreeBitAndSet()
		{
			lock (this)
			{
				
				// Capacity is longs times 64, since shifting left by 6 multiplies by 64.
				if (m_numAllocs < (m_allocSet.Length << kBitsPerLongDivisor))
				{
					m_numAllocs++;
					
					// A 48-bit linear congruential step; the mask keeps the seed non-negative, so
					// the modulo gives a valid starting long.
					m_seed = m_seed * 25214903917L + 11L & 281474976710655L;
					// Starting at a pseudo-random long spreads allocations out; the two loops then
					// wrap around so every long is checked once.
					int start = (int) (m_seed % m_allocSet.Length);
					for (int i = start; i < m_allocSet.Length; i++)
					{
						if (m_allocSet[i] != 0L)
						{
							return setBitWithinLong(i);
						}
					}
					
					for (int i = 0; i < start; i++)
					{
						if (m_allocSet[i] != 0L)
						{
							return setBitWithinLong(i);
						}
					}
				}
				
				return - 1;
			}
		}
		
		/// <summary>
		/// Binary search for the highest set bit, meaning the highest free slot, in a long known to
		/// be nonzero. For example, if only bit 5 is free, the steps give 0, 0, 4, 4, 5.
		/// </summary>
		private int setBitWithinLong(int longID)
		{
			long allLongs = m_allocSet[longID];
			int lsb = SupportClass.URShift(allLongs, 32) != 0L?32:0;
			int stage2;
			if ((SupportClass.URShift(allLongs, stage2 = lsb + 16)) != 0L)
			{
				lsb = stage2;
			}
			if ((SupportClass.URShift(allLongs, stage2 = lsb + 8)) != 0L)
			{
				lsb = stage2;
			}
			if ((SupportClass.URShift(allLongs, stage2 = lsb + 4)) != 0L)
			{
				lsb = stage2;
			}
			if ((SupportClass.URShift(allLongs, stage2 = lsb + 2)) != 0L)
			{
				lsb = stage2;
			}
			if ((SupportClass.URShift(allLongs, stage2 = lsb + 1)) != 0L)
			{
				lsb = stage2;
			}
			
			m_allocSet[longID] = allLongs & (~ (1L << lsb));
			// Slot number is the long index times 64 plus the bit position, e.g. long 2 and bit 5
			// give 133.
			return ((longID << kBitsPerLongDivisor) + lsb);
		}
		
		/// <summary>Set the provided bit to not free aka allocate it</summary>
		public void  setBit(int bitID)
		{
			lock (this)
			{
				m_numAllocs++;
				// 1L << bitID uses only the low six bits of bitID in C#, so no extra mask is
				// needed.
				m_allocSet[(int) (SupportClass.URShift(bitID, kBitsPerLongDivisor))] &= ~ (1L << bitID);
			}
		}
		
		/// <summary>Set the provided slot storage to free or available</summary>
		public void  freeBit(int bitID)
		{
			lock (this)
			{
				// The count changes even if the bit was already free, so repeated frees or sets
				// throw off cardinality.
				m_numAllocs--;
				m_allocSet[(int) (SupportClass.URShift(bitID, kBitsPerLongDivisor))] |= 1L << bitID;
			}
		}
		
		/// <summary> The number of bits currently allocated</summary>
		public int cardinality()
		{
			lock (this)
			{
				return m_numAllocs;
			}
		}
		
		/// <summary>Is the bit currently allocated?</summary>
		public bool isSet(int bitID)
		{
			lock (this)
			{
				return (m_allocSet[(int) (SupportClass.URShift(bitID, kBitsPerLongDivisor))] & 1L << bitID) == 0L;
			}
		}
		
		// This is debug code and not particularly thread safe
		public bool debugBitsAreEqual(AllocationSet test)
		{
			return SupportClass.ArraySupport.Equals(m_allocSet, test.m_allocSet);
		}
	}
}
