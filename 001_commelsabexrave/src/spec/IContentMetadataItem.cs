/*
 * Declares one named metadata entry whose value may be any object.
 */
namespace com.melsabex.rave.spec
{
    public interface IContentMetadataItem
    {
        string getItemName();
        object getItemValue();
    }
}
