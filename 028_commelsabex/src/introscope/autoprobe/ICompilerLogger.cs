using ICompilerLog = com.melsabex.diagnos.cmp.log.ICompilerLog;



namespace com.melsabex.introscope.autoprobe
{
	/// <summary>
	/// ICompilerLogger purpose is to allow a log4s CompilerLog to get passed into the CompilerLogger singleton
	/// </summary>
	
	public interface ICompilerLogger
	{
		/// <summary> Returns the current ICompilerLog being logged to</summary> 
		ICompilerLog getCompilerLog();
		
		/// <summary> Adds a new log to start logging to</summary>
		void  addCompilerLog(ICompilerLog log);
	}
}
