/*
 * Declares a slot signature classified by predicates for signed and unsigned integers, floating
 * types, void, boolean, char, and array or non-array references, with a string form and loose
 * matching.
 */
namespace com.melsabex.util.classfile
{
    public interface ISlotSignature 
    {
        bool isSInt8();

        bool isSInt16();

        bool isSInt32();

        bool isSInt64();

        bool isUInt8();

        bool isUInt16();

        bool isUInt32();

        bool isUInt64();

        bool isDouble();

        bool isFloat();

        bool isVoid();

        bool isBoolean();

        bool isChar();

        bool isNonArrayReference();

        bool isArrayReference();

        bool isAnyReference();

        bool isString();

        bool isExactlyObject();

        string getSignatureString();

        bool looselyMatches(ISlotSignature candidate);
    }
}
