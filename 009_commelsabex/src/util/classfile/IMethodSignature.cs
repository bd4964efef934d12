/*
 * Declares a method signature: parameter count, parameter slot signature by index, return slot
 * signature and string form.
 */
namespace com.melsabex.util.classfile
{
    public interface IMethodSignature 
    {
        int getParameterCount();

        ISlotSignature getParameterSignatureByIndex(int index);

        ISlotSignature getReturnSlotSignature();

        string getSignatureString();
    }
}
