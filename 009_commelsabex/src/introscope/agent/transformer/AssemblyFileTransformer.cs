/*
 * Transforms the assembly with the given ID at the given path.
 */
namespace com.melsabex.introscope.agent.transformer
{
    public interface AssemblyFileTransformer
    {
        void transform(int assemblyID, string assemblyPath);
    }
}
