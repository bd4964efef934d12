/*
 * Declares a class name with an optional container and a package, rendered in several string forms
 * and matched loosely against a candidate.
 */
namespace com.melsabex.util.classfile
{
    public interface IClassName 
    {
        bool hasContainerName();

        IContainerName getContainerName();

        IPackageName getPackageName();

        string getNameString();

        string getPackageAndNameString();

        string getContainerAndPackageAndNameString();

        string getReflectionFriendlyQualifiedNameString();

        bool looselyMatches(IClassName candidate);
    }
}
