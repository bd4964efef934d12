/*
 * Models a node of the application map. Most attributes sit in the inherited property map under
 * the static keys of the nested classes, while the vertex type string and the set of metric paths
 * are separate fields that Clone and the Externalizable methods handle explicitly. The nested type
 * and hierarchy-level classes each keep a static registry array indexed by level, so valueOf can
 * find a constant by name and isParentOf can compare levels. getUniqueKey joins label, agent,
 * process, host and both levels, and edges embed this key in their own.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;


using global::System;



using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.spec.server.appmap.impl
{

	public class AAppMapVertex : AbstractAppMapElement, IAppMapVertexUpdatable, IAppMapVertex, IAppMapStackCollectDataStructure
	{
		/// <summary>
		/// One shared default-constructed vertex, returned by getNullInstance on every call.
		/// </summary>
		private static readonly AAppMapVertex kNullInstance = new AAppMapVertex();

		/// <summary>
		/// Keys for the vertex's place in the map: abstraction level, hierarchy level, parent
		/// vertex, and a Type key that getVertexType does not read.
		/// </summary>
		public class VertexAppMapProperties : AAppMapPropertyEnum, IAppMapVertexProperty
		{

			public static AAppMapVertex.VertexAppMapProperties AbstractionLevel = new AAppMapVertex.VertexAppMapProperties("AbstractionLevel");
			public static AAppMapVertex.VertexAppMapProperties HierarchyLevel = new AAppMapVertex.VertexAppMapProperties("HierarchyLevel");
			public static AAppMapVertex.VertexAppMapProperties Parent = new AAppMapVertex.VertexAppMapProperties("Parent");
			public static AAppMapVertex.VertexAppMapProperties Type = new AAppMapVertex.VertexAppMapProperties("Type");
			public VertexAppMapProperties()
			{
			}

			internal VertexAppMapProperties(String name) : base(name)
			{
			}
		}
		/// <summary>
		/// Keys for agent, host, process, network and database attributes; among them the
		/// constructor seeds only AgentName and agentSideOwner, so the others hold whatever is
		/// later put in the map.
		/// </summary>
		public class OutOfTheBoxAppMapVertexProperty : AAppMapPropertyEnum, IAppMapVertexProperty
		{

			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty AgentName = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("AgentName");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty V4IPAddress = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("V4IPAddress");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty V6IPAddress = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("V6IPAddress");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty MacAddress = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("MacAddress");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty HostName = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("HostName");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty FullyQualifiedHostName = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("FullyQualifiedHostName");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty ProcessName = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("ProcessName");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty AppServerType = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("AppServerType");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty AppServerVersion = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("AppServerVersion");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty DatabaseConnection = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("DatabaseConnection");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty DatabaseSocketPort = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("DatabaseSocketPort");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty DatabaseSQLStatement = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("DatabaseSQLStatement");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexProperty agentSideOwner = new AAppMapVertex.OutOfTheBoxAppMapVertexProperty("agentSideOwner");
			public OutOfTheBoxAppMapVertexProperty()
			{
			}

			internal OutOfTheBoxAppMapVertexProperty(String name) : base(name)
			{
			}
		}
		/// <summary>
		/// Each constant's name is one of the IAppMapVertex_Fields type strings, the same kind of
		/// string fType holds, which is why the edge compares getVertexType() with External.name().
		/// </summary>
		public class OutOfTheBoxAppMapVertexType : AAppMapPropertyEnum, IAppMapVertexType
		{
			/// <summary>
			/// Registry indexed by level; it is declared before the constants because static
			/// initializers run in textual order and the constructors below store into it, which
			/// would fail on a null array if it came later. Levels run 0 to 9, so a new constant
			/// needs a larger array.
			/// </summary>
			private static AAppMapVertex.OutOfTheBoxAppMapVertexType[] fValues = new AAppMapVertex.OutOfTheBoxAppMapVertexType[10];

			public static AAppMapVertex.OutOfTheBoxAppMapVertexType Servlet = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kServletAppMapType, 0);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType EJB = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kEJBAppMapType, 1);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType EJBCLIENT = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kEJBClientAppMapType, 2);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType Database = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kDatabaseAppMapType, 3);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType DatabaseSocket = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kDatabaseSocketAppMapType, 4);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType Socket = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kSocketAppMapType, 5);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType WebService = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kWebServiceAppMapType, 6);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType JMSServer = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kJmsServerAppMapType, 7);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType External = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kExternalAppMapType, 8);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType Null = new AAppMapVertex.OutOfTheBoxAppMapVertexType(IAppMapVertex_Fields.kNullAppMapType, 9);
			private int fLevel;
			public OutOfTheBoxAppMapVertexType()
			{
			}

			/// <summary>
			/// Registers the constant at its level; a repeated level overwrites the earlier entry,
			/// and a level of 10 or more throws IndexOutOfRangeException.
			/// </summary>
			internal OutOfTheBoxAppMapVertexType(String name, int level) : base(name)
			{
				fLevel = level;
				fValues[level] = this;
			}

			/// <summary>
			/// Linear scan over the filled slots for an exact, case-sensitive name match, returning
			/// null when none matches. Example: passing External.name() returns External from index
			/// 8.
			/// </summary>
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType valueOf(Type clazz, String name)
			{
				for (int i = 0; i < fValues.Length; i++)
				{
					if (fValues[i] != null && fValues[i].name().Equals(name))
						return fValues[i];
				}
				return null;
			}
			/// <summary>
			/// Returns the registry array itself, not a copy, so a caller writing into it changes
			/// what valueOf finds.
			/// </summary>
			public static AAppMapVertex.OutOfTheBoxAppMapVertexType[] values()
			{
				return fValues;
			}
		}
		/// <summary>
		/// The two abstraction levels, stored under VertexAppMapProperties.AbstractionLevel and
		/// read back by getLevel.
		/// </summary>
		public class OutOfTheBoxAppMapVertexAbstractionLevel : AAppMapPropertyEnum, IAppMapVertexAbstractionLevel
		{

			public static AAppMapVertex.OutOfTheBoxAppMapVertexAbstractionLevel Physical = new AAppMapVertex.OutOfTheBoxAppMapVertexAbstractionLevel("Physical");
			public static AAppMapVertex.OutOfTheBoxAppMapVertexAbstractionLevel Logical = new AAppMapVertex.OutOfTheBoxAppMapVertexAbstractionLevel("Logical");
			public OutOfTheBoxAppMapVertexAbstractionLevel()
			{
			}

			internal OutOfTheBoxAppMapVertexAbstractionLevel(String name) : base(name)
			{
			}
		}
		public class OutOfTheBoxAppMapVertexHierarchyLevel : AAppMapPropertyEnum, IAppMapVertexHierarchyLevel
		{
			/// <summary>
			/// Same registry pattern as the type constants, with six slots for levels 0 to 5; it
			/// must stay above the constants for the same initialization-order reason.
			/// </summary>
			private static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel[] fValues = new AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel[6];

			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel MethodClass = new AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel("MethodClass", 0);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel Class = new AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel("Class", 1);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel Process = new AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel("Process", 2);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel JVM = new AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel("JVM", 3);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel Cluster = new AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel("Cluster", 4);
			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel Custom = new AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel("Custom", 5);
			private int fLevel;
			public OutOfTheBoxAppMapVertexHierarchyLevel()
			{
			}

			internal OutOfTheBoxAppMapVertexHierarchyLevel(String name, int level) : base(name)
			{
				fLevel = level;
				fValues[level] = this;
			}
			/// <summary>
			/// True only when the candidate is one of these constants exactly one level below this
			/// one. Example: Class (1) is parent of MethodClass (0) since 0 + 1 == 1, Process (2)
			/// is not, and Custom (5) is parent of Cluster (4); null or any other implementation
			/// gives false.
			/// </summary>
			public virtual bool isParentOf(IAppMapVertexHierarchyLevel candidateChild)
			{
				if (candidateChild != null && candidateChild is AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel)
				{
					int lChildLevel = ((AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel) candidateChild).fLevel;
					return lChildLevel + 1 == this.fLevel;
				}
				return false;
			}
			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel valueOf(Type clazz, String name)
			{
				for (int i = 0; i < fValues.Length; i++)
				{
					if (fValues[i] != null && fValues[i].name().Equals(name))
						return fValues[i];
				}
				return null;
			}
			public static AAppMapVertex.OutOfTheBoxAppMapVertexHierarchyLevel[] values()
			{
				return fValues;
			}
		}

		public AAppMapVertex() : base()
		{
			// fType starts as the no-info type string until setType or readExternal replaces it.
			fType = IAppMapVertex_Fields.kNoInfoVertexType;
			getProperties().put(OutOfTheBoxAppMapVertexProperty.AgentName, AbstractAppMapElement.NOINFO_STRING);
			getProperties().put(VertexAppMapProperties.AbstractionLevel, AbstractAppMapElement.NOINFO_VERTEX_ABSTRACTION_LEVEL);
			getProperties().put(VertexAppMapProperties.Parent, AbstractAppMapElement.NOINFO_VERTEX);
			getProperties().put(VertexAppMapProperties.HierarchyLevel, AbstractAppMapElement.NOINFO_VERTEX_HIERARCHY_LEVEL);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.CreationDate, AbstractAppMapElement.NOINFO_DATE);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.UpdateDate, AbstractAppMapElement.NOINFO_DATE);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.LastReportedDate, AbstractAppMapElement.NOINFO_DATE);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.Label, AbstractAppMapElement.NOINFO_STRING);
			getProperties().put(OutOfTheBoxAppMapVertexProperty.agentSideOwner, AbstractAppMapElement.NOINFO_EDGE_OWNER);
		}

		/// <summary>
		/// Returns the agent name Property associated with this AppMapVertex
		/// </summary>
		/// <returns>the Agent Name associated with this instance </returns>
		public virtual String getAgentName()
		{
			return (String) getProperties().getValue(OutOfTheBoxAppMapVertexProperty.AgentName);
		}
		public virtual IAppMapVertexAbstractionLevel getLevel()
		{
			return (IAppMapVertexAbstractionLevel) getProperties().getValue(VertexAppMapProperties.AbstractionLevel);
		}
		/// <summary>
		/// Return the set of MetricPath Associated with the current AAppMapVertex
		/// </summary>
		/// <returns>Set: An Set of All the Metric Path associated with this Vertex</returns>
		public virtual SetGlue getMetricPaths()
		{
			return fMetrics;
		}
		public virtual IAppMapVertex getParent()
		{
			return (IAppMapVertex) getProperties().getValue(VertexAppMapProperties.Parent);
		}
		public virtual IAppMapVertexHierarchyLevel getParentHierarchyLevel()
		{
			return (IAppMapVertexHierarchyLevel) getProperties().getValue(VertexAppMapProperties.HierarchyLevel);
		}

		/// <summary>
		/// Key components in order: label, agent, process, host, abstraction level, hierarchy
		/// level; type, parent and metrics are left out, so vertices differing only in those give
		/// the same components.
		/// </summary>
		public virtual IAppMapComponentUniqueKey getUniqueKey()
		{
			return new AAppMapComponentUniqueKey(new Object[] { getLabel(), getAgentName(), getProcessName(), getHostName(), getLevel(), getParentHierarchyLevel() });
		}
		public virtual Object getUniqueKeyObject()
		{
			return getUniqueKey();
		}

		/// <summary>
		/// Return the Vertex Type Property of this Vertex
		/// </summary>
		/// <returns>String: the Vertex Type </returns>
		/// <seealso cref="IAppMapVertex#getVertexType"></seealso>
		public virtual String getVertexType()
		{
			// Reads the fType field, not the Type key in the property map, so a put under
			// VertexAppMapProperties.Type does not change this result.
			return fType;
		}

		/// <summary>
		/// Set the Agent Name Property of this AppMapVertex
		/// </summary>
		/// <param name="agentName">The AgentName to set</param>
		public virtual void setAgentName(String agentName)
		{
			getProperties().put(OutOfTheBoxAppMapVertexProperty.AgentName, agentName);
		}

		/// <summary>
		/// Set the CreationDate property of this vertex
		/// </summary>
		/// <param name="creationDate">the creation date</param>
		public virtual void setCreationDate(AAppMapDate creationDate)
		{
			getProperties().put(AAppMapVertex.CommonAppMapProperties.CreationDate, creationDate);
		}
		
		/// <summary>
		/// Wraps the DateTime in an AAppMapDate and delegates to the overload above.
		/// </summary>
		public virtual void setCreationDate(ref DateTime creationDate)
		{
			setCreationDate(new AAppMapDate(ref creationDate));
		}

		/// <summary>
		/// Externalizable. Read the fields from the ObjectInput stream
		/// Subclass MUST call their super.readExternal
		/// </summary>
		/// <param name="in_Renamed"></param>
		/// <exception cref="IOException"></exception>
		/// <exception cref="ClassNotFoundException"></exception>
		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			// The read order must mirror writeExternal: base state, then the metric-path set, then
			// the type string.
			base.readExternal(in_Renamed);
			SetGlue ln_MetricStringPath = (SetGlue) in_Renamed.readObject();
			if (ln_MetricStringPath != null && ln_MetricStringPath is AbstractAppMapElement.INoInfo)
			{
				fMetrics = AbstractAppMapElement.NOINFO_METRICS;
			}
			else 
			{
				fMetrics = ln_MetricStringPath;
			}
			fMetrics = ln_MetricStringPath;
			this.fType = (String) in_Renamed.readObject();
		}

		/// <summary>
		/// Externalizable. Save the fields to the ObjectOutput stream
		/// Subclass MUST call their super.writeExternal
		/// </summary>
		/// <param name="out_Renamed"></param>
		/// <exception cref="IOException"></exception>
		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			// After the base state the stream holds the metric set as one object and then the type
			// string as another.
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(fMetrics);
			out_Renamed.writeObject(fType);
		}

		public override String ToString()
		{
			// Prints the label and type, then the property map, the user-defined properties and
			// the metric paths, each on a tab-indented line.
			return '[' + getLabel() + "] (" + fType + ")" + "\n\t" + SupportClass.CollectionToString(getProperties()) + "\n\t" + SupportClass.CollectionToString(getUserDefinedProperties()) + "\n\t" + SupportClass.CollectionToString(fMetrics);
		}


		/// <summary>
		/// Each instance starts with its own empty HashSetGlue; getMetricPaths returns this field
		/// itself, so callers work on the live set until eraseMetrics swaps it out.
		/// </summary>
		protected internal SetGlue fMetrics = new HashSetGlue();

		/// <summary>
		/// Vertex type string kept outside the property map; getVertexType returns it and the edge
		/// compares it with External.
		/// </summary>
		protected internal String fType;

		/// <summary>
		/// Return the parameters (properties) of this wrapper
		/// </summary>
		/// <returns>A MapGlue containing the parameters of this wrapper</returns>
		public virtual MapGlue getParameters()
		{
			return getProperties();
		}

		/// <summary>
		/// Erase all existing metrics from this vertex. If they existed, they are erased, otherwise
		/// this method does nothing. This method does not ensure thread-safe access to the map returned
		/// by #getMetricPaths
		/// </summary>
		/// <seealso cref="IAppMapVertex#getMetricPaths()"></seealso>
		/// <seealso cref="IAppMapVertex#eraseMetrics()"></seealso>
		public virtual void eraseMetrics()
		{
			// Swaps in the shared NOINFO_METRICS object instead of clearing the set, so a set
			// obtained earlier from getMetricPaths keeps its entries.
			fMetrics = AbstractAppMapElement.NOINFO_METRICS;
		}

		public override Object Clone()
		{
			AAppMapVertex lResult = (AAppMapVertex) base.Clone();
			// Gives the clone its own cloned property map and its own cloned metric set, so puts
			// and adds on the copy go to different objects; the casts need the current map to be a
			// HashMapGlue and the current metric set a HashSetGlue.
			lResult.setProperties((MapGlue) ((HashMapGlue) getProperties()).Clone());
			lResult.fMetrics = (SetGlue) ((HashSetGlue) getMetricPaths()).Clone();
			return lResult;
		}

		/// <summary>
		/// Clone a new instance of this vertex
		/// </summary>
		/// <returns>a clone of this vertex</returns>
		public virtual Object cloneObject()
		{
			return Clone();
		}



		public virtual String getHostName()
		{
			return (String) getProperties().getValue(OutOfTheBoxAppMapVertexProperty.HostName);
		}

		public virtual String getProcessName()
		{
			return (String) getProperties().getValue(OutOfTheBoxAppMapVertexProperty.ProcessName);
		}
		public static IAppMapStackCollectDataStructure getNullInstance()
		{
			return kNullInstance;
		}
		public virtual IAppMapOwner getOwner()
		{
			// Reads the agentSideOwner key, which the default constructor seeds with the NOINFO
			// owner placeholder.
			return (IAppMapOwner) getProperties().getValue(AAppMapVertex.OutOfTheBoxAppMapVertexProperty.agentSideOwner);
		}
		public virtual String getFullyQualifiedHostName()
		{
			return (String) getProperties().getValue(OutOfTheBoxAppMapVertexProperty.FullyQualifiedHostName);
		}

		public virtual void setType(String type)
		{
			// Sets the string getVertexType returns, which decides whether an edge treats this
			// vertex as External.
			fType = type;
		}
	}
}
