/*
 * Decides which classes and methods get a field-assignment notice mutation, and hands the bytecode
 * work to the method mutator. A class is processed when neither the tracer group nor the scope
 * tracer group says to skip it and the scope class matcher accepts it. Within such a class, every
 * method that has bytecode is mutated through newNoticeFieldAssignmentMethodMutation, which
 * receives this object so it can read the stored settings. generateTransformationBuilder turns
 * both groups back into builder form.
 */
using System;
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
	/// <summary>
	/// A <see cref="com.melsabex.diagnos.cmp.transform.ITransformation"/> that generates a method
	/// mutation noticing field assignments in every method with bytecode of the classes
	/// in scope.
	/// </summary>
	public sealed class NoticeFieldAssignmentTransformation : AEveryMethodTransformation
	{
		/// <summary>
		/// Stored and returned by getInstrumentationClassName, but generateTransformationBuilder
		/// does not pass it on; ITransformationBuilder.generateTransformation takes an
		/// instrumentation class as its own argument.
		/// </summary>
		private IClassName fInstrumentationClassName;
		private TracerGroup fTracerGroup;
		private IClassName fEventNoticingClass;
		/// <summary>
		/// Limits which classes are processed. It may be null, in which case getScopeClassMatcher
		/// supplies a new DGAllClassMatcher instead.
		/// </summary>
		private TracerGroup fScopeTracerGroup;

		public NoticeFieldAssignmentTransformation(ICompilerLog log, IClassName instrumentationClassName, TracerGroup tracerGroup, IClassName eventNoticingClass, TracerGroup scopeTracerGroup)
		  : base(log)
		{
			this.fInstrumentationClassName = instrumentationClassName;
			this.fTracerGroup = tracerGroup;
			this.fEventNoticingClass = eventNoticingClass;
			this.fScopeTracerGroup = scopeTracerGroup;
		}

		/// <summary>
		/// Gets the instrumentation class name given at construction.
		/// </summary>
		public IClassName getInstrumentationClassName()
		{
			return this.fInstrumentationClassName;
		}

		/// <summary>
		/// Gets the tracer group.
		/// </summary>
		public TracerGroup getTracerGroup()
		{
			return this.fTracerGroup;
		}

		/// <summary>
		/// Gets the Type name of the event noticing class.
		/// </summary>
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
			// A null scope group yields a fresh DGAllClassMatcher, so doShouldProcessClass never
			// calls getClassMatcher on a null group.
			if (getScopeTracerGroup() == null)
				return new DGAllClassMatcher();
			else
				return getScopeTracerGroup().getClassMatcher();
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// The && chain short-circuits: if the tracer group's skip check says skip, the scope
			// group is not consulted and the matcher is not called.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getTracerGroup()) && !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getScopeTracerGroup()) && getScopeClassMatcher().IClassMatcher_matches(targetClass);
		}

		protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
			return targetMethod.hasBytecode();
		}

		protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
		{
			return mutator.newNoticeFieldAssignmentMethodMutation(settings, targetMethod, this);
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			return new NoticeFieldAssignmentTransformationBuilder(builder.getTracerGroupBuilder(getTracerGroup()), 
				getEventNoticingClass(), builder.getTracerGroupBuilder(getScopeTracerGroup()));
		}
	}
}
