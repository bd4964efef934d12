using System;

using com.melsabex.wilyassert;

namespace com.melsabex.util.bit{



// Cursors supported for now only for 1gb of address space, by says with some changes it could be 2gb entries
// and even more
//
public sealed class SeverableBitStacks : BitStackCollection {

  public interface SeverableBitstackOutOfMemoryHandler {
    int handleOutOfMemoryEvent (AllocationSet allocSet);
  }

    /// <summary>
    /// A segment is 2^9 = 512 bits, which is exactly the eight 64-bit longs of kSegmentSizeInLongs.
    /// The last long of each segment also carries the chain link.
    /// </summary>
    public static readonly int kBitsPerSegment = 9;
    public static readonly int kSegmentSizeInLongs = 1<<(3);
    public const int kMetricStackID = 0;
    public const int kBitsPerMetricShift = 12;
    public const int kSegmentLongShift = 3;
    private static readonly int kMaxPositiveIntShift = 31; // sign bit = bit 32
    /// <summary>
    /// 31 + 6 = 37 keeps the segment array, of 2^(shift-6) longs, at no more than 2^31 elements.
    /// </summary>
    private static readonly int kMaxSizeLongArrayShift = (kMaxPositiveIntShift + 6); // 64 bits per long
    private const int kChainAllocationHunkSize = 1024;
    /// <summary>
    /// With 9 segment bits this is 12. Each 2^12 bits of segment memory gets one start-stack slot
    /// in the initial allocation.
    /// </summary>
    private static readonly int kInitialChainsPerBlobsizeShift = (kBitsPerSegment + 3); // Must be at least 2 because of 2 bits reserved per stack 
    /// <summary>
    /// This mask clears only bits 0..5 and the sign bit. So atStackBottom is true only for a cursor
    /// whose in-word offset is zero and whose sign bit says it is in the inline start word.
    /// </summary>
    private static readonly long kStackBottomCursorMask =  -9223372036854775745L;
    public const int kValidStackIdMask = (1<<30)-1;

    private AllocationSet m_allocSet;

    /// <summary>
    /// This is log2 of the segment memory in bits. Cursors keep the in-stack position in the low
    /// m_blobSizeBits bits and the stack id above them.
    /// </summary>
    public int m_blobSizeBits;

    /// <summary>
    /// This selects the stack-id field of a cursor, which is the bits from m_blobSizeBits upward
    /// with the sign bit cleared. With m_blobSizeBits = 30, only bit 30 survives the sign mask, so
    /// one id bit fits.
    /// </summary>
    private long m_cursorStackMask;
    public long[] m_startStacks;
    public long[] m_segments;
    private int m_numStacks;
    /// <summary>
    /// This is log2 of the segment count, and also the width of the link field stored in a
    /// segment's tail long.
    /// </summary>
    public int /*byte*/ m_numSegBits;
    /// <summary>
    /// This is 64 - m_numSegBits. After dropping the sign bit with &lt;&lt;1, an unsigned shift by
    /// this amount leaves exactly the segment-index field.
    /// </summary>
    private int /*byte*/ m_segBitShift;
    private SeverableBitstackOutOfMemoryHandler m_oomHandler;

    public SeverableBitStacks (int requestedSizeBitsShift, bool retrySmallerSize)
     : this (null, requestedSizeBitsShift, retrySmallerSize)
    { }
    /// <summary>
    /// The requested shift is reduced one step at a time on OutOfMemoryException when
    /// retrySmallerSize is set. Each step halves every array, and it stops at 20 because of the
    /// assertion.
    /// </summary>
    public SeverableBitStacks (SeverableBitstackOutOfMemoryHandler handler, int requestedSizeBitsShift, bool retrySmallerSize){
        requestedSizeBitsShift = Math.Min (requestedSizeBitsShift, kMaxSizeLongArrayShift - 1);

        if (requestedSizeBitsShift > kMaxSizeLongArrayShift) {
            // This line is only here to test the GC performance of .net 3.5, since when 
            // it runs out of memory on a 1gb segment,  the gargbage collection seems to be misbehaving. We don't really care
            // at the moment, so this line was not removed, but easily can
            try {
              sbyte[] foo = new sbyte[int.MaxValue];
              // try to preallocate the max memory size
              foolTheCompiler (foo);
              
            }catch (OutOfMemoryException coe){
              if (! retrySmallerSize){
                throw coe;
              }
              requestedSizeBitsShift = Math.Min (requestedSizeBitsShift, kMaxSizeLongArrayShift);
            }finally {
              // this will probably have limited effect, but we need immediate gc in case we're failing
              System.GC.Collect ();
            }
        }
        while (true){
          try {
            // At least 20 keeps every shift below positive. For example, requestedSizeBitsShift -
            // kBitsPerSegment - 6 is at least 5.
            Assertion.melsabexAssert (requestedSizeBitsShift >= 20);
            // This allocates at least 1024 slots. For a shift of 30 it is 2^(30-12) = 262144 start
            // words.
            m_startStacks = new long[Math.Max (1<<(requestedSizeBitsShift - kInitialChainsPerBlobsizeShift) ,kChainAllocationHunkSize)];
            m_allocSet = new AllocationSet ((1<<(requestedSizeBitsShift - kBitsPerSegment - 6)));
            // This is 2^(shift-6) longs holding 2^shift bits. For a shift of 30 it is 2^24 longs,
            // which is 128 MB.
            m_segments = new long[1<<(requestedSizeBitsShift - 6)];
           }catch (OutOfMemoryException oom){
              if (! retrySmallerSize){
                throw oom;
              }

              // The fields are nulled before GC.Collect so the partly built arrays from the failed
              // attempt can be reclaimed before the smaller retry.
              requestedSizeBitsShift--;
              m_startStacks = null;
              m_allocSet = null;
              m_segments = null;
              System.GC.Collect ();
              continue;
           }

           
            break;
        }
        


        m_blobSizeBits = requestedSizeBitsShift;
        // This is the number of 512-bit segments. For a shift of 30 it gives 2^21 segments.
        m_numSegBits = requestedSizeBitsShift - kBitsPerSegment;
        m_segBitShift = 64 - m_numSegBits;

        m_cursorStackMask = ((((long)kValidStackIdMask) << m_blobSizeBits) &  Int64.MaxValue);
          
        m_numStacks = 0;
        m_oomHandler = handler;

    }

