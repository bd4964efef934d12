/*
 * Models a directed link in the application map from a tail vertex to a head vertex, labelled with
 * an owner and an owner type. Every attribute is kept in the inherited property map under the
 * static keys of the nested classes, and the getters read it back with a cast. getUniqueKey joins
 * both endpoints' keys with the owner name and type so that matching links can be found. The
 * isCross checks compare the endpoints' agent, host or process names, and an External vertex at
 * either end counts as a crossing.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;



using global::System;


using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.spec.server.appmap.impl
{

	public class AAppMapEdge : AbstractAppMapElement, IAppMapEdgeUpdatable, IAppMapEdge, IAppMapStackCollectDataStructure
	{
		/// <summary>
		/// One shared object made with the default vertex constructor, so its properties hold the
		/// NOINFO placeholders; getNullInstance returns this same object on every call.
		/// </summary>
		private static readonly AAppMapVertex kNullInstance = new AAppMapVertex();
		/// <summary>
		/// Keys for the two endpoints; ToString draws the arrow from the Tail vertex to the Head
		/// vertex.
		/// </summary>
		public class EdgeAppMapProperties : AAppMapPropertyEnum, IAppMapEdgeProperty
		{

			public static AAppMapEdge.EdgeAppMapProperties Head = new AAppMapEdge.EdgeAppMapProperties("Head");
			public static AAppMapEdge.EdgeAppMapProperties Tail = new AAppMapEdge.EdgeAppMapProperties("Tail");
			/// <summary>
			/// The parameterless constructor leaves the name null; AAppMapPropertyEnum.readExternal
			/// fills it when a key is read from a stream, and Equals then matches the static
			/// instance by type and name.
			/// </summary>
			public EdgeAppMapProperties()
			{
			}

			internal EdgeAppMapProperties(String name) : base(name)
			{
			}
		}
		public class OutOfTheBoxAppMapEdgeProperty : AAppMapPropertyEnum, IAppMapEdgeProperty
		{

			public static AAppMapEdge.OutOfTheBoxAppMapEdgeProperty Owner = new AAppMapEdge.OutOfTheBoxAppMapEdgeProperty("Owner");
			public static AAppMapEdge.OutOfTheBoxAppMapEdgeProperty TailOwner = new AAppMapEdge.OutOfTheBoxAppMapEdgeProperty("TailOwner");
			public static AAppMapEdge.OutOfTheBoxAppMapEdgeProperty HeadOwner = new AAppMapEdge.OutOfTheBoxAppMapEdgeProperty("HeadOwner");
			public static AAppMapEdge.OutOfTheBoxAppMapEdgeProperty OwnerType = new AAppMapEdge.OutOfTheBoxAppMapEdgeProperty("OwnerType");
			public OutOfTheBoxAppMapEdgeProperty()
			{
			}

			internal OutOfTheBoxAppMapEdgeProperty(String name) : base(name)
			{
			}
		}

		public class OutOfTheBoxAppMapOwnerType : AAppMapPropertyEnum, IAppMapEdgeOwnerType
		{

			public static AAppMapEdge.OutOfTheBoxAppMapOwnerType Application = new AAppMapEdge.OutOfTheBoxAppMapOwnerType("Application");
			public static AAppMapEdge.OutOfTheBoxAppMapOwnerType BusinessTransactionComponent = new AAppMapEdge.OutOfTheBoxAppMapOwnerType("BusinessTransactionComponent");
			public OutOfTheBoxAppMapOwnerType()
			{
			}

			internal OutOfTheBoxAppMapOwnerType(String name) : base(name)
			{
			}
		}


		/// <summary>
		/// Seeds the NOINFO placeholders for owner type, both endpoints, owner, the three dates and
		/// the label; HeadOwner and TailOwner get no placeholder here.
		/// </summary>
		public AAppMapEdge()
		{
			getProperties().put(OutOfTheBoxAppMapEdgeProperty.OwnerType, AbstractAppMapElement.NOINFO_EDGE_OWNER_TYPE);
			getProperties().put(EdgeAppMapProperties.Head, AbstractAppMapElement.NOINFO_VERTEX);
			getProperties().put(EdgeAppMapProperties.Tail, AbstractAppMapElement.NOINFO_VERTEX);
			getProperties().put(OutOfTheBoxAppMapEdgeProperty.Owner, AbstractAppMapElement.NOINFO_EDGE_OWNER);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.CreationDate, AbstractAppMapElement.NOINFO_DATE);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.UpdateDate, AbstractAppMapElement.NOINFO_DATE);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.LastReportedDate, AbstractAppMapElement.NOINFO_DATE);
			getProperties().put(AbstractAppMapElement.CommonAppMapProperties.Label, AbstractAppMapElement.NOINFO_STRING);
		}

		/// <summary>
		/// Stores the six arguments under their keys as given; this constructor sets no dates and
		/// no label.
		/// </summary>
		public AAppMapEdge(IAppMapVertex head, IAppMapVertex tail, IAppMapOwner owner, IAppMapEdgeOwnerType ownerType, IAppMapOwner headOwner, IAppMapOwner tailOwner)
		{
			getProperties().put(EdgeAppMapProperties.Head, head);
			getProperties().put(EdgeAppMapProperties.Tail, tail);
			getProperties().put(OutOfTheBoxAppMapEdgeProperty.Owner, owner);
			getProperties().put(OutOfTheBoxAppMapEdgeProperty.HeadOwner, headOwner);
			getProperties().put(OutOfTheBoxAppMapEdgeProperty.TailOwner, tailOwner);
			getProperties().put(OutOfTheBoxAppMapEdgeProperty.OwnerType, ownerType);
		}
		public virtual IAppMapVertex getHeadNode()
		{
			return (IAppMapVertex) getProperties().getValue(EdgeAppMapProperties.Head);
		}
		public virtual IAppMapOwner getOwner()
		{
			return (IAppMapOwner) getProperties().getValue(OutOfTheBoxAppMapEdgeProperty.Owner);
		}
		public virtual String getOwnedId()
		{
			return Convert.ToString(((IAppMapOwner) getProperties().getValue(OutOfTheBoxAppMapEdgeProperty.Owner)).getId());
		}
		public virtual String getOwnerName()
		{
			return ((IAppMapOwner) getProperties().getValue(OutOfTheBoxAppMapEdgeProperty.Owner)).getName();
		}
		public virtual IAppMapEdgeOwnerType getOwnerType()
		{
			return (IAppMapEdgeOwnerType) getProperties().getValue(OutOfTheBoxAppMapEdgeProperty.OwnerType);
		}
		public virtual IAppMapVertex getTailNode()
		{
			return (IAppMapVertex) getProperties().getValue(EdgeAppMapProperties.Tail);
		}
		/// <summary>
		/// Key components in order: head key, tail key, owner name, owner type; the secondary
		/// owners are not part of it, so edges that differ only in HeadOwner or TailOwner give the
		/// same components.
		/// </summary>
		public virtual IAppMapComponentUniqueKey getUniqueKey()
		{
			return new AAppMapComponentUniqueKey(new Object[] { getHeadNode().getUniqueKey(), getTailNode().getUniqueKey(), getOwnerName(), getOwnerType() });
		}
		public virtual Object getUniqueKeyObject()
		{
			return getUniqueKey();
		}
		public virtual int getWeight()
		{
			return 0;
		}
		/// <summary>
		/// The edge declares no instance fields, so reading and writing defer entirely to the base
		/// class.
		/// </summary>
		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			base.readExternal(in_Renamed);
		}
		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
		}
		public override String ToString()
		{
			// Output shape: [tailLabel[tailOwner] --(owner;ownerType)--> headLabel[headOwner],
			// followed by the full text of the tail and then the head, each on its own
			// tab-indented line.
			return '[' + getTailNode().getLabel() + '[' + getSecondaryTailOwner() + "] " + "--(" + getOwner() + ";" + getOwnerType() + ")--> " + getHeadNode().getLabel() + '[' + getSecondaryHeadOwner() + "]\n\t" + getTailNode() + "\n\t" + getHeadNode();
		}
		/// <summary>
		/// Return the parameters (properties) of this wrapper
		/// </summary>
		/// <returns>A HashMapGlue containing the parameters of this wrapper</returns>
		public virtual MapGlue getParameters()
		{
			return getProperties();
		}
		/// <summary>
		/// Set the CreationDate property of this edge
		/// </summary>
		/// <param name="creationDate">the creation date</param>
		public virtual void setCreationDate(AAppMapDate creationDate)
		{
			getProperties().put(AAppMapEdge.CommonAppMapProperties.CreationDate, creationDate);
		}

		public override Object Clone()
		{
			AAppMapEdge lResult = (AAppMapEdge) base.Clone();
			// Replaces the clone's property map with a clone of this edge's map, so puts on the
			// copy go to a different map object; the cast requires this edge's map to be a
			// HashMapGlue.
			lResult.setProperties((MapGlue) ((HashMapGlue) getProperties()).Clone());
			return lResult;
		}

		/// <summary>
		/// Clone a new instance of this edge
		/// </summary>
		/// <returns>a clone of this edge</returns>
		public virtual Object cloneObject()
		{
			return Clone();
		}


		/// <summary>
		/// Example: equal agent names give false, different names give true, and two null names
		/// count as equal and give false; an External vertex at either end gives true before any
		/// name is compared.
		/// </summary>
		public virtual bool isCrossAgents()
		{
			IAppMapVertex head = getHeadNode();
			IAppMapVertex tail = getTailNode();
			if (checkExternals(head, tail))
			{
				return true;
			}
			return !safeEquals(head.getAgentName(), tail.getAgentName());
		}
		public virtual bool isCrossHosts()
		{
			IAppMapVertex head = getHeadNode();
			IAppMapVertex tail = getTailNode();
			if (checkExternals(head, tail))
			{
				return true;
			}
			return !safeEquals(head.getHostName(), tail.getHostName());
		}
		public virtual bool isCrossProcess()
		{
			IAppMapVertex head = getHeadNode();
			IAppMapVertex tail = getTailNode();
			if (checkExternals(head, tail))
			{
				return true;
			}
			return !safeEquals(head.getProcessName(), tail.getProcessName());
		}
		/// <summary>
		/// Both null are equal, exactly one null is not, and otherwise the first value's Equals
		/// decides.
		/// </summary>
		private bool safeEquals(Object a, Object b)
		{
			if (a == null)
			{
				return b == null;
			}
			if (b == null)
			{
				return false;
			}
			return a.Equals(b);

		}
		/// <summary>
		/// Compares each endpoint's type string with the External constant's name, head first;
		/// either match returns true at once.
		/// </summary>
		private bool checkExternals(IAppMapVertex head, IAppMapVertex tail)
		{
			if (head.getVertexType().Equals(AAppMapVertex.OutOfTheBoxAppMapVertexType.External.name()))
			{
				return true;
			}
			if (tail.getVertexType().Equals(AAppMapVertex.OutOfTheBoxAppMapVertexType.External.name()))
			{
				return true;
			}
			return false;
		}


		public static IAppMapStackCollectDataStructure getNullInstance()
		{
			return kNullInstance;
		}
		public virtual IAppMapOwner getSecondaryHeadOwner()
		{
			return (IAppMapOwner) getProperties().getValue(OutOfTheBoxAppMapEdgeProperty.HeadOwner);
		}
		public virtual IAppMapOwner getSecondaryTailOwner()
		{
			return (IAppMapOwner) getProperties().getValue(OutOfTheBoxAppMapEdgeProperty.TailOwner);
		}
		/// <summary>
		/// Wraps the DateTime in an AAppMapDate and delegates to the overload above, which stores
		/// it under CreationDate.
		/// </summary>
		public virtual void setCreationDate(ref DateTime creationDate)
		{
			setCreationDate(new AAppMapDate(ref creationDate));
		}
	}
}
