/*
 * Declares queries on one file: size, modification time, existence, directory, archive and ASCII
 * checks, names, owner, raw content and its AFileSpec.
 */
namespace com.melsabex.rave.agent.ds.@file.fileSpec
{
	using File = com.melsabex.dotnetglue.java.io.FileGlue;
	
	/// <summary>
	/// </summary>
	public interface IFileSpec
	{
		long length();
		
		long lastModified();
		
		bool exists();
		
		File getFile();
		
		string getName();
		
		string getFullName();
		
		string getFileOwner();
		
		sbyte[] getContent();
		
		bool isDirectory();
		
		bool isArchive();
		
		bool isASCII();
		
		AFileSpec getFileSpec();
	}
}
