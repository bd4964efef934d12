/*
 * Declares a package prefix with its package name and string.
 */
namespace com.melsabex.util.classfile
{
    public interface IPackagePrefix 
    {
        IPackageName getPackageName();

        string getPrefixString();
    }
}
