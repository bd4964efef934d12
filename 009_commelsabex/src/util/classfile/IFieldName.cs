/*
 * Declares a field name with an optional slot signature.
 */
namespace com.melsabex.util.classfile
{
    public interface IFieldName 
    {
        bool hasSignature();

        ISlotSignature getSignature();

        string getNameString();
    }
}