    public void foolTheCompiler (sbyte[] foo){ }
    
    public int numberOfStacks (){
      return m_numStacks;
    }
    
    /// <summary>
    /// insertList and deleteList are read as ascending stack ids. The bits of insertList above
    /// kValidStackIdMask are carried through untouched, and the ids in insertList are rewritten in
    /// place.
    /// </summary>
    public void alterStackList (int[] insertList, int insertListLen, int[] deleteList, int deleteListLen){
      int newNumStacks = m_numStacks + insertListLen - deleteListLen;
      
      // The start-word array only grows. A shrink leaves the old array and its length in place.
      bool chainAllocationNeeded = (newNumStacks > m_startStacks.Length);
      
      long[] newStacks;
      
  
      if (chainAllocationNeeded){
        // This rounds up to a multiple of 1024 with at least one spare. For example, 1500 stacks
        // gives (1500 + 1024) & ~1023 = 2048.
        newStacks = new long[(newNumStacks + kChainAllocationHunkSize) & ~(1023)];
      } else {
        newStacks = m_startStacks;
      }
      
      if (deleteListLen > 0){
        if (insertListLen > 0){
          // Each insert id above a deleted id is decremented once per such delete. This makes the
          // insert ids refer to positions after the deletions are applied.
          int insertIndex = insertListLen - 1;
          for (int i = deleteListLen - 1; i >= 0; i--){
            int deleteStackIndex = deleteList[i];
            while (insertIndex >= 0  &&  deleteStackIndex < (insertList[insertIndex] & kValidStackIdMask)){ 
              insertIndex--;
            }
            for (int j = insertIndex + 1; j < insertListLen; j++){
              int val = insertList[j];
              insertList[j] = ((val & kValidStackIdMask) - 1) | (val & ~kValidStackIdMask);
            }
          }
        }
  
        for (int i = 0; i < deleteListLen; i++){
          int deleteStackID = deleteList[i];
          long chainCursor = m_startStacks[deleteStackID];
          // This walks the deleted stack's chain from the head back through each tail-long link,
          // freeing every segment. It ends when a link is non-negative.
          while (chainCursor < 0){
            // XXX: this isn't hugely more efficient than just checking it in a bit set, but it's fast and gets
            // rid of a few potential bugs if we don't use it anywhere else in the architecture
            int currentSegment = (int)(SupportClass.URShift((chainCursor<<1), m_segBitShift)); 
            chainCursor = m_segments[((currentSegment+1)<<3)-1];
            m_allocSet.freeBit (currentSegment);
          }

          // This is the run of surviving stacks between this delete and the next. It slides left
          // by i + 1 places, because i earlier entries have already been removed.
          int stacksToCopy = ((i == deleteListLen-1) ? m_numStacks : deleteList[i + 1]) - deleteStackID - 1;
  
          if (stacksToCopy > 0){
            Array.Copy (m_startStacks, deleteStackID + 1, m_startStacks, deleteStackID - i, stacksToCopy);
          }
        }
        // This zeroes the vacated tail slots so a later insert there starts as an empty inline
        // stack.
        SupportClass.ArraySupport.Fill (m_startStacks, m_numStacks - deleteListLen, m_numStacks, 0L);
      }
  
      if (insertListLen > 0){
        int srcCopyLength;
  
        int i = m_numStacks - deleteListLen;
        int insertItemIndex = 0;
  
        // Working from the highest insert down lets each block of existing stacks shift up by j +
        // 1 without overwriting the entries still to be copied. Each new slot becomes 0, which is
        // an empty inline stack.
        for (int j = insertListLen - 1; j >= 0; j--){
          insertItemIndex = insertList[j] & kValidStackIdMask;
          srcCopyLength = (i - insertItemIndex);
          i = insertItemIndex;
          insertItemIndex = insertItemIndex + j;
  
          if (srcCopyLength > 0){
            Array.Copy (m_startStacks, i, newStacks, insertItemIndex + 1, srcCopyLength);
          }
          newStacks[insertItemIndex] = 0;
        }
  
        // When a new array was made, the prefix below the lowest insert still has to be copied. In
        // place, it has not moved.
        if (chainAllocationNeeded && insertItemIndex > 0){
          Array.Copy (m_startStacks, 0, newStacks, 0, insertItemIndex);
        }


      }
  
      m_startStacks = newStacks;
      m_numStacks = newNumStacks;
    }
  
    /// <summary>
    /// Stack 0 is kMetricStackID, so this swaps the metric stack's start word with that of another
    /// stack.
    /// </summary>
    public void swapMetricStack (int newMetricStack){
      long data = m_startStacks[0];
      m_startStacks[0] = m_startStacks[newMetricStack];
      m_startStacks[newMetricStack] = data;
    }
    

    public override long[] getCursor()
    {
      return getStackCursor (0);
    }

    public long[] getStackCursor (int stackID)
    {
        long[] newCursor = new long[1]; 
        setCursorToStack (stackID, newCursor);
        return newCursor;
    }


    public override int getCursorStack(long[] cursor)
    {
      return(int) SupportClass.URShift((cursor[0] & m_cursorStackMask), m_blobSizeBits);
    }


    public override void setCursorToTop (long[] cursor)
    {
      int stackID = (int) SupportClass.URShift((cursor[0] & m_cursorStackMask), m_blobSizeBits);
      setCursorToStack (stackID, cursor);
    }


    /// <summary>
    /// A non-negative start word is an inline stack, and its bit count sits in bits 57..62. A
    /// negative one points into m_segments, and its position field occupies the 64 - m_blobSizeBits
    /// bits below the sign. In that case the cursor gets the sign bit too.
    /// </summary>
    public override void setCursorToStack(int stackID, long[] cursor)
    {
      long cursorData = m_startStacks[stackID];
      
      if (cursorData >= 0){
        cursorData = SupportClass.URShift((cursorData<<1), 58);
      } else {
        cursorData = (SupportClass.URShift((cursorData << 1), 64 - m_blobSizeBits) | Int64.MinValue);
      }
      
      cursor[0] = (cursorData | (((long) stackID) << m_blobSizeBits));
    }

