/*
 * Wraps each call of the target method in a tracer by rewriting its CIL. A prologue gets a tracer
 * object from a static entry point and stores it in a local. The original body then runs inside a
 * try block, and a catch handler finishes the trace and rethrows. Each original ret becomes a
 * leave to one shared epilogue that returns, with the trace finished on the way out. doMutate
 * fixes the order of these steps. When parameters are traced, the arguments, the return value, any
 * thrown exception and, for reference-type constructors, the built object are also handed to the
 * tracer.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate
{
	using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
	using com.melsabex.diagnos.personality.dotnet.perwapi.model;
	using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util;
	using com.melsabex.wilyassert;
	using ICompilerLog = com.melsabex.diagnos.cmp.log.ICompilerLog;
	using DGAggregateMethodTracer = com.melsabex.diagnos.cmp.tracer.DGAggregateMethodTracer;
	using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;
	using IMethodSignature = com.melsabex.util.classfile.IMethodSignature;
	using ISlotSignature = com.melsabex.util.classfile.ISlotSignature;
    using TypeCode = System.TypeCode;

	public class MethodTracerMutation : AMethodMutation
	{
		/// <summary>
		/// Readable values for the constructor's withParameters argument.
		/// </summary>
		public const bool kWithParameters = true;

		public const bool kNoParameters = false;

		/// <summary>
		/// Supplies getTracerParameter(), which feeds both the probe hash and the last argument of
		/// the entry-point call.
		/// </summary>
		private readonly DGAggregateMethodTracer fMethodTracer;

		private readonly bool fWithParameters;

		/// <summary>
		/// Built from the backing method; tells which parameters, and whether the return type, are
		/// custom value types, so they can be boxed or skipped.
		/// </summary>
		private readonly BackingMethodParameterParser fParameterParser;

		public MethodTracerMutation (ICompilerLog log, Ammunition ammunition, ModeledMethod method, DGAggregateMethodTracer tracer, bool withParameters): base(log, ammunition, method)
		{
			fMethodTracer = tracer;
			fWithParameters = withParameters;
			fParameterParser = new BackingMethodParameterParser(method.getBackingMethod());
		}

		private bool tracingWithParameters()
		{
			return fWithParameters;
		}

		private bool hasNonVoidResult()
		{
			// Decides whether a result local is created, whether the epilogue reloads it, and
			// whether exits must park the return value.
			return !getTargetMethod().getSignature().getReturnSlotSignature().isVoid();
		}

		/// <summary>
		/// The order of the steps matters. The tail prefixes go first, because CIL allows tail.
		/// only directly before a call that is followed by ret, and never inside a protected
		/// region. The prologue opens the try block that insertCatch then closes. Ret patching runs
		/// before the epilogue is added, so the epilogue's own ret is never rewritten.
		/// </summary>
		protected sealed override void doMutate(StackUseTracker stack)
		{
			var tracerClass = tracingWithParameters() ? getAmmunition().getIParameterizedMethodTracerType() : getAmmunition().getIMethodTracerType();
            // The local's type matches the entry point chosen in the prologue: the parameterized
            // tracer interface or the plain one.
            Local tracerLocal = new Local("comwilytracer", tracerClass);
			addLocal(tracerLocal);
			// Target of the leave that replaces every original ret.
			CILLabel epilogueLabel = new CILLabel("melsabex.finishTrace");
			Local returnResultLocal = null;
			if (hasNonVoidResult())
			{
				// Holds the return value across the leave, because leave empties the evaluation
				// stack; the epilogue loads it back.
				returnResultLocal = new Local("comwilyReturnResult", getTargetMethod().getBackingMethod().GetRetType());
				addLocal_Optimized(returnResultLocal);
			}
            removeTailInstructions (stack);
			insertPrologueAndTry(stack, tracerLocal);
			insertCatch (stack, tracerLocal);
			patchReturns(stack, tracerLocal, epilogueLabel, returnResultLocal);
			insertEpilogue(stack, epilogueLabel, returnResultLocal);
		}

        // remove 'tail' instructions
        void removeTailInstructions (StackUseTracker stack)
        {
            // Each step expects the instruction list to be out of insert mode on entry, and
            // asserts it.
            var instructions = getTargetMethod().getBackingMethod().GetInstructions();
            Assertion.melsabexAssert (!instructions.InInsertMode());
            // Each tail prefix is matched and removed, and the stack tracker is told.
            var transmogrifier = new VisitorApplier (instructions,
                        new OpcodeMatcher (Op.tail_),
                        new OpcodeRemover(stack));
            transmogrifier.applyVisitor();
        }

		private void insertPrologueAndTry(StackUseTracker stack, Local tracerLocal)
		{
			var instructions = getTargetMethod().getBackingMethod().GetInstructions();
			Assertion.melsabexAssert (!instructions.InInsertMode());
			string className = getTargetMethod().getModeledClass().getClassName().getContainerAndPackageAndNameString();
			string methodName = getTargetMethod().getMethodName().getNameString();
			string methodSignature = getTargetMethod().getSignature().getSignatureString();
			// The same four strings that make the hash are also pushed as arguments below.
			var hash = TracerUtilities.calculateProbeHashCode(className, methodName, methodSignature, fMethodTracer.getTracerParameter());
			// Resetting the counter before StartInsert puts the prologue ahead of the original
			// body.
			instructions.ResetInstCounter();
			instructions.StartInsert();
			// The entry point is called with: hash, class name, method name, signature, invocation
			// object, tracer parameter.
			MethodCallBuilder builder = new MethodCallBuilder(stack, instructions, tracingWithParameters() ? getAmmunition().getProbeBuilderEntryPoint_loadParameterizedTracer() : getAmmunition().getProbeBuilderEntryPoint_loadTracer());
 		  	builder.pushInt (hash);
			builder.pushString(className);
			builder.pushString(methodName);
			builder.pushString(methodSignature);
			// Offset from a parameter's index to its argument index; arg 0 is this for every
			// instance method. Example: in an instance method, parameter i = 2 is read with
			// argument index 3.
			int stackArgsStart = 0;
			// A null invocation object is passed in three cases. Static methods have no this. In a
			// value type, this is a managed pointer, not an object reference. In a constructor,
			// this is not yet initialized on entry.
			if (getTargetMethod().isStatic())
			{
				stackArgsStart = 0;
				builder.pushNull();
			}
			else if (getTargetMethod().getModeledClass().isValueType())
			{
				stackArgsStart = 1;
				builder.pushNull();
			}
			else if (getTargetMethod().isInstanceConstructor())
			{
				stackArgsStart = 1;
				builder.pushNull();
			}
			else
			{
                stackArgsStart = 1;
                builder.pushArgumentByIndex(0);
			}
            builder.pushString(fMethodTracer.getTracerParameter());
			builder.callStatic();
			instructions.StoreLocal(tracerLocal.GetIndex());
			stack.useStack(1);
			if (tracingWithParameters())
			{
				IMethodSignature targetSignature = getTargetMethod().getSignature();
				// For each parameter the tracer's setter is called with (tracer, i, value). The
				// setter overload is looked up by a signature, and for by-ref and custom
				// value-type parameters that signature is the one chopReference returns.
				for (int i = 0; i < targetSignature.getParameterCount(); i++)
				{
					bool backingTypeIsCustomValueType = fParameterParser.isParameterAtIndexCustomValueType(i);
					ISlotSignature parameterSignature = targetSignature.getParameterSignatureByIndex(i);
					Type backingType = getTargetMethod().getBackingMethod().GetParTypes()[i];
					int argumentIndex = stackArgsStart + i;
					bool isByReferenceParam ;
                    TypeCode backtypeCode;
					ISlotSignature baseTypeSignature = BackingMethodParameterParser.chopReference(targetSignature.getParameterSignatureByIndex(i), out isByReferenceParam, out backtypeCode);
					MethodCallBuilder parameterizedMethodCallBuilder = null;
					if (isByReferenceParam || backingTypeIsCustomValueType)
					{
						parameterizedMethodCallBuilder = new MethodCallBuilder(stack, instructions, getAmmunition().getIParameterizedMethodTracerSetParameterMethod(baseTypeSignature));
 					}
					else
					{
						parameterizedMethodCallBuilder = new MethodCallBuilder(stack, instructions, getAmmunition().getIParameterizedMethodTracerSetParameterMethod(parameterSignature));
					}
					parameterizedMethodCallBuilder.pushLocal(tracerLocal);
					parameterizedMethodCallBuilder.pushInt(i);
					// A by-ref argument is pushed by argument index together with the type code of
					// its referenced type. A custom value type is boxed with its backing type so
					// it can go to the setter. Any other argument is pushed as it is.
					if (isByReferenceParam)
					{
						parameterizedMethodCallBuilder.pushByRefArgumentByIndex(argumentIndex, backtypeCode);
					}
					else if (backingTypeIsCustomValueType)
					{
						parameterizedMethodCallBuilder.pushBoxedArgumentByIndex(argumentIndex, backingType);
					}
					else
					{
						parameterizedMethodCallBuilder.pushArgumentByIndex(argumentIndex);
					}
					parameterizedMethodCallBuilder.callVirtual();
				}
				// startTrace runs only after every parameter has been set.
				MethodCallBuilder startTraceMethodCallBuilder = new MethodCallBuilder(stack, instructions, getAmmunition().getIMethodTracerStartTraceMethod());
				startTraceMethodCallBuilder.pushLocal(tracerLocal);
				startTraceMethodCallBuilder.callVirtual();
			}
			// The protected region starts after the prologue, so a failure while getting the
			// tracer is not caught by the inserted handler.
			instructions.StartBlock();
			instructions.EndInsert();
		}

		private void insertCatch(StackUseTracker stack, Local tracerLocal)
		{
			var instructions = getTargetMethod().getBackingMethod().GetInstructions();
			Assertion.melsabexAssert (!instructions.InInsertMode());
			// This closes the try region opened at the end of the prologue; the block started next
			// is the handler.
			TryBlock tryBlock = instructions.EndTryBlock();
			instructions.StartBlock();
			// In parameterized mode the exception is saved in a local and passed to
			// setThrownException before the trace is finished.
			if (tracingWithParameters())
			{
				Local exceptionLocal = new Local("comwilyexception", getAmmunition().getSystemExceptionClass());
				addLocal(exceptionLocal);
				// The caught exception is duplicated so that one copy stays on the stack, as the
				// handler entered with it.
				instructions.Inst(Op.dup);
				instructions.StoreLocal(exceptionLocal.GetIndex());
				stack.useStack(1);
				MethodCallBuilder exceptionBuilder = new MethodCallBuilder(stack, instructions, getAmmunition().getIParameterizedMethodTracerSetThrownExceptionMethod());
 				exceptionBuilder.pushLocal(tracerLocal);
				exceptionBuilder.pushLocal(exceptionLocal);
				exceptionBuilder.callVirtual();
			}
			// The trace is finished on exceptional exits in both modes.
			MethodCallBuilder finishTraceBuilder = new MethodCallBuilder(stack, instructions, getAmmunition().getIMethodTracerFinishTraceMethod());
			finishTraceBuilder.pushLocal(tracerLocal);
			finishTraceBuilder.callVirtual();
			// The caught exception is popped and rethrown, so it keeps its stack trace.
			instructions.Inst(Op.pop);
			instructions.Inst(Op.rethrow);
			// Turns the block into a handler for System.Exception over the try block.
			instructions.EndCatchBlock(getAmmunition().getSystemExceptionClass(), tryBlock);
		}

		private void insertEpilogue(StackUseTracker stack, CILLabel epilogueLabel, Local returnResultLocal)
		{
			var instructions = getTargetMethod().getBackingMethod().GetInstructions();
			Assertion.melsabexAssert (!instructions.InInsertMode());
			// The epilogue follows the catch block. It is reached only by leave, so the stack is
			// empty here. For non-void methods it loads the parked result before ret.
			instructions.CodeLabel(epilogueLabel);
			if (hasNonVoidResult())
			{
				Assertion.melsabexAssert (returnResultLocal != null);
				instructions.LoadLocal(returnResultLocal.GetIndex());
			}
			instructions.Inst(Op.ret);
			stack.useNoStack();
		}

		private void patchReturns(StackUseTracker stack, Local tracerLocal, CILLabel epilogueLabel, Local returnResultLocal)
		{
			var instructions = getTargetMethod().getBackingMethod().GetInstructions();
			Assertion.melsabexAssert (!instructions.InInsertMode());
			MethodRef returnValueTracerSetterMethodRef = null;
			// The setter is resolved only when it can be used; otherwise it stays null, and the
			// exit patcher asserts non-null only in the case that needs it.
			if (tracingWithParameters() && hasNonVoidResult())
			{
				returnValueTracerSetterMethodRef = getAmmunition().getIParameterizedMethodTracerSetReturnValueMethod(getTargetMethod().getSignature().getReturnSlotSignature());
			}
			IInstructionTransmogrifier transmogrifier = new MethodTracerExitPatcher(stack, this, tracerLocal, returnResultLocal, returnValueTracerSetterMethodRef, epilogueLabel);
			VisitorApplier visitorApplier = new VisitorApplier(instructions, new OpcodeMatcher(Op.ret), transmogrifier);
			visitorApplier.applyVisitor();
		}

		/// <summary>
		/// Rewrites each original ret into a leave to the epilogue. insertPrefix and replace return
		/// the number of instructions they emit.
		/// </summary>
		private class MethodTracerExitPatcher : ASimpleReplacingTransmogrifier
		{
			private readonly MethodTracerMutation fMutation;
			private readonly Local fTracerLocal;
			private readonly Local fReturnResultTempLocal;
			private readonly MethodRef fReturnResultSettorMethod;
			private readonly CILLabel fEpilogueLabel;

			public MethodTracerExitPatcher (StackUseTracker stack, MethodTracerMutation mutation, Local tracerLocal, Local returnResultTempLocal, MethodRef resultResultSettorMethod, CILLabel epilogueLabel)
					: base(stack)
			{
				fMutation = mutation;
				fTracerLocal = tracerLocal;
				fReturnResultTempLocal = returnResultTempLocal;
				fReturnResultSettorMethod = resultResultSettorMethod;
				fEpilogueLabel = epilogueLabel;
			}

            // Called before 'ret'
			override public int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
			{
                int nPrefixedInstructions = 0;

                // Place return into local variable, and invoke returnResult() setter method
				if (fMutation.tracingWithParameters() && !fMutation.getTargetMethod().getSignature().getReturnSlotSignature().isVoid() && !fMutation.fParameterParser.isReturnTypeCustomValueType())
				{
					Assertion.melsabexAssert (fReturnResultTempLocal != null);
					Assertion.melsabexAssert (fReturnResultSettorMethod != null);
					instructions.Inst(Op.dup);
					instructions.StoreLocal(fReturnResultTempLocal.GetIndex());
					nPrefixedInstructions += 2;    // dup+stloc
					getStack().useStack(1);
					MethodCallBuilder returnResultBuilder = new MethodCallBuilder(getStack(), instructions, fReturnResultSettorMethod);
					returnResultBuilder.pushLocal(fTracerLocal);
					returnResultBuilder.pushLocal(fReturnResultTempLocal);
					nPrefixedInstructions += returnResultBuilder.callVirtual();
				}

                // Invoke trace.setInvocationObject(this);
                if (fMutation.tracingWithParameters() && fMutation.getTargetMethod().isInstanceConstructor() && !fMutation.getTargetMethod().getModeledClass().isValueType())
                {
                    MethodCallBuilder setInvocationObjectMethodCallBuilder = new MethodCallBuilder (getStack(), instructions, fMutation.getAmmunition().getIParameterizedMethodTracerSetInvocationObjectMethod());
                    setInvocationObjectMethodCallBuilder.pushLocal(fTracerLocal);
                    setInvocationObjectMethodCallBuilder.pushArgumentByIndex(0);
                    nPrefixedInstructions += setInvocationObjectMethodCallBuilder.callVirtual();
                }

                // Invoke tracer.finishTrace()
				MethodCallBuilder finishTraceBuilder = new MethodCallBuilder(getStack(), instructions, fMutation.getAmmunition().getIMethodTracerFinishTraceMethod());
				finishTraceBuilder.pushLocal(fTracerLocal);
				nPrefixedInstructions += finishTraceBuilder.callVirtual();

                // Pop return value back off of the stack
				if (fMutation.hasNonVoidResult())
				{
					Assertion.melsabexAssert (fReturnResultTempLocal != null);
					instructions.StoreLocal(fReturnResultTempLocal.GetIndex());
					nPrefixedInstructions += 1;	// stloc
					getStack().useNoStack();
				}

				return nPrefixedInstructions;
			}

			/// <summary>
			/// Exactly one instruction, the leave, replaces the ret.
			/// </summary>
			override public int replace(Instructions instructions, CILInstruction matchedInstruction)
			{
				instructions.Branch (BranchOp.leave, fEpilogueLabel);
				getStack().useNoStack();
				return 1;
			}
		}
	}
}
