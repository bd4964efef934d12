/*
 * Builds metadata references to the agent's tracer interfaces and to the probe-builder entry point
 * class, then hands them to code that rewrites methods. The constructor registers the
 * IMethodTracer and IParameterizedMethodTracer classes on the agent assembly ref, adds their
 * instance methods, and resolves the entry point class, taking it from its own container assembly
 * when its name carries one. The getters return these cached refs. The setParameter and
 * setReturnValue lookups map a slot signature onto one of the overloads the constructor added.
 * Name-based lookups are delegated to the wrapped EveryTimeAmmunition, and the emit methods append
 * a static noticeEvent call, with one object and seven strings as arguments, to a mutated method's
 * instructions.
 */
using System;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.wilyassert;

using MSCorLib = com.melsabex.diagnos.personality.dotnet.perwapi.lib.MSCorLib;

namespace com.melsabex.diagnos.personality.dotnet.perwapi
{
	/// <summary>
	/// Every field is assigned in the constructor and is readonly, so an instance holds a fixed set
	/// of refs for its lifetime.
	/// </summary>
	public sealed class Ammunition : IAmmunition
	{
		/// <summary>
		/// The tracer interface types must be created before the entry point methods, because
		/// loadTracer and loadParameterizedTracer use them as return types.
		/// </summary>
		public Ammunition(EveryTimeAmmunition everyTimeAmmunition)
		{
			fEveryTimeAmmunition = everyTimeAmmunition;

            AssemblyRef agentAssemblyRef         = fEveryTimeAmmunition.getAgentAssemblyRef();
            AssemblyRef systemAssemblyRef        = fEveryTimeAmmunition.getSystemAssemblyRef();
            ClassRef    objectClassRef           = fEveryTimeAmmunition.getSystemObjectClass();
            ClassRef    rawExceptionClassRef     = fEveryTimeAmmunition.getRawExceptionClass();
            ClassRef    systemVoidClassRef       = fEveryTimeAmmunition.getSystemVoidClass();

            // The setParameter and setReturnValue lookups later build their parameter types
            // through this same system assembly ref.
            ClassRef systemInt32ClassRef         = systemAssemblyRef.GetClass("System", "Int32");
            ClassRef systemStringClassRef        = systemAssemblyRef.GetClass("System", "String");

            // The class is created and added to the agent assembly ref before any method is added
            // to it.
            fIMethodTracerType = new ClassRef(agentAssemblyRef, "com.melsabex.introscope.agent.trace", "IMethodTracer");
            Assertion.melsabexAssert(fIMethodTracerType != null);
            agentAssemblyRef.AddClass(fIMethodTracerType);

            // Instance calling convention, because these are invoked on a tracer object rather
            // than statically; the empty array means no parameters.
            fMethodTracerStartTraceMethod = fIMethodTracerType.AddMethod("IMethodTracer_startTrace", systemVoidClassRef, new ClassRef[] {});
            Assertion.melsabexAssert(fMethodTracerStartTraceMethod != null);
            fMethodTracerStartTraceMethod.AddCallConv(CallConv.Instance);

            fMethodTracerFinishTraceMethod = fIMethodTracerType.AddMethod("IMethodTracer_finishTrace", systemVoidClassRef, new ClassRef[] {});
            Assertion.melsabexAssert(fMethodTracerFinishTraceMethod != null);
            fMethodTracerFinishTraceMethod.AddCallConv(CallConv.Instance);

            // Takes a single object argument.
            fMethodTracerSetInvocationObjectMethod = fIMethodTracerType.AddMethod("IMethodTracer_setInvocationObject", systemVoidClassRef, new ClassRef[] { objectClassRef });
            Assertion.melsabexAssert(fMethodTracerSetInvocationObjectMethod != null);
            fMethodTracerSetInvocationObjectMethod.AddCallConv(CallConv.Instance);

            fIParameterizedMethodTracerType = new ClassRef(agentAssemblyRef, "com.melsabex.introscope.agent.trace", "IParameterizedMethodTracer");
            Assertion.melsabexAssert(fIParameterizedMethodTracerType != null);
            agentAssemblyRef.AddClass(fIParameterizedMethodTracerType);

            fParameterizedMethodTracerSetThrownExceptionMethod = fIParameterizedMethodTracerType.AddMethod("IParameterizedMethodTracer_setThrownException", systemVoidClassRef, new ClassRef[] { objectClassRef });
            fParameterizedMethodTracerSetThrownExceptionMethod.AddCallConv(CallConv.Instance);

            // There are fourteen entries, and each one gets one setParameter and one
            // setReturnValue overload. Object is the overload that the lookups below choose for
            // any reference-typed slot.
            ClassRef[] types = new ClassRef[]
                               {
                                   MSCorLib.mscorlib.GetClass("System", "Byte"),
                                   MSCorLib.mscorlib.GetClass("System", "SByte"),
                                   MSCorLib.mscorlib.GetClass("System", "UInt16"),
                                   MSCorLib.mscorlib.GetClass("System", "Int16"),
                                   MSCorLib.mscorlib.GetClass("System", "UInt32"),
                                   MSCorLib.mscorlib.GetClass("System", "Int32"),
                                   MSCorLib.mscorlib.GetClass("System", "UInt64"),
                                   MSCorLib.mscorlib.GetClass("System", "Int64"),
                                   MSCorLib.mscorlib.GetClass("System", "Single"),
                                   MSCorLib.mscorlib.GetClass("System", "Double"),
                                   MSCorLib.mscorlib.GetClass("System", "Void"),
                                   MSCorLib.mscorlib.GetClass("System", "Char"),
                                   MSCorLib.mscorlib.GetClass("System", "Boolean"),
                                   MSCorLib.mscorlib.GetClass("System", "Object")
                               };

            // Each pass adds both overloads for types[j]. For example, j = 5 (Int32) adds
            // setParameter(Int32, Int32) and setReturnValue(Int32).
            for (int j = 0; j < types.Length; j++)
            {
                Method setParameterMethod = fIParameterizedMethodTracerType.AddMethod("IParameterizedMethodTracer_setParameter", systemVoidClassRef, new ClassRef[] { systemInt32ClassRef, types[j] });
                setParameterMethod.AddCallConv(CallConv.Instance);

                Method setReturnValueMethod = fIParameterizedMethodTracerType.AddMethod("IParameterizedMethodTracer_setReturnValue", systemVoidClassRef, new ClassRef[] { types[j] });
                setReturnValueMethod.AddCallConv(CallConv.Instance);
            }

            // The entry point implementor's class name may or may not carry a container name.
            IClassName agentShimClassName = fEveryTimeAmmunition.getProbeBuilderEntryPointImplementor();
            AssemblyRef agentShimAssemblyRef;

            // With a container name, the assembly is faulted in by that name. Otherwise the entry
            // point class is placed in the agent assembly.
            if(agentShimClassName.hasContainerName())
            {
                agentShimAssemblyRef = fEveryTimeAmmunition.faultInAssembly(agentShimClassName.getContainerName());
            }
            else
            {
                agentShimAssemblyRef = agentAssemblyRef;
            }

            fAgentShimAssembly = agentShimAssemblyRef;
            Assertion.melsabexAssert(fAgentShimAssembly != null);
			// The entry point class ref is resolved inside whichever assembly was chosen above.
			fAgentShimClass = fEveryTimeAmmunition.faultInClass(fAgentShimAssembly, agentShimClassName);
            Assertion.melsabexAssert(fAgentShimClass != null);

            // Entry point methods get no Instance calling convention. noticeEvent, for example, is
            // invoked through callStatic in emitCallToEventNoticerTail.
            fAgentShimInitializeAgentShimMethod = fAgentShimClass.AddMethod("ProbeBuilderEntryPoint_initializeAgentShim", systemVoidClassRef, new ClassRef[] { systemStringClassRef });
            Assertion.melsabexAssert(fAgentShimInitializeAgentShimMethod != null);

            // The parameters are Int32, three strings, an object and a final string. types2 below
            // has the same contents; the two entry points differ only in the tracer interface they
            // return.
            ClassRef[] types1 = new ClassRef[]                           
                                {
                                    systemInt32ClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    objectClassRef,
                                    systemStringClassRef
                                };

            fAgentShimLoadTracerMethod = fAgentShimClass.AddMethod("ProbeBuilderEntryPoint_loadTracer", fIMethodTracerType, types1);
            Assertion.melsabexAssert(fAgentShimLoadTracerMethod != null);

            ClassRef[] types2 = new ClassRef[]
                                {
                                    systemInt32ClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    objectClassRef,
                                    systemStringClassRef
                                };

            fAgentShimLoadParameterizedTracerMethod = fAgentShimClass.AddMethod("ProbeBuilderEntryPoint_loadParameterizedTracer", fIParameterizedMethodTracerType, types2);
            Assertion.melsabexAssert(fAgentShimLoadParameterizedTracerMethod != null);

            // The parameters are one object followed by seven strings. This order must match the
            // pushes in the emit methods: object, class, method name, signature, noticing class,
            // event type, data1, data2.
            ClassRef[] types3 = new ClassRef[]
                                {
                                    objectClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef
                                };

            fAgentShimLoadNoticeEventMethod = fAgentShimClass.AddMethod("ProbeBuilderEntryPoint_noticeEvent", systemVoidClassRef, types3);
            Assertion.melsabexAssert(fAgentShimLoadNoticeEventMethod != null);

            // An exception of the raw exception class plus two strings; the same array serves both
            // exception-trace entry points.
            ClassRef[] types4 = new ClassRef[]
                                {
                                    rawExceptionClassRef,
                                    systemStringClassRef,
                                    systemStringClassRef
                                };

            // The method names come from DGInstrumentConstants.ins_methodNames. Entry 0 is stored
            // as the thrown-exception ref and entry 1 as the caught-exception ref.
            fAgentShimTraceThrownExceptionMethod = fAgentShimClass.AddMethod(DGInstrumentConstants.ins_methodNames[0], systemVoidClassRef, types4);
            Assertion.melsabexAssert(fAgentShimTraceThrownExceptionMethod != null);

            fAgentShimTraceCaughtExceptionMethod = fAgentShimClass.AddMethod(DGInstrumentConstants.ins_methodNames[1], systemVoidClassRef, types4);
            Assertion.melsabexAssert(fAgentShimTraceCaughtExceptionMethod != null);
		}

