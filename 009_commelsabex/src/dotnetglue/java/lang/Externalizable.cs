/*
 * Declares Java-style char sequence and runnable contracts, plus a hook that produces a .NET boxed
 * object from a wrapper.
 */
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.dotnetglue.java.lang
{
    public interface CharSequenceGlue
    {
        char charAt(int index);
        int length();
        CharSequenceGlue subSequence(int start, int end);
    }

    public interface IBoxable
    {
        object generateDotNetAutoBoxedObject();
    }

    public interface RunnableGlue
    {
        void run();
    }
}
