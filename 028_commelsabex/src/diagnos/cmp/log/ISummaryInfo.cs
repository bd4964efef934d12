/*
 * Seven run counters, for classes, modified classes, skipped classes, archives, copied files,
 * skipped files and errors, each with an add and a get method, plus a reset.
 */
namespace com.melsabex.diagnos.cmp.log
{
	public interface ISummaryInfo
	{
	  void ISummaryInfo_reset();

	  void ISummaryInfo_addClass();
	  int ISummaryInfo_getNumClasses();

	  void ISummaryInfo_addModifiedClass();
	  int ISummaryInfo_getNumModifiedClasses();

	  void ISummaryInfo_addSkippedClass();
	  int ISummaryInfo_getNumSkippedClasses();

	  void ISummaryInfo_addArchive();
	  int  ISummaryInfo_getNumArchives();

	  void ISummaryInfo_addCopiedFile();
	  int  ISummaryInfo_getNumCopiedFiles();

	  void ISummaryInfo_addSkippedFile();
	  int  ISummaryInfo_getNumSkippedFiles();

	  void ISummaryInfo_addError();
	  int  ISummaryInfo_getNumErrors();
	}
}