		/// <summary>
		/// The getters from here on only return refs built in the constructor, so repeated calls
		/// return the same object.
		/// </summary>
		public MethodRef getProbeBuilderEntryPoint_initializeAgentShim()
		{
			return fAgentShimInitializeAgentShimMethod;
		} // getProbeBuilderEntryPoint_initializeAgentShim

		public MethodRef getProbeBuilderEntryPoint_loadTracer()
		{
			return fAgentShimLoadTracerMethod;
		} // getProbeBuilderEntryPoint_loadTracer

		public MethodRef getProbeBuilderEntryPoint_traceThrownException()
		{
			return fAgentShimTraceThrownExceptionMethod;
		} // getProbeBuilderEntryPoint_traceThrownException

		public MethodRef getProbeBuilderEntryPoint_traceCaughtException()
		{
			return fAgentShimTraceCaughtExceptionMethod;
		} // getProbeBuilderEntryPoint_traceCaughtException

		public MethodRef getProbeBuilderEntryPoint_loadParameterizedTracer()
		{
			return fAgentShimLoadParameterizedTracerMethod;
		} // getProbeBuilderEntryPoint_loadParameterizedTracer

		public ClassRef getIMethodTracerType()
		{
			return fIMethodTracerType;
		} // getIMethodTracerType

