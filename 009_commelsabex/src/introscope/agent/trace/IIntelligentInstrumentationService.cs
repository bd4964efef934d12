/*
 * Declares one query: whether a modeled method of a modeled class is traced.
 */
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.agent.trace
{
    public interface IIntelligentInstrumentationService
    {
        bool isMethodTraced(IModeledClass cls, IModeledMethod m);
    }
}
