/*
 * Carries one class's identity and bytes from a transformer's queue to its consumer. The callback
 * constructor leaves the assembly path and version null. The assembly-scan constructor sets both,
 * which makes getClassName put the path in front of the name. Compression goes through
 * CompressionHelper, whose methods return their input unchanged, so the bytes come back as stored.
 */
using System;
using com.melsabex.dotnetglue.java.lang;


namespace com.melsabex.rave.agent.ds.classmonitor
{
	
	/// <summary> 
	/// 
	/// This class is used to hold information about a class as it passes from the transformer 
	/// to its consumer. 
	/// 
    /// </summary>
    public sealed class ClassInfoContainer
    {
		private string assemblyPath;

        private string assemblyVersion;
		
        private ClassLoaderGlue classloader;
		
		private string className;
		
		private sbyte[] classBytes;
		
		private bool fIsCompressed;

        /// <summary>
        /// Used by ClassTransformer; with no assembly path or version, getClassName returns the
        /// bare name.
        /// </summary>
        internal ClassInfoContainer(ClassLoaderGlue classLoader, string className, sbyte[] classBytes, bool isCompressed)
        {
            this.assemblyPath = null;
            this.classloader = classLoader;
            this.className = className;
            this.classBytes = classBytes;
            this.fIsCompressed = isCompressed;
        }
		
        internal ClassInfoContainer(String assemblyPath, String version, ClassLoaderGlue classLoader, string className, sbyte[] classBytes, bool isCompressed)
        {
            this.assemblyPath = assemblyPath;
            this.assemblyVersion = version;
            this.classloader = classLoader;
            this.className = className;
            this.classBytes = classBytes;
            this.fIsCompressed = isCompressed;
        }
		
        /// <summary>
        /// When the entry is flagged compressed, returns the decompressed bytes and replaces the
        /// stored bytes with the result of substituteBytes. The helper returns its input, so both
        /// are the stored array.
        /// </summary>
        internal System.SByte[] getClassBytes()
        {
            if (isCompressed())
            {
                sbyte[] bytes = CompressionHelper.getInstance().decompress(classBytes);
                classBytes = CompressionHelper.getInstance().substituteBytes(classBytes);
                return bytes;
            }
            else
            {
                return classBytes;
            }
        }
		
		public ClassLoaderGlue getClassloader()
		{
			return classloader;
		}
		
		public string getClassName()
		{
            String name;
            if (assemblyPath != null)
            {
                // For the path C:\app\Lib.dll and the class N.Foo, the result is
                // C:\app\Lib.dll\N.Foo.
                name = assemblyPath + "\\" + className;
            }
            else
            {
                name = className;
            }
            return name;
		}
		
		/// <summary>
		/// Returns whatever the helper gives back; the helper returns c itself, with its flag
		/// unchanged.
		/// </summary>
		public static ClassInfoContainer getCompressedEntry(ClassInfoContainer c)
		{
			return CompressionHelper.getInstance().compress(c);
		}
		
		/// <summary> Returns true if the class bytes are compressed
		/// 
		/// </summary>
		public bool isCompressed()
		{
			return fIsCompressed;
		}

        public String getAssemblyPath()
        {
            return assemblyPath;
        }

        public String getAssemblyVersion()
        {
            return assemblyVersion;
        }
	}
}
