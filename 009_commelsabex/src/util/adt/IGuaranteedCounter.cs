/*
 * Declares a counter stepped by next and prev, with peek, reset, getAndSet and creation of new
 * instances.
 */
namespace com.melsabex.util.adt
{
    public interface IGuaranteedCounter 
    {
        int next();

        int prev();

        void reset();

        IGuaranteedCounter getNewInstance();

        int peek();

        int getAndSet(int i);
    }
}
