/*
 * Base for AppMap elements. Each element holds a map of indexed properties keyed by
 * CommonAppMapProperties and a separate map of user-defined properties, and exposes typed getters
 * that cast values from the first map. It also provides singleton "no info" placeholders for
 * dates, strings, owners, owner types, vertex types, levels, metrics and vertices. Serialization
 * writes both maps in order; reading them back replaces deserialized placeholders with the
 * singletons, so reference comparisons against the NOINFO_ fields still hold. Clone is shallow, so
 * a clone shares both maps with the original.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.appmap.impl
{
	public class AbstractAppMapElement : ExternalizableGlue, ICloneable
	{
        #region Constructors

        public AbstractAppMapElement()
        {
        }

        #endregion Constructors

		#region Inner enums

		/// <summary>
		/// Property keys for the indexed properties map; the four static instances are the keys the
		/// getters below read.
		/// </summary>
		public class CommonAppMapProperties : AAppMapPropertyEnum, IAppMapProperty 
		{
			public CommonAppMapProperties()
			{
			}

			internal CommonAppMapProperties(String name) : base(name)
            {
            }

			public static IAppMapProperty Label = new CommonAppMapProperties("Label");
			public static IAppMapProperty CreationDate = new CommonAppMapProperties("CreationDate");
			public static IAppMapProperty UpdateDate = new CommonAppMapProperties("UpdateDate");
			public static IAppMapProperty LastReportedDate = new CommonAppMapProperties("LastReportedDate");
		}

		#endregion Inner enums

        #region NOINFO constants and behavior

        public static readonly AAppMapDate NOINFO_DATE = NoInfoDate.getInstance();
        /// <summary>
        /// Built with StringBuilder so the constant is its own string instance rather than the
        /// interned literal; readExternal swaps equal strings back to this exact instance.
        /// </summary>
        public static readonly String NOINFO_STRING = new StringBuilder("NO INFO STRING").ToString();
        public static readonly IAppMapEdgeOwnerType NOINFO_EDGE_OWNER_TYPE = NoInfoAppMapEdgeOwnerType.getInstance();
        public static readonly IAppMapOwner NOINFO_EDGE_OWNER = NoInfoAppMapOwner.getInstance();
        public static readonly IAppMapVertexType NOINFO_VERTEX_TYPE = NoInfoAppMapVertexType.getInstance();
        public static readonly IAppMapVertexHierarchyLevel NOINFO_VERTEX_HIERARCHY_LEVEL = NoInfoAppMapVertexHierarchyLevel.getInstance();
        public static readonly IAppMapVertexAbstractionLevel NOINFO_VERTEX_ABSTRACTION_LEVEL = NoInfoAppMapVertexAbstractionLevel.getInstance();
        /// <summary>
        /// Declared before NOINFO_VERTEX. When this class's static fields initialize in order, the
        /// no-info vertex constructor reads this field, so moving it below would leave that
        /// vertex's metrics null.
        /// </summary>
        public static readonly SetGlue NOINFO_METRICS = NoInfoMetrics.getInstance();
        public static readonly IAppMapVertex NOINFO_VERTEX = NoInfoAppMapVertex.getInstance();

        public sealed class NoInfoDate : AAppMapDate, INoInfo
		{
            /// <summary>
            /// Built from tick 0, so it holds DateTime.MinValue and, by AAppMapDate.Equals, equals
            /// any other AAppMapDate at tick 0.
            /// </summary>
            private static readonly NoInfoDate kInstance = new NoInfoDate(0);

            public NoInfoDate()
			{
			}
            
            internal NoInfoDate(long i) : base(i) 
            {
            }

            public override System.String ToString()
			{
				return "NO INFO DATE";
			}

			public Object getNoInfoInstance()
            {
				return kInstance;
			}

			public static NoInfoDate getInstance()
			{
				return kInstance;
            }
		}

		public sealed class NoInfoAppMapOwner : ANoInfo, IAppMapOwner, INoInfo
		{
            private static readonly NoInfoAppMapOwner kInstance = new NoInfoAppMapOwner();
            
            public NoInfoAppMapOwner() : base() 
			{
			}

			public Object getNoInfoInstance()
			{
				return kInstance;
			}

			public static NoInfoAppMapOwner getInstance()
			{
				return kInstance;
			}

			public override System.String ToString()
			{
				return "NO INFO OWNER TYPE";
			}

			/// <summary>
			/// Reports id 0 and isNullInstance true, so callers that test isNullInstance, such as
			/// the tracers' getOwner, treat it as absent and move on.
			/// </summary>
			public long getId()
			{
				return 0L;
			}

			/// <summary>
			/// The name is the ToString text, "NO INFO OWNER TYPE".
			/// </summary>
			public string getName()
			{
				return ToString();
			}

			public bool isNullInstance()
			{
				return true;
			}

			public bool isDelayedInstance()
			{
				return false;
			}
		}

		public sealed class NoInfoAppMapEdgeOwnerType : ANoInfo, IAppMapEdgeOwnerType, INoInfo
		{
            private static readonly NoInfoAppMapEdgeOwnerType kInstance = new NoInfoAppMapEdgeOwnerType();

            public NoInfoAppMapEdgeOwnerType()
			{
			}

			public Object getNoInfoInstance()
			{
				return kInstance;
			}

			public static NoInfoAppMapEdgeOwnerType getInstance()
			{
				return kInstance;
			}

			public override System.String ToString()
			{
				return "NO INFO EDGE OWNER TYPE";
			}
		}

		public sealed class NoInfoAppMapVertexType : ANoInfo , IAppMapVertexType, INoInfo
		{
            private static readonly NoInfoAppMapVertexType kInstance = new NoInfoAppMapVertexType();

            public NoInfoAppMapVertexType()
			{
			}

			public Object getNoInfoInstance()
			{
				return kInstance;
			}

			public static NoInfoAppMapVertexType getInstance()
			{
				return kInstance;
			}

			public override System.String ToString()
			{
				return "NO INFO VERTEX TYPE";
			}
		}

		public sealed class NoInfoAppMapVertexHierarchyLevel : ANoInfo, IAppMapVertexHierarchyLevel, INoInfo
		{
            private static readonly NoInfoAppMapVertexHierarchyLevel kInstance = new NoInfoAppMapVertexHierarchyLevel();

            public NoInfoAppMapVertexHierarchyLevel()
			{
			}

			public Object getNoInfoInstance()
			{
				return kInstance;
			}

			public static NoInfoAppMapVertexHierarchyLevel getInstance()
			{
				return kInstance;
			}

			public override System.String ToString()
			{
				return "NO INFO HIERARCHY LEVEL";
			}

			/// <summary>
			/// The no-info level is never a parent of any level.
			/// </summary>
			public bool isParentOf(IAppMapVertexHierarchyLevel candidateChild)
			{
				return false;
			}
		}

		public sealed class NoInfoAppMapVertexAbstractionLevel : ANoInfo, IAppMapVertexAbstractionLevel, INoInfo
		{
            private static readonly NoInfoAppMapVertexAbstractionLevel kInstance = new NoInfoAppMapVertexAbstractionLevel();

            public NoInfoAppMapVertexAbstractionLevel()
			{
			}

			public Object getNoInfoInstance()
			{
				return kInstance;
			}

			public static NoInfoAppMapVertexAbstractionLevel getInstance()
			{
				return kInstance;
			}

			public override System.String ToString()
			{
				return "NO INFO ABSTRACTION LEVEL";
			}
		}

		public sealed class NoInfoAppMapVertex : AAppMapVertex, INoInfo
		{
            private static readonly NoInfoAppMapVertex kInstance = new NoInfoAppMapVertex();

            public NoInfoAppMapVertex()
			{
				// The no-info vertex carries the shared NoInfoMetrics set.
				fMetrics = NOINFO_METRICS;
			}

			public Object getNoInfoInstance()
			{
				return kInstance;
			}

			public static NoInfoAppMapVertex getInstance()
			{
				return kInstance;
			}

			public override System.String ToString()
			{
				return "NO INFO VERTEX";
			}
		}

		// Return this static instance from a method that accept a "data structure" as return and that want to return no info
		public sealed class NoInfoMetrics : HashSetGlue, INoInfo
		{
            private static readonly NoInfoMetrics kInstance = new NoInfoMetrics();

            public NoInfoMetrics()
			{
			}

			public Object getNoInfoInstance()
			{
				return kInstance;
			}

			public static NoInfoMetrics getInstance()
			{
				return kInstance;
			}

			public System.String toString()
			{
				return "NO INFO METRICS";
			}
		}

		// Implemented to allow no info instances to be serialized/deserialized using java.io.Serializable interface
		public interface INoInfo
		{
			Object getNoInfoInstance();
		}

        #endregion NOINFO constants and behavior

        #region Indexed Properties

        /// <summary>
        /// Indexed properties keyed by IAppMapProperty values such as CommonAppMapProperties.Label;
        /// setProperties and readExternal each replace the whole map.
        /// </summary>
        private MapGlue fProperties = new HashMapGlue();

        public virtual System.DateTime getCreationDate()
        {
            // Expects an AAppMapDate under the CreationDate key; a value of another type makes the
            // cast throw InvalidCastException. The same holds for the update and last-reported
            // getters.
            return ((AAppMapDate)getProperties().getValue(CommonAppMapProperties.CreationDate)).getDateObject();
        }

        public virtual MapGlue getProperties()
        {
            return fProperties;
        }

        #endregion Indexed properties

        #region User Defined Properties

        private MapGlue fUserProperties = new HashMapGlue();

        public virtual MapGlue getUserDefinedProperties()
        {
            return fUserProperties;
        }

        protected internal void setProperties(MapGlue map)
        {
            // Keeps the caller's map itself rather than a copy, so later changes through either
            // reference are shared.
            this.fProperties = map;
        }

        #endregion User Defined Properties

        #region Commonly used properties

        public virtual System.DateTime getUpdateDate()
        {
            return ((AAppMapDate)this.getProperties().getValue(CommonAppMapProperties.UpdateDate)).getDateObject();
        }

        public virtual System.DateTime getLastReportedDate()
        {
            return ((AAppMapDate)this.getProperties().getValue(CommonAppMapProperties.LastReportedDate)).getDateObject();
        }

        public virtual String getLabel()
        {
            return (String)getProperties().getValue(CommonAppMapProperties.Label);
        }

        #endregion Commonly used properties

        #region Serialization

        public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			// Must read the two maps in the same order writeExternal writes them: properties
			// first, then user-defined properties.
			fProperties = (MapGlue) in_Renamed.readObject();
			IteratorGlue iter = fProperties.entrySet().iterator();
			while (iter.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				// Swaps each deserialized placeholder for its singleton. For example, a NoInfoDate
				// read from the stream is replaced by NOINFO_DATE, so identity checks against the
				// NOINFO_ fields work. Only the indexed map is normalized; user-defined values are
				// left as read.
				if (entry.getValue() != null && entry.getValue() is INoInfo) 
				{
					entry.setValue(((INoInfo) entry.getValue()).getNoInfoInstance());
				}
				else if (entry.getValue() is System.String && entry.getValue().Equals(NOINFO_STRING))
				{
					entry.setValue(NOINFO_STRING);
				}
			}
			fUserProperties = (MapGlue) in_Renamed.readObject();
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fProperties);
			out_Renamed.writeObject(fUserProperties);
		}

        #endregion Serialization

        #region Clone

        public virtual Object Clone()
		{
			try 
			{
				// Shallow copy: the clone shares fProperties and fUserProperties with the
				// original.
				return this.MemberwiseClone();
			}
			catch (System.Exception e) 
			{
				// Any failure is rethrown as an ApplicationException carrying only the original
				// exception's text.
				throw new ApplicationException(e.ToString());
			}
		}

        #endregion Clone
	}
}
