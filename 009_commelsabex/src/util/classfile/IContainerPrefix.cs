/*
 * Declares a container prefix exposed as a string.
 */
namespace com.melsabex.util.classfile
{
    public interface IContainerPrefix 
    {
        string getPrefixString();
    }
}
