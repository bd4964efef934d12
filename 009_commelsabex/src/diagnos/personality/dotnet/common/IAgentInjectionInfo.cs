/*
 * Declares access to the configured agent name and to the loaded agent's assembly name.
 */
using System;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.personality.dotnet.common
{
    public interface IAgentInjectionInfo
    {
        String getConfiguredAgentName();
        System.Reflection.AssemblyName getLoadedAgentAssemblyName();
    }
}
