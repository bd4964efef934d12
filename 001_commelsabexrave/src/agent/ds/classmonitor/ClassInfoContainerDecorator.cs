/*
 * Wraps a container for processing. The bytes are fetched once, at construction. The dotted name,
 * the digest and the interned ClassSpec are each computed on first request and then cached.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.rave.utils;

namespace com.melsabex.rave.agent.ds.classmonitor
{
	
	/// <summary> 
	/// Wraps a ClassInfoContainer, holding its class bytes and lazily computing 
	/// its name, digest and class spec. 
	/// </summary>
	public sealed class ClassInfoContainerDecorator
	{
		private sbyte[] digest;
		private ClassSpec cSpec;
		private ClassInfoContainer classInfo;
		private string className;
		private sbyte[] actualBytes;

		internal ClassInfoContainerDecorator(ClassInfoContainer classInfo)
		{
			this.classInfo = classInfo;
			this.actualBytes = classInfo.getClassBytes();
		}
		
		public sbyte[] getClassBytes()
		{
			return this.actualBytes;
		}
		
		public ClassLoaderGlue getClassloader()
		{
			return this.classInfo.getClassloader();
		}
		
		public string getClassName()
		{
			if (this.className == null)
			{
				// Slashes become dots, so N/Foo reads N.Foo; the backslashes of a name prefixed
				// with an assembly path stay as they are.
				this.className = this.classInfo.getClassName().Replace('/', '.');
			}
			return this.className;
		}
		
		public sbyte[] getDigest(FastMD5Encoder encoder)
		{
			if (this.digest == null)
			{
				// The first encoder passed decides the digest; later calls return the cached value
				// whatever encoder they pass.
				this.digest = encoder.encode(getClassBytes());
			}
			return this.digest;
		}

		public ClassSpec getClassSpec()
		{
			if (cSpec == null)
			{
				// ClassSpec splits the name at its last dot, so C:\app\Lib.dll\N.Foo becomes class
				// Foo in package C:\app\Lib.dll\N.
				cSpec = ClassSpec.getClassSpec(getAssemblyPath(), getAssemblyVersion(), getClassName(), getClassloader());
			}
			return cSpec;
		}

        public String getAssemblyPath()
        {
            return classInfo.getAssemblyPath();
        }

        public String getAssemblyVersion()
        {
            return classInfo.getAssemblyVersion();
        }
	}

}
