/*
 * Remembers a cached class's digest and size together with its class loader, and writes itself by
 * hand through writeExternal and readExternal. The loader is marked NonSerialized and is not
 * written, so a reloaded entry has a null loader until setClassLoader is called.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.rave.agent.ds.classmonitor
{
	
    [System.Serializable]
    public class ClassCacheEntry : ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 1L;
		
		private sbyte[] digest;
		private long size;
		
		[NonSerialized]
		private ClassLoaderGlue loader;
		
		public ClassCacheEntry()
		{
		}
		
		internal ClassCacheEntry(sbyte[] digest, long size, ClassLoaderGlue loader)
		{
			this.digest = digest;
			this.size = size;
			this.loader = loader;
		}

		internal virtual sbyte[] getDigest()
		{
			return digest;
		}

		internal virtual long getSize()
		{
			return size;
		}
		
		internal virtual void  setDigest(sbyte[] digest)
		{
			this.digest = digest;
		}
		
		internal virtual void  setSize(long size)
		{
			this.size = size;
		}
		
		public virtual ClassLoaderGlue getClassLoader()
		{
			return loader;
		}
		
		public virtual void setClassLoader(ClassLoaderGlue loader)
		{
			this.loader = loader;
		}
		
		public virtual void  readExternal(ObjectInputGlue oi)
		{
			// Must read in the same order writeExternal writes: size, then the boxed length, then
			// the bytes.
			size = oi.readLong();
			System.Object obj = oi.readObject();
			int len = ((NumberGlue) ((IntegerGlue) obj)).intValue();
			if (len == 0)
			{
				digest = null;
			}
			else
			{
				digest = new sbyte[len];
				oi.readFully(digest);
			}
		}
		
		public virtual void  writeExternal(ObjectOutputGlue oo)
		{
			oo.writeLong(size);
			// A length of 0 marks a missing digest, and readExternal turns it back into null, so
			// an empty array also comes back as null.
			oo.writeObject(digest != null?new IntegerGlue(digest.Length):new IntegerGlue(0));
			if (digest != null)
			{
				oo.write(digest);
			}
		}
	}
}
