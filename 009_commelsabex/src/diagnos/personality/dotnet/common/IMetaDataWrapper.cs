/*
 * Groups injection info, the metadata inquisitor and runtime info, plus a call that marks the
 * module as modified.
 */
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.personality.dotnet.common
{
    public interface IMetaDataWrapper
    {
        IAgentInjectionInfo getAgentInjectionInfo();
        IMetaDataInquisitor getInquisitor();
        IRuntimeInfo getRuntimeInfo();
        void markAsModified();
    }
}
