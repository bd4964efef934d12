/*
 * Sets up a class-level mutation that swaps a fully qualified static method for a replacement one.
 * Class selection is only the tracer group skip check. Because doShouldMutateClass returns true,
 * each class that gets past that check is handed to newSubstituteStaticMethodClassMutation
 * together with this object, from which the source and replacement methods are read.
 * generateTransformationBuilder converts the tracer group and returns both method names to builder
 * form.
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
	public sealed class SubstituteStaticMethodTransformation : AClassTransformation
	{
		private TracerGroup fTracerGroup;
		private FullyQualifiedMethodName fSourceMethod;
		private FullyQualifiedMethodName fReplacementMethod;

		/// <summary>
		/// The null tracer group reaches the skip check and getTracerGroupBuilder unchanged.
		/// </summary>
		public SubstituteStaticMethodTransformation(ICompilerLog log,
			FullyQualifiedMethodName sourceMethod, FullyQualifiedMethodName replacementMethod) : this(log, null, sourceMethod, replacementMethod)
		{
		}

		public SubstituteStaticMethodTransformation(ICompilerLog log, TracerGroup tracerGroup,
			FullyQualifiedMethodName sourceMethod, FullyQualifiedMethodName replacementMethod) : base(log)
		{
			this.fTracerGroup = tracerGroup;
			this.fSourceMethod = sourceMethod;
			this.fReplacementMethod = replacementMethod;
		}

		public TracerGroup getTracerGroup()
		{
			return fTracerGroup;
		}

		public FullyQualifiedMethodName getSourceMethod()
		{
			return fSourceMethod;
		}

		public FullyQualifiedMethodName getReplacementMethod()
		{
			return fReplacementMethod;
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// No per-method or reference filter exists here, so this skip check alone decides
			// which classes change.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getTracerGroup());
		}

		protected internal override bool doShouldMutateClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			return true;
		}

		protected internal override IMutation doGenerateClassMutation(DGCompilerSettings settings, IClassMutator mutator, IModeledClass targetClass)
		{
			return mutator.newSubstituteStaticMethodClassMutation(settings, targetClass, this);
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			return new SubstituteStaticMethodTransformationBuilder(
				builder.getTracerGroupBuilder(getTracerGroup()), getSourceMethod(), getReplacementMethod());
		}
	}
}
