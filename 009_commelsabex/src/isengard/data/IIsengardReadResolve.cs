/*
 * Declares one readResolve method that returns an object for Isengard data types.
 */
namespace com.melsabex.isengard.data
{
    public interface IIsengardReadResolve 
    {
        object readResolve();
    }
}
