/*
 * Builds and holds metadata references that instrumented .NET code needs in order to call into the
 * agent: the method-tracer interfaces, their methods, and the entry-point methods of the agent
 * shim class. The constructor registers every class and method reference once, reading shared
 * assemblies and base classes from the wrapped EveryTimeAmmunition. After that, the getters hand
 * out the cached references, and the slot-signature getters pick one overload of setParameter or
 * setReturnValue. The event-noticer emitters write IL through a MethodCallBuilder that pushes
 * arguments in the order of the noticeEvent signature declared here, then emit the call. Name,
 * field and method lookups are passed straight to the wrapped object.
 */
using System;

using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
using com.melsabex.util.classfile;
using com.melsabex.wilyassert;
using com.melsabex.util.classfile.dotnet;

namespace com.melsabex.diagnos.personality.dotnet.perwapi {
	public sealed class Ammunition : IAmmunition {
		/// <summary>
		/// Source of the agent and system assembly references and the base classes; it also serves
		/// every name-based lookup below.
		/// </summary>
		private readonly EveryTimeAmmunition fEveryTimeAmmunition;
		/// <summary>
		/// Either the assembly named as the entry-point implementor's container, or the agent
		/// assembly when that name has no container.
		/// </summary>
		private readonly AssemblyRef fAgentShimAssembly;
		private readonly ClassRef fIMethodTracerType;
		private readonly MethodRef fMethodTracerStartTraceMethod;
		private readonly MethodRef fMethodTracerFinishTraceMethod;
		private readonly MethodRef fMethodTracerSetInvocationObjectMethod;
		private readonly ClassRef fIParameterizedMethodTracerType;
		private readonly MethodRef fParameterizedMethodTracerSetThrownExceptionMethod;
		private readonly ClassRef fAgentShimClass;
		private readonly MethodRef fAgentShimInitializeAgentShimMethod;
		private readonly MethodRef fAgentShimLoadTracerMethod;
		private readonly MethodRef fAgentShimLoadParameterizedTracerMethod;
		private readonly MethodRef fAgentShimLoadNoticeEventMethod;
		private readonly MethodRef fAgentShimTraceThrownExceptionMethod;
		private readonly MethodRef fAgentShimTraceCaughtExceptionMethod;

