namespace com.melsabex.rave.agent.ds.@file.fileSpec
{
	using File = com.melsabex.dotnetglue.java.io.FileGlue;
	
	/// <summary>
	/// This interface should only be coded against in the runtime path since it has no additional exceptions attached to it.
	/// </summary>
	public interface IFileSpecRuntime
	{
		/// <summary>
		/// Runtime view of a file spec. ToString is declared so callers can rely on its output.
		/// </summary>
		long length();
		
		long lastModified();
		
		bool exists();
		
		string ToString();
		
		File getFile();
		
		string getName();
		
		string getFullName();
		
		string getFileOwner();
		
		bool isDirectory();
		
		AFileSpec getFileSpec();
		
		bool isArchive();
		
		bool isASCII();
		
		sbyte[] getContent();
	}
}