    public long getStackBottom(int stackID)
    {
      return ((long) stackID) << m_blobSizeBits;
    }
    
    // This isn't useful for much, since cardinality doesn't say anything about deterministic behavior in the grow case
    public int capacityPercent (){
      return (int) ((m_allocSet.cardinality () * 100L)/(1L<<m_numSegBits));
    }
    
    // This isn't useful for much, since cardinality doesn't say anything about deterministic behavior in the grow case
    public int capacityAbsolute (){
      return m_allocSet.cardinality ();
    }

    public int maxCapacity (){
      return 1<<m_numSegBits;
    }


    /// <summary>
    /// Positions use the cursor encoding, where a negative value is in m_segments. The count adds
    /// the tail bits of each whole segment passed while following links from the top segment down
    /// to the bottom one.
    /// </summary>
    public int getBitCount(long topPosition, long bottomPosition)
    {
      if (topPosition >= 0){
        // Easy short blob stack case
        return(int) (topPosition - bottomPosition);
      }

      int retVal;
      if (bottomPosition < 0){
        // If we have to remove a chunk, then increase the bit count by that much so that we can fool the alg below into
        // thinking we should reread at this navigation point
        retVal = -(int)(bottomPosition & ((1 << kBitsPerSegment) -1));
      } else {
        // Here the bottom lies in the inline start word. Its usable bits are 63 - m_blobSizeBits,
        // because the rest of that word holds the head position.
        retVal = (63 - m_blobSizeBits) - (int)(bottomPosition & 0x3f);
      }
      
      retVal += (int)(topPosition & ((1 << kBitsPerSegment) -1));
     
      int bottomChainIndex = (bottomPosition < 0) ? (int) SupportClass.URShift(bottomPosition, kBitsPerSegment) & ((1<<m_numSegBits) -1)  : -1;
      int topChainIndex = (int) SupportClass.URShift(topPosition, kBitsPerSegment) & ((1<<m_numSegBits) -1);
      long chainCursor = m_segments[((topChainIndex + 1)<<3)-1];

      if (topChainIndex != bottomChainIndex  && chainCursor < 0){ // we have to get the exact length of the chain here too
        // This is the data bits in a linked segment: 511 minus the link field. With 21 segment
        // bits that gives 490.
        int chainBits = ((1 << kBitsPerSegment) - 1) - m_numSegBits;
        do {
          retVal += chainBits;
          topChainIndex = (int)(SupportClass.URShift((chainCursor<<1), m_segBitShift)); 
          chainCursor = m_segments[((topChainIndex+1)<<3)-1];
        } while (topChainIndex != bottomChainIndex && chainCursor < 0);
        
        if (chainCursor >= 0){
          retVal += m_numSegBits;
        }
      }  
      return retVal;
    }

    /// <summary>
    /// The result holds ceil(bitCount / 64) longs of data followed by one long giving the bit
    /// count. In the inline case it is just two longs, the shifted word and the count.
    /// </summary>
    public long[] getStackSegment(long topPosition, long bottomPosition)
    {
      // We actually need to do some amount of segement creation in assert builds, otherwise stuff doesn't work, because
      // we always want to read some "valid" bits (e.g. valid stack ids)

      if (topPosition >= 0){ 
        // We can do this in one simple operation
        long[] retVal = new long[2];
        int stackID = (int) SupportClass.URShift((topPosition & m_cursorStackMask), m_blobSizeBits);
        // The unsigned shift keeps everything above bottomPosition, including the inline length
        // bits above the top, so the caller relies on retVal[1] for the length.
        retVal[0] = SupportClass.URShift(m_startStacks[stackID], bottomPosition); // I'm depending on the bits above topPosition
        retVal[1] = topPosition - bottomPosition;
        
        return retVal;
      }
      
      // We are now in the multi-segment case
      int bitCount = getBitCount (topPosition, bottomPosition);
      long[] bigStack;
      
		
      if (topPosition < 0){
        bigStack = m_segments;
      } else {
        bigStack = m_startStacks;
      }
      
      topPosition &= (1L<<m_blobSizeBits) - 1;
   
      
      // (bitCount + 63) >>> 6 rounds up. For example, 65 bits need 2 longs.
      int segLength = SupportClass.URShift(bitCount + 63, 6); // cieling (bitCount/64); 
      long[] segment = new long[segLength + 1]; // add 1 for metadata
      segment[segLength] = bitCount;
      bitCount--;
      
      int segmentCursor = (int) SupportClass.URShift(topPosition, kBitsPerLongShift);

      while (true){
        // At a word boundary the read steps down one long. At a segment's first long it follows
        // the tail link instead, and a non-negative link means the chain has reached the inline
        // start word.
        if ((topPosition & 0x3f) == 0){
          if ((segmentCursor & (kSegmentSizeInLongs - 1)) != 0){
            segmentCursor--;
          } else {
            long val = bigStack[segmentCursor + (kSegmentSizeInLongs - 1)];

            if (val >= 0){
              bigStack = m_startStacks;
              segmentCursor = (int) SupportClass.URShift(bottomPosition, m_blobSizeBits);
              topPosition = ((64 - m_blobSizeBits) - 1);
            } else {
              // This turns the linked segment index into the index of that segment's last long,
              // ((seg + 1) << 3) - 1. The start offset drops by m_numSegBits when that long itself
              // carries a link.
              segmentCursor = (int)((SupportClass.URShift((val<<1), m_segBitShift)+1) << 3) - 1;

              topPosition = ((segmentCursor + 1L) << kBitsPerLongShift) - 1;
              if (bigStack[segmentCursor] < 0){
               topPosition -= m_numSegBits;
              }
            }
          }  
        }
        
        int wordBitFill = (((int) (topPosition - 1)) & 0x3f) + 1;
        int segBitFill = (bitCount & 0x3f) + 1;
        int segmentSegCursor = (int) SupportClass.URShift(bitCount, kBitsPerLongShift);
        
        segment[segmentSegCursor] |= SupportClass.URShift(bigStack[segmentCursor] << (64 - wordBitFill), (64 - segBitFill));
        
        int bitsRead = Math.Min (wordBitFill, segBitFill);
        
        if ((bitCount = bitCount - bitsRead) < 0){
          Assertion.melsabexAssert (bitCount == -1);
          break;
        }
        topPosition -= bitsRead;
      }
      
       
      return segment;
    }
    

