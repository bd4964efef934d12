/*
 * Declares an action that is executed on one object.
 */
namespace com.melsabex.util.adt
{
    public interface IObjectAction 
    {
        void execute(object o);
    }
}
