/*
 * Declares how one named metadata item changed, with its earlier and later values.
 */
namespace com.melsabex.rave.spec
{
    public interface IContentMetadataItemChange
    {
        string getItemName();
        object getPreviousItemValue();
        object getLaterItemValue();
    }
}
