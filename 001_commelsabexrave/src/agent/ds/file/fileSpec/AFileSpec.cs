namespace com.melsabex.rave.agent.ds.file.fileSpec
{
	using com.melsabex.dotnetglue.java.io;
	
	/// <summary> Base class for <code>RealFileSpec</code>, and <code>ArchiveFileSpec</code>
	/// Provides the a versioning field for serialization, as well as
	/// the methods to write and read the file name in serialization.
	/// </summary>
	[System.Serializable]
	public abstract class AFileSpec : ExternalizableGlue, SerializableGlue
	{
		/// <summary> The name of the file.</summary>
		protected internal System.String fName;
		
		/// <summary> Protected constructor for implementing subclasses to create with the super
		/// constructor.
		/// 
		/// </summary>
		/// <param name="name">- the name of the file.
		/// </param>
		/// <throws>  IllegalArgumentException  if the name is null.</throws>
		protected internal AFileSpec(System.String name)
		{
			if (name == null)
				throw new System.ArgumentException("File name must be provided!");
			// Interning lets equal names share a single string instance across many specs.
			fName = System.String.Intern(name);
		}
		
		
		/// <summary> Default constructor for the class.  To be used in serialization.  No data is initialized.</summary>
		public AFileSpec()
		{
		}
		
		public abstract override System.String ToString();
		
		/// <summary> Get the complete path name to the file</summary>
		public abstract System.String getFullName();
		
		/// <summary> Retrieve the file name</summary>
		public virtual System.String getName()
		{
			return fName;
		}
		
		/// <summary> Invoked to read the object's content</summary>
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			// The serialized form starts with the name; subclasses append their own fields after
			// calling this.
			fName = (System.String) in_Renamed.readObject();
		}
		
		/// <summary> Get the file owner of this file spec<p>
		/// 
		/// Note: This method SHOULD only be invoked when we are reporting on the 
		/// file, since it makes a score of native calls, each call that can consume
		/// quite a bit of time (as well as very cpu intensive).
		/// 
		/// </summary>
		/// <returns> the file's owner
		/// </returns>
		public virtual System.String getFileOwner()
		{
			FileFactory fac = FileFactory.getFileFactory();
			JavaDefaultFile jFile = fac.getFile(getFullName());
			// Opens the file and makes native security calls; returns null when the owner cannot
			// be resolved.
			return jFile.getOwner();
		}
		
		/// <summary> Invoked to write the object's content</summary>
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fName);
		}
	}
}
