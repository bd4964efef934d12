/*
 * Reports a map's name, capacities, current size, and whether it is weak-keyed, aging or capped.
 */
namespace com.melsabex.util.adt
{
    public interface IConcurrentMapHealthStatusItem 
    {
        string getName();

        int getStartCapacity();

        int getMaxCapacity();

        int getCurrentSize();

        bool isWeakKey();

        bool isAging();

        bool isCapped();
    }
}
