/*
 * Factory for one compiler personality. It supplies a class schema policy and creates batch, class
 * and method compilers from the settings and log. The batch and method compilers also receive a
 * feedback channel and a string localizer.
 */
namespace com.melsabex.diagnos.personality
{
	using com.melsabex.diagnos.cmp.batch;
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.log;
	using com.melsabex.diagnos.cmp.ui;
	using com.melsabex.util.classfile;
	using com.melsabex.util.feedback;
	using com.melsabex.util.text;

	public interface ICompilerPersonality
	{
	  IClassSchemaPolicy getClassSchemaPolicy();

	  IBatchCompiler newBatchCompiler(CompilerEnvironment env, DGCompilerSettings settings, DGFileSettings fileSettings, ICompilerUI ui, ICompilerLog log, IModuleFeedbackChannel feedback, IStringLocalizer localizer);
	  IClassCompiler newClassCompiler(DGCompilerSettings settings, ICompilerLog log);
	  IMethodCompiler newMethodCompiler(DGCompilerSettings settings, ICompilerLog log, IModuleFeedbackChannel feedback, IStringLocalizer localizer, object callbackContext);
	}
}
