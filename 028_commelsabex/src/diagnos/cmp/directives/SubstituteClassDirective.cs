/*
 * Holds the source and replacement class names from one directive line. Applying it adds one
 * SubstituteClassTransformationBuilder to the settings builder; this class only registers it and
 * changes no class itself.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Replaces every use of the source class by the replacement class, in all classes.
	/// </summary>
	public sealed class SubstituteClassDirective : ADirective
	{
		private IClassName fSourceClass;
		private IClassName fReplacementClass;
		public SubstituteClassDirective(string source, int lineNumber, IClassName sourceClass, IClassName replacementClass) : base(source, lineNumber)
		{
			fSourceClass = sourceClass;
			fReplacementClass = replacementClass;
		}
		private IClassName getSourceClass()
		{
			return fSourceClass;
		}
		private IClassName getReplacementClass()
		{
			return fReplacementClass;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// This constructor takes only the two class names and no tracer group builder, unlike
			// the flagged form, so the substitution is not tied to any flag.
			builder.addTransformation(new SubstituteClassTransformationBuilder(getSourceClass(), getReplacementClass()));
		}
	}
}
