using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.rave.agent.ds.file
{
    public class FilePatternFilter : FileFilterGlue
    {
        private ExcludePattern[] fExcludePatterns;

        //whether this file filter should consider the fullPath for pattern match
        // for the file
        private bool fullPath;

        /// <returns>whether the fullPath is considered while 
        /// matching the pattern 
        /// </returns>
        public /*Java:public */virtual bool isFullPath()
        {
            return fullPath;
        }

        /// <param name="fullPath">set the value so that the fullPath is considered while 
        /// matching the pattern 
        /// </param>
        public /*Java:public */virtual void setFullPath(bool fullPath)
        {
            this.fullPath = fullPath;
        }

        public FilePatternFilter(ExcludePattern[] excludePatterns)
        {
            if (excludePatterns == null)
            {
                fExcludePatterns = new ExcludePattern[0];
            }
            else
            {
                fExcludePatterns = excludePatterns;
            }
        }
        /// <summary>
        /// Directories are always accepted so the scan can descend into them. Files are rejected
        /// when any exclude pattern matches, either on the bare name or, in full-path mode, on the
        /// canonical path.
        /// </summary>
        public /*Java:public */virtual bool accept(FileGlue file)
        {
            if (file.isDirectory())
            {
                return true;
            }

            String fileName = null;
            if (fullPath)
            {
                // If the canonical path cannot be read, fileName stays null and that null is
                // passed on to ExcludePattern.matches.
                try
                {
                    // exclude also uses the full path to filter the directory
                    fileName = file.getCanonicalPath();

                }
                catch (IOException)
                {

                }
            }
            else
            {
                fileName = file.getName();
            }

            return !ExcludePattern.matches(fExcludePatterns, fileName);
        }
    }
}
