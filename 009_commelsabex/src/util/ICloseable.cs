/*
 * Declares a single close method with no arguments and no result.
 */
namespace com.melsabex.util
{
    public interface ICloseable 
    {
        void close();
    }
}