		/// <summary>
		/// Order matters here: the tracer interface types are created before the shim methods,
		/// because loadTracer and loadParameterizedTracer use those types as their return types.
		/// </summary>
		public Ammunition(EveryTimeAmmunition everyTimeAmmunition) {
			this.fEveryTimeAmmunition = everyTimeAmmunition;

			AssemblyRef agentAssemblyRef = fEveryTimeAmmunition.getAgentAssemblyRef();
			AssemblyRef systemAssemblyRef = fEveryTimeAmmunition.getSystemAssemblyRef();

			ClassRef agentObjectClass = fEveryTimeAmmunition.getSystemObjectClass();
			ClassRef exceptionClass = fEveryTimeAmmunition.getRawExceptionClass();
			ClassRef voidClass = fEveryTimeAmmunition.getSystemVoidClass();

			// Int32 and String come from the system assembly reference, while the fourteen
			// overload types further down come from MSCorLib.mscorlib.
			ClassRef agentIntClass = systemAssemblyRef.GetClass("System", "Int32");
			ClassRef agentStringClass = systemAssemblyRef.GetClass("System", "String");

			fIMethodTracerType = new ClassRef(agentAssemblyRef, "com.melsabex.introscope.agent.trace", "IMethodTracer");
			Assertion.melsabexAssert(fIMethodTracerType != null);
			agentAssemblyRef.AddClass(fIMethodTracerType);

			// The interface methods take no return value, and each one is marked CallConv.Instance
			// so that calls go through a tracer object.
			fMethodTracerStartTraceMethod = fIMethodTracerType.AddMethod("IMethodTracer_startTrace", voidClass, new ClassRef[0]);
			Assertion.melsabexAssert(fMethodTracerStartTraceMethod != null);
			fMethodTracerStartTraceMethod.AddCallConv(CallConv.Instance);

			fMethodTracerFinishTraceMethod = fIMethodTracerType.AddMethod("IMethodTracer_finishTrace", voidClass, new ClassRef[0]);
			Assertion.melsabexAssert(fMethodTracerFinishTraceMethod != null);
			fMethodTracerFinishTraceMethod.AddCallConv(CallConv.Instance);

			fMethodTracerSetInvocationObjectMethod = fIMethodTracerType.AddMethod("IMethodTracer_setInvocationObject", voidClass, new ClassRef[] { agentObjectClass });
			Assertion.melsabexAssert(fMethodTracerSetInvocationObjectMethod != null);
			fMethodTracerSetInvocationObjectMethod.AddCallConv(CallConv.Instance);

			fIParameterizedMethodTracerType = new ClassRef(agentAssemblyRef, "com.melsabex.introscope.agent.trace", "IParameterizedMethodTracer");
			Assertion.melsabexAssert(fIParameterizedMethodTracerType != null);
			agentAssemblyRef.AddClass(fIParameterizedMethodTracerType);

			fParameterizedMethodTracerSetThrownExceptionMethod = fIParameterizedMethodTracerType.AddMethod("IParameterizedMethodTracer_setThrownException", voidClass, new ClassRef[] { agentObjectClass });
			fParameterizedMethodTracerSetThrownExceptionMethod.AddCallConv(CallConv.Instance);

			// These fourteen types decide which setParameter and setReturnValue overloads exist. A
			// slot type outside this set has no matching overload, so the lookup getters below
			// would fail their assertion.
			ClassRef[] nativeTypes = {
				MSCorLib.mscorlib.GetClass("System", "Byte"),   MSCorLib.mscorlib.GetClass("System", "SByte"),
				MSCorLib.mscorlib.GetClass("System", "UInt16"), MSCorLib.mscorlib.GetClass("System", "Int16"),
				MSCorLib.mscorlib.GetClass("System", "UInt32"), MSCorLib.mscorlib.GetClass("System", "Int32"),
				MSCorLib.mscorlib.GetClass("System", "UInt64"), MSCorLib.mscorlib.GetClass("System", "Int64"),
				MSCorLib.mscorlib.GetClass("System", "Single"), MSCorLib.mscorlib.GetClass("System", "Double"),
				MSCorLib.mscorlib.GetClass("System", "Void"),   MSCorLib.mscorlib.GetClass("System", "Char"),
				MSCorLib.mscorlib.GetClass("System", "Boolean"),MSCorLib.mscorlib.GetClass("System", "Object")
			};

			// Each pass adds two overloads, setParameter(Int32, type) and setReturnValue(type), so
			// fourteen types give twenty-eight methods.
			foreach(ClassRef nativeType in nativeTypes) {
				MethodRef method = fIParameterizedMethodTracerType.AddMethod("IParameterizedMethodTracer_setParameter", voidClass, new ClassRef[] { agentIntClass, nativeType });
				method.AddCallConv(CallConv.Instance);
				method = fIParameterizedMethodTracerType.AddMethod("IParameterizedMethodTracer_setReturnValue", voidClass, new ClassRef[] { nativeType });
				method.AddCallConv(CallConv.Instance);
			}

			IClassName probeBuilderEntryPointImplementor = fEveryTimeAmmunition.getProbeBuilderEntryPointImplementor();
			// Finding the shim assembly through the fault-in helper lets the implementor live in a
			// separate assembly. Without a container name, the shim is taken to live in the agent
			// assembly.
			if (probeBuilderEntryPointImplementor.hasContainerName()) {
				fAgentShimAssembly = fEveryTimeAmmunition.faultInAssembly(probeBuilderEntryPointImplementor.getContainerName());
			} else {
				fAgentShimAssembly = agentAssemblyRef;
			}
			Assertion.melsabexAssert(fAgentShimAssembly != null);

			fAgentShimClass = fEveryTimeAmmunition.faultInClass(fAgentShimAssembly, probeBuilderEntryPointImplementor);
			Assertion.melsabexAssert(fAgentShimClass != null);

			// The shim methods here get no CallConv.Instance mark, unlike the interface methods
			// above. The event-noticer emitter calls noticeEvent with callStatic.
			fAgentShimInitializeAgentShimMethod = fAgentShimClass.AddMethod("ProbeBuilderEntryPoint_initializeAgentShim", voidClass, new ClassRef[] { agentStringClass });
			Assertion.melsabexAssert(fAgentShimInitializeAgentShimMethod != null);

			// Call sites must push arguments in this order: Int32, three strings, an object, then
			// a string.
			ClassRef[] loadTracerParamTypes = { agentIntClass, agentStringClass, agentStringClass, agentStringClass, agentObjectClass, agentStringClass };
			fAgentShimLoadTracerMethod = fAgentShimClass.AddMethod(
					"ProbeBuilderEntryPoint_loadTracer", fIMethodTracerType, loadTracerParamTypes);
			Assertion.melsabexAssert(fAgentShimLoadTracerMethod != null);

			ClassRef[] loadParameterizedTracerParamTypes = { agentIntClass, agentStringClass, agentStringClass, agentStringClass, agentObjectClass, agentStringClass };
			fAgentShimLoadParameterizedTracerMethod = fAgentShimClass.AddMethod(
					"ProbeBuilderEntryPoint_loadParameterizedTracer", fIParameterizedMethodTracerType, loadParameterizedTracerParamTypes);
			Assertion.melsabexAssert(fAgentShimLoadParameterizedTracerMethod != null);

			// An object followed by seven strings. emitCallToEventNoticerTail pushes exactly seven
			// strings after the object, so this list and that method must be changed together.
			ClassRef[] loadNoticeEventParamTypes = {
				agentObjectClass, agentStringClass, agentStringClass,
				agentStringClass, agentStringClass, agentStringClass, agentStringClass, agentStringClass
			};
			fAgentShimLoadNoticeEventMethod = fAgentShimClass.AddMethod("ProbeBuilderEntryPoint_noticeEvent", voidClass, loadNoticeEventParamTypes);
			Assertion.melsabexAssert(fAgentShimLoadNoticeEventMethod != null);

			ClassRef[] agentShimTraceExceptionParamTypes = {exceptionClass, agentStringClass, agentStringClass};
			// The names of the thrown- and caught-exception entry points come from the first two
			// entries of DGInstrumentConstants.ins_methodNames. Both take an exception and two
			// strings.
			fAgentShimTraceThrownExceptionMethod = fAgentShimClass.AddMethod(DGInstrumentConstants.ins_methodNames[0], voidClass, agentShimTraceExceptionParamTypes);
			Assertion.melsabexAssert(fAgentShimTraceThrownExceptionMethod != null);

			fAgentShimTraceCaughtExceptionMethod = fAgentShimClass.AddMethod(DGInstrumentConstants.ins_methodNames[1], voidClass, agentShimTraceExceptionParamTypes);
			Assertion.melsabexAssert(fAgentShimTraceCaughtExceptionMethod != null);
		}

