using System;
using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.rave.agent.ds.classmonitor
{
	
	[System.Serializable]
	public class ClassSpec : ExternalizableGlue, SerializableGlue
	{
		
		private const long serialVersionUID = 1L;
		protected internal string className;
		protected internal string packageName;
        protected internal ClassSpec classloaderSpec;

        protected internal string assemblyPath;

        protected internal string assemblyVersion;
		
		public ClassSpec()
		{
			// needed for externalization
		}
		
		protected internal ClassSpec(string className, ClassLoaderGlue loader)
		{
			// Splits at the last dot, so "A.B.C" gives package "A.B" and class "C". A nested name
			// such as "A.B+C" is split the same way.
			int indexToSplitClassName = className.LastIndexOf('.');
			if (indexToSplitClassName != - 1)
			{
				this.className = String.Intern(className.Substring(indexToSplitClassName + 1));
				this.packageName = String.Intern(className.Substring(0, (indexToSplitClassName) - (0)));
			}
			else
			{
				this.className = className;
				// With no dot the package is empty, so getFullName prefixes a lone ".", for
				// example ".C".
				this.packageName = String.Intern("");
			}
			// The loader's own type becomes a nested spec, and this recursion keeps going through
			// each loader's loader until it reaches null.
			this.classloaderSpec = (loader == null) ? null : getClassSpec(loader.GetType().FullName, ClassGlue.getClassLoader(loader.GetType()));
		}
		
        public static ClassSpec getClassSpec(String className, ClassLoaderGlue classLoader)
        {
            ClassSpec cSpecCp = new ClassSpec(className, classLoader);
            return getClassSpec(cSpecCp);
        }
		
        public static ClassSpec getClassSpec(String assemblyPath, String version, String className, ClassLoaderGlue classLoader)
        {
            
			ClassSpec cSpecCp = new ClassSpec(className, classLoader);
            cSpecCp.assemblyPath = assemblyPath;
            cSpecCp.assemblyVersion = version;
			return getClassSpec(cSpecCp);
		}
		
		/// <summary>
		/// Interning under the lock makes sure that equal specs share one instance. The first spec
		/// registered wins, so its assembly version is kept even if later equal specs carry a
		/// different version.
		/// </summary>
		private static ClassSpec getClassSpec(ClassSpec cSpecCp)
		{
			HashMapGlue specsLock = classSpecs;
			System.Threading.Monitor.Enter(specsLock);
			try
			{
				ClassSpec cSpec = (ClassSpec) classSpecs.getValue(cSpecCp);
				if (cSpec != null)
				{
					return cSpec;
				}
				classSpecs.put(cSpecCp, cSpecCp);
			}
			finally
			{
				System.Threading.Monitor.Exit(specsLock);
			}
			return cSpecCp;
		}

		/// <summary> Returns the name of the class that this spec represents, with '.' as the separator.
		/// 
		/// e.g. System.Object.
		/// </summary>
		
		public virtual string getFullName()
		{
			
			return getFullName(0);
		}
		
		public virtual string getFullName(int instanceId)
		{
			return getFullName(new StringBuilder(), this, instanceId).ToString();
		}

        private static StringBuilder getFullName(StringBuilder buffer, ClassSpec cSpec, int instanceId)
        {
            buffer.Append(cSpec.packageName).Append('.').Append(cSpec.className);
            if (instanceId != 0)
            {
                buffer.Append(":").Append(instanceId);
            }
            if (cSpec.classloaderSpec != null)
            {
                // The loader spec is appended in brackets with a trailing space, for example "a.B
                // [x.L] ".
                getFullName(buffer.Append(" ["), cSpec.classloaderSpec, 0).Append("] ");
            }
            return buffer;
        }
        /// <summary>
        /// The assembly path is left out of the hash, as Equals treats an unknown path as a match,
        /// so a spec without a path hashes as an equal spec with one.
        /// </summary>
        public override int GetHashCode()
        {
            int hashcode = HashCodeUtils.accumulateHashCode(packageName.GetHashCode(), className);

            if (classloaderSpec != null)
            {
                hashcode = HashCodeUtils.accumulateHashCode(hashcode, classloaderSpec.GetHashCode());
            }
            return hashcode;
        }
        public override bool Equals(System.Object other)
        {
            if (other == this)
            {
                return true;
            }
            if (other is ClassSpec)
            {
                ClassSpec otherCSpec = (ClassSpec)other;
                // Don't compare assembly paths if either of them is unknown.
                // That will be the case when metrics are defined in logic properties.
                
                if (otherCSpec.assemblyPath != null && assemblyPath != null && !otherCSpec.assemblyPath.Equals(this.assemblyPath))
                {
                    return false;
                }
                if (otherCSpec.className.Equals(this.className) &&
                        otherCSpec.packageName.Equals(this.packageName))
                {
                    if (this.classloaderSpec == null)
                    {
                        return otherCSpec.classloaderSpec == null;
                    }
                    else
                    {
                        return this.classloaderSpec.Equals(otherCSpec.classloaderSpec);
                    }
                }
            }
            return false;
        }

		public override string ToString()
		{
			return this.getFullName();
		}
		
		private System.Object readResolve()
		{
			//the intention is to make sure that className, package name and class loader spec are all interned
			return getClassSpec(this);
		}

        public virtual String getAssemblyPath()
        {
            return assemblyPath;
        }

        public virtual String getAssemblyVersion()
        {
            return assemblyVersion;
        }
		
		public virtual void  readExternal(ObjectInputGlue oi)
		{
            // Must mirror the order in writeExternal.
            assemblyPath = (String)oi.readUTF();
            assemblyVersion = (String)oi.readUTF();
			packageName = (String) oi.readUTF();
			className = (String) oi.readUTF();
			// The slot that once held the shared map of every spec is read and dropped, so saved
			// caches still read and the specs interned so far stay.
			oi.readObject();
			classloaderSpec = (ClassSpec) oi.readObject();
		}
		
		
		public virtual void  writeExternal(ObjectOutputGlue oo)
		{
            oo.writeUTF(assemblyPath);
            oo.writeUTF(assemblyVersion);
            oo.writeUTF(packageName);
            oo.writeUTF(className);
            oo.writeObject(null);
            oo.writeObject(classloaderSpec);
		}

        private static HashMapGlue classSpecs = new HashMapGlue();
	    
	}
}
