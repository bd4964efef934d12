namespace com.melsabex.introscope.agent.filter
{
    /// <summary>
    /// This class is computes the head filter disambiguation during transaction
    /// competition I.e. for a set of transactions vying for trace collection ,
    /// which head filter gets to collect the trace if more than one head filter 
    /// passes at a certain component. This algorithm of limiting just to one filter
    /// is done so that to not strain the VM for memory
    /// </summary>

    public class FilterMaskEnablerUtil
    {
        /// <summary>
        /// The main point of entry is where we compare the filter encoding 
        /// vs the filter enabler bits that were set for the transaction
        /// </summary>
        /// <param name="filterBitUnderTest"> </param>
        /// <param name="existingFilterEnableField">
        ///  </param>
        ///  <returns> true the match is enabled , false otherwise </returns>
        public static bool checkIfFilterBitEnabledInField(long filterBitUnderTest, long existingFilterEnableField)
        {
            // A zero encoding always matches, which makes unclassified head filters run for every
            // transaction, even when the enabler key is 0.
            if (filterBitUnderTest == 0)
            {
                return true;
            }
            // Any shared bit is enough: 68 against a key of 4 matches, while 128 against a key of
            // 4 does not.
            return ((filterBitUnderTest & existingFilterEnableField) != 0);
        }

        /// <summary>
        /// This is to ADD the filter bits to a filter enable field
        /// </summary>
        public static long addFilterEnablerBitInField(long newFilterBit, long existingFilterEnableField)
        {
            existingFilterEnableField |= newFilterBit;
            return existingFilterEnableField;
        }

        public static long deleteFilterEnablerBitInField(long filterBit, long filterEnableField)
        {
            // Clears only the given bits, e.g. field 68 with bit 4 becomes 64.
            filterBit = ~filterBit;
            filterEnableField &= filterBit;
            return filterEnableField;
        }

    }

}