    /// <summary>
    /// This writes numBits of value, least significant bits first, above the stack's current top.
    /// When the current tail fills, a new segment is taken from m_allocSet and linked in.
    /// </summary>
    public override void pushLong(int numBits, long value, int stackID)
    {
      long chainCursor = m_startStacks[stackID];
      long wordCursor;
      int segmentIndex;
      long[] currentSegment;

      if (chainCursor >= 0){
        currentSegment = m_startStacks;
        wordCursor = SupportClass.URShift((chainCursor<<1), 58);
        segmentIndex = stackID;
      } else {
        currentSegment = m_segments;
        wordCursor = SupportClass.URShift((chainCursor << 1), 64 - m_blobSizeBits);
        segmentIndex = (int) SupportClass.URShift(wordCursor, kBitsPerLongShift);
      }

      while (true){
        bool isChainTail = (currentSegment != m_segments  || (((segmentIndex + 1) & (kSegmentSizeInLongs-1)) == 0));
        
        int cursorOffset = (int) wordCursor & 0x3f; 
        // std issue here is that the calc of freeSpace below doesn't show valid freeSpace when we're on a boundary
        // a totally better solution would be for each chain tail not to have first 2 bits = 0 and only have them as needed (ie header logging)
        int freeSpace = 64 - cursorOffset;

        // Bits kept for metadata in the current long are as follows. The inline word reserves 7
        // (sign plus the 6-bit count). A segment's last long reserves the sign plus m_numSegBits
        // if it already links onward, or just the sign otherwise.
        int chainTailMetaBitCount = isChainTail ? (1 + ((currentSegment != m_segments) ? 6 : (currentSegment[segmentIndex] < 0 ) ? (m_numSegBits) : 0)) : 0;
        
        freeSpace -= chainTailMetaBitCount;
  
        if (freeSpace > 0){
          int numBitsWritten = (numBits < freeSpace) ? numBits : freeSpace;
          int writeShift = 64 - numBitsWritten;

          // The value is shifted left to drop bits beyond numBitsWritten, then right to land at
          // cursorOffset. This ORs into the word and relies on bits above the top being zero.
          currentSegment[segmentIndex] |= SupportClass.URShift((value<<writeShift), (writeShift - cursorOffset));

          wordCursor += numBitsWritten;
          if ((numBits = numBits - numBitsWritten) == 0){ 
            if (currentSegment != m_segments){
              // Inline stack: this keeps the low 57 data bits and stores the new bit count at bit
              // 57.
              m_startStacks[stackID] = (m_startStacks[stackID] & 0x01ffffffffffffffL) | (wordCursor << 57);
            } else {
              // Chained stack: this stores the position below the sign and sets the sign bit to
              // mark the head as being in m_segments.
              m_startStacks[stackID] = (m_startStacks[stackID] & ((1L<<(64 - m_blobSizeBits - 1)) - 1)) | (wordCursor << (64 - m_blobSizeBits - 1)) | Int64.MinValue;
            }

            
            return;
          }
          value = SupportClass.URShift(value, numBitsWritten);
        }
        
        // Write space is exhausted, now we'll need to link in a new chain
        if (isChainTail){
          int newSegmentIndex = m_allocSet.findFreeBitAndSet ();
          // With no free segment, the handler must return a usable segment index. Without a
          // handler an OutOfMemoryException is thrown and the pushed bits written so far stay in
          // place.
          if (newSegmentIndex == -1){
            if (m_oomHandler == null){
              throw new System.OutOfMemoryException ("PackedBitSet: No more segments");
            }
  
            newSegmentIndex = m_oomHandler.handleOutOfMemoryEvent(m_allocSet);
          }
          int segmentOffset = newSegmentIndex << kSegmentLongShift;
  
          int newSegEnd = segmentOffset + kSegmentSizeInLongs;
          // The new segment is cleared because writes OR into it.
          for (int i = segmentOffset; i < newSegEnd; i++){
            m_segments[i] = 0;
          }
                  
          wordCursor = ((long) newSegmentIndex)<<kBitsPerSegment;
          
          if (currentSegment == m_segments){
            long shiftVal = (SupportClass.URShift(segmentIndex, 3)); // convert long cursor to segment index
            // The new segment's tail long gets the sign bit plus the index of the segment it grew
            // from, which links the chain back toward the bottom.
            m_segments[((newSegmentIndex+1)<<3) - 1] = Int64.MinValue | (shiftVal << (63 - m_numSegBits));
          } else {
            long lastTail = currentSegment[segmentIndex];
            currentSegment = m_segments;
            int offsetShift = m_blobSizeBits - 6;
            // When leaving the inline word, its data bits are moved to the start of the new
            // segment, and the cursor skips past them. Its tail stays non-negative, which marks
            // the end of the chain at the start word.
            currentSegment[(newSegmentIndex<<3)] =  SupportClass.URShift((lastTail<<7), (64-offsetShift));
            wordCursor += offsetShift;
          }
        } // End of chain tail append
        segmentIndex = (int) SupportClass.URShift(wordCursor, kBitsPerLongShift);
      } // End of word overflow loop
    }

    
    /// <summary>
    /// This discards everything below cursorPos, so the stack keeps only the bits from cursorPos to
    /// its top. Every chained segment wholly below is freed.
    /// </summary>
    public void decapitate (long cursorPos){
      int stackID = (int) SupportClass.URShift((cursorPos & m_cursorStackMask), m_blobSizeBits);
      long wordCursorPos = (cursorPos & ((1L<<m_blobSizeBits) -1));
      long chainCursor = m_startStacks[stackID];


      if (chainCursor >= 0){
        long shiftVal = wordCursorPos & 0x3f;
        m_startStacks[stackID] = (chainCursor & ((1L << (int)shiftVal) - 1)) | (shiftVal << 57);

        return;
      }
      
      // A cursor without the sign bit lies in the start word. -1 then never matches a segment, so
      // the walk frees the whole chain.
      int topChainIndex = (cursorPos < 0) ? (int) SupportClass.URShift(wordCursorPos, kBitsPerSegment) : (-1);
      /*
       *  The topmost chain is only partially resident, so we should avoid deleting it
       */

      int currentSegment = (int) (SupportClass.URShift((chainCursor << 1), m_segBitShift));
      while (currentSegment != topChainIndex){
        m_allocSet.freeBit (currentSegment);
        long chainVal = m_segments[((currentSegment+1)<<3)-1];
        if (chainVal >= 0){
          long localCursor = wordCursorPos & 0x3f;
          m_startStacks[stackID] = (chainCursor & ((1L << (int)localCursor) - 1)) | (localCursor << 57);
          return;
        }
        currentSegment = (int) (SupportClass.URShift((chainVal << 1), m_segBitShift));
      } 
      

      m_startStacks[stackID] = (chainCursor & ((1L << (63 - m_blobSizeBits)) - 1))  | (wordCursorPos << (63 - m_blobSizeBits)) | Int64.MinValue;

      int shiftCount = (int) SupportClass.URShift(wordCursorPos, kBitsPerLongShift);

      // This mask keeps the sign and link field of the boundary long and clears its data bits.
      // When the cursor sits in that tail long, the bits below the cursor are also kept.
      long shiftMask = ~((1L << (64-(m_segments[((SupportClass.URShift(shiftCount, 3) + 1)<<3) - 1] < 0 ? m_numSegBits + 1 : 1)))-1);
      long dstCursorMask = (1L << (int) wordCursorPos) - 1;
      if (shiftCount < ((SupportClass.URShift(shiftCount, 3)+1)<<3) - 1){
        m_segments[shiftCount++] &= dstCursorMask;
        while (shiftCount < ((SupportClass.URShift(shiftCount, 3)+1)<<3) - 1){
          m_segments[shiftCount++] = 0;
        }
      } else {
        shiftMask |= dstCursorMask;
      }

      m_segments[shiftCount] &= shiftMask;
  }
    
    

