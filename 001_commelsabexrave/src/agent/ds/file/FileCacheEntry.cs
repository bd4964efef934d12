/*
 * Snapshot of a tracked file, used to detect changes: its spec, length, last-modified time and
 * optional content digest. It serializes itself through readExternal and writeExternal, which must
 * keep the same order: spec, length, last-modified time, the digest length as an object, then the
 * raw digest bytes.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using AFileSpec = com.melsabex.rave.agent.ds.@file.fileSpec.AFileSpec;
namespace com.melsabex.rave.agent.ds.file
{
	
	/// <summary> Holds cache information for a snapshot, which is a file
	/// and its cached content length and lastModified counterparts
	///
	/// This class is not part of the Agent LiveBench API.
	/// </summary>
	[System.Serializable]
	public class FileCacheEntry : ExternalizableGlue, SerializableGlue
	{
		
		private const long serialVersionUID = 1L;
		
		private AFileSpec fFileS;
		private long fLength;
		private long fLastModified;
		private sbyte[] fDigest;
		
		/// <summary>
		/// Leaves every field unset; readExternal fills them in.
		/// </summary>
		public FileCacheEntry()
		{
		}
		
		/// <summary>
		/// Creates an entry with no digest, so hasDigest returns false.
		/// </summary>
		public FileCacheEntry(AFileSpec fileS, long fileLength, long lastModified)
		{
			this.fFileS = fileS;
			this.fLength = fileLength;
			this.fLastModified = lastModified;
		}
		
		public FileCacheEntry(AFileSpec fileS, long fileLength, long lastModified, sbyte[] digest)
		{
			this.fFileS = fileS;
			this.fLength = fileLength;
			this.fLastModified = lastModified;
			this.fDigest = digest;
		}
		
		public virtual long getLength()
		{
			return fLength;
		}
		
		public virtual long getLastModified()
		{
			return fLastModified;
		}
		
		public virtual bool hasDigest()
		{
			// An empty array counts as no digest, the same as null.
			return fDigest != null && fDigest.Length != 0;
		}
		
		
		public virtual sbyte[] getDigest()
		{
			return fDigest;
		}
		
		/// <summary> Return the AgentFileSpec
		///
		/// @return AgentFileSpec
		/// </summary>
		public virtual AFileSpec getFileS()
		{
			return fFileS;
		}

		//implements ExternalizableGlue
		
		public virtual void readExternal(ObjectInputGlue oi)
		{
			fFileS = (AFileSpec)oi.readObject();
			fLength = oi.readLong();
			fLastModified = oi.readLong();
			System.Object digestObject = oi.readObject();
			int digestLength = ((IntegerGlue)digestObject).intValue();
			// writeExternal writes a length of zero for a null digest, so null reads back as null.
			// An empty array also reads back as null.
			if (digestLength == 0)
			{
				fDigest = null;
				return ;
			}
			fDigest = new sbyte[(System.Int32) digestLength];
			oi.readFully(fDigest);
		}
		
		public virtual void writeExternal(ObjectOutputGlue oo)
		{
			oo.writeObject(fFileS);
			oo.writeLong(fLength);
			oo.writeLong(fLastModified);
			// The length is written as an IntegerGlue object, not a raw int, so readExternal must
			// read it with readObject and cast it to IntegerGlue.
			oo.writeObject(fDigest != null?new IntegerGlue(fDigest.Length):new IntegerGlue(0));
			if (fDigest != null)
			{
				oo.write(fDigest);
			}
		}
	}
}
