/*
 * Turns instrumentation transformations into mutation objects for single methods, and marks or
 * checks methods with an instrumentation marker attribute. Each factory method pairs the shared
 * compiler log with an Ammunition fetched from the EveryTimeAmmunition at call time. It casts the
 * method to ModeledMethod, so any other IModeledMethod implementation fails with an
 * InvalidCastException. The marker written to a method uses a fixed attribute blob built once in
 * the static constructor. Requests with no supported mutation yield null or a shared no-op
 * mutation.
 */
using System;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.cmp.classfile;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
    public class MethodMutator : IMethodMutator
    {
        /// <summary>
        /// No-op mutation returned for custom tracers; its mutate emits nothing.
        /// </summary>
        public class AnonymousClassIMutation : IMutation
        {
            public virtual void mutate()
            {
            }
        }

        /// <summary>
        /// Supplies the marker constructor, the marker class name and the Ammunition for each
        /// mutation.
        /// </summary>
        private readonly EveryTimeAmmunition fCommonAmmunition;
        private readonly ICompilerLog fLog;

        public MethodMutator(EveryTimeAmmunition ammunition, ICompilerLog log)
        {
            fCommonAmmunition = ammunition;
            fLog = log;
        }

        /// <summary>
        /// Read again for each mutation, so every mutation gets the Ammunition the shared holder
        /// returns at that moment.
        /// </summary>
        private Ammunition getAmmunition()
        {
            return fCommonAmmunition.getAmmunition();
        }

        /// <summary>
        /// Marks the method itself with the marker attribute, which is what
        /// throwIfAlreadyInstrumented checks.
        /// </summary>
        public virtual void markInstrumented(DGCompilerSettings settings, IModeledMethod untypedTargetMethod)
        {
            MethodRef markerMethod = fCommonAmmunition.getInstrumentationMarkerAttributeMethod();
            IBackendMethod targetMethod = ((ModeledMethod)untypedTargetMethod).getBackingMethod();
            Class onlyClassInProgram = targetMethod.GetParentClass();
            // The same static blob is passed for every marked method, so its contents must stay as
            // the static constructor left them.
            targetMethod.AddCustomAttribute(markerMethod, fCustomAttributeBuffer);
        }

        /// <summary>
        /// The check looks at the method's own marker, and at its class's, which ClassMutator sets
        /// on a class instrumented as a whole, so a method is not instrumented twice.
        /// </summary>
        public virtual void throwIfAlreadyInstrumented(IModeledMethod targetMethod)
        {
            IClassName markerClassName = fCommonAmmunition.getInstrumentationMarkerClassName();
            if (targetMethod.containsAnnotation(markerClassName) || targetMethod.getModeledClass().containsAnnotation(markerClassName))
            {
                throw new DGClassAlreadyInstrumentedException();
            }
        }

        /// <summary>
        /// Method-level preflight has no checks and returns without effect.
        /// </summary>
        public virtual void preflight(DGCompilerSettings settings, IModeledMethod targetMethod)
        {
        }

        #region IMethodMutator methods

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

        public virtual IMutation newSubstituteResultByNamedProxyMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteResultByNamedProxyTransformation transform)
        {
            // Returns null rather than the no-op mutation, so callers must check the result before
            // calling mutate.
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
            return new CatchExceptionMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod, transform);
        }

        public virtual IMutation newAgentInitializationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, AgentInitializationTransformation transform)
        {
            return new InsertInitAgentShimMutation(fLog, getAmmunition(), (ModeledMethod)targetMethod);
        }

        public virtual IMutation newAggregateMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass)
        {
            // The boolean selects the all-parameter form; the constructor and method variants
            // produce the same mutation.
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

        public virtual IMutation newCustomConstructorMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
        {
            // Custom tracers get the shared no-op mutation, so the caller still receives an object
            // it can call mutate on.
            return kEmptyMutation;
        }

        public virtual IMutation newCustomMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
        {
            return kEmptyMutation;
        }

        #endregion
        
        /// <summary>
        /// Attribute value blob written by markInstrumented; it is filled once, in the static
        /// constructor.
        /// </summary>
        private static readonly byte[] fCustomAttributeBuffer;
        /// <summary>
        /// One instance is shared because its mutate keeps no state.
        /// </summary>
        private static readonly IMutation kEmptyMutation = new AnonymousClassIMutation();
        
        /// <summary>
        /// Builds the marker's attribute blob from two 16-bit values, 1 then 0, in the host byte
        /// order that BitConverter uses. On a little-endian host the bytes are 01 00 00 00. In the
        /// ECMA-335 custom attribute layout, that is the prolog 0x0001 followed by a zero count of
        /// named arguments, the form for a constructor taking no arguments.
        /// </summary>
        static MethodMutator()
        {
            ushort one = 1;
            ushort zero = 0;
            byte[] oneAsBytes = BitConverter.GetBytes(one);
            byte[] zeroAsBytes = BitConverter.GetBytes(zero);
            fCustomAttributeBuffer = new byte[oneAsBytes.Length + zeroAsBytes.Length];
            // Both arrays are 2 bytes long because each holds a ushort, so copying
            // zeroAsBytes.Length bytes from oneAsBytes copies all of it into bytes 0 and 1; the
            // next copy fills bytes 2 and 3.
            Buffer.BlockCopy(oneAsBytes, 0, fCustomAttributeBuffer, 0, zeroAsBytes.Length);
            Buffer.BlockCopy(zeroAsBytes, 0, fCustomAttributeBuffer, oneAsBytes.Length, zeroAsBytes.Length);
        }

    }
}
