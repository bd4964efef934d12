namespace com.melsabex.util.bit
{
/// <summary>
/// Packs values LSB-first into consecutive longs; m_stackTop is a bit count, so word index is top
/// &gt;&gt; 6 and bit offset is top &amp; 63.
/// </summary>
public sealed class SimpleBitStack : com.melsabex.util.bit.BitStackCollection
	, com.melsabex.dotnetglue.java.io.SerializableGlue    {
	internal long[] m_blob;
	private long m_stackTop;
	private int m_bottomIdx = 0;
	
	public SimpleBitStack(int len)
	{
		m_blob = new long[len];
		m_stackTop = 0L;
	}
	
	/// <summary>
	/// The last used slot of blob holds the stack top, matching the layout getStackCopy writes.
	/// </summary>
	public SimpleBitStack(long[] blob, int blobLength)
	{
		m_blob = blob;
		m_stackTop = blob[blobLength - 1];
	}
	
	public override void  setCursorToStack(int stackID, long[] cursor)
	{
		cursor[0] = m_stackTop;
	}
	public override int getCursorStack(long[] cursor)
	{
		return 0;
	}
	
	public override bool atStackBottom(long cursorValue)
	{
		return cursorValue == 0;
	}
	
	public  void  alterStack(long newTop, long newStackBottom)
	{
		m_stackTop = newTop;
		// newStackBottom is a bit position; only its word index is kept, e.g. bit 200 gives word
		// 3.
		m_bottomIdx = (int) (((long) ((ulong) newStackBottom >> kBitsPerLongShift)));
	}
	
	public override long[] getCursor()
	{
		long[] ary = new long[1];
		ary[0] = m_stackTop;
		return ary;
	}
	
	public override void  setCursorToTop(long[] cursor)
	{
		cursor[0] = m_stackTop;
	}
	
	public override void  pushLong(int numBits, long value_Renamed, int stackID)
	{
		// Precondition: value must have no bits set above numBits, since it is OR-ed in and never
		// masked.
		int curArrayIdx = (int) (((long) ((ulong) m_stackTop >> kBitsPerLongShift)));
		int offset = (int) (m_stackTop & 0x3F);
		m_blob [curArrayIdx] |= value_Renamed << offset;
		
		// A value only spills into the next word when it needs more bits than remain in this one,
		// e.g. offset 60 leaves 4 bits, so a 10-bit value writes its upper 6 bits into the next
		// long.
		int offset2 = 64 - offset;
		if (numBits > offset2)
		{
			m_blob [curArrayIdx + 1] |= (long) ((ulong) value_Renamed >> 64 - offset);
		}
		m_stackTop += numBits;
	}
	
	/// <summary>
	/// Reads from the cursor downward; the cursor is the bit count above the value and is lowered
	/// by numBits, so reads return values in reverse push order.
	/// </summary>
	public override long readLong(int numBits, long[] cursor)
	{
		long cursorPos = cursor [0];
		if (cursorPos < numBits)
			throw new System.IndexOutOfRangeException(); 

		int curArrayIdx = (int) (((long) ((ulong) (cursorPos - 1) >> kBitsPerLongShift)));
		// offset1 is 1..64, so a cursor on a word boundary reads the previous word in full instead
		// of shifting by 64.
		int offset1 = (int) ((cursorPos - 1) & 0x3F) + 1;
		// A negative overlayAtBottom is the number of bits that lie in the word below.
		int overlayAtBottom = offset1 - numBits;
		
		int offset2 = 64 - offset1;
		
		// The left shift drops bits above the cursor, the unsigned right shift drops bits below
		// the value.
		long val = (long) ((ulong) (m_blob [curArrayIdx] << offset2) >> (offset2 + overlayAtBottom));
		
		if (overlayAtBottom < 0)
		{
			val |= (long) ((ulong) m_blob [curArrayIdx - 1] >> 64 + overlayAtBottom);
		}
		cursor [0] = cursorPos - numBits;
		return val;
	}
	
	public long unpackEliasDelta(bool decodeZero, long[] cursor)
	{
		int cursorIdx = (int) (cursor[0] & 0x3F);
		int arrayIdx = (int) (((long) ((ulong) cursor[0] >> kBitsPerLongShift)));
		// A cursor at bit 0 of a word means the bits to decode end at the top of the word below.
		if (cursorIdx == 0)
		{
			arrayIdx--;
			cursorIdx = 64;
		}
		long val = m_blob[arrayIdx] << 64 - cursorIdx;
		
        // count the number of zeros
		int shiftCount = cursorIdx;
		// Scans from the cursor downward; each leading zero counts one extra length bit, stopping
		// when the sign bit is a one.
		for (; (val >= 0) & (cursorIdx >= 0); cursorIdx--, val <<= 1)
		{
		}
		// The zero run crossed into the next lower word, so scanning continues there with 64 more
		// bits counted.
		if (val >= 0)
		{
            // there were no ones in current word, so go to next lower word
			val = m_blob[--arrayIdx];
			cursorIdx = 64;
			shiftCount += 64;
			for (; (val >= 0) & (cursorIdx >= 0); cursorIdx--, val <<= 1)
			{
			}
		}
		shiftCount -= cursorIdx;
		
		// now the cursor and val are after the number encoding
		
		int valLength = shiftCount;
		
		// No leading zeros encodes 1, or with decodeZero an extra bit following distinguishes 0
		// from 1.
		if (valLength == 0)
		{
			cursorIdx--;
			if (decodeZero)
			{
				val <<= 1;
				if (cursorIdx == 0)
				{
					val = m_blob[--arrayIdx];
					cursorIdx = 64;
				}
				cursorIdx--;
				if (val >= 0)
				{
					cursor[0] = ((long) arrayIdx << kBitsPerLongShift) | (long) cursorIdx;
					return 0;
				}
			}
            // else either the decode zero bit wasn't 1 or it wasn't on,
            // so the value is a single in either case.
			cursor[0] = ((long) arrayIdx << kBitsPerLongShift) | (long) cursorIdx;
			return 1;
		}
		else
		{
			valLength++;
			// The length field includes its leading one bit, so valLength bits from the top give
			// the header.
			int valHeadLength = (int) (((long) ((ulong) val >> 64 - valLength)));
			int valStackBottomIdx;
			
			// at least one of the bits was on the next word,
			// so calculate the rest of the bits from
			// the end of those bits and the one more bit,
			// and then calculate the rest.
			long valTail;
			if (valLength <= cursorIdx)
			{
				valStackBottomIdx = cursorIdx - valLength;
				val <<= valLength;
			}
			else
			{
				// The length field straddles a word boundary; the missing low bits come from the
				// top of the lower word.
				int overFlowCnt = valLength - cursorIdx;
			// boundary is in middle of word
			// so get last bits from high order bits of next word
				val = m_blob[--arrayIdx];
				cursorIdx = 64;
				valHeadLength |= (int) (((long) ((ulong) val >> (64 - overFlowCnt))));
				
				valStackBottomIdx = cursorIdx - overFlowCnt;
				val <<= overFlowCnt;
			}
			// The stored length counts the implicit leading one of the value, so the tail has one
			// bit fewer.
			valHeadLength--;
			// either way, val and cursorIdx are now pointing to the last bits of
			// header length, and the first (possibly partial) bits of the valTail.
			
			valTail = (long) ((ulong) val >> 64 - valHeadLength);
			valStackBottomIdx -= valHeadLength;
			
			if (valStackBottomIdx < 0)
			{
				valStackBottomIdx += 64;
			// boundary is in middle of word
			// so get last bits from high order bits of next word
				valTail |= (long) (((ulong) m_blob[--arrayIdx] >> valStackBottomIdx));
			}
			cursor[0] = ((long) arrayIdx << kBitsPerLongShift) | (long) valStackBottomIdx;
			
			// Restores the implicit leading one, e.g. length 4 with tail 101 gives 1101, which is
			// 13.
			return (1L << valHeadLength) | valTail;
		}
	}
	
	internal long[] getStackCopy()
	{
		// The extra final slot holds m_stackTop, the layout the two-argument constructor reads
		// back.
		long[] stackCopy = new long[m_blob.Length + 1];
		System.Array.Copy(m_blob, 0, stackCopy, 0, m_blob.Length);
		stackCopy[m_blob.Length] = m_stackTop;
		return stackCopy;
	}
	
	public void  writeObject(com.melsabex.dotnetglue.java.io.ObjectOutputStreamGlue out_Renamed)
	{
		// Writes the top relative to the kept bottom word, then words from the top's word down,
		// the words readObject reads back; a top at the very end of the blob gives a zero word.
		out_Renamed.writeLong(m_stackTop - (m_bottomIdx << kBitsPerLongShift));
		for (int i = (int) (((long) ((ulong) m_stackTop >> kBitsPerLongShift))); i >= m_bottomIdx; i--)
		{
			out_Renamed.writeLong(i < m_blob.Length ? m_blob[i] : 0L);
		}
	}
	
	public void  readObject(com.melsabex.dotnetglue.java.io.ObjectInputStreamGlue in_Renamed)
	{
		m_stackTop = in_Renamed.readLong();
		int blobLength = (int) (((long) ((ulong) m_stackTop >> kBitsPerLongShift)));
		m_blob = new long[blobLength + 1];
		for (int i = blobLength; i >= 0; i--)
		{
			m_blob[i] = in_Renamed.readLong();
		}
	}
}
}
