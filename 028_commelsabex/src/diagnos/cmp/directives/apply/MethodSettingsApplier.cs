/*
 * Instruments a single method according to the compiler settings. First, the preflight asks the
 * mutator to reject an instrumented method and to prepare. Next, every tracer that passes the
 * class, tracer-group and method checks is merged into one aggregate mutation. After that, the
 * mutations produced by every configured transformation run, and the postflight marks the method
 * as instrumented. A per-class cache line records the class-level results for each tracer
 * position, and it is committed back to the shared cache once all tracers have been checked. apply
 * returns whether any mutation actually ran.
 */
using System;
using com.melsabex.wilyassert;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.methodmatcher;

namespace com.melsabex.diagnos.cmp.directives.apply {
	public class MethodSettingsApplier {
		public MethodSettingsApplier(DGCompilerSettings settings, com.melsabex.diagnos.cmp.log.ICompilerLog log,
			MethodSpanningCache cache, com.melsabex.util.classfile.IModeledMethod targetMethod,
			IMethodMutator targetMethodMutator) {
			// A log is required because skipped methods, skipped classes and traced methods are
			// all reported through it.
			Assertion.melsabexAssert(log != null);

			fSettings = settings;
			fLog = log;
			fMethodSpanningCache = cache;

			fTargetClass = targetMethod.getModeledClass();
			fTargetMethod = targetMethod;
			fTargetMethodMutator = targetMethodMutator;

			fModifiedAnything = false;
		}

		private void noticeModification() {
			fModifiedAnything = true;
		}

		private bool modifiedAnything() {
			return fModifiedAnything;
		}

		/// <summary>
		/// Tracers are applied before transformations, and postflight runs only if no earlier step
		/// threw, so a failed method is never marked as instrumented.
		/// </summary>
		public virtual bool apply() {
			preflight();

			applyTracerMutations();
			applyTransformationDrivenMutations();

			postflight();

			return modifiedAnything();
		}

		private void preflight() {
			checkIfShouldSkipMethod(fTargetClass, fTargetMethod);
			fTargetMethodMutator.throwIfAlreadyInstrumented(fTargetMethod);
			fTargetMethodMutator.preflight(fSettings, fTargetMethod);
		}

		private void postflight() {
			fTargetMethodMutator.markInstrumented(fSettings, fTargetMethod);
		}

		private void checkIfShouldSkipMethod(com.melsabex.util.classfile.IModeledClass modeledClass,
			com.melsabex.util.classfile.IModeledMethod modeledMethod) {
		}

		/// <summary>
		/// Runs the mutations in array order. Being static, it does not set the modification flag
		/// of any applier.
		/// </summary>
		public static void executeBatchMutations(IMutation[] mutations) {
			for (int i = 0; i < mutations.Length; i++) {
				mutations[i].mutate();
			}
		}

		/// <summary>
		/// Every transformation generates its mutations before any of them runs, so each
		/// transformation sees the method as it was after tracing. Each mutation that runs counts
		/// as a modification, and an empty list leaves the flag unchanged.
		/// </summary>
		private void applyTransformationDrivenMutations() {
			ListGlue mutationList = new ArrayListGlue();
			IteratorGlue transformationsIterator = fSettings.getTransformationsIterator();

			while (transformationsIterator.hasNext()) {
				ITransformation transformation = (ITransformation) transformationsIterator.next();
				IMutation[] newMutations = transformation.generateMutations(fSettings, fTargetMethod,
					fTargetMethodMutator);
				appendToList(mutationList, newMutations);
			}

			IteratorGlue mutationsIterator = mutationList.iterator();

			while (mutationsIterator.hasNext()) {
				IMutation thisMutation = (IMutation) mutationsIterator.next();
				thisMutation.mutate();
				noticeModification();
			}
		}

		private static void appendToList(ListGlue target, Object[] newElements) {
			for (int i = 0; i < newElements.Length; i++) {
				target.add(newElements[i]);
			}
		}

		private void applyTracerMutations() {
			ListGlue tracers = null;

			tracers = analyzeSettingsAndLogAndComputeTracers();

			mutateForTracers(tracers);

		}

		/// <summary>
		/// The cache line is sized by the number of tracers, and nextPosition is each tracer's
		/// index in settings order.
		/// </summary>
		private ListGlue analyzeSettingsAndLogAndComputeTracers() {
			ListGlue tracers = null;

			tracers = new ArrayListGlue();

			IMethodSpanningCacheLine cacheLine = fMethodSpanningCache.getCacheLine(fTargetClass,
				fSettings.getTracersCount());
			IteratorGlue tracersIterator = fSettings.getTracersIterator();
			int nextPosition = 0;

			while (tracersIterator.hasNext()) {
				MethodTracer thisTracer = (MethodTracer) tracersIterator.next();
				bool classSkip;

				// The position is passed to the cache line so that its per-tracer slot lines up
				// with this tracer. This applier is passed along as well.
				classSkip = cacheLine.shouldSkipClassForTracerGroup(thisTracer.getTracerGroup(), this, nextPosition);
				if (classSkip == false) {
					bool matches;
					matches = cacheLine.doesTracerMatchClass(thisTracer, nextPosition);
					if (matches == true) {
						IMethodMatcher methodMatcher = thisTracer.getMethodMatcher();

						// The method-level skip checks run before the tracer's method matcher, so
						// a method excluded by its tracer group or by the per-class skip list is
						// never matched.
						if (shouldSkipMethodInClassForTracerGroup(fLog, fTargetClass, fTargetMethod,
							    thisTracer.getTracerGroup()) == false &&
						    shouldSkipMethodForClass(fLog, fTargetClass, fTargetMethod) == false) {

							bool methodMatches = methodMatcher.IMethodMatcher_matches(fTargetMethod);
							if (methodMatches == true) {
								tracers.add(thisTracer);
							}
						}
					}
				}
				// The position advances for every tracer, skipped or not. For example, the third
				// tracer always uses slot 2 even when the first two were skipped.
				nextPosition += 1;
			}

			// The cache line is committed even when no tracer matched, so later methods of the
			// same class can reuse the results.
			fMethodSpanningCache.commitCacheLine(fTargetClass, cacheLine);

			return tracers;
		}

