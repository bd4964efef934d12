/*
 * Blame stack that records nothing and answers every query with its "nothing here" value: empty
 * snapshots, true for isEmpty, false for the boolean checks, and null for backend data and
 * ToString. These answers are the neutral values that CompoundBlameStack's combining loops pass
 * over, so a NullBlameStack delegate never changes a combined query result. A shared instance is
 * available from getInstance.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.heartbeat;
using System;

using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.introscope.stat.blame;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;

namespace com.melsabex.introscope.agent.blame
{
    /// <summary>The NullBlameStack implements all BlameStack methods as no-ops.
    /// NullBlameStack is a singleton object accessed by getInstance().</summary>
    public sealed class NullBlameStack : IBlameStack
    {
        /// <summary>
        /// Always returns the same static instance, created when the type is initialized.
        /// </summary>
        public static NullBlameStack getInstance()
        {
            return sInstance;
        }

        //BlameStack implementation
        public void IBlameStack_addComponent(String component)
        {
        }

        public void IBlameStack_addComponent(String component, String paramName, String paramValue)
        {
        }

        public void IBlameStack_addComponent(String component, IComponentParameterCallback callback)
        {
        }

        public void IBlameStack_addExtraParameter(String paramName, String paramValue)
        {
        }

        public void IBlameStack_removeComponent(String component)
        {
        }
        //BlameStack implementation end


        //IntroscopeBlameStack implementation
        public BlameStackSnapshot IBlameStack_getSnapshot(String component)
        {
            // Returns the shared empty-snapshot instance, which CompoundBlameStack compares
            // against by reference to mean "no answer".
            return BlameStackSnapshot.kEmptyBlameStackSnapshot;
        }

        public bool IBlameStack_isEmpty()
        {
            return true;
        }

        public void IBlameStack_tearDown()
        {
        }
        //IntroscopeBlameStack implementation end


        //IBoundaryBlameStack implementation
        public void setEndBoundary(String component)
        {
        }

        public void setFrontBoundary(String component)
        {
        }

        public bool hasFrontBoundary()
        {
            return false;
        }

        public bool noteBoundaryError()
        {
            return false;
        }

        public String[] getDefaultBackendData()
        {
            // Null means no backend data, which lets CompoundBlameStack move on to its next
            // delegate.
            return null;
        }

        public void setDefaultBackendComponent(String componentToReplace, String backendComponent)
        {
        }

        public BlameStackSnapshot getDefaultBackendSnapshot()
        {
            return BlameStackSnapshot.kEmptyBlameStackSnapshot;
        }
        //IBoundaryBlameStack implementation end

        //IAppMapStack implementation
        private static readonly NullBlameStack sInstance = new NullBlameStack();

        public void addRootParameter(String key, String value)
        {
        }

        public void endBoundaryPopped(String component)
        {
        }

        public void frontBoundaryPopped(String component)
        {
        }

        public void addMapComponent(IStackType type, string component)
        {
        }

        public void removeMapComponent(IStackType type, string component)
        {
        }

        public bool getHeadFilteringStatus()
        {
            return false;
        }

        public bool shouldCurrentTraceBePropagated()
        {
            return false;
        }

        public void addMapComponent(IStackType type, string component, string paramName, string paramVal)
        {
        }

        public void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed)
        {
        }

        /// <summary>
        /// Returns null rather than a string; string concatenation, as in
        /// CompoundBlameStack.ToString, treats it as empty.
        /// </summary>
        public override String ToString()
        {
            return null;
        }
        //IAppMapStack implementation end

        public void popMapComponent(IStackType stackType, string component)
        {
            //nop; not implemented
        }
    }
}
