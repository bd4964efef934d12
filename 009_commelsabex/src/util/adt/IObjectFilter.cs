/*
 * Declares a predicate that tells whether an object matches.
 */
namespace com.melsabex.util.adt
{
    public interface IObjectFilter 
    {
        bool matches(object o);
    }
}
