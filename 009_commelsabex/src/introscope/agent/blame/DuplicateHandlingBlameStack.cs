/*
 * Collapses consecutive repeated adds of one component before they reach a wrapped blame stack.
 * Each add is compared only with the top entry of a private stack of component-and-count elements.
 * A match raises the count and is not forwarded; anything else is pushed and forwarded. A remove
 * lowers the top count and is forwarded only when that count reaches zero, so the delegate sees
 * one add and one remove per run of duplicates. All other operations pass straight through to the
 * delegate.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.spec.agent.beans;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using System;

namespace com.melsabex.introscope.agent.blame
{
	public sealed class DuplicateHandlingBlameStack : IBoundaryBlameStack, IBlameStack
	{
		/// <summary>
		/// Private shadow stack; only entries below fComponentStackSize are live, and it starts
		/// with room for 50.
		/// </summary>
		private DuplicateHandlingStackElement[] fComponentStack;
		private IBlameStack fDelegate;
		/// <summary>
		/// Number of live shadow entries; tearDown resets it to 0.
		/// </summary>
		private int fComponentStackSize;

		public DuplicateHandlingBlameStack(IBlameStack delegate_Renamed)
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			fComponentStack = new DuplicateHandlingStackElement[50];
			fDelegate = delegate_Renamed;
		}

		private IBlameStack getDelegate()
		{
			return fDelegate;
		}

		//BlameStack implementation
        public void IBlameStack_addComponent(String component)
		{
			// Forwarded only when push creates a new top entry. For example, adds of A, A, B reach
			// the delegate as A, B, with A's count at 2. The overloads below filter the same way,
			// so the parameters of a suppressed duplicate are dropped.
			if (push(component))
				getDelegate().IBlameStack_addComponent(component);
		}

		public void IBlameStack_addComponent(String component, String paramName, String paramValue)
		{
			if (push(component))
				getDelegate().IBlameStack_addComponent(component, paramName, paramValue);
		}

		public void IBlameStack_addComponent(String component, IComponentParameterCallback callback)
		{
			if (push(component))
				getDelegate().IBlameStack_addComponent(component, callback);
		}

		public void IBlameStack_addExtraParameter(String paramName, String paramValue)
		{
			// Not filtered: extra parameters always go to the delegate, even while the top
			// component is a duplicate.
			getDelegate().IBlameStack_addExtraParameter(paramName, paramValue);
		}

		/// <summary>
		/// The argument is not compared with the top entry; the removal always applies to whatever
		/// is on top. Continuing A, A, B: the first remove pops B and forwards it, the second
		/// lowers A's count to 1 and is swallowed, and the third pops A and forwards it. On an
		/// empty shadow stack nothing is forwarded.
		/// </summary>
		public void IBlameStack_removeComponent(String component)
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			if (componentStackIsNotEmpty())
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert(false);
				if (!fComponentStack[fComponentStackSize - 1].checkRemoveDuplicate())
				{
					com.melsabex.wilyassert.Assertion.melsabexAssert(false);
					fComponentStackSize--; //pop component off the top
					getDelegate().IBlameStack_removeComponent(component);
				}
			}
		}

		private bool componentStackIsNotEmpty()
		{
			return fComponentStackSize != 0;
		}

		//BlameStack implementation end

		//IntroscopeBlameStack implementation
        public BlameStackSnapshot IBlameStack_getSnapshot(String component)
		{
			return getDelegate().IBlameStack_getSnapshot(component);
		}

		public bool IBlameStack_isEmpty()
		{
			return getDelegate().IBlameStack_isEmpty();
		}

		/// <summary>
		/// The delegate is torn down first, then the shadow stack is emptied by count alone; stale
		/// slots are overwritten by later pushes.
		/// </summary>
		public void IBlameStack_tearDown()
		{
			getDelegate().IBlameStack_tearDown();
			fComponentStackSize = 0;
		}
		//IntroscopeBlameStack implementation end

		/**
		 * @see com.melsabex.introscope.agent.blame.IBoundaryBlameStack#setEndBoundary(java.lang.String)
		 */
		public void setEndBoundary(String component)
		{
			fDelegate.setEndBoundary(component);
		}

		/**
		 * @see com.melsabex.introscope.agent.blame.IBoundaryBlameStack#setFrontBoundary(java.lang.String)
		 */
		public void setFrontBoundary(String component)
		{
			fDelegate.setFrontBoundary(component);
		}

		/**
		 * @see com.melsabex.introscope.agent.blame.IBoundaryBlameStack#hasFrontBoundary()
		 */
		public bool hasFrontBoundary()
		{
			return fDelegate.hasFrontBoundary();
		}

		/**
		 * @see com.melsabex.introscope.agent.blame.IBoundaryBlameStack#noteBoundaryError()
		 */
		public bool noteBoundaryError()
		{
			return fDelegate.noteBoundaryError();
		}

		/// <summary>
		/// Returns true when the component became a new top entry. Only the top is checked, so the
		/// sequence A, B, A pushes A twice. A full array is doubled before the store, so the 51st
		/// live entry grows it from 50 to 100.
		/// </summary>
		private bool push(String component)
		{
			bool containsDuplicate = false;
			if (componentStackIsNotEmpty())
			{
				DuplicateHandlingStackElement element = fComponentStack[fComponentStackSize - 1];
				containsDuplicate = element.checkDuplicate(component);
			}
			if (!containsDuplicate)
			{
                if (fComponentStackSize == fComponentStack.Length)
                {
                    fComponentStack = resize(fComponentStack);
                }
				fComponentStack[fComponentStackSize] = new DuplicateHandlingStackElement(component);
				fComponentStackSize++;
			}
			return !containsDuplicate;
		}

        private DuplicateHandlingStackElement[] resize(DuplicateHandlingStackElement[] componentStack)
        {
            int newSize = fComponentStack.Length * 2;
            DuplicateHandlingStackElement[] rc = new DuplicateHandlingStackElement[newSize];
            System.Array.Copy(fComponentStack, 0, rc, 0, fComponentStack.Length);
            return rc;
        }

        public override string ToString()
        {
            return "[DuplicateHandlingBlameStack: delgate=" + fDelegate + "]";
        }

		/// <summary>
		/// Exposes the same wrapped stack that every pass-through method uses.
		/// </summary>
		public IBlameStack debug_getDelegate()
		{
			return getDelegate();
		}

		public String[] getDefaultBackendData()
		{
			return fDelegate.getDefaultBackendData();
		}

		public void setDefaultBackendComponent(String componentToReplace, String backendComponent)
		{
			fDelegate.setDefaultBackendComponent(componentToReplace, backendComponent);
		}

		public BlameStackSnapshot getDefaultBackendSnapshot()
		{
			return fDelegate.getDefaultBackendSnapshot();
		}

		public void addRootParameter(String key, String value)
		{
			fDelegate.addRootParameter(key, value);
		}

		public void endBoundaryPopped(String component)
		{
			fDelegate.endBoundaryPopped(component);
		}

		public void frontBoundaryPopped(String component)
		{
			fDelegate.frontBoundaryPopped(component);
		}

		public void addMapComponent(IStackType type, string component)
		{
			fDelegate.addMapComponent(type, component);
		}

		public void removeMapComponent(IStackType type, string component)
		{
			fDelegate.removeMapComponent(type, component);
		}

		public bool getHeadFilteringStatus()
		{
			return fDelegate.getHeadFilteringStatus();
		}

		public bool shouldCurrentTraceBePropagated()
		{
			return fDelegate.shouldCurrentTraceBePropagated();
		}

		public void addMapComponent(IStackType type, string component, string paramName, string paramVal)
		{
			fDelegate.addMapComponent(type, component, paramName, paramVal);
		}

		public void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed)
		{
			fDelegate.addMapComponent(type, component, params_Renamed);
		}

        /// <summary>
        /// Ignored when the delegate does not implement IBoundaryBlameStack.
        /// </summary>
        public void setComponentMetricPropagateFlag(String component, int flag)
        {
			if (fDelegate is IBoundaryBlameStack)
			{
	            IBoundaryBlameStack delegate_Renamed = (IBoundaryBlameStack) fDelegate;
	            delegate_Renamed.setComponentMetricPropagateFlag(component, flag);
			}
        }

		public void popMapComponent(IStackType stackType, string component)
		{
			//not implemented
		}

        /// <summary>
        /// One run of identical consecutive components. fCount is 1 on creation and goes up by one
        /// for each later matching add.
        /// </summary>
        private sealed class DuplicateHandlingStackElement
        {
            public String fComponent;
            public int fCount;

            public DuplicateHandlingStackElement(String component)
            {
                setNewComponent(component);
            }

            ///Returns true if a duplicate was found.
            internal bool checkDuplicate(String component)
            {
                // String.Equals compares by value, so equal strings from different sources still
                // count as duplicates.
                if (getComponent().Equals(component))
                {
                    fCount++;
                    return true;
                }
                else
                    return false;
            }

            /// Returns true if duplicates of the component remain after this removal,
            /// so the delegate stack must keep the component.
            internal bool checkRemoveDuplicate()
            {
                return --fCount > 0;
            }

            internal void setNewComponent(String component)
            {
                fComponent = component;
                fCount = 1;
            }

            internal String getComponent()
            {
                return fComponent;
            }

            internal bool hasDuplicate()
            {
                return fCount > 1;
            }
        }
	}
}
