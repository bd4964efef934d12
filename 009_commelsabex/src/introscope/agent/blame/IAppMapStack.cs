using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent.beans.appmap;

namespace com.melsabex.introscope.agent.blame
{
    /// <summary>
    /// Adds direct App Map calls on top of IBlameStack, next to the IStackType-based remove and
    /// peek.
    /// </summary>
    public interface IAppMapStack : IBlameStack
    {
        /// <summary>
        /// Directly adds an App Map Component to the Blame Stack
        /// </summary>
        /// <param name="component">App Map type Component</param>
        /// <param name="parameters">Additional Parameters</param>
        void directAddMapComponent(string component, HashMapGlue parameters);

        /// <summary>
        /// This overload also takes an ICallBackOnSent named callbackOnError, and the next one
        /// omits it.
        /// </summary>
        void directRemoveMapComponent(string component, IComponentParameterCallback callback,
                                      ICallBackOnSent callbackOnError);

        void directRemoveMapComponent(string component, IComponentParameterCallback callback);

        void removeMapComponent(IStackType type, string component, IComponentParameterCallback callback);

        /// <summary>
        /// Takes the same stack type and component pair as removeMapComponent.
        /// </summary>
        bool peekLastMapComponentWasMe(IStackType stackType, string component);
    }
}
