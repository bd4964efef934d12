/*
 * Holds what is known about one archived file: its spec, the file on disk, whether it is new, its
 * last-modified time, its size and an optional digest. Every field is fixed at construction except
 * the digest, which may be filled in once later.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using AFileSpec = com.melsabex.rave.agent.ds.@file.fileSpec.AFileSpec;
namespace com.melsabex.rave.agent.ds.file
{
	
	public class ArchiveFileInfoHolder
	{
		public override System.String ToString()
		{
			return this.fileS + " (represented by file " + file.getAbsolutePath() + ")";
		}
		private AFileSpec fileS;
		private FileGlue file;
		private long lastModifiedTime;
		private long size;
		private bool newFile_Renamed_Field;
		private sbyte[] digest;
		
		internal ArchiveFileInfoHolder(AFileSpec fileS, FileGlue file, bool newFile, long lastModifiedTime, long size, sbyte[] digest)
		{
			this.fileS = fileS;
			this.file = file;
			this.lastModifiedTime = lastModifiedTime;
			this.size = size;
			this.newFile_Renamed_Field = newFile;
			this.digest = digest;
		}
		
		/// <summary>
		/// Leaves the digest null, so setDigest can supply it later.
		/// </summary>
		internal ArchiveFileInfoHolder(AFileSpec fileS, FileGlue file, bool newFile, long lastModifiedTime, long size):this(fileS, file, newFile, lastModifiedTime, size, null)
		{
		}
		
		internal virtual AFileSpec getFileSpec()
		{
			return this.fileS;
		}
		
		internal virtual FileGlue getFile()
		{
			return this.file;
		}
		
		internal virtual long getLastModifiedTime()
		{
			return this.lastModifiedTime;
		}
		
		internal virtual long getSize()
		{
			return this.size;
		}
		
		internal virtual bool newFile()
		{
			return this.newFile_Renamed_Field;
		}
		
		internal virtual sbyte[] getDigest()
		{
			return this.digest;
		}
		
		
		/// <summary>
		/// The digest can be written only once. While it is null it may be set, but setting it a
		/// second time throws SystemException. Passing null leaves it unset, so a later call can
		/// still set a real value.
		/// </summary>
		internal virtual void  setDigest(sbyte[] digest)
		{
			if (this.digest == null)
			{
				this.digest = digest;
				return ;
			}
			throw new System.SystemException("Can't set the digest once it has already been set!");
		}
	}
}
