/*
 * Declares a package name string with a default-package flag.
 */
namespace com.melsabex.util.classfile
{
    public interface IPackageName 
    {
        string getNameString();

        bool isDefaultPackage();
    }
}
