using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.batch
{
	/// <summary>
	/// Compiles one class: a personality models the class and makes its mutator, the settings
	/// are applied to it, and the personality commits the result.
	/// </summary>
	public abstract class ASingleCompiler
	{
		private DGCompilerSettings fSettings;
		private ICompilerLog fLog;

		protected ASingleCompiler(DGCompilerSettings settings, ICompilerLog log)
		{
			fSettings = settings;
			fLog = log;
		}

		protected internal abstract IModeledClass doNewModeledClass();

		protected internal abstract IClassMutator doNewMutator(IModeledClass targetClass);

		protected internal abstract void doCommit(IModeledClass targetClass, IClassMutator mutator);

		/// <summary>
		/// The class is made the log's current class first, so the log counts it once and each
		/// class's changes count it as modified. A class that the settings skip is logged as
		/// skipped and left unchanged; any other class failure (already instrumented, unreadable)
		/// is passed on to the caller.
		/// </summary>
		public virtual void compileOneClass()
		{
			IModeledClass targetClass = doNewModeledClass();
			IClassMutator mutator = doNewMutator(targetClass);
			fLog.ICompilerLog_setCurrentClass(targetClass.getClassName());
			try
			{
				new ClassSettingsApplier(fSettings, fLog, targetClass, mutator).apply();
			}
			catch (DGSetAsSkippedException)
			{
				fLog.ICompilerLog_setSkippedClass(targetClass.getClassName());
				return;
			}
			doCommit(targetClass, mutator);
		}
	}
}
