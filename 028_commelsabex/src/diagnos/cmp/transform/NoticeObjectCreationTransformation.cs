/*
 * Chooses where object-creation notices are inserted and delegates the bytecode change to the
 * method mutator. A class qualifies when the skip check passes for both the tracer group and the
 * scope tracer group and the scope class matcher accepts it. In a qualifying class, every method
 * with bytecode gets a mutation from newNoticeObjectCreationMethodMutation, which is given this
 * transformation so it can read its fields.
 */
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.classmatcher;

namespace com.melsabex.diagnos.cmp.transform
{
	public sealed class NoticeObjectCreationTransformation : AEveryMethodTransformation
	{
		private IClassName fInstrumentationClassName;
		private TracerGroup fTracerGroup;
		private IClassName fEventNoticingClass;
		/// <summary>
		/// Optional. A null value makes getScopeClassMatcher return a new DGAllClassMatcher rather
		/// than dereference null.
		/// </summary>
		private TracerGroup fScopeTracerGroup;

		public NoticeObjectCreationTransformation(ICompilerLog log, IClassName instrumentationClassName, TracerGroup tracerGroup, IClassName eventNoticingClass, TracerGroup scopeTracerGroup) : base(log)
		{
			this.fInstrumentationClassName = instrumentationClassName;
			this.fTracerGroup = tracerGroup;
			this.fEventNoticingClass = eventNoticingClass;
			this.fScopeTracerGroup = scopeTracerGroup;
		}

		public IClassName getInstrumentationClassName()
		{
			return this.fInstrumentationClassName;
		}

		public TracerGroup getTracerGroup()
		{
			return this.fTracerGroup;
		}

		public IClassName getEventNoticingClass()
		{
			return this.fEventNoticingClass;
		}

		public TracerGroup getScopeTracerGroup()
		{
			return this.fScopeTracerGroup;
		}

		public IClassMatcher getScopeClassMatcher()
		{
			if (getScopeTracerGroup() == null)
				return new DGAllClassMatcher();
			else
				return getScopeTracerGroup().getClassMatcher();
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// Both skip checks run before the scope matcher, and each && stops at the first false,
			// so a skipped class never reaches the matcher.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getTracerGroup()) && !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getScopeTracerGroup()) && getScopeClassMatcher().IClassMatcher_matches(targetClass);
		}

		protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
			return targetMethod.hasBytecode();
		}

		protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
		{
			return mutator.newNoticeObjectCreationMethodMutation(settings, targetMethod, this);
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			// The builder carries both groups in builder form plus the event noticing class. The
			// instrumentation class name is not passed; generateTransformation receives one as an
			// argument.
			return new NoticeObjectCreationTransformationBuilder(builder.getTracerGroupBuilder(getTracerGroup()), 
				getEventNoticingClass(), builder.getTracerGroupBuilder(getScopeTracerGroup()));
		}
	}
}
