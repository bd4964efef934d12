/*
 * Declares a content value, extending IAutoPersist, that is read back as a string.
 */
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec
{
    public interface IContentValue : IAutoPersist
    {
        string getStringValue();
    }
}