		public MethodRef getProbeBuilderEntryPoint_initializeAgentShim() {
			return fAgentShimInitializeAgentShimMethod;
		}

		public MethodRef getProbeBuilderEntryPoint_loadTracer() {
			return fAgentShimLoadTracerMethod;
		}

		public MethodRef getProbeBuilderEntryPoint_traceThrownException() {
			return fAgentShimTraceThrownExceptionMethod;
		}

		public MethodRef getProbeBuilderEntryPoint_traceCaughtException() {
			return fAgentShimTraceCaughtExceptionMethod;
		}

		public MethodRef getProbeBuilderEntryPoint_loadParameterizedTracer() {
			return fAgentShimLoadParameterizedTracerMethod;
		}

		public ClassRef getIMethodTracerType() {
			return fIMethodTracerType;
		}

		public ClassRef getIParameterizedMethodTracerType() {
			return fIParameterizedMethodTracerType;
		}

		public MethodRef getIMethodTracerStartTraceMethod() {
			return fMethodTracerStartTraceMethod;
		}

		public MethodRef getIMethodTracerFinishTraceMethod() {
			return fMethodTracerFinishTraceMethod;
		}

		/// <summary>
		/// Returns the setInvocationObject method that was added to the IMethodTracer type, not one
		/// on IParameterizedMethodTracer.
		/// </summary>
		public MethodRef getIParameterizedMethodTracerSetInvocationObjectMethod() {
			return fMethodTracerSetInvocationObjectMethod;
		}

		public MethodRef getIParameterizedMethodTracerSetThrownExceptionMethod() {
			return fParameterizedMethodTracerSetThrownExceptionMethod;
		}

		/// <summary>
		/// Turns the slot's type into a System class and finds the two-argument overload registered
		/// in the constructor. For example, a non-reference slot whose signature string names
		/// System.Int32 resolves to setParameter(Int32, Int32), and any reference slot resolves to
		/// setParameter(Int32, Object).
		/// </summary>
		public MethodRef getIParameterizedMethodTracerSetParameterMethod(ISlotSignature slotSignature) {
			// Boxes get collapsed to System.Object
			IClassName javaTypeClass;
			if (slotSignature.isAnyReference()) {
				javaTypeClass = ClassName.getClassName("System.Object");
			} else {
				javaTypeClass = ClassName.getClassName(slotSignature.getSignatureString());
			}
			// Despite its name, argTypes holds the Int32 first parameter. intType holds the slot's
			// own value type.
			ClassRef argTypes = fEveryTimeAmmunition.getSystemAssemblyRef().GetClass("System", "Int32");
			ClassRef intType = fEveryTimeAmmunition.getSystemAssemblyRef().GetClass(javaTypeClass.getPackageName().getNameString(), javaTypeClass.getNameString());

			// The assertion catches a slot type for which the constructor registered no overload.
			MethodRef retVal = fIParameterizedMethodTracerType.GetMethod("IParameterizedMethodTracer_setParameter", new ClassRef[] { argTypes, intType });
			Assertion.melsabexAssert(retVal != null);
			return retVal;
		}

