using System;
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.trace.facade
{
    /// <summary>
    /// Introscope facade framework. Provides simple access to host framework
    /// objects by defining a set of methods and properties that correspond to
    /// commonly seen methods in the framework object, but provide a level of
    /// indirection that decouples Introscope from the framework.
    /// <para>
    /// Introscope supports a number of different framework implementations.
    /// Not all framework implementations are whole-cloth (such as .Net
    /// Core vs .Net Framework). Some framework implementations may be partial
    /// sets that only provide all the methods provided by lower-level
    /// framework implementations. In all cases, the Introscope Framework Facade
    /// provides transparent access to the framework, may provide a common API
    /// across multiple similar frameworks.
    /// </para>
    /// <example>
    /// To obtain an object that supports the IHttpContextFacade interface, use
    /// a call like the following:
    /// <code>
    /// IHttpContextFacade facade = FrameworkFacade.WrapHttpContext(httpContextObj);
    /// </code>
    /// </example>
    /// </summary>
    public class FrameworkFacade
    {
        /// <summary>
        /// The known HttpContext facade factories
        /// </summary>
        private static FacadeFactoryContainer<IHttpContextFacade> fHttpContextFactories;

        /// <summary>
        /// Only the ASP.NET Core factory is registered here. Others must call
        /// RegisterHttpContextFactory.
        /// </summary>
        static FrameworkFacade()
        {
            // new containers
            fHttpContextFactories = new FacadeFactoryContainer<IHttpContextFacade>();

            // Add factories
            RegisterHttpContextFactory(new DefaultAspNetCoreHttpContextFacadeFactory());
        }

        #region WrapHttpContext methods
        /// <summary>
        /// Find a facade that wraps the given object as an IHttpContextFacade,
        /// or use the current context if httpContextObj is null. Note that facades
        /// are always obtained from an HttpContext, even in webService mode. Webservice client
        /// mode will always use the current context.
        /// </summary>
        /// <param name="httpContextObj">an HttpContext for the current request</param>
        /// <returns>a facade that wraps the given object</returns>
        public static IHttpContextFacade WrapHttpContext(object httpContextObj)
        {
            return fHttpContextFactories.WrapFrameworkObject(httpContextObj);
        }

        /// <summary>
        /// Return the current context. This call assumes frameworks that
        /// use a static property for current context (Current). For systems that
        /// do not (such as .Net core), this may return null.
        /// </summary>
        public static IHttpContextFacade WrapCurrentHttpContext()
        {
            // A null argument reaches each factory, and the ASP.NET Core factory's type check
            // decides whether a facade results.
            return WrapHttpContext(null);
        }
        #endregion

        #region factory container and comparator
        /// <summary>
        /// The foundation for registering and sorting facade factories
        /// </summary>
        private class FacadeFactoryContainer<I> : IComparer<IFrameworkFacadeFactory<I>>
            where I : IFrameworkFacade
        {
            public I WrapFrameworkObject(object frameworkObject)
            {
                I facade = default(I);

                // The first factory whose facade wraps a non-null object wins. If none does, the
                // last factory's result is returned, possibly a facade around null.
                foreach (IFrameworkFacadeFactory<I> factory in fFactories)
                {
                    facade = factory.NewInstance(frameworkObject);
                    if (facade != null && facade.FrameworkObject != null)
                    {
                        break;
                    }
                }

                return facade;
            }

            /// <summary>
            /// Register the specified factory
            /// </summary>
            /// <param name="factory">the facade to register</param>
            public void RegisterFactory(IFrameworkFacadeFactory<I> factory)
            {
                lock (fFactories)
                {
                    fFactories.Add(factory);
                    // Re-sorted after every add so non-reflection factories come first. List.Sort
                    // is unstable, so the order among equal factories is not kept.
                    fFactories.Sort(this);
                }
            }

            /// <summary>
            /// Sorts facades. Reflection-only facades should sink to the bottom
            /// of the list, so that preferred facade factories that do not user
            /// reflection are first.
            /// </summary>
            /// <param name="x">factory 1</param>
            /// <param name="y">factory 2</param>
            public int Compare(IFrameworkFacadeFactory<I> x, IFrameworkFacadeFactory<I> y)
            {
                int xRefl = x.UsesReflection ? 1 : 0;
                int yRefl = y.UsesReflection ? 1 : 0;

                // Yields -1, 0 or 1: non-reflection factories (0) order before reflection ones
                // (1).
                return xRefl - yRefl;
            }

            /// <summary>
            /// Registered facade factories
            /// </summary>
            private List<IFrameworkFacadeFactory<I>> fFactories = new List<IFrameworkFacadeFactory<I>>();
        }
        #endregion

        public static void RegisterHttpContextFactory(IFrameworkFacadeFactory<IHttpContextFacade> factory)
        {
            fHttpContextFactories.RegisterFactory(factory);
        }


    }
}
