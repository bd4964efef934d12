/*
 * Variant of the parameter callback that also returns a MapGlue; because it inherits
 * IInvocationDataParameterCallback, implementers must also provide the base method.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace
{
    public interface IEnhancedInvocationDataParameterCallback : IInvocationDataParameterCallback
    {
        MapGlue IInvocationDataParameterCallback_addParametersAndReturnMap(InvocationData data, MapGlue parameters);
    }
}
