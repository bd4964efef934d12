using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util {
    /// <summary>
    /// Filter for xml files in a directory
    /// </summary>
	public class XMLFileFilter : FileFilterGlue {
		/// <summary>
		/// Directories are accepted by default so a traversal can descend into them.
		/// </summary>
		private bool acceptsDirs = true;
		
		/// <summary>
        /// default constructor
        /// </summary>
		public XMLFileFilter() {
		}
		
		/// <summary>
        /// setting directory property
        /// </summary>
        /// <param name="dirs"></param>
		public XMLFileFilter(bool dirs) {
			acceptsDirs = dirs;
		}

        /// <summary>
        /// Accepts files ending in .xml; anything that is not a file is accepted when directories are accepted
        /// </summary>
        /// <param name="f">file to check</param>
        /// <returns>true if the file is accepted</returns>
		public virtual bool accept(FileGlue f) {
			// Anything that is not a regular file goes by the acceptsDirs setting.
			if (!f.isFile())
				return acceptsDirs;
			
			string fileName = f.getName();
            // The suffix check ignores case, so "A.XML" passes; names shorter than four characters
            // fail.
            if (fileName.Length >= 4 && StringGlue.equalsIgnoreCase(fileName.Substring(fileName.Length - 4), ".xml"))
				return true;
			
			return false;
		}
	}
}
