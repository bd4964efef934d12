/*
 * Declares a number that is read and updated atomically as an int or a long, through get,
 * get-and-set, add-and-get, and increment or decrement then get.
 */
namespace com.melsabex.util.adt
{
    public interface IAtomicNumber 
    {
        int getIntAtomic();

        long getLongAtomic();

        int getIntAndSet(int value_Renamed);

        long getLongAndSet(long value_Renamed);

        int addIntAndGet(int addition);

        long addLongAndGet(long addition);

        int incrementIntAndGet();

        long incrementLongAndGet();

        int decrementIntAndGet();

        long decrementLongAndGet();
    }
}