		public ClassRef getIParameterizedMethodTracerType()
		{
			return fIParameterizedMethodTracerType;
		} // getIParameterizedMethodTracerType

		public MethodRef getIMethodTracerStartTraceMethod()
		{
			return fMethodTracerStartTraceMethod;
		} // getIMethodTracerStartTraceMethod

		public MethodRef getIMethodTracerFinishTraceMethod()
		{
			return fMethodTracerFinishTraceMethod;
		} // getIMethodTracerFinishTraceMethod

		/// <summary>
		/// The returned method was added to the IMethodTracer type in the constructor, not to the
		/// parameterized interface.
		/// </summary>
		public MethodRef getIParameterizedMethodTracerSetInvocationObjectMethod()
		{
			return fMethodTracerSetInvocationObjectMethod;
		} // getIParameterizedMethodTracerSetInvocationObjectMethod

		public MethodRef getIParameterizedMethodTracerSetThrownExceptionMethod()
		{
			return fParameterizedMethodTracerSetThrownExceptionMethod;
		} // getIParameterizedMethodTracerSetThrownExceptionMethod

		/// <summary>
		/// Reference slots map to the Object overload. Any other slot takes its signature string as
		/// a class name, split into package and name by ClassName.getClassName. If that string were
		/// "System.Double", the lookup would be setParameter(Int32, Double).
		/// </summary>
		public MethodRef getIParameterizedMethodTracerSetParameterMethod(ISlotSignature slotSignature)
		{
			IClassName typeName = null;
			if(slotSignature.isAnyReference())
			{
				typeName = ClassName.getClassName("System.Object");
			}
			else
			{
                typeName = ClassName.getClassName(slotSignature.getSignatureString());
			}

            // Int32 is the fixed first parameter of every setParameter overload added in the
            // constructor.
            ClassRef systemInt32ClassRef   = fEveryTimeAmmunition.getSystemAssemblyRef().GetClass("System", "Int32");
            ClassRef systemTypeClassRef    = fEveryTimeAmmunition.getSystemAssemblyRef().GetClass(typeName.getPackageName().getNameString(), typeName.getNameString());
            
            MethodRef methodRef = fIParameterizedMethodTracerType.GetMethod("IParameterizedMethodTracer_setParameter", new ClassRef[] { systemInt32ClassRef, systemTypeClassRef });
            // The assertion fails when the slot type is not one of the fourteen types for which
            // the constructor added overloads.
            Assertion.melsabexAssert(methodRef != null);
            return methodRef;
		} // getIParameterizedMethodTracerSetParameterMethod

