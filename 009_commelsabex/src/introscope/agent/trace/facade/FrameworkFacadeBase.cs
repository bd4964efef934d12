using System;
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.trace.facade
{
    /// <summary>
    /// A minimal implementation of IFrameworkFacade that uses property metadata
    /// of the subclass to populate collections of keys.
    /// </summary>
    public class FrameworkFacadeBase : IFrameworkFacade
    {
        /// <summary>
        /// A collection of static information about the facade type
        /// </summary>
        private static Dictionary<Type, FacadeInfo> kFacadeInfoMap =
            new Dictionary<Type, FacadeInfo>();

        /// <summary>
        /// Extracts presorted keys from a facade
        /// </summary>
        private class FacadeInfo
        {
            #region private data
            private Type facadeType;
            private string[] propertyNames;
            #endregion

            /// <summary>
            /// Create a FacadeInfo object from a type
            /// </summary>
            /// <param name="type">a facade type</param>
            public FacadeInfo(Type type)
            {
                facadeType = type;
                System.Reflection.PropertyInfo[] properties = facadeType.GetProperties();
                List<String> keys = new List<string>();

                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    // Properties declared on this base class, such as FrameworkObject and Keys,
                    // are excluded; only subclass properties become keys.
                    if (property.DeclaringType != typeof(FrameworkFacadeBase))
                    {
                        keys.Add(property.Name);
                    }
                }

                propertyNames = keys.ToArray();

            }

            /// <summary>
            /// Get the known keys for a facade type
            /// </summary>
            public string[] Keys
            {
                get
                {
                    return propertyNames;
                }

            }
        }

        public FrameworkFacadeBase(object frameworkObject)
        {
            fFrameworkObject = frameworkObject;
        }

        private object fFrameworkObject;

        #region IFrameworkFacade implementation
        public object FrameworkObject
        {
            get
            {
                return fFrameworkObject;
            }
        }
        #endregion


        #region MapLike implementation
        /// <summary>
        /// Use reflection to obtain an object by name from the Map-like
        /// object
        /// </summary>
        /// <param name="key">the name of a public property</param>
        /// <returns>the currentvalue of the named property</returns>
        public object Get(string key)
        {
            // Returns null for an unknown key rather than throwing.
            System.Reflection.PropertyInfo property = GetType().GetProperty(key);
            return property == null ? null : property.GetValue(this, null);
        }

        /// <summary>
        /// Indexed access to named property
        /// </summary>
        public object this[string key]
        {
            get
            {
                return Get(key);
            }
        }

        private FacadeInfo Info
        {
            get
            {
                if (fFacadeInfo == null)
                {
                    // Cached per instance after the first lookup, in addition to the per-type map.
                    fFacadeInfo = createInfoForType(GetType());
                }

                return fFacadeInfo;
            }
        }

        private FacadeInfo createInfoForType(Type facadeType)
        {
            FacadeInfo info;

            // The Dictionary is not safe for a read during a write, so reads take the lock too.
            lock (kFacadeInfoMap)
            {
                if (!kFacadeInfoMap.TryGetValue(facadeType, out info))
                {
                    info = new FacadeInfo(facadeType);
                    kFacadeInfoMap[facadeType] = info;
                }
            }

            return info;
        }

        public string[] Keys
        {
            get
            {
                return Info.Keys;
            }
        }
        #endregion

        private FacadeInfo fFacadeInfo;
    }
}