		private void mutateForTracers(ListGlue tracers) {
			// Methods without bytecode, and methods with no matching tracer, are left untouched.
			if ((fTargetMethod.hasBytecode() == true) && (tracers.isEmpty() == false)) {
				DGAggregateMethodTracer aggregateTracer;

				aggregateTracer = MethodTracerAggregator.aggregate(tracers);

				IMutation transactionMutation = aggregateTracer.newMutation(fTargetMethodMutator, fTargetMethod);

				try {
					transactionMutation.mutate();
					noticeModification();
					fLog.ICompilerLog_logMethodTraced(fTargetMethod);
					aggregateTracer.logAggregateMethodTracer(fLog, fTargetMethod);
				}
				catch (DGMethodSkippedException) {
					fLog.ICompilerLog_logSkippedMethod(fTargetMethod.getModeledClass().getClassName(),
						fTargetMethod.getMethodName());
				}
				catch (System.IO.IOException e) {
					// The I/O error is written to the log and then propagates, which stops apply
					// before the postflight.
					fLog.ICompilerLog_logMessage(e.Message);
					throw e;
				}
			}
		}


		/// <summary>
		/// The skip list is a map from class name to a set of method matchers. The method is
		/// skipped as soon as any matcher accepts it. If there is no map, or no entry for this
		/// class, the method is not skipped.
		/// </summary>
		private bool shouldSkipMethodForClass(com.melsabex.diagnos.cmp.log.ICompilerLog log,
			IModeledClass targetClass, IModeledMethod method) {
			MapGlue classes = fSettings.getFilter().getSkipMethodsForClasses();
			bool skipMethod = false;

			if (classes != null) {
				SetGlue methods = (SetGlue) classes.getValue((Object) targetClass.getClassName());
				if (methods != null) {
					IteratorGlue iterator = methods.iterator();
					while (iterator.hasNext() && !skipMethod) {
						IMethodMatcher matcher = (IMethodMatcher) iterator.next();
						skipMethod = matcher.IMethodMatcher_matches(method);

					}
				}
			}
			return skipMethod;
		}

		public virtual bool shouldSkipClassForTracerGroup(TracerGroup tracerGroup) {
			return shouldSkipClassForTracerGroup(fLog, fTargetClass, tracerGroup);
		}

		/// <summary>
		/// With no tracer group, the class is not skipped. A disabled group skips the class without
		/// logging. An enabled group that excludes the class logs the group's name and skips it.
		/// </summary>
		private static bool shouldSkipClassForTracerGroup(ICompilerLog log,
			IModeledClass theClass, TracerGroup tracerGroup) {
			bool skip = false;

			if (tracerGroup != null) {
				if (tracerGroup.isEnabled()) {
					if (tracerGroup.shouldSkipInstrumentationInClass(theClass)) {
						log.ICompilerLog_logSkippedClassForFlag(tracerGroup.getName().getName());
						skip = true;
					}
				}
				else {
					skip = true;
				}
			}

			return skip;

		}


		private bool shouldSkipMethodInClassForTracerGroup(ICompilerLog log, IModeledClass theClass,
			IModeledMethod theMethod, TracerGroup tracerGroup) {
			// The class-level check is turned off here because the tracer loop has already asked
			// the cache line whether to skip the class for this group.
			return shouldSkipMethodInClassForTracerGroup(log, theClass, theMethod, false, tracerGroup);
		}

		private bool shouldSkipMethodInClassForTracerGroup(ICompilerLog log, IModeledClass theClass,
			IModeledMethod theMethod, bool checkClass, TracerGroup tracerGroup) {
			bool skip = false;

			if (tracerGroup != null) {
				if (tracerGroup.isEnabled()) {
					if (checkClass && tracerGroup.shouldSkipInstrumentationInClass(theClass)) {
						log.ICompilerLog_logSkippedClassForFlag(tracerGroup.getName().getName());
						skip = true;
					}

					if (!skip) {
						bool tracerGroupMatchedClass = tracerGroup.shouldSkipInstrumentationInClassForMethod(
							theClass, theMethod);

						bool tracerGroupMatchedMethod = tracerGroup.shouldSkipFlaggedMethod(theMethod);

						// The method is skipped when the group excludes it within this class or
						// when the group flags the method itself.
						skip = tracerGroupMatchedClass || tracerGroupMatchedMethod;
					}
				}
				else {
					skip = true;
				}
			}

			return skip;
		}

		private DGCompilerSettings fSettings;
		private com.melsabex.diagnos.cmp.log.ICompilerLog fLog;
		private MethodSpanningCache fMethodSpanningCache;
		private IMethodMutator fTargetMethodMutator;
		private com.melsabex.util.classfile.IModeledMethod fTargetMethod;
		private com.melsabex.util.classfile.IModeledClass fTargetClass;

		/// <summary>
		/// Set by each mutation that runs, and returned by apply.
		/// </summary>
		private bool fModifiedAnything;
	}
}
