/*
 * Declares a factory that creates atomic numbers seeded from an int or a long.
 */
namespace com.melsabex.util.adt
{
    public interface IAtomicNumberFactory
    {
        IAtomicNumber getInstance(int seed);

        IAtomicNumber getInstance(long seed);
    }
}