    /// <summary>
    /// This reads numBits going downward from the cursor, so the first bits read end up most
    /// significant. It updates cursor[0] to the new lower position.
    /// </summary>
    public override long readLong(int numBits, long[] cursor)
    {
        long wordCursor = cursor[0];
        int stackID = (int) SupportClass.URShift(((wordCursor & m_cursorStackMask)), m_blobSizeBits); 
        long wordCursorPos = (wordCursor &  ((1L<<m_blobSizeBits) - 1));
        
        int segmentIndex;
        long[] currentSegment;
        if (wordCursor >= 0){
            currentSegment = m_startStacks;
            segmentIndex = stackID;
        } else {
            currentSegment = m_segments;
            segmentIndex = (int) SupportClass.URShift(wordCursorPos, kBitsPerLongShift);
        }

        int cursorOffset = ((int) wordCursorPos)&0x3f;

        long retVal = 0;
        while (true){
            if (cursorOffset > 0){
                int readShift = (numBits < cursorOffset) ? numBits : cursorOffset;  
            
                retVal <<= readShift;
                retVal |= (SupportClass.URShift((currentSegment[segmentIndex]<<(64 - cursorOffset)), (64 - readShift)));
                
                wordCursorPos -= readShift;
            
                if ((numBits = numBits - readShift) == 0){
                    cursor[0] = (((long) stackID)<<m_blobSizeBits) | wordCursorPos;
                    if (currentSegment == m_segments){
                        cursor[0] |= Int64.MinValue;
                        // This is required for atStackBottom to work in the general case
                    }
                    
                    return retVal;
                }
            }
            
            
            if (currentSegment != m_segments){
                // An inline stack has no further storage below, so reading past its bottom is an
                // error.
                throw new IndexOutOfRangeException ();
            }
            
            if ((segmentIndex & (kSegmentSizeInLongs - 1)) != 0){
                segmentIndex--;
                cursorOffset = 64;
            } else {
                wordCursor = currentSegment[segmentIndex + (kSegmentSizeInLongs - 1)];
                if (wordCursor >= 0){
                    // Bleh ! This is dupe code from elsewhere, but requires a step thats special here - should be macroed
                    currentSegment = m_startStacks;
                    segmentIndex = stackID;
                    // Falling back to the inline word, reading resumes just below its 64 -
                    // m_blobSizeBits metadata bits.
                    cursorOffset = (64 - m_blobSizeBits) - 1;
                    wordCursorPos = ((64 - m_blobSizeBits) - 1);
                } else {
                    segmentIndex = (int)((SupportClass.URShift((wordCursor<<1), m_segBitShift)+1) << 3) - 1;
        
                    cursorOffset = 63;
                    if (currentSegment[segmentIndex] < 0){
                        cursorOffset -= m_numSegBits;
                    }
        
                    wordCursorPos = ((((long) segmentIndex) << kBitsPerLongShift) + cursorOffset);
                }

            }
        }

    }

