using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// The ThrowException instrumentation point: reports the exceptions that methods throw.
	/// </summary>
	public sealed class ThrowExceptionDirective : ADirective
	{
		public ThrowExceptionDirective(string source, int lineNumber) : base(source, lineNumber)
		{
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.addTransformation(new ThrowExceptionTransformationBuilder());
		}
	}
}
