/*
 * Declares checks for class attributes, method attributes and interface implementation, each
 * naming the type through IClassName.
 */
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.personality.dotnet.common
{
    public interface IRuntimeInfo
    {
        bool hasClassAttribute(IClassName annotationName);

        bool implementsInterface(IClassName interfaceName);

        bool hasMethodAttribute(IClassName annotationName);
    }
}