		/// <summary>
		/// Uses the same slot-to-type mapping as the setParameter lookup, but the overload takes
		/// only the value parameter.
		/// </summary>
		public MethodRef getIParameterizedMethodTracerSetReturnValueMethod(ISlotSignature slotSignature)
		{
			IClassName typeName = null;
			if(slotSignature.isAnyReference())
			{
				typeName = ClassName.getClassName("System.Object");
			}
			else
			{
                typeName = ClassName.getClassName(slotSignature.getSignatureString());
			}

            ClassRef systemTypeClassRef = fEveryTimeAmmunition.getSystemAssemblyRef().GetClass(typeName.getPackageName().getNameString(), typeName.getNameString());

            MethodRef methodRef = fIParameterizedMethodTracerType.GetMethod("IParameterizedMethodTracer_setReturnValue", new ClassRef[] { systemTypeClassRef });
            Assertion.melsabexAssert(methodRef != null);
            return methodRef;
		} // getIParameterizedMethodTracerSetReturnValueMethod

		/// <summary>
		/// These name-based lookups and the system class getters below pass straight through to the
		/// wrapped EveryTimeAmmunition.
		/// </summary>
		public ClassRef getClassRefFromName(IClassName name)
		{
			return fEveryTimeAmmunition.getClassRefFromName(name);
		} // getClassRefFromName
		
		public FieldRef getFieldRefFromName(FullyQualifiedFieldName fullName)
		{
			return fEveryTimeAmmunition.getFieldRefFromName(fullName);
		} // getFieldRefFromName
		
		public MethodRef getMethodRefFromName(FullyQualifiedMethodName fullName, CallConv callingConvention)
		{
			return fEveryTimeAmmunition.getMethodRefFromName(fullName, callingConvention);
		} // getMethodRefFromName
		
		public MethodRef getMethodRefFromName(IClassName className, IMethodName methodName, CallConv callingConvention)
		{
			return fEveryTimeAmmunition.getMethodRefFromName(className, methodName, callingConvention);
		} // getMethodRefFromName

		public ClassRef getSystemExceptionClass()
		{
			return fEveryTimeAmmunition.getSystemExceptionClass();
		} // getSystemExceptionClass

        public ClassRef getSystemObjectClass()
		{
			return fEveryTimeAmmunition.getSystemObjectClass();
        }

		public IClassName getProbeBuilderEntryPointImplementor()
		{
			return fEveryTimeAmmunition.getProbeBuilderEntryPointImplementor();
		} // getProbeBuilderEntryPointImplementor

