/*
 * Declares a container name with full and simple string forms.
 */
namespace com.melsabex.util.classfile
{
    public interface IContainerName 
    {
        string getNameString();

        string getSimpleName();
    }
}
