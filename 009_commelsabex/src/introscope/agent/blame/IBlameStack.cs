using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.blame
{
    /// <summary>
    /// Members with the IBlameStack_ prefix handle plain components. Unprefixed members handle
    /// boundaries and App Map entries keyed by IStackType.
    /// </summary>
    public interface IBlameStack
    {
        /// <summary>
        /// Parameters can be added in three ways: none, one name-value pair, or a callback that
        /// fills a MapGlue.
        /// </summary>
        void IBlameStack_addComponent(string component);

        void IBlameStack_addComponent(string component, string paramName, string paramValue);

        void IBlameStack_addComponent(string component, IComponentParameterCallback callback);

        void IBlameStack_addExtraParameter(string paramName, string paramValue);

        void IBlameStack_removeComponent(string component);

        BlameStackSnapshot IBlameStack_getSnapshot(string component);

        bool IBlameStack_isEmpty();

        void IBlameStack_tearDown();

        /// <summary>
        /// Boundaries come in pairs: setEndBoundary with endBoundaryPopped, and setFrontBoundary
        /// with frontBoundaryPopped. Each takes a component name.
        /// </summary>
        void setEndBoundary(string component);

        void setFrontBoundary(string component);

        bool hasFrontBoundary();

        void endBoundaryPopped(string component);

        void frontBoundaryPopped(string component);


        /**
     * Add an App Map component to the current stack
     * @param type the stack type this App Map component revolves around
     * @param component the App Map component to add
     */
        void addMapComponent(IStackType type, string component);

        /**
     * Add an App Map component to the current stack with the given custom parameter
     * @param type the stack type this App Map component revolves around
     * @param component the App Map component to add
     * @param paramName the name of the parameter to add
     * @param paramVal the value of the parameter
     */
        void addMapComponent(IStackType type, string component, string paramName, string paramVal);

        /**
     * Add an App Map component to the current stack with the given parameters
     * @param type the stack type this App Map component revolves around
     * @param component the App Map component to add
     * @param params_Renamed the parameters to add
     */
        void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed);

        /**
     * Remove an App Map component from the current stack
     * @param type the stack type this App Map component revolves around
     * @param component the App Map component to remove
     */
        void removeMapComponent(IStackType type, string component);

        bool noteBoundaryError();

        string[] getDefaultBackendData();

        void setDefaultBackendComponent(string componentToReplace, string backendComponent);

        BlameStackSnapshot getDefaultBackendSnapshot();

        void addRootParameter(string key, string value_Renamed);

        bool getHeadFilteringStatus();

        bool shouldCurrentTraceBePropagated();

        /// <summary>
        /// popMapComponent takes the same IStackType and component pair as addMapComponent.
        /// </summary>
        void popMapComponent(IStackType stackType, string component);
    }
}
