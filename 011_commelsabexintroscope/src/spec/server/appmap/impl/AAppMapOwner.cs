/*
 * Models an application owner as a long id, a name and a permission, and externalizes them field
 * by field. One shared owner with id 0 and the name "Null" stands for the absent owner.
 * getInstance returns it whenever the name is null, and isNullInstance recognizes it by comparing
 * name references. The nested class offers four predefined permissions, and None is the default.
 */
using System;
using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.introscope.spec.server.appmap.impl
{
	/// <summary> An application owner of app map elements, identified by id and name,
	/// carrying the permission granted on it.
	/// </summary>
	public class AAppMapOwner:IAppMapOwner, IPermissable, ExternalizableGlue, SerializableGlue
	{
		public AAppMapOwner()
		{
		}
		
		public AAppMapOwner(long i, System.String ownerName)
		{
			fId = i;
			fName = ownerName;
		}
		
		public AAppMapOwner(int i, System.String ownerName)
		{
			fId = i;
			fName = ownerName;
		}
		
		public AAppMapOwner(int i, System.String ownerName, IAppMapPermission permissionType)
		{
			fId = i;
			fName = ownerName;
			fPermission = permissionType;
		}
		
		/// <summary>
		/// A null name yields the shared null owner rather than a new object. Any other name builds
		/// a fresh owner on each call, so an equal id and name still give distinct instances.
		/// </summary>
		public static AAppMapOwner getInstance(long i, System.String appName)
		{
			if (appName == null)
			{
				return kNullAppMapOwner;
			}
			return new AAppMapOwner(i, appName);
		}
		
		public static AAppMapOwner getInstance(int i, System.String appName)
		{
			if (appName == null)
			{
				return kNullAppMapOwner;
			}
			return new AAppMapOwner(i, appName);
		}
		
		public static AAppMapOwner getInstance(int i, System.String appName, IAppMapPermission permissionType)
		{
			if (appName == null)
			{
				return kNullAppMapOwner;
			}
			return new AAppMapOwner(i, appName, permissionType);
		}
		
		public virtual long getId()
		{
			return fId;
		}
		
		public virtual System.String getName()
		{
			return fName;
		}
		
		// the null instance is recognized by the identity of its name
		public virtual bool isNullInstance()
		{
			// Compares references, not text, so the result depends on the name being the very
			// string object held by the shared null owner.
			return System.Object.ReferenceEquals(getName(), kNullAppMapOwner.getName());
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			// Reads in the order writeExternal writes: the id as a long, then the name, then the
			// permission. Changing one side alone breaks deserialization.
			fId = in_Renamed.readLong();
			fName = (System.String) in_Renamed.readObject();
			// A deserialized "Null" name is replaced with the shared null owner's own string, so
			// isNullInstance still matches after a round trip.
			if (fName.Equals("Null"))
			{
				fName = kNullAppMapOwner.getName();
			}
			fPermission = (IAppMapPermission) in_Renamed.readObject();
		}
		
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeLong(fId);
			out_Renamed.writeObject(fName);
			out_Renamed.writeObject(fPermission);
		}
		
		public override System.String ToString()
		{
			// For example, the name "Orders" with id 7 gives "Orders[7]".
			return fName + "[" + fId + "]";
		}
		
		public virtual IAppMapPermission getPermission()
		{
			return fPermission;
		}
		
		public virtual void  setPermisson(IAppMapPermission permissionType)
		{
			fPermission = permissionType;
		}
		
		public bool isDelayedInstance()
		{
			return false;
		}
		
		private long fId;
		private System.String fName = IAppMapEdge_Fields.kNoApplication;
		private IAppMapPermission fPermission = OutOfTheBoxAppMapPermission.None;
		private static readonly AAppMapOwner kNullAppMapOwner = new AAppMapOwner(0, "Null");
		
		/// <summary> The permissions available without further configuration.
		/// </summary>
		public class OutOfTheBoxAppMapPermission:AAppMapPropertyEnum, IAppMapPermission
		{
			public OutOfTheBoxAppMapPermission()
			{
			}
			
			internal OutOfTheBoxAppMapPermission(System.String name):base(name)
			{
			}
			
			public virtual System.String getAsString()
			{
				return base.ToString();
			}
			
			public static OutOfTheBoxAppMapPermission Read = new OutOfTheBoxAppMapPermission("Read");
			public static OutOfTheBoxAppMapPermission Write = new OutOfTheBoxAppMapPermission("Write");
			public static OutOfTheBoxAppMapPermission All = new OutOfTheBoxAppMapPermission("All");
			public static OutOfTheBoxAppMapPermission None = new OutOfTheBoxAppMapPermission("None");
		}
	}
}
