/*
 * Records an unflagged static method substitution. When applied, it adds the substitution to the
 * compiler settings builder as a transformation built from the two fully qualified method names.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Replaces every call to the source static method by a call to the replacement method, in all classes.
	/// </summary>
	public sealed class SubstituteStaticMethodDirective : ADirective
	{
		private FullyQualifiedMethodName fSourceMethod;
		private FullyQualifiedMethodName fReplacementMethod;
		public SubstituteStaticMethodDirective(string source, int lineNumber, FullyQualifiedMethodName sourceMethod, FullyQualifiedMethodName replacementMethod) : base(source, lineNumber)
		{
			fSourceMethod = sourceMethod;
			fReplacementMethod = replacementMethod;
		}
		private FullyQualifiedMethodName getSourceMethod()
		{
			return fSourceMethod;
		}
		private FullyQualifiedMethodName getReplacementMethod()
		{
			return fReplacementMethod;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// No tracer group builder is passed, so the substitution is not restricted to any
			// flag's group. The flagged directive calls the same transformation builder with one.
			builder.addTransformation(new SubstituteStaticMethodTransformationBuilder(getSourceMethod(), getReplacementMethod()));
		}
	}
}
