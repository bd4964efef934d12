/*
 * Declares in-process registry access by directory path, like IRegistryService but with no post
 * office argument and no queries.
 */
using com.melsabex.isengard.util.tree;

namespace com.melsabex.isengard.registry
{
    public interface IRegistryServiceLocal
    {
        void addEntry(DirectoryPath path, RegistryEntry entry);

        RegistryEntry getEntry(DirectoryPath path);

        void deleteEntry(DirectoryPath path);

        string[] getSubDirectories(DirectoryPath path);
    }
}
