/*
 * Records a result substitution tied to a flag. When applied, it adds the substitution to the
 * compiler settings builder as a transformation that carries the flag's tracer group builder.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Passes the object result of the source method through the substitution method, in the classes of the flag's tracer group.
	/// </summary>
	public sealed class SubstituteResultIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private IMethodName fSourceMethod;
		private FullyQualifiedMethodName fSubstitutionMethod;
		/// <summary>
		/// The base class keeps the directive's source and line. The flag and both method names are
		/// stored as given, with no checks.
		/// </summary>
		public SubstituteResultIfFlaggedDirective(string source, int lineNumber, FlagName flagName, IMethodName sourceMethod, FullyQualifiedMethodName substitutionMethod) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fSourceMethod = sourceMethod;
			fSubstitutionMethod = substitutionMethod;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		private IMethodName getSourceMethod()
		{
			return fSourceMethod;
		}
		private FullyQualifiedMethodName getSubstitutionMethod()
		{
			return fSubstitutionMethod;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The group builder is looked up by flag name when the directive is applied, not when
			// it is constructed. The transformation holds that builder, which is what confines the
			// substitution to the group's classes.
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			builder.addTransformation(new SubstituteObjRefResultTransformationBuilder(tracerGroupBuilder, getSourceMethod(), getSubstitutionMethod()));
		}
	}
}
