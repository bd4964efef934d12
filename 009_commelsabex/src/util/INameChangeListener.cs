/*
 * Declares a listener that is told the new name when a name changes.
 */
namespace com.melsabex.util
{
    public interface INameChangeListener 
    {
        void INameChangeListener_nameChanged(string newName);
    }
}
