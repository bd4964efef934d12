/*
 * Records an unflagged static field substitution. When applied, it adds the substitution to the
 * compiler settings builder as a transformation built from the two fully qualified field names
 * alone.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Replaces every access to the source static field by the replacement field, in all classes.
	/// </summary>
	public sealed class SubstituteStaticFieldDirective : ADirective
	{
		private FullyQualifiedFieldName fSourceField;
		private FullyQualifiedFieldName fReplacementField;
		public SubstituteStaticFieldDirective(string source, int lineNumber, FullyQualifiedFieldName sourceField, FullyQualifiedFieldName replacementField) : base(source, lineNumber)
		{
			fSourceField = sourceField;
			fReplacementField = replacementField;
		}
		private FullyQualifiedFieldName getSourceField()
		{
			return fSourceField;
		}
		private FullyQualifiedFieldName getReplacementField()
		{
			return fReplacementField;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// No tracer group builder is passed here, so the transformation is not tied to any
			// flag's group. The flagged directive uses the same transformation builder with one.
			builder.addTransformation(new SubstituteStaticFieldTransformationBuilder(getSourceField(), getReplacementField()));
		}
	}
}
