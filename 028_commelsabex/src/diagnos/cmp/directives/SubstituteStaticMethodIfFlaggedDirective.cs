/*
 * Records a static method substitution tied to a flag. When applied, it adds the substitution to
 * the compiler settings builder as a transformation carrying the flag's tracer group builder.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Replaces every call to the source static method by a call to the replacement method, in the classes of the flag's tracer group.
	/// </summary>
	public sealed class SubstituteStaticMethodIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private FullyQualifiedMethodName fSourceMethod;
		private FullyQualifiedMethodName fReplacementMethod;
		/// <summary>
		/// Source and line go to the base class; the flag and both fully qualified method names are
		/// kept as given.
		/// </summary>
		public SubstituteStaticMethodIfFlaggedDirective(string source, int lineNumber, FlagName flagName, FullyQualifiedMethodName sourceMethod, FullyQualifiedMethodName replacementMethod) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fSourceMethod = sourceMethod;
			fReplacementMethod = replacementMethod;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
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
			// The group builder is looked up by flag name at apply time. It is passed first, ahead
			// of the two method names.
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			builder.addTransformation(new SubstituteStaticMethodTransformationBuilder(tracerGroupBuilder, getSourceMethod(), getReplacementMethod()));
		}
	}
}