		/// <summary>
		/// Uses the same mapping as the setParameter getter, but looks up the one-argument
		/// setReturnValue overload.
		/// </summary>
		public MethodRef getIParameterizedMethodTracerSetReturnValueMethod(ISlotSignature slotSignature) {
			// Boxes get collapsed to System.Object
			IClassName javaTypeClass;
			if (slotSignature.isAnyReference()) {
				javaTypeClass = ClassName.getClassName("System.Object");
			} else {
				javaTypeClass = ClassName.getClassName(slotSignature.getSignatureString());
			}
			ClassRef intType = fEveryTimeAmmunition.getSystemAssemblyRef().GetClass(javaTypeClass.getPackageName().getNameString(), javaTypeClass.getNameString());

			MethodRef retVal = fIParameterizedMethodTracerType.GetMethod("IParameterizedMethodTracer_setReturnValue", new ClassRef[] { intType });
			Assertion.melsabexAssert(retVal != null);
			return retVal;
		}

		/// <summary>
		/// This and the following lookups pass their arguments unchanged to EveryTimeAmmunition and
		/// add no caching or checks.
		/// </summary>
		public ClassRef getClassRefFromName(IClassName name) {
			return fEveryTimeAmmunition.getClassRefFromName(name);
		}

		public FieldRef getFieldRefFromName(FullyQualifiedFieldName fullName) {
			return fEveryTimeAmmunition.getFieldRefFromName(fullName);
		}

		public MethodRef getMethodRefFromName(FullyQualifiedMethodName fullName, CallConv callingConvention) {
			return fEveryTimeAmmunition.getMethodRefFromName(fullName, callingConvention);
		}

		public MethodRef getMethodRefFromName(IClassName className, IMethodName methodName, CallConv callingConvention) {
			return fEveryTimeAmmunition.getMethodRefFromName(className, methodName, callingConvention);
		}

		public ClassRef getSystemExceptionClass() {
			return fEveryTimeAmmunition.getSystemExceptionClass();
		}

		public ClassRef getSystemObjectClass() {
			return fEveryTimeAmmunition.getSystemObjectClass();
		}

		public IClassName getProbeBuilderEntryPointImplementor() {
			return fEveryTimeAmmunition.getProbeBuilderEntryPointImplementor();
		}

		/// <summary>
		/// Emits a call to the shim's noticeEvent into the mutated method's instruction list, with
		/// the event object loaded from the given local. The returned int is whatever
		/// callBuilder.callStatic yields.
		/// </summary>
		public int emitCallToEventNoticer(StackUseTracker stack, ModeledMethod mutatedMethod, Local objectReferenceLocal, IClassName eventNoticingClassName,
				String eventType, String data1, String data2) {
			MethodCallBuilder callBuilder = new MethodCallBuilder(stack, mutatedMethod.getBackingMethod().GetInstructions(), fAgentShimLoadNoticeEventMethod);
			callBuilder.pushLocal(objectReferenceLocal);

			return emitCallToEventNoticerTail(callBuilder, mutatedMethod, eventNoticingClassName, eventType, data1, data2);
		}

		/// <summary>
		/// Same as the local-based variant, but the event object is the value already on top of the
		/// evaluation stack. pushTopOfStack is used so that this value is not consumed by the call.
		/// </summary>
		public int emitCallToEventNoticerDupTopOfStack(StackUseTracker stack, ModeledMethod mutatedMethod, IClassName eventNoticingClassName,
				String eventType, String data1, String data2) {
			MethodCallBuilder callBuilder = new MethodCallBuilder(stack, mutatedMethod.getBackingMethod().GetInstructions(), fAgentShimLoadNoticeEventMethod);
			callBuilder.pushTopOfStack();

			return emitCallToEventNoticerTail(callBuilder, mutatedMethod, eventNoticingClassName, eventType, data1, data2);
		}

		/// <summary>
		/// Pushes the seven string arguments in declaration order: the mutated class name (with
		/// container and package), the method name, the method signature, the noticing class name,
		/// the event type, and the two data values. Reordering these pushes would pass values to
		/// the wrong noticeEvent parameters.
		/// </summary>
		private int emitCallToEventNoticerTail(MethodCallBuilder callBuilder, ModeledMethod mutatedMethod, IClassName eventNoticingClassName,
				String eventType, String data1, String data2) {
			callBuilder.pushString(mutatedMethod.getModeledClass().getClassName().getContainerAndPackageAndNameString());
			callBuilder.pushString(mutatedMethod.getMethodName().getNameString());
			callBuilder.pushString(mutatedMethod.getMethodName().getSignature().getSignatureString());
			callBuilder.pushString(eventNoticingClassName.getContainerAndPackageAndNameString());
			callBuilder.pushString(eventType);
			callBuilder.pushString(data1);
			callBuilder.pushString(data2);

			// The call is emitted only after all eight arguments, including the object pushed by
			// the caller, are on the stack.
			return callBuilder.callStatic();
		}
	}
} // namespace com.melsabex.diagnos.personality.dotnet.perwapi
