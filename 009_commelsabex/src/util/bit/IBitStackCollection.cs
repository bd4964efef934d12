/*
 * Declares bit stacks addressed by stack ID, where values of a given bit width are pushed and then
 * read back through long-array cursors.
 */
namespace com.melsabex.util.bit
{
    public interface IBitStackCollection 
    {
        long[] getCursor();

        void setCursorToStack(int stackID, long[] cursor);

        int getCursorStack(long[] cursor);

        void setCursorToTop(long[] cursor);

        void pushLong(int numBits, long value_Renamed, int stackID);

        long readLong(int numBits, long[] cursor);
    }
}
