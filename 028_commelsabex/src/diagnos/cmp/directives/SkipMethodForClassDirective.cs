using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Keeps the named method of one class out of instrumentation, through the global filter.
	/// </summary>
	public sealed class SkipMethodForClassDirective : ADirective
	{
		private IClassName fClassName;
		private IMethodName fMethodName;
		public SkipMethodForClassDirective(string source, int lineNumber, IClassName className, IMethodName methodName) : base(source, lineNumber)
		{
			fClassName = className;
			fMethodName = methodName;
		}
		private IClassName getClassName()
		{
			return fClassName;
		}
		private IMethodName getMethodName()
		{
			return fMethodName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// Only methods with exactly this name are matched.
			builder.getFilterBuilder().skipMethodForClass(getClassName(), new NamedMethodMatcher(getMethodName()));
		}
	}
}
