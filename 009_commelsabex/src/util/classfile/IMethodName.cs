/*
 * Declares a method name with an optional signature and string forms with and without that
 * signature.
 */
namespace com.melsabex.util.classfile
{
    public interface IMethodName 
    {
        bool hasSignature();

        IMethodSignature getSignature();

        string getNameString();

        string getNameAndSignatureString();
    }
}
