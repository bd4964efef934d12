namespace com.melsabex.rave.agent.ds.file.fileSpec
{
    using com.melsabex.dotnetglue.java.io;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.dotnetglue.java.lang.reference;
    using com.melsabex.dotnetglue.java.util;
    using System;

    /// <summary> The structure to represent a file on a file system.
    /// FileName is the actual filename of the file.
    /// Directory is the full directory path.
    /// </summary>
    [System.Serializable]
    public class RealFileSpec : AFileSpec
    {
        /// <summary>
        /// Weak map that interns specs, so one directory and name pair maps to a shared instance
        /// while it is still referenced.
        /// </summary>
        private static readonly MapGlue fEntries = new WeakHashMapGlue();
        private static readonly String kEmptyString = String.Intern("");

        private const long serialVersionUID = 1L;
        private String fDirectory;

        public RealFileSpec():base()
        {
        }

        private RealFileSpec(String directory, String name):base(name)
        {
            // A null directory is stored as an interned empty string, so Equals and GetHashCode
            // never see null.
            fDirectory = (directory != null) ? String.Intern(directory) : kEmptyString;  
        }

        /// <summary> This is the factory to create new RealFileSpec instances</summary>
        public static RealFileSpec get_Renamed(FileGlue file)
        {
            // The canonical path is used, so different spellings of one path resolve to the same
            // spec.
            return get_Renamed(file.getCanonicalFile().getParent(), file.getCanonicalFile().getName());
        }

        /// <summary> Test if the two file specs are the same</summary>

        public override bool Equals(Object o)
        {
            if (this == o)
            {
                return true;
            }

            if (o is RealFileSpec)
            {
                RealFileSpec f = (RealFileSpec)o;
                // Comparison is an ordinal string match and case-sensitive, even though Windows
                // paths are not.
                bool equality = f.fDirectory.Equals(fDirectory) && f.fName.Equals(fName);
                return equality;
            }

            return false;
        }

        /// <summary> Hashcode for the another FileSpec</summary>

        public override int GetHashCode()
        {
            return HashCodeUtils.accumulateHashCode(fDirectory.GetHashCode(), fName);
        }

        /// <summary> Obtains the string representation of this File Spec<p>
        /// 
        /// NOTE: The currently format is:<p> 
        /// 
        /// *ID* <p>
        /// 
        /// Change to update the fingerprint for the file spec.  Modifications to this
        /// file spec should probably trigger a new version for the serialized form.
        /// 
        /// </summary>

        public override String ToString()
        {
            return getFullName();
        }

        /// <summary>Obtains the fully-qualified name to this file spec object.
        /// 
        /// </summary>
        public override String getFullName()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(fDirectory);
            sb.Append(System.IO.Path.DirectorySeparatorChar);
            sb.Append(fName);
            return sb.ToString();
        }

        /// <summary> Get the directory that the file is in.
        /// 
        /// </summary>
        /// <returns> Returns the directory.
        /// 
        /// </returns>
        public virtual String getDirectory()
        {
            return fDirectory;
        }

        /// <summary> Water-hot sauce to get the right behavior out=of deserialization.
        /// The method is backwards compatible with from artifacts in the previous
        /// version of this class, while keeping track of the set of deserialized spec's.
        /// </summary>
        private Object readResolve()
        {
            // After deserialization, the object returned here is the shared instance for this
            // path.
            return get_Renamed(fDirectory, fName);
        }

        /// <summary> Convenience methods to support the static constructor</summary>
        private static RealFileSpec get_Renamed(String directory, String name)
        {
            RealFileSpec newSpec = new RealFileSpec(directory, name);
            RealFileSpec value = null;
            WeakReferenceGlue currRef = (WeakReferenceGlue)fEntries.getValue(newSpec);
            if (currRef != null)
            {
                value = (RealFileSpec)currRef.getTarget();
            }
            if (value == null)
            {
                // Stores a new entry when none exists or when the old target has been collected,
                // so there is at most one live spec for each path.
                fEntries.put(newSpec, new WeakReferenceGlue(newSpec));
                return newSpec;
            }
            return value;
        }

        //throws IOException, ClassNotFoundException

        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            base.readExternal(in_Renamed);
            fDirectory = (String)in_Renamed.readObject();
        }

        //throws IOException

        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            base.writeExternal(out_Renamed);
            // Field order must match readExternal: name first, then directory.
            out_Renamed.writeObject(fDirectory);
        }

    }
}
