/*
 * Progress and error interface for a run: set up with a package name and item count, status by
 * file and entry number or by text or localized message, exception handlers, and close.
 */
namespace com.melsabex.diagnos.cmp.ui
{
	using System;
	using com.melsabex.util.text;
	
	public interface ICompilerUI
	{
	  void ICompilerUI_setup(string packageName, int itemCount);
	  void ICompilerUI_updateStatusBar(string fileName, int entryNum);
	  void ICompilerUI_setStatusText(string statusText);
	  void ICompilerUI_setStatusMessage(ILocalizableMessage message);
	  void ICompilerUI_close();
	  bool ICompilerUI_handleException(Exception e);
	  void ICompilerUI_handleExceptionProcessingFile(string file, Exception e);
	  void ICompilerUI_handleExceptionCopyingFile(string file, Exception e);

	}
}
