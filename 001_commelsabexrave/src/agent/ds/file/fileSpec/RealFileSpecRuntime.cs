namespace com.melsabex.rave.agent.ds.file.fileSpec
{
    using com.melsabex.dotnetglue.java.io;
    using System.IO;

    /// <summary> Runtime actions for a <code>RealFileSpec</code>.
    /// 
    /// </summary>
    public class RealFileSpecRuntime : AFileSpecRuntime
    {
        private const long serialVersionUID = 1L;

        private FileGlue file;

        /// <summary> Instance method to retrieve the <code>java.io.File</code> for the
        /// pointed to file spec.
        /// 
        /// </summary>
        /// <returns> Instance of java.io.File
        /// 
        /// </returns>
        public override FileGlue getFile()
        {
            if (this.file == null)
            {
                // Built lazily and reused, so length, time and existence calls all share the same
                // file object.
                this.file = new FileGlue(((RealFileSpec)fileS).getDirectory(), ((RealFileSpec)fileS).getName());
            }
            return this.file;
        }

        /// <returns> The file length.
        /// 
        /// </returns>
        public override long length()
        {
            return getFile().length();
        }

        /// <returns> The last modified date of the file.
        /// 
        /// </returns>
        public override long lastModified()
        {
            return getFile().lastModified();
        }

        /// <returns> <code>true</code> if the file exists,
        /// <code>false</code> otherwise.
        /// 
        /// </returns>
        public override bool exists()
        {
            return getFile().exists();
        }

        /// <returns> <code>true</code> if the file is a directory,
        /// <code>false</code> otherwise.
        /// 
        /// </returns>
        public override bool isDirectory()
        {
            return getFile().isDirectory();
        }

        /// <returns> An input stream to this file
        /// 
        /// </returns>
        protected internal override System.IO.Stream getInputStream()
        {
            // No FileShare value is given, so the default applies. A file held open for writing by
            // another process can fail to open here with an IOException, which collect() logs as a
            // warning.
            return new FileStream(getFile().getAbsolutePath(), FileMode.Open, FileAccess.Read);
        }

        /// <summary> Basic contructor to initialize the file spec.
        /// 
        /// </summary>
        /// <param name="fSpec">- the real file spec that we are going to evaluate
        /// 
        /// </param>
        public RealFileSpecRuntime(RealFileSpec fSpec):base(fSpec)
        {
        }
    }
}
