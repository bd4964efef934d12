/*
 * Configures a whole-class mutation that substitutes one fully qualified static field for another.
 * Every class not skipped for the tracer group is processed and mutated, because
 * doShouldMutateClass always returns true. The substitution itself happens in
 * newSubstituteStaticFieldClassMutation, which receives this object to read the source and
 * replacement fields. generateTransformationBuilder rebuilds the same settings in builder form.
 */
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.transform
{
	public sealed class SubstituteStaticFieldTransformation : AClassTransformation
	{
		private TracerGroup fTracerGroup;
		private FullyQualifiedFieldName fSourceField;
		private FullyQualifiedFieldName fReplacementField;

		/// <summary>
		/// A null tracer group is passed on as is to shouldSkipClassForTracerGroup and to the
		/// builder conversion.
		/// </summary>
		public SubstituteStaticFieldTransformation(ICompilerLog log, FullyQualifiedFieldName sourceField, FullyQualifiedFieldName replacementField) : this(log, null, sourceField, replacementField)
		{
		}

		public SubstituteStaticFieldTransformation(ICompilerLog log, TracerGroup tracerGroup, FullyQualifiedFieldName sourceField, FullyQualifiedFieldName replacementField) : base(log)
		{
			this.fTracerGroup = tracerGroup;
			this.fSourceField = sourceField;
			this.fReplacementField = replacementField;
		}

		public TracerGroup getTracerGroup()
		{
			return fTracerGroup;
		}

		public FullyQualifiedFieldName getSourceField()
		{
			return fSourceField;
		}

		public FullyQualifiedFieldName getReplacementField()
		{
			return this.fReplacementField;
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// No class matcher or reference test narrows this, so a mutation is generated for
			// every class that passes the skip check.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getTracerGroup());
		}

		protected internal override bool doShouldMutateClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			return true;
		}

		protected internal override IMutation doGenerateClassMutation(DGCompilerSettings settings, IClassMutator mutator, IModeledClass targetClass)
		{
			return mutator.newSubstituteStaticFieldClassMutation(settings, targetClass, this);
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			return new SubstituteStaticFieldTransformationBuilder(
					builder.getTracerGroupBuilder(getTracerGroup()), getSourceField(), getReplacementField());
		}
	}
}
