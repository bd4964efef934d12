/*
 * Selects methods whose name matches a given source method and hands each one with bytecode to the
 * method mutator for an object-reference result substitution, using a fully qualified substitution
 * method. Class selection uses only the tracer group: the skip check first, then the group's class
 * matcher when a group exists. The source method is fixed at construction inside a
 * NamedMethodMatcher. generateTransformationBuilder returns the group, source method and
 * substitution method to builder form.
 */
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.methodmatcher;

namespace com.melsabex.diagnos.cmp.transform
{
	public sealed class SubstituteObjRefResultTransformation : AEveryMethodTransformation
	{
		private TracerGroup fTracerGroup;
		private IMethodName fSourceMethod;
		private FullyQualifiedMethodName fSubstitutionMethod;
		/// <summary>
		/// Built once from the source method in the constructor; fSourceMethod has no setter, so
		/// the matcher and getSourceMethod stay in step.
		/// </summary>
		private IMethodMatcher fMethodMatcher;

		public SubstituteObjRefResultTransformation(ICompilerLog log, IMethodName sourceMethod,
			FullyQualifiedMethodName substitutionMethod) : this(log, null, sourceMethod, substitutionMethod)
		{
		}

		public SubstituteObjRefResultTransformation(ICompilerLog log, TracerGroup tracerGroup,
			IMethodName sourceMethod, FullyQualifiedMethodName substitutionMethod) : base(log)
		{
			this.fTracerGroup = tracerGroup;
			this.fSourceMethod = sourceMethod;
			this.fSubstitutionMethod = substitutionMethod;
			// getSourceMethod is called after fSourceMethod is assigned on the line above;
			// reordering the two lines would build the matcher from null.
			this.fMethodMatcher = new NamedMethodMatcher(getSourceMethod());
		}

		public TracerGroup getTracerGroup()
		{
			return fTracerGroup;
		}

		public IMethodName getSourceMethod()
		{
			return fSourceMethod;
		}

		public FullyQualifiedMethodName getSubstitutionMethod()
		{
			return this.fSubstitutionMethod;
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// The group's class matcher is consulted only when a group was given; the shorter
			// constructor's null group places no class restriction here.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getTracerGroup()) && (getTracerGroup() == null || getTracerGroup().getClassMatcher().IClassMatcher_matches(targetClass));
		}

		protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
			// The name match is checked first, and a matching method without bytecode is still
			// left alone.
			return fMethodMatcher.IMethodMatcher_matches(targetMethod) && targetMethod.hasBytecode();
		}

		protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
		{
			return mutator.newSubstituteObjRefResultMethodMutation(settings, targetMethod, this);
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			return new SubstituteObjRefResultTransformationBuilder(
				builder.getTracerGroupBuilder(getTracerGroup()), getSourceMethod(), getSubstitutionMethod());
		}
	}
}