		/// <summary>
		/// The first noticeEvent argument is loaded from the given local. The return value is
		/// whatever callStatic returns after all eight arguments are pushed.
		/// </summary>
		public int emitCallToEventNoticer(StackUseTracker stack, ModeledMethod mutatedMethod, Local objectReferenceLocal, IClassName eventNoticingClassName, String eventType, String data1, String data2)
		{
			MethodCallBuilder callBuilder = new MethodCallBuilder(stack, mutatedMethod.getBackingMethod().GetInstructions(), fAgentShimLoadNoticeEventMethod);
			
			callBuilder.pushLocal(objectReferenceLocal);
			return emitCallToEventNoticerTail(callBuilder, mutatedMethod, eventNoticingClassName, eventType, data1, data2);
		} // emitCallToEventNoticer

		/// <summary>
		/// The same as emitCallToEventNoticer, except that the object argument comes from the value
		/// on top of the stack, through pushTopOfStack.
		/// </summary>
		public int emitCallToEventNoticerDupTopOfStack(StackUseTracker stack, ModeledMethod mutatedMethod, IClassName eventNoticingClassName, String eventType, String data1, String data2)
		{
			MethodCallBuilder callBuilder = new MethodCallBuilder(stack, mutatedMethod.getBackingMethod().GetInstructions(), fAgentShimLoadNoticeEventMethod);
			
			callBuilder.pushTopOfStack();
			return emitCallToEventNoticerTail(callBuilder, mutatedMethod, eventNoticingClassName, eventType, data1, data2);
		} // emitCallToEventNoticerDupTopOfStack
		
		/// <summary>
		/// Pushes the seven string arguments in the order of the constructor's types3 array after
		/// its object entry, then emits the static call on the builder that already targets
		/// noticeEvent.
		/// </summary>
		private int emitCallToEventNoticerTail(MethodCallBuilder callBuilder, ModeledMethod mutatedMethod, IClassName eventNoticingClassName, String eventType, String data1, String data2)
		{
			// Identifies the mutated method by its class's container, package and name string,
			// then its method name, then its signature string.
			callBuilder.pushString(mutatedMethod.getModeledClass().getClassName().getContainerAndPackageAndNameString());
			callBuilder.pushString(mutatedMethod.getMethodName().getNameString());
			callBuilder.pushString(mutatedMethod.getMethodName().getSignature().getSignatureString());
			// The noticing class is identified by the same container, package and name form as the
			// mutated method's class.
			callBuilder.pushString(eventNoticingClassName.getContainerAndPackageAndNameString());
			callBuilder.pushString(eventType);
			callBuilder.pushString(data1);
			callBuilder.pushString(data2);
			
			return callBuilder.callStatic();
		} // emitCallToEventNoticerTail
		
		/// <summary>
		/// Supplies the assembly and core class refs used in the constructor and answers every
		/// delegated lookup.
		/// </summary>
		private readonly EveryTimeAmmunition fEveryTimeAmmunition;
        
        /// <summary>
        /// Either the agent assembly ref or the assembly faulted in for the entry point class's
        /// container name.
        /// </summary>
        private readonly AssemblyRef  fAgentShimAssembly;
        private readonly ClassRef     fIMethodTracerType;
        private readonly MethodRef    fMethodTracerStartTraceMethod;
        private readonly MethodRef    fMethodTracerFinishTraceMethod;
        private readonly MethodRef    fMethodTracerSetInvocationObjectMethod;
        private readonly ClassRef     fIParameterizedMethodTracerType;
        private readonly MethodRef    fParameterizedMethodTracerSetThrownExceptionMethod;
        private readonly ClassRef     fAgentShimClass;
        /// <summary>
        /// The initializeAgentShim ref takes a single string parameter.
        /// </summary>
        private readonly MethodRef    fAgentShimInitializeAgentShimMethod;
        private readonly MethodRef    fAgentShimLoadTracerMethod;
        private readonly MethodRef    fAgentShimLoadParameterizedTracerMethod;
        private readonly MethodRef    fAgentShimLoadNoticeEventMethod;
        private readonly MethodRef    fAgentShimTraceThrownExceptionMethod;
        private readonly MethodRef    fAgentShimTraceCaughtExceptionMethod;
    } // Ammunition
}
