/*
 * Turns instrumentation transformations into mutation objects for classes and their methods, and
 * marks or checks whole classes with an instrumentation marker attribute. Every factory method
 * pairs the shared compiler log with an Ammunition fetched from the EveryTimeAmmunition at call
 * time. It casts the model interfaces to the concrete ModeledClass or ModeledMethod types, so any
 * other implementation of those interfaces fails with an InvalidCastException. Class-wide static
 * field and static method substitutions become one mutation per method through the private bridge
 * classes. The method-level marking, checking and preflight overloads, and disassemble, go
 * straight to Assertion.unimplemented.
 */
using com.melsabex.util.classfile;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.classfile;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using System.IO;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
    public class ClassMutator : IClassMutator, IMethodMutator
    {
        /// <summary>
        /// Mutation whose mutate emits nothing; it is handed back where a factory has no work to
        /// produce.
        /// </summary>
        public class AnonymousClassIMutation : IMutation
        {
            public virtual void mutate()
            {
            }
        }

        /// <summary>
        /// Supplies the marker attribute constructor, the marker class name and the Ammunition
        /// given to every mutation this instance creates.
        /// </summary>
        private readonly EveryTimeAmmunition fCommonAmmunition;
        private readonly ICompilerLog fLog;

        public ClassMutator(EveryTimeAmmunition ammunition, ICompilerLog log)
        {
            fCommonAmmunition = ammunition;
            fLog = log;
        }

        /// <summary>
        /// Attaches the marker attribute to the class with an empty byte array as its value;
        /// throwIfAlreadyInstrumented looks for this marker on a later pass over the same class.
        /// </summary>
        public virtual void markInstrumented(DGCompilerSettings settings, IModeledClass targetClass)
        {
            MethodRef markerMethod = fCommonAmmunition.getInstrumentationMarkerAttributeMethod();
            ((ModeledClass)targetClass).addCustomAttribute(markerMethod, new byte[0]);
        }

        /// <summary>
        /// Throws DGClassAlreadyInstrumentedException when the class contains the marker
        /// annotation. The same class-level check runs once for each custom attribute, so a class
        /// with zero custom attributes returns without the check running at all.
        /// </summary>
        public virtual void throwIfAlreadyInstrumented(IModeledClass targetClass)
        {
            CustomAttribute[] customAttributes = ((ModeledClass)targetClass).getCustomAttributes();
            for (int i = 0; i < customAttributes.Length; i++)
            {
                if (targetClass.containsAnnotation(fCommonAmmunition.getInstrumentationMarkerClassName()))
                {
                    throw new DGClassAlreadyInstrumentedException();
                }
            }
        }

        /// <summary>
        /// Fetched again on each call rather than kept in a field, so each new mutation gets
        /// whatever Ammunition the shared holder returns at that moment.
        /// </summary>
        private Ammunition getAmmunition()
        {
            return fCommonAmmunition.getAmmunition();
        }

        /// <summary>
        /// Class-level preflight has no checks and returns without effect.
        /// </summary>
        public virtual void preflight(DGCompilerSettings settings, IModeledClass targetClass)
        {
        }

        #region IClassMutator methods

        /// <summary>
        /// Each of these three method-scoped overloads calls Assertion.unimplemented instead of
        /// doing any work.
        /// </summary>
        public virtual void markInstrumented(DGCompilerSettings settings, IModeledMethod targetMethod_)
        {
            Assertion.unimplemented();
        }

        public virtual void throwIfAlreadyInstrumented(IModeledMethod targetMethod)
        {
            Assertion.unimplemented();
        }

        public virtual void preflight(DGCompilerSettings settings, IModeledMethod targetMethod)
        {
            Assertion.unimplemented();
        }

        /// <summary>
        /// Replaces the class's superclass in one class-level mutation, unlike the static
        /// substitutions below, which fan out per method.
        /// </summary>
        public virtual IMutation newSubstituteSuperclassClassMutation(DGCompilerSettings settings, IModeledClass targetClass, SubstituteClassTransformation transform)
        {
            return new ChangeSuperClassMutation(fLog, getAmmunition(), (ModeledClass) targetClass, transform);
        }

        public virtual IMutation newSubstituteStaticFieldClassMutation(DGCompilerSettings settings, IModeledClass targetClass, SubstituteStaticFieldTransformation transform)
        {
            // Returns a bridge, not the final mutation; the bridge later builds one
            // SubstituteStaticFieldMutation for each method that has bytecode.
            return new StaticFieldBridge(this, targetClass, transform);
        }

        /// <summary>
        /// Adapts the class-level static field substitution to AEveryMethodOfClassMutationBridge.
        /// The base receives the target class, and this subclass decides which methods qualify and
        /// which mutation each one gets. It keeps a reference to the owning ClassMutator to reach
        /// its log and Ammunition.
        /// </summary>
        private sealed class StaticFieldBridge : AEveryMethodOfClassMutationBridge
        {
            private readonly ClassMutator m;
            private readonly SubstituteStaticFieldTransformation transform;

            public StaticFieldBridge(ClassMutator m, IModeledClass targetClass, SubstituteStaticFieldTransformation transform)
                : base(targetClass)
            {
                this.m = m;
                this.transform = transform;
            }

            protected override bool shouldMutateMethod(IModeledMethod method)
            {
                // A method without bytecode has no instruction stream to rewrite, so it is
                // skipped.
                return method.hasBytecode();
            }

            protected override IMutation newMethodMutation(IModeledMethod method)
            {
                // The owner's getAmmunition runs for each method, so each per-method mutation is
                // built with the Ammunition that is current when it is created.
                return new SubstituteStaticFieldMutation(m.fLog, m.getAmmunition(), (ModeledMethod)method, transform);
            }
        }

        public virtual IMutation newSubstituteStaticMethodClassMutation(DGCompilerSettings settings, IModeledClass targetClass, SubstituteStaticMethodTransformation transform)
        {

            return new StaticMethodBridge(this, targetClass, transform);
        }

        /// <summary>
        /// Same shape as StaticFieldBridge, but it builds a SubstituteStaticMethodMutation for each
        /// method that has bytecode.
        /// </summary>
        private sealed class StaticMethodBridge : AEveryMethodOfClassMutationBridge
        {
            private readonly ClassMutator m;
            private readonly SubstituteStaticMethodTransformation transform;

            public StaticMethodBridge(ClassMutator m, IModeledClass targetClass, SubstituteStaticMethodTransformation transform)
                : base(targetClass)
            {
                this.m = m;
                this.transform = transform;
            }

            protected override bool shouldMutateMethod(IModeledMethod method)
            {
                return method.hasBytecode();
            }

            protected override IMutation newMethodMutation(IModeledMethod method)
            {
                return new SubstituteStaticMethodMutation(m.fLog, m.getAmmunition(), (ModeledMethod)method, transform);
            }
        }

        public virtual IMutation newNoticeConstructorCompletionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeConstructorCompletionTransformation transform)
        {
            return new NoticeInstanceMethodCompletionMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, transform);
        }

        public virtual IMutation newNoticeFieldAssignmentMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeFieldAssignmentTransformation transform)
        {
            return new NoticeFieldAssignmentMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, transform);
        }

        public virtual IMutation newNoticeObjectCreationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeObjectCreationTransformation transform)
        {
            return new NoticeObjectCreationMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, transform);
        }

        /// <summary>
        /// Returns null rather than kEmptyMutation, so a caller gets no mutation object for this
        /// transformation and must check for null before calling mutate.
        /// </summary>
        public virtual IMutation newSubstituteResultByNamedProxyMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteResultByNamedProxyTransformation transform)
        {
            return null;
        }

        public virtual IMutation newSubstituteClassMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteClassTransformation transform)
        {
            return new SubstituteClassAllocationMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, transform);
        }

        public virtual IMutation newSubstituteObjRefResultMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteObjRefResultTransformation transform)
        {
            return new SubstituteObjectResultMutation(fLog, getAmmunition(), (ModeledMethod) targetMethod, transform);
        }

        public virtual IMutation newThrowExceptionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, ThrowExceptionTransformation transform)
        {
            return new ThrowExceptionMutation(fLog, getAmmunition(), (ModeledMethod) targetMethod, transform);
        }

        public virtual IMutation newCatchExceptionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, CatchExceptionTransformation transform)
        {
            return new CatchExceptionMutation(this.fLog, this.getAmmunition(), (ModeledMethod)targetMethod, transform);
        }

        public virtual IMutation newAgentInitializationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, AgentInitializationTransformation transform)
        {
            return new InsertInitAgentShimMutation(this.fLog, this.getAmmunition(), (ModeledMethod)targetMethod);
        }

        public virtual IMutation newAggregateMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass)
        {
            // The last argument selects the all-parameter form: false for the plain aggregate
            // tracers and true for the all-parameter ones. The constructor and ordinary-method
            // variants build identical mutations.
            return new MethodTracerMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, tracer, false);
        }

        public virtual IMutation newAggregateConstructorMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass)
        {
            return new MethodTracerMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, tracer, false);
        }

        public virtual IMutation newAggregateAllParameterMethodTracerMutation(IModeledMethod targetMethod, DGAggregateAllParameterMethodTracer tracer, IClassName tracerLoadingClass)
        {
            return new MethodTracerMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, tracer, true);
        }

        public virtual IMutation newAggregateAllParameterConstructorMethodTracerMutation(IModeledMethod targetMethod, DGAggregateAllParameterMethodTracer tracer, IClassName tracerLoadingClass)
        {
            return new MethodTracerMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, tracer, true);
        }

        public virtual void disassemble(StreamWriter ps)
        {
            Assertion.unimplemented();
        }

        public virtual IMutation newCustomConstructorMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
        {
            // Custom tracers get the shared no-op mutation, so the caller can call mutate on the
            // result without checking for null.
            return kEmptyMutation;
        }

        public virtual IMutation newCustomMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
        {
            return kEmptyMutation;
        }
        /// <summary>
        /// One instance serves every call because its mutate keeps no state. The static initializer
        /// runs before any instance method can read the field, even though the field is declared
        /// after its users.
        /// </summary>
        private static readonly IMutation kEmptyMutation = new AnonymousClassIMutation();

        #endregion
    }
}
