/*
 * Records a static field substitution tied to a flag. When applied, it adds the substitution to
 * the compiler settings builder as a transformation that also carries the flag's tracer group
 * builder.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Replaces every access to the source static field by the replacement field, in the classes of the flag's tracer group.
	/// </summary>
	public sealed class SubstituteStaticFieldIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private FullyQualifiedFieldName fSourceField;
		private FullyQualifiedFieldName fReplacementField;
		/// <summary>
		/// Source and line go to the base class; the flag and both field names are kept as given.
		/// </summary>
		public SubstituteStaticFieldIfFlaggedDirective(string source, int lineNumber, FlagName flagName, FullyQualifiedFieldName sourceField, FullyQualifiedFieldName replacementField) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fSourceField = sourceField;
			fReplacementField = replacementField;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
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
			// The flag is resolved only at apply time. The field substitution builder is the same
			// one the unflagged directive uses, with the group builder as an extra first argument.
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			builder.addTransformation(new SubstituteStaticFieldTransformationBuilder(tracerGroupBuilder, getSourceField(), getReplacementField()));
		}
	}
}
