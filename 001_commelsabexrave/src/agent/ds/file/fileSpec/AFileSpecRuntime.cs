namespace com.melsabex.rave.agent.ds.file.fileSpec
{
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.dotnetglue.java.lang;
	using System.IO;
	
	/// <summary> Base class for runable file spec versions of the file (<code>RealFileSpecRuntime</code>,
	/// and <code>ArchiveFileSpecRuntime</code>).  The methods invoked will 
	/// be easily accessible (not native operations needed) so that the method
	/// calls will result in wrappers around the file class.  Either by using
	/// <code> java.io.File </code> or a new native <code>File</code> class.
	/// </summary>
	public abstract class AFileSpecRuntime : IFileSpecRuntime
	{
		/// <summary> Basic constructor to initialize the file spec.
		/// 
		/// </summary>
		/// <param name="fileS">- the file spec that will be used for evaluation and running.
		/// </param>
		public AFileSpecRuntime(AFileSpec fileS)
		{
			this.fileS = fileS;
		}
		
		/// <summary> Retrieve a new input stream to the contents of this file.</summary>
		protected internal abstract System.IO.Stream getInputStream();
		
		/// <returns> <code>true</code> if the file exists, <code>false</code> otherwise.</returns>
		public abstract bool exists();
		
		/// <returns> <code>true</code> if the file is a directory, <code>false</code> otherwise.</returns>
		public abstract bool isDirectory();
		
		/// <returns> The file that this runtime refers to.</returns>
		public abstract FileGlue getFile();
		
		/// <returns> The last modified date of the file.</returns>
		public abstract long lastModified();
		
		/// <returns> The file length.</returns>
		public abstract long length();
		
		/// <returns> The file spec that this runtime refers to.
		/// 
		/// </returns>
		public virtual AFileSpec getFileSpec()
		{
			return fileS;
		}
		
		/// <returns> the file name.
		/// 
		/// </returns>
		public virtual string getName()
		{
			return fileS.getName();
		}
		
		/// <summary> Represent this file in its string form.
		/// 
		/// </summary>
		/// <returns> The string representation
		/// 
		/// </returns>
		public override string ToString()
		{
			return fileS.ToString();
		}
		
		public virtual string getFullName()
		{
			return fileS.getFullName();
		}

		public virtual string getFileOwner()
		{
			return fileS.getFileOwner();
		}
		
		/// <exception cref="System.IO.IOException"> If we can't determine by reading the contents of the file.</exception>
		/// <returns> <code>true</code> if this file is an archive file,
		/// <code>false</code> otherwise.
		/// </returns>
		public virtual bool isArchive()
		{
			// Cached after the first call; the result depends on the name only, not on the
			// content.
			if (isArchive_Renamed_Field == null)
			{
				isArchive_Renamed_Field = isArchiveFile(getName());
			}
			return isArchive_Renamed_Field.booleanValue();
		}
		
		/// <exception cref="System.IO.IOException">IOException If there was an error creating a input stream to the file.</exception>
		/// <returns> <code>true</code> if every character of this file contains
		/// only ascii characters, <code>false</code> otherwise.
		/// </returns>
		
		public virtual bool isASCII()
		{
			if (isASCII_Renamed_Field == null)
			{
				// Calls getContent(), so the whole file is read into memory once and kept for
				// getContent() later.
				isASCII_Renamed_Field = isContentASCII(getContent());
			}
			return isASCII_Renamed_Field.booleanValue();
		}
		
		/// <exception cref="System.IO.IOException">IOException If there was an error creating a input stream to the file.</exception>
		/// <returns> A sbyte array representing the entirity of this file
		/// 
		/// </returns>
		public virtual sbyte[] getContent()
		{
			if (content == null)
			{
				content = getFileContent();
			}
			return content;
		}
		
		/// <summary> Used by all the getContent implementors to retrieve all the data from
		/// the files input stream.
		/// 
		/// </summary>
		/// <returns> byte[] that consists of all the content from the file.
		/// 
		/// </returns>
		/// <exception cref="System.IO.IOException">If there is a problem opening opening the file, and getting the size of the file.</exception>
		private sbyte[] getFileContent()
		{
			// Reads the stream to its end in 1 KB chunks; memory use grows with file size, which
			// has no upper bound here.
			MemoryStream outBytes = new MemoryStream(1024);
			System.IO.Stream in_Renamed = null;
			try
			{
				in_Renamed = new BufferedStream(getInputStream());
				sbyte[] read = new sbyte[1024];
				int bytesRead = SupportClass.ReadInput(in_Renamed, read, 0, read.Length);
				while (bytesRead != - 1)
				{
					outBytes.Write(SupportClass.ToByteArray(read), 0, bytesRead);
					bytesRead = SupportClass.ReadInput(in_Renamed, read, 0, read.Length);
				}
				return SupportClass.ToSByteArray(outBytes.ToArray());
			}
			finally
			{
				if (in_Renamed != null)
				{
					in_Renamed.Close();
				}
			}
		}
		
		/// <summary> Determines if the file that is referred to in this spec is an archive file
		/// based upon it containing a certain file suffix.
		/// 
		/// </summary>
		/// <param name="fileName">- the name of the actual file, WITHOUT any path information
		/// </param>
		/// <returns> <code>Boolean.TRUE</code> if the suffix represents an archive file,
		/// <code>Boolean.FALSE</code> otherwise.
		/// 
		/// </returns>
		public static BooleanGlue isArchiveFile(string fileName)
		{
			int dotIndex = fileName.LastIndexOf('.');
			if (dotIndex == - 1)
				return BooleanGlue.kFalse;
			
			// Only the text after the last dot is checked and the match is case-sensitive.
			// "a.tar.zip" counts as an archive; "A.ZIP" does not.
			string suffix = fileName.Substring(dotIndex + 1);
			if (!suffix.Equals("jar") && !suffix.Equals("zip") && !suffix.Equals("war") && !suffix.Equals("ear") && !suffix.Equals("rar") && !suffix.Equals("sar"))
			{
				return BooleanGlue.kFalse;
			}
			return BooleanGlue.kTrue;
		}
		
		/// <summary> Parses the entire content to determine if any of the characters are outside the
		/// ascii range of 0 to 127.
		/// 
		/// </summary>
		/// <param name="content">- the content that we want to
		/// determine is composed of all ascii characters.
		/// </param>
		/// <returns> Boolean.TRUE if all characters are ascii complient, Boolean.FALSE if our not
		/// 
		/// </returns>
		private static BooleanGlue isContentASCII(sbyte[] content)
		{			
			for (int i = 0; i < content.Length; i ++)
			{
				// For sbyte, the > 127 test can never be true, so any negative byte, meaning 0x80
				// to 0xFF, marks the content non-ASCII. An empty file counts as ASCII.
				if (content[i] > (sbyte) 127 || content[i] < (sbyte) 0)
				{
					return BooleanGlue.kFalse;
				}
			}
			
			return BooleanGlue.kTrue;
		}
		
		/// <summary> File spec that represents this file to runtime.</summary>
		protected internal AFileSpec fileS;
		
		private BooleanGlue isArchive_Renamed_Field;
		private BooleanGlue isASCII_Renamed_Field;
		private sbyte[] content;
	}
}
