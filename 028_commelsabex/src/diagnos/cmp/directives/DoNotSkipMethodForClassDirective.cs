/*
 * Directive that, when applied to a CompilerSettingsBuilder, wraps its method name in a
 * NamedMethodMatcher and registers that matcher with the filter builder for its class name. Source
 * and line number go to ADirective, and the class and method names are kept only for
 * applyToSettings.
 */
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.methodmatcher;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class DoNotSkipMethodForClassDirective : ADirective
	{
		private IClassName fClassName;
		private IMethodName fMethodName;
		public DoNotSkipMethodForClassDirective(string source, int lineNumber, IClassName className, IMethodName methodName)
			: base(source, lineNumber)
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
			IMethodMatcher matcher = new NamedMethodMatcher(getMethodName());
			builder.getFilterBuilder().doNotSkipMethodForClass(getClassName(), matcher);
		}
	}
}
