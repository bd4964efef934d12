/*
 * Fans calls out to an ordered, growable list of blame stacks so that several stacks follow the
 * same component activity. Void operations go to every registered delegate in registration order.
 * Queries combine the delegates' answers in one of three ways: by AND, by OR, or by taking the
 * first delegate whose answer is not the "nothing" value. Snapshots come only from the separate
 * default stack, which the one-argument constructor also registers as delegate 0. The sampling
 * skip flag lives on this object rather than on the delegates, and reinitialize clears both the
 * delegate list and that flag.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using System;

namespace com.melsabex.introscope.agent.blame
{
    public sealed class CompoundBlameStack : IBoundaryBlameStack, IBlameStack, IAppMapStack, ISamplingStack
    {
        /// <summary>
        /// Answers IBlameStack_getSnapshot. It is held apart from fDelegates, so reinitialize and
        /// clearDelegates leave it in place even though it is then no longer broadcast to.
        /// </summary>
        private IBlameStack fDefaultBlameStack;
        /// <summary>
        /// Only slots 0 to fDelegateIndex-1 hold live delegates; the rest is spare capacity.
        /// </summary>
        private IBlameStack[] fDelegates;
        /// <summary>
        /// Number of registered delegates, which is also the next free slot in fDelegates.
        /// </summary>
        private int fDelegateIndex;
        /// <summary>
        /// Growth step used by addDelegate when the array is full.
        /// </summary>
        private const int kDelegateChunkSize = 3;

        /// <summary>
        /// Skip flag read and written through ISamplingStack; it is kept on this compound and never
        /// forwarded to the delegates.
        /// </summary>
        private bool fSamplingkSkipFlag;

        /// <summary>
        /// The chained no-argument constructor runs first so the array exists. The default stack
        /// then becomes both the snapshot source and delegate 0, which puts it first in the
        /// first-answer-wins queries.
        /// </summary>
        public CompoundBlameStack(IBlameStack defaultBlameStack) : this()
        {
            setDefaultDelegate(defaultBlameStack);
            addDelegate(fDefaultBlameStack);
        }

        /// <summary>
        /// Starts with no delegates and no default stack, so setDefaultDelegate must be called
        /// before IBlameStack_getSnapshot, and addDelegate before any broadcast reaches a stack.
        /// </summary>
        public CompoundBlameStack()
        {
            reinitialize();
        }

        /// <summary>
        /// Nulls the live slots and then allocates a fresh array of capacity 3, shrinking any grown
        /// array. On the call from the constructor fDelegates is still null, but clearDelegates'
        /// loop does not run because fDelegateIndex is 0.
        /// </summary>
        public void reinitialize()
        {
            clearDelegates();
            fDelegates = new IBlameStack[3];

            fSamplingkSkipFlag = false;
        }

        /// <summary>
        /// Appends in call order and grows the array by kDelegateChunkSize when it is full. For
        /// example, adding a fourth delegate to a full array of 3 copies it into a new array of 6.
        /// Duplicates are not checked, so a stack added twice receives every broadcast twice.
        /// </summary>
        public void addDelegate(IBlameStack delegate_Renamed)
        {
            if (fDelegateIndex == fDelegates.Length)
            {
                int oldSize = fDelegates.Length;
                int newSize = oldSize + kDelegateChunkSize;
                IBlameStack[] newDelegateArray = new IBlameStack[newSize];
                System.Array.Copy(fDelegates, 0, newDelegateArray, 0, oldSize);
                fDelegates = newDelegateArray;
            }
            fDelegates[fDelegateIndex++] = delegate_Renamed;
        }

        /// <summary>
        /// Keeps the current array and its capacity; only the live slots are nulled and the count
        /// reset.
        /// </summary>
        public void clearDelegates()
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i] = null;
            }
            fDelegateIndex = 0;
        }

        /// <summary>
        /// Only changes which stack answers IBlameStack_getSnapshot; it does not add that stack to
        /// the broadcast list.
        /// </summary>
        public void setDefaultDelegate(IBlameStack defaultBlameStack)
        {
            fDefaultBlameStack = defaultBlameStack;
        }

        /// <summary>
        /// Replaces an already registered delegate in place, so the index must be below the current
        /// count; the order of the other delegates is unchanged.
        /// </summary>
        public void setDelegateAt(int index, IBlameStack newDelegate)
        {
            com.melsabex.wilyassert.Assertion.melsabexAssert(index < fDelegateIndex);
            fDelegates[index] = newDelegate;
        }

        /// <summary>
        /// Broadcast pattern shared by most void methods below: every live delegate receives the
        /// call, in registration order.
        /// </summary>
        public void IBlameStack_addComponent(string component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].IBlameStack_addComponent(component);
            }
        }

        public void IBlameStack_addComponent(string component, string paramName, string paramValue)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].IBlameStack_addComponent(component, paramName, paramValue);
            }
        }

        public void IBlameStack_addComponent(string component, IComponentParameterCallback callback)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].IBlameStack_addComponent(component, callback);
            }
        }

        public void IBlameStack_addExtraParameter(string paramName, string paramValue)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].IBlameStack_addExtraParameter(paramName, paramValue);
            }
        }

        public void IBlameStack_removeComponent(string component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].IBlameStack_removeComponent(component);
            }
        }

        /// <summary>
        /// Only the default stack is asked; the other delegates have no effect on the snapshot.
        /// </summary>
        public BlameStackSnapshot IBlameStack_getSnapshot(string component)
        {
            return fDefaultBlameStack.IBlameStack_getSnapshot(component);
        }

        /// <summary>
        /// Logical AND with no early exit, so every delegate is queried. Returns true only if all
        /// are empty, and true when there are no delegates.
        /// </summary>
        public bool IBlameStack_isEmpty()
        {
            bool retval = true;
            for (int i = 0; i < fDelegateIndex; i++)
            {
                retval &= fDelegates[i].IBlameStack_isEmpty();
            }
            return retval;
        }

        public void IBlameStack_tearDown()
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].IBlameStack_tearDown();
            }
        }

        public void setEndBoundary(string component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].setEndBoundary(component);
            }
        }

        public void setFrontBoundary(string component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].setFrontBoundary(component);
            }
        }

        /// <summary>
        /// Short-circuit OR: the loop stops at the first delegate that reports a front boundary, so
        /// later delegates are not queried; returns false with no delegates.
        /// </summary>
        public bool hasFrontBoundary()
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                if (fDelegates[i].hasFrontBoundary())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each delegate is called before the results are combined, so every delegate records the
        /// error even after an earlier one returned true; the result is true if any did.
        /// </summary>
        public bool noteBoundaryError()
        {
            bool noteMade = false;
            for (int i = 0; i < fDelegateIndex; i++)
            {
                bool subResult = fDelegates[i].noteBoundaryError();
                noteMade |= subResult;
            }
            return noteMade;
        }

        /// <summary>
        /// The first non-null answer wins, in registration order. Returns null when every delegate
        /// returns null or there are none.
        /// </summary>
        public String[] getDefaultBackendData()
        {
            String[] rc = null;
            for (int i = 0; (rc == null) && i < fDelegateIndex; i++)
            {
                rc = fDelegates[i].getDefaultBackendData();
            }
            return rc;
        }

        public void setDefaultBackendComponent(String componentToReplace, String backendComponent)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].setDefaultBackendComponent(componentToReplace, backendComponent);
            }
        }

        /// <summary>
        /// Works like getDefaultBackendData but uses kEmptyBlameStackSnapshot as the "no answer"
        /// marker. The casts to object force a reference comparison, so any other snapshot instance
        /// ends the search even if its contents are empty.
        /// </summary>
        public BlameStackSnapshot getDefaultBackendSnapshot()
        {
            BlameStackSnapshot rc = BlameStackSnapshot.kEmptyBlameStackSnapshot;
            for (int i = 0; ((object)rc == (object)BlameStackSnapshot.kEmptyBlameStackSnapshot) && i < fDelegateIndex; i++)
            {
                rc = fDelegates[i].getDefaultBackendSnapshot();
            }
            return rc;
        }

        public void addRootParameter(String key, String value)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].addRootParameter(key, value);
            }
        }

        public void endBoundaryPopped(String component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].endBoundaryPopped(component);
            }
        }

        public void frontBoundaryPopped(String component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].frontBoundaryPopped(component);
            }
        }

        public void addMapComponent(IStackType type, string component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].addMapComponent(type, component);
            }
        }

        public void addMapComponent(IStackType type, string component, string paramName, string paramVal)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].addMapComponent(type, component, paramName, paramVal);
            }
        }

        /// <summary>
        /// Unlike the two-argument overload, this one reaches only delegates that implement
        /// IAppMapStack; others are skipped silently.
        /// </summary>
        public void removeMapComponent(IStackType type, string component, IComponentParameterCallback endCallback)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                if (fDelegates[i] is IAppMapStack)
                    ((IAppMapStack)fDelegates[i]).removeMapComponent(type, component, endCallback);
            }
        }

        public void popMapComponent(IStackType type, string component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].popMapComponent(type, component);
            }
        }

        /// <summary>
        /// Only IAppMapStack delegates are consulted. The loop breaks at the first true, so the
        /// result is true if any of them says so and false otherwise.
        /// </summary>
        public bool peekLastMapComponentWasMe(IStackType type, string component)
        {
            bool result = false;
            for (int i = 0; i < fDelegateIndex; i++)
            {
                IBlameStack blameStack = fDelegates[i];
                if (blameStack is IAppMapStack)
                {
                    result |= ((IAppMapStack)blameStack).peekLastMapComponentWasMe(type, component);
                    if (result)
                        break;
                }
            }
            return result;
        }

        public void removeMapComponent(IStackType type, string component)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].removeMapComponent(type, component);
            }
        }

        /// <summary>
        /// Same short-circuit OR as hasFrontBoundary.
        /// </summary>
        public bool getHeadFilteringStatus()
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                if (fDelegates[i].getHeadFilteringStatus())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same short-circuit OR as hasFrontBoundary.
        /// </summary>
        public bool shouldCurrentTraceBePropagated()
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                if (fDelegates[i].shouldCurrentTraceBePropagated())
                    return true;
            }
            return false;
        }

        public void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                fDelegates[i].addMapComponent(type, component, params_Renamed);
            }
        }

        /// <summary>
        /// Forwarded only to delegates that are IBoundaryBlameStack; the rest never see the flag.
        /// </summary>
        public void setComponentMetricPropagateFlag(string component, int flag)
        {
            for (int i = 0; i < fDelegateIndex; i++)
            {
                if (fDelegates[i] is IBoundaryBlameStack)
                {
                    ((IBoundaryBlameStack)fDelegates[i]).setComponentMetricPropagateFlag(component, flag);
                }
            }
        }

        /// <summary>
        /// Starts with one space and prefixes each delegate's text with another. For example, two
        /// delegates printing A and B give "  A B" with two leading spaces. A delegate whose
        /// ToString returns null adds only its space.
        /// </summary>
        public override string ToString()
        {
            String rc = " ";
            for (int i = 0; i < fDelegateIndex; i++)
            {
                rc += (" " + fDelegates[i].ToString());
            }
            return rc;
        }

        /// <summary>
        /// TracerSamplingHelper reads and writes this flag through ISamplingStack.
        /// </summary>
        public bool getSetSamplingSkipFlag()
        {
            return fSamplingkSkipFlag;
        }

        public void setSetSamplingSkipFlag(bool flag)
        {
            fSamplingkSkipFlag = flag;
        }

        public void directAddMapComponent(string component, HashMapGlue parameters)
        {
        }

        public void directRemoveMapComponent(string component, IComponentParameterCallback callback, com.melsabex.introscope.spec.agent.beans.appmap.ICallBackOnSent callbackOnError)
        {
        }

        public void directAddMapComponent(string component, HashMapGlue parameters, com.melsabex.introscope.spec.agent.beans.appmap.ICallBackOnSent callbackOnError)
        {
        }

        public void directRemoveMapComponent(string component, IComponentParameterCallback callback)
        {
        }
    }
}
