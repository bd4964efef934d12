/*
 * Synchronous message service for dynamic instrumentation requests, returning a result object from
 * each call. Instrumentation is added in plain, temporary and permanent forms, each overloaded by
 * how much is given: method and class patterns with a resource name, then tracer type and group,
 * then a label, or a calling method and class pattern pair placed first. It also removes
 * instrumentation, toggles groups, exports directives, assigns labels, saves groups, makes a label
 * permanent, and queries assemblies, classes, methods, calls, instrumentation info, labels, tracer
 * types and groups.
 */
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	public interface IAgentDynamicInstrumentationService : IMessageService
	{
		DynamicInstrumentationResult getDynamicInstrumentationStatus();
		/// <summary>
		/// Plain and temporary adds have a three-argument form with only patterns and resource
		/// name; every permanent add also takes tracer type and group.
		/// </summary>
		InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string resourceName);
		InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		InstrumentationInfoResult addInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName);
		/// <summary>
		/// In the seven-argument overloads the calling method and class patterns come first, ahead
		/// of the target method and class patterns.
		/// </summary>
		InstrumentationInfoResult addInstrumentation(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		InstrumentationInfoResult addTemporaryInstrumentation(string methodPattern, string classPattern, string resourceName);
		InstrumentationInfoResult addTemporaryInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		InstrumentationInfoResult addTemporaryInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName);
		InstrumentationInfoResult addTemporaryInstrumentation(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		InstrumentationInfoResult addPermanentInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		InstrumentationInfoResult addPermanentInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName);
		InstrumentationInfoResult addPermanentInstrumentation(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		InstrumentationInfoResult removeInstrumentation(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		InstrumentationInfoResult removeInstrumentation(string labelName);
		GroupInstrumentationInfoResult setGroupEnabledStatus(string groupName, com.melsabex.dotnetglue.java.lang.BooleanGlue isEnabled);
		DynamicDirectivesResult exportInstrumentation();
		DynamicDirectivesResult exportInstrumentation(string labelName);
		/// <summary>
		/// assignLabel takes labelName third, before resourceName, unlike the add overloads where
		/// the label comes last.
		/// </summary>
		InstrumentationInfoResult assignLabel(string methodPattern, string classPattern, string labelName, string resourceName, string tracerType, string groupName);
		GroupInstrumentationInfoResult saveGroups();
		InstrumentationInfoResult makePermanent(string labelName);
		DynamicInstrumentationResult getPackagesOrAssemblies();
		/// <summary>
		/// getClasses takes a method pattern and getMethods a class pattern, so each query is
		/// narrowed by the other side.
		/// </summary>
		DynamicInstrumentationResult getClasses(string methodPattern);
		DynamicInstrumentationResult getMethods(string classPattern);
		MethodCallsResult getMethodCalls(string methodPattern, string classPattern);
		MethodCallsResult getMethodCalls(string resourceName);
		InstrumentationInfoResult getInstrumentationInfo(string methodPattern, string classPattern);
		InstrumentationInfoResult getInstrumentationInfo(string groupName);
		InstrumentationInfoResult getInstrumentationInfo();
		InstrumentationInfoResult getLabelInstrumentationInfo();
		InstrumentationInfoResult getLabelInstrumentationInfo(string labelName);
		DynamicInstrumentationResult getAvailableTracerTypes(string methodPattern, string classPattern);
		GroupInstrumentationInfoResult getGroups();
	}
}
