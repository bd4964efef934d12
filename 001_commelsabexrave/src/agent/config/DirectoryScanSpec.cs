using System;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.rave.agent.ds.file;

namespace com.melsabex.rave.agent.config
{
    
    /// <summary>
    /// Class encapsulating the parameters needed to scan a directory (including which sub-directories are supposed to be
    /// scanned.
    /// </summary>
    public sealed class DirectoryScanSpec
    {
        
        /// <summary>
        /// The root directory (ie the top one)
        /// </summary>
        FileGlue fRootDirectory;
        /// <summary>
        /// Indicates whether the scanning should be recursive or not
        /// </summary>
        bool fRecursive;
        /// <summary>
        /// The file path pattern filter used to determine whether a particular file for handled or not.
        /// </summary>
        FilePatternFilter fPatternFilter;
        
        /// <summary>
        /// Never null after construction, because the constructor swaps a null argument for an
        /// empty array, so shouldProcessSubDirectory can loop without a check.
        /// </summary>
        FileGlue[] fExcludeSubDirectories;

        /// <summary> 
        /// Constructs a new <code>DirectoryScanSpec</code>
        /// </summary>
        /// <param name="rootDirectory">the directory we want to scan</param>
        /// <param name="recursive">should sub-directories of of rootDirectory be scanned as well</param>
        /// <param name="fileSet">file path pattern filter</param>
        /// <param name="excludeSubDirectories">sub-directories of rootDirectory that should be excluded from scanning</param>
        public DirectoryScanSpec(FileGlue rootDirectory, bool recursive, FilePatternFilter fileSet, FileGlue[] excludeSubDirectories)
        {
            fRootDirectory = rootDirectory;
            fRecursive = recursive;
            fPatternFilter = fileSet;
            // A null exclude list means nothing is excluded, and it is stored as an empty array.
            fExcludeSubDirectories = excludeSubDirectories == null ? new FileGlue[0] : excludeSubDirectories;
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> the file path pattern filter
        /// </returns>
        public FileFilterGlue getFilePatternFilter()
        {
            return fPatternFilter;
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> true if sub-directories should be scanned
        /// </returns>
        public bool isRecursive()
        {
            return fRecursive;
        }
        
        /// <summary> 
        /// </summary>
        /// <returns> the directory we want to scan
        /// </returns>
        public FileGlue getRootDirectory()
        {
            return fRootDirectory;
        }

        public bool shouldProcessSubDirectory(FileGlue subDirectory)
        {
            // The root is always processed, even when it also appears in the exclude list or
            // scanning is not recursive.
            if (subDirectory.Equals(getRootDirectory()))
            {
                return true;
            }
            // With recursion off, every directory except the root is skipped before the exclude
            // list is checked.
            if (!fRecursive)
            {
                return false;
            }
            // A directory is matched only by Equals against each excluded entry, so a deeper
            // directory below an excluded one is not excluded by this loop.
            for (int i = 0; i < fExcludeSubDirectories.Length; i++)
            {
                if (subDirectory.Equals(fExcludeSubDirectories[i]))
                {
                    return false;
                }
            }
            return true;
        }

        override public System.String ToString()
        {
            return "DirectoryScanSpec[" + fRootDirectory + "]";
        }
    }
}