    // Either the decode becomes extremely convoluted in the case where we want to subsequently want to perform a deflate,
    // or the deflate decoder becomes incredibly convoluted; for now, (since profiling suggests that the EB Encode shouldn't
    // take a ton of time), we're only "Implementing" the decode.
    public long unpackEliasDelta(bool decodeZero, long[] cursor) {
      long wordCursor = cursor[0];
      int stackID = (int) SupportClass.URShift(((wordCursor & m_cursorStackMask)), m_blobSizeBits); 
      long wordCursorPos = (wordCursor &  ((1L<<m_blobSizeBits) - 1));
      
      int segmentIndex;
      long[] currentSegment;
      if (wordCursor >= 0){
          currentSegment = m_startStacks;
          segmentIndex = stackID;
      } else {
          currentSegment = m_segments;
          segmentIndex = (int) SupportClass.URShift(wordCursorPos, kBitsPerLongShift);
      }

      int cursorOffset = ((int) wordCursorPos)&0x3f;

      if (cursorOffset == 0){
          if (currentSegment != m_segments){
              throw new IndexOutOfRangeException ();
          }
          
          if ((segmentIndex & (kSegmentSizeInLongs - 1)) != 0){
              segmentIndex--;
              cursorOffset = 64;
          } else {
              wordCursor = currentSegment[segmentIndex + (kSegmentSizeInLongs - 1)];
              if (wordCursor >= 0){
                // Bleh ! This is dupe code from elsewhere, but requires a step thats special here - should be macroed
                currentSegment = m_startStacks;
                segmentIndex = stackID;
                cursorOffset = (64 - m_blobSizeBits) - 1;
              } else {
                segmentIndex = (int)((SupportClass.URShift((wordCursor<<1), m_segBitShift)+1) << 3) - 1;
      
                cursorOffset = 63;
                if (currentSegment[segmentIndex] < 0){
                  cursorOffset -= m_numSegBits;
                }

              }

          }      
      }

      wordCursor = currentSegment[segmentIndex] << (64 - cursorOffset);
      int bitCount = cursorOffset;
      // Each zero skipped before the first set bit adds to the length of the following length
      // field. A second scan continues into the next long if the first is exhausted.
      while (wordCursor >= 0 && cursorOffset >= 0){
        cursorOffset--;
        wordCursor <<= 1;
      }
      if (wordCursor >= 0){
          if (currentSegment != m_segments){
              throw new IndexOutOfRangeException ();
          }
          
          if ((segmentIndex & (kSegmentSizeInLongs - 1)) != 0){
              segmentIndex--;
              cursorOffset = 64;
              wordCursor = currentSegment[segmentIndex];
          } else {
              wordCursor = currentSegment[segmentIndex + (kSegmentSizeInLongs - 1)];
              if (wordCursor >= 0){
                // Bleh ! This is dupe code from elsewhere, but requires a step thats special here - should be macroed
                currentSegment = m_startStacks;
                segmentIndex = stackID;
                cursorOffset = 64 - m_blobSizeBits - 1;
                wordCursor = currentSegment[segmentIndex] << (m_blobSizeBits + 1);
              } else {
                segmentIndex = (int)((SupportClass.URShift((wordCursor<<1), m_segBitShift)+1) << 3) - 1;
      
                cursorOffset = 63;
                if (currentSegment[segmentIndex] < 0){
                  cursorOffset -= m_numSegBits;
                }
                wordCursor = currentSegment[segmentIndex] << (64 - cursorOffset);
              }
          }
        bitCount += cursorOffset;
        while (wordCursor >= 0 && cursorOffset >= 0){
          cursorOffset--;
          wordCursor <<= 1;
        }
      }

      bitCount -= cursorOffset;
      if (bitCount == 0){
        cursorOffset--; // gobble sentinel
        wordCursor <<= 1; // gobble sentinel
        if (decodeZero){
            if (cursorOffset == 0){
                if (currentSegment != m_segments){
                    throw new IndexOutOfRangeException ();
                }
                
                if ((segmentIndex & (kSegmentSizeInLongs - 1)) != 0){
                    segmentIndex--;
                    cursorOffset = 64;
                    wordCursor = currentSegment[segmentIndex];
                } else {
                    wordCursor = currentSegment[segmentIndex + (kSegmentSizeInLongs - 1)];
                    if (wordCursor >= 0){
                      // Bleh ! This is dupe code from elsewhere, but requires a step thats special here - should be macroed
                      currentSegment = m_startStacks;
                      segmentIndex = stackID;
                      cursorOffset = 63 - m_blobSizeBits;
                      wordCursor = currentSegment[segmentIndex] << (m_blobSizeBits + 1);
                    } else {
                      segmentIndex = (int)((SupportClass.URShift((wordCursor<<1), m_segBitShift)+1) << 3) - 1;
          
                      cursorOffset = 63;
                      if (currentSegment[segmentIndex] < 0){
                        cursorOffset -= m_numSegBits;
                      }
                      wordCursor = currentSegment[segmentIndex] << (64 - cursorOffset);
                    }

                }      
            }
            
          cursorOffset--; // gobble the zero
          if (wordCursor >= 0){
            cursor[0] = (((long) stackID)<<m_blobSizeBits) | cursorOffset;
            if (currentSegment == m_segments){
              cursor[0] |= Int64.MinValue | (((long) segmentIndex)<<kBitsPerLongShift);
            }
            return 0;
          }
        }
        cursor[0] = (((long) stackID)<<m_blobSizeBits) | cursorOffset;
        if (currentSegment == m_segments){
          cursor[0] |= Int64.MinValue | (((long) segmentIndex)<<kBitsPerLongShift);
        }
        return 1;
      }
      int nextBitCount; // The # of bits after the first bit of the number we're reading
      long retVal;
      // Six leading zeros gives a 64-bit length field. The word is used as it stands so that no
      // shift by 64 occurs, which C# would reduce to a shift by 0.
      if (bitCount == 6){ // don't want to shift by cat size in the general case
        retVal = wordCursor;
        nextBitCount = 64;
      } else {
        bitCount++; // skip sentinel bit
        nextBitCount = (int) SupportClass.URShift(wordCursor, (64 - bitCount));
        if (bitCount < cursorOffset) { // don't load next segment yet if we don't need it
          cursorOffset -= bitCount;
          wordCursor <<= bitCount;
        } else {
          int extraBits = bitCount - cursorOffset;
          if (currentSegment != m_segments){
              throw new IndexOutOfRangeException ();
          }
                
          if ((segmentIndex & (kSegmentSizeInLongs - 1)) != 0){
              segmentIndex--;
              cursorOffset = 64;
              wordCursor = currentSegment[segmentIndex];
          } else {
              wordCursor = currentSegment[segmentIndex + (kSegmentSizeInLongs - 1)];
              if (wordCursor >= 0){
                // Bleh ! This is dupe code from elsewhere, but requires a step thats special here - should be macroed
                currentSegment = m_startStacks;
                segmentIndex = stackID;
                cursorOffset = 63 - m_blobSizeBits;
                wordCursor = currentSegment[segmentIndex] << (m_blobSizeBits + 1);
              } else {
                segmentIndex = (int)((SupportClass.URShift((wordCursor<<1), m_segBitShift)+1) << 3) - 1;
      
                cursorOffset = 63;
                if (currentSegment[segmentIndex] < 0){
                  cursorOffset -= m_numSegBits;
                }
                wordCursor = currentSegment[segmentIndex] << (64 - cursorOffset);
              }
          }
          if (extraBits != 0){
              nextBitCount |= (int)SupportClass.URShift(wordCursor, (64-extraBits));
              cursorOffset -= extraBits;
              wordCursor <<= extraBits;
          }
        }
        nextBitCount--; // we loaded an additional zero bit, so bring us back down
        // The implicit leading 1 is restored above the nextBitCount explicit bits. For example,
        // nextBitCount = 3 with bits 101 gives 1101 = 13.
        retVal = (1L<<nextBitCount) | SupportClass.URShift(wordCursor, 64-nextBitCount);
      }
      if (nextBitCount <= cursorOffset) { // don't load next segment yet if we don't need it
          cursorOffset -= nextBitCount;
      } else {
          int extraBits = nextBitCount - cursorOffset;
          
          if (currentSegment != m_segments){
              throw new IndexOutOfRangeException ();
          }
                
          if ((segmentIndex & (kSegmentSizeInLongs - 1)) != 0){
              segmentIndex--;
              cursorOffset = 64;
              wordCursor = currentSegment[segmentIndex];
          } else {
              wordCursor = currentSegment[segmentIndex + (kSegmentSizeInLongs - 1)];
              if (wordCursor >= 0){
                // Bleh ! This is dupe code from elsewhere, but requires a step thats special here - should be macroed
                currentSegment = m_startStacks;
                segmentIndex = stackID;
                cursorOffset = 63 - m_blobSizeBits;
                wordCursor = currentSegment[segmentIndex] << (m_blobSizeBits + 1);
              } else {
                segmentIndex = (int)((SupportClass.URShift((wordCursor<<1), m_segBitShift)+1) << 3) - 1;
        
                cursorOffset = 63;
                if (currentSegment[segmentIndex] < 0){
                  cursorOffset -= m_numSegBits;
                }
                wordCursor = currentSegment[segmentIndex] << (64 - cursorOffset);
              }
          }
          retVal |= SupportClass.URShift(wordCursor, 64 - extraBits);
          if (extraBits <= cursorOffset){
              cursorOffset -= extraBits;
          } else {
              int remainingBits = extraBits - cursorOffset;

              if (currentSegment != m_segments){
                  throw new IndexOutOfRangeException ();
              }

              if ((segmentIndex & (kSegmentSizeInLongs - 1)) != 0){
                  segmentIndex--;
                  cursorOffset = 64;
              } else {
                  wordCursor = currentSegment[segmentIndex + (kSegmentSizeInLongs - 1)];
                  if (wordCursor >= 0){
                    currentSegment = m_startStacks;
                    segmentIndex = stackID;
                    cursorOffset = 63 - m_blobSizeBits;
                  } else {
                    segmentIndex = (int)((SupportClass.URShift((wordCursor<<1), m_segBitShift)+1) << 3) - 1;

                    cursorOffset = 63;
                    if (currentSegment[segmentIndex] < 0){
                      cursorOffset -= m_numSegBits;
                    }
                  }
              }
              // The remaining low bits come from a third long when the value spans more than one
              // long boundary.
              retVal |= SupportClass.URShift(currentSegment[segmentIndex], cursorOffset - remainingBits) & ((1L<<remainingBits) - 1);
              cursorOffset -= remainingBits;
          }
      }
      cursor[0] = (((long) stackID)<<m_blobSizeBits) | cursorOffset;
      if (currentSegment == m_segments){
          cursor[0] |= Int64.MinValue | (((long) segmentIndex)<<kBitsPerLongShift);
      }
    
      return retVal;
    }

