using System;
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;
using com.melsabex.util;

namespace com.melsabex.diagnos.cmp.transform
{
	/// <summary>
	/// A <see cref="ITransformation"/> that replaces the superclass of a class if the
	/// original superclass is referenced.
	/// 
	/// The transformation will alter a class if the class references a designated class Q
	/// name. A replacement class Name  P is specified which must be compatible with Q.  
	/// The transformation additionally redefines each transformation target class' 
	/// superclass as the replacement P.
	/// </summary>
	public sealed class SubstituteClassTransformation : AClassAndEveryMethodTransformation, ITracerGroupTransformation
	{
		private TracerGroup fTracerGroup;
		private IClassName fSourceClass;
		private IClassName fReplacementClass;

		/// <summary>
		/// Identical to: SubstituteClassTransformation(log, null, sourceClass, replacementClass)
		/// </summary>
		/// <param name="log">The compiler's error log.</param>
		/// <param name="sourceClass">The fully-qualified name of the class to replace.</param>
		/// <param name="replacementClass">The fully-qualified name of the replacement class.</param>
		public SubstituteClassTransformation(ICompilerLog log, IClassName sourceClass, IClassName replacementClass)
		  : this(log, null, sourceClass, replacementClass)
		{
		}

		/// <summary>
		/// Constructs a new <tt>SubstituteClassTransformation</tt>.
		/// </summary>
		/// <param name="log">The compiler's error log.</param>
		/// <param name="tracerGroup">A group of traced details:  such as facility and socket 
		/// counts of a class that holds a sockets created in its constructors.</param>
		/// <param name="sourceClass">The fully-qualified name of the class to replace.</param>
		/// <param name="replacementClass">The fully-qualified name of the replacement class.</param>
		public SubstituteClassTransformation(ICompilerLog log, TracerGroup tracerGroup, IClassName sourceClass, IClassName replacementClass)
		  : base(log)
		{
			this.fTracerGroup = tracerGroup;
			this.fSourceClass = sourceClass;
			this.fReplacementClass = replacementClass;
		}

		public TracerGroup getTracerGroup()
		{
			return this.fTracerGroup;
		}

		/// <summary>
		/// Gets the class substituted by this transformation at compile-time.
		/// </summary>
		public IClassName getSourceClass()
		{
			return this.fSourceClass;
		}

		/// <summary>
		/// Gets the class used to substitute in runtime.
		/// </summary>
		public IClassName getReplacementClass()
		{
			return this.fReplacementClass;
		}

		/// <summary>
		/// Null-tolerant equality: two nulls are equal, and a null never equals a non-null value.
		/// </summary>
		private static bool nullEquals(object obj1, object obj2)
		{
			if (obj1 != null)
				return obj1.Equals(obj2);
			else
				return obj2 == null;
		}

		public override bool Equals(object obj)
		{
			if (obj is SubstituteClassTransformation)
			{
				SubstituteClassTransformation a = (SubstituteClassTransformation) obj;
				// Source and replacement classes are compared directly, so they must be non-null;
				// the tracer group may be null.
				return this.getSourceClass().Equals(a.getSourceClass()) && this.getReplacementClass().Equals(a.getReplacementClass()) && nullEquals(this.getTracerGroup(), a.getTracerGroup());
			}
			else
				return false;
		}

		/// <summary>
		/// Combines the same three values that Equals compares, so equal transformations hash
		/// alike.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 17;
			result = HashCodeUtils.accumulateHashCode(result, this.getSourceClass());
			result = HashCodeUtils.accumulateHashCode(result, this.getReplacementClass());
			result = HashCodeUtils.accumulateHashCode(result, this.getTracerGroup());
			return result;
		}

		/// <summary>
		/// The superclass is rewritten, so the class structure changes, not only method bodies.
		/// </summary>
		public override bool isClassStructureAltering()
		{
			return true;
		}

		public override string ToString()
		{
			return "source Class = " + this.getSourceClass() + " replacement Class = " + this.getReplacementClass() + " tracer group = " + this.getTracerGroup();
		}

		private static bool mutatedClassIsSourceClass(IModeledClass mutatedClass, IClassName sourceClass)
		{
			return mutatedClass.getClassName().Equals(sourceClass);
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// A class must reference the source class to need rewriting, and the source class
			// itself is excluded so it is never made to extend its own replacement.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getTracerGroup()) && targetClass.referencesClass(this.getSourceClass()) && !mutatedClassIsSourceClass(targetClass, this.getSourceClass());
		}

		protected internal override bool doShouldMutateClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// Every processed class gets the superclass substitution; no further per-class filter
			// applies.
			return true;
		}

		protected internal override IMutation doGenerateClassMutation(DGCompilerSettings settings, IClassMutator mutator, IModeledClass targetClass)
		{
			return mutator.newSubstituteSuperclassClassMutation(settings, targetClass, this);
		}

		protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
			// Method bodies are rewritten as well, so that references to the source class are
			// redirected.
			return targetMethod.hasBytecode();
		}

		protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
		{
			return mutator.newSubstituteClassMethodMutation(settings, targetMethod, this);
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			return new SubstituteClassTransformationBuilder(builder.getTracerGroupBuilder(getTracerGroup()),
				getSourceClass(), getReplacementClass());
		}
	}
}
