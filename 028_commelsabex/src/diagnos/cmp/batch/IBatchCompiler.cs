/*
 * Contract for a compiler run over a whole batch, with a readable log and an interrupt source that
 * can be set and read back.
 */
namespace com.melsabex.diagnos.cmp.batch
{
	using com.melsabex.diagnos.cmp.log;
	using com.melsabex.util.task;

	public interface IBatchCompiler
	{
	  ICompilerLog getLog();
	  void setInterruptSource(IInterruptSource interruptSource);
	  IInterruptSource getInterruptSource();
	  void compileAll();
	}
}