    public override bool atStackBottom(long cursorValue)
    {
      return ((cursorValue & kStackBottomCursorMask) == 0);
            
    }

    /// <summary>
    /// This drops the stack's bits below the cursor. Where a chained stack's data fits back into
    /// the inline word, the emptied head segment is freed and the bits move inline.
    /// </summary>
    public void truncate(long[] cursor)
    {
      long cursorVal = cursor[0];
      int stackID = (int) SupportClass.URShift((cursorVal & m_cursorStackMask), m_blobSizeBits);
      long stackPos = cursorVal & ((1L<<m_blobSizeBits)-1);
      long stackHead = m_startStacks[stackID];
      if (cursorVal >= 0){ // short blob case
          int remainingBitCount = ((int) (stackPos & Int64.MaxValue));
          if (remainingBitCount != 0){
              if (stackHead >= 0){
                int curBitCount = (int) (SupportClass.URShift(stackHead<<1, 58));
                int setBitCount =  curBitCount - remainingBitCount;
                m_startStacks[stackID] = (SupportClass.URShift(stackHead, remainingBitCount) & ((1L<<setBitCount)-1)) | (((long) setBitCount)<<57);
              } else {
                long cursorData = SupportClass.URShift((stackHead<<1), 64 - m_blobSizeBits);
                int segmentIndex = (int) SupportClass.URShift(cursorData, kBitsPerSegment);
                if (m_segments[((segmentIndex+1)<<3)-1] >= 0){
                  int chainShift = (int) (cursorData & ((1 << kBitsPerSegment) - 1));
                  // This moves back inline only if the segment's bits plus the remaining bits fit
                  // beside the inline word's metadata.
                  if (chainShift < remainingBitCount + m_numSegBits){
                      // Short stack and segment consumed
                      // XXX: Note that this frees up the first segment, even if its the last in the chain.  We can either
                      // optimize by unrolling the chain in one fell swoop (probably not worth it), or just setting the
                      // "hey, head is in the middle of the chain - handle the case above in this get length routine I reference
                      // elsewhere), then do the get thing on the next pass
                      int setBitCount = (63 - m_blobSizeBits) - remainingBitCount;
                      
                      m_startStacks[stackID] = (SupportClass.URShift(stackHead, remainingBitCount) & ((1L<<setBitCount)-1)) 
                                                | (SupportClass.URShift((m_segments[segmentIndex<<3]<<(64 - chainShift)), 64 - chainShift - setBitCount))
                                                | (((long) (setBitCount + chainShift))<<57);
                      m_allocSet.freeBit (segmentIndex);
                  }
                }
              }
              
          }
          return;
      }
      
      /* Multi-segment case */
      int headIndex = (int) SupportClass.URShift(stackPos, kBitsPerSegment);
      long segCursor = SupportClass.URShift((stackHead<<1), 64 - m_blobSizeBits);
      bool deletedSeg = false;
      if (headIndex == SupportClass.URShift(segCursor, kBitsPerSegment)){
          int shortBits = ((int)(segCursor - stackPos));
          // 57 bits is the inline data capacity, because bits 57..63 hold the count and sign.
          if (deletedSeg = (shortBits <= 57)){
              if ((shortBits == 0)){
                  m_startStacks[stackID] = 0;
              } else {
                  int headIndexArray = (int)(SupportClass.URShift(segCursor, kBitsPerLongShift));
                  int headShift = ((shortBits - 1) & 0x3f) + 1;
                  int numBits = (int)(segCursor & 0x3f);
                  int numBitsAfterShift = headShift - numBits;
                  long shiftMask = (numBits == 0) ? 0L : SupportClass.URShift(m_segments[headIndexArray]<<(64 - numBits), (64 - headShift));
                  if (numBitsAfterShift > 0){
                      shiftMask |= SupportClass.URShift(m_segments[headIndexArray - 1], 64 - numBitsAfterShift);
                  }
          
                  m_startStacks[stackID] = (shiftMask | (((long) headShift) << 57)) & Int64.MaxValue;
                }
                m_allocSet.freeBit (headIndex);
          }
      } // If headIndex == segcursor, then stacks is maintaining multiple dummy chains as a result of full node propegation
      
      // This bit stuffing/copying is only necessary for coalescing. Its probably more efficient to write this as a byte
      // stack first, and the defragment?
      int segmentCursor = ((headIndex+1)<<3)-1;
      stackHead = m_segments[segmentCursor];
      if (!deletedSeg && ((stackHead & Int64.MinValue) != 0)){
          // XXX: This is the under the hood efficiency hack, pulled from above
          if (headIndex == SupportClass.URShift(segCursor, kBitsPerSegment)){
              m_segments[segmentCursor] = stackHead & Int64.MaxValue;
          } else {
              // This shifts the segment's words left by m_numSegBits, carrying bits between longs,
              // so the tail long's link field is emptied for a chain end.
              m_segments[segmentCursor] = stackHead << m_numSegBits & Int64.MaxValue;
              do {
                  m_segments[segmentCursor] |= SupportClass.URShift(m_segments[segmentCursor - 1], m_segBitShift);
                  segmentCursor--;
                  m_segments[segmentCursor] <<= m_numSegBits;
              } while ((segmentCursor & (kSegmentSizeInLongs - 1)) != 0);
          }
      }

      // Every segment still linked below the new bottom is returned to m_allocSet.
      while (stackHead < 0){
          int segmentIndex = (int)(SupportClass.URShift((stackHead<<(1)), m_segBitShift));
          m_allocSet.freeBit (segmentIndex);
          stackHead = m_segments[((segmentIndex+1)<<(3))-1];
      }
    }

