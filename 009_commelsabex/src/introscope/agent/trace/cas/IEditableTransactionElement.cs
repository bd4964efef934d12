/*
 * Lets visitors edit or read a transaction element's children, or clears all of the children.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IEditableTransactionElement
    {
        void offerChildrenForEdit(IChildEditor editor);

        void offerChildrenForRead(IChildRead reader);

        void clearAllChildren();
    }
}
