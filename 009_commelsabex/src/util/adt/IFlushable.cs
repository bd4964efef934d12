/*
 * Declares a single flush method, IFlushable_flush, with no arguments.
 */
namespace com.melsabex.util.adt
{
    public interface IFlushable 
    {
        void IFlushable_flush();
    }
}