    /// <summary>
    /// This rebuilds the set of segments reachable from every start word and compares it with
    /// m_allocSet. It prints "Oops" on a mismatch instead of throwing.
    /// </summary>
    public void verifyCacheIntegrety(){
      AllocationSet reachable = new AllocationSet (1<<(m_blobSizeBits - kBitsPerSegment - 6));
      int cardinality = m_allocSet.cardinality ();
      
      for (int i = 0; i < m_startStacks.Length; i++){
          long chainCursor = m_startStacks[i];
        while (chainCursor < 0){
          int segIndex = (int) (SupportClass.URShift((chainCursor<<1), m_segBitShift));
          reachable.setBit (segIndex);
          chainCursor = m_segments[((segIndex+1)<<3)-1];
        }
      }
      
      if (cardinality != reachable.cardinality ()
                  || !m_allocSet.debugBitsAreEqual (reachable)){
        System.Console.Out.WriteLine ("Oops");
      }
    }
    
    /// <summary>
    /// Chain lengths of non-metric stacks are bucketed 0..9, with 9 meaning nine or more segments.
    /// Stack 0 is reported separately.
    /// </summary>
    public void printCacheHeuristics(){
      int[] chainLengthCounts = new int[10];
      
      int metricChainListSize = 0;
      for (int i = 0; i < m_startStacks.Length; i++){
        long chainCursor = m_startStacks[i];
        int segCount = 0;
        while (chainCursor < 0){
          int segIndex = (int) (SupportClass.URShift((chainCursor<<1), m_segBitShift));
          chainCursor = m_segments[((segIndex+1)<<3)-1];
          segCount++;
        }
        if (i == 0){
          metricChainListSize = segCount;
        } else {
         chainLengthCounts[(segCount < 9) ? segCount : 9]++;
        }
      }
      
      System.Console.Out.WriteLine ("Heursitics: Metric stack=" + metricChainListSize + " segments. Stacks: ["  + chainLengthCounts[0] + '/' + chainLengthCounts[1] + '/' + chainLengthCounts[2] + '/' + chainLengthCounts[3] + '/' + chainLengthCounts[4] + '/' + chainLengthCounts[5] + '/' + chainLengthCounts[6] + '/' + chainLengthCounts[7] + '/' + chainLengthCounts[8] + '/' + chainLengthCounts[9] + ']');
      
    }

}

}
