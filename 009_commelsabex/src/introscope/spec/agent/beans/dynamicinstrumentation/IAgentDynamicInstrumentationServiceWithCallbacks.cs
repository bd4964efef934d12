/*
 * Callback-based counterpart of the synchronous dynamic instrumentation service: every method
 * takes a notification object as its first argument and returns a Callback instead of a result.
 * The notification type follows the result kind: InstrumentationInfoNotification for adds,
 * removes, labels and info queries, GroupInstrumentationInfoNotification for group calls,
 * DynamicDirectivesNotification for export, MethodCallsNotification for call lookups, and
 * DynamicInstrumentationNotification for status, assembly, class, method and tracer-type queries.
 * Beyond the synchronous set it adds bulk forms that remove or export by a list of labels and set
 * the enabled status of many groups from a map.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	public interface IAgentDynamicInstrumentationServiceWithCallbacks : IMessageService
	{
		Callback getDynamicInstrumentationStatus(DynamicInstrumentationNotification callback);
		Callback addInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName);
		Callback addInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		Callback addInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName);
		Callback addInstrumentation(InstrumentationInfoNotification callback, string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName);
		Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName);
		Callback addTemporaryInstrumentation(InstrumentationInfoNotification callback, string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		Callback addPermanentInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		Callback addPermanentInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName);
		/// <summary>
		/// Unlike the synchronous service, this calling-pattern permanent overload also takes a
		/// label name as its last argument.
		/// </summary>
		Callback addPermanentInstrumentation(InstrumentationInfoNotification callback, string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName);
		Callback removeInstrumentation(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName);
		Callback removeInstrumentation(InstrumentationInfoNotification callback, string labelName);
		/// <summary>
		/// Takes a ListGlue of labels where the overload above takes a single labelName.
		/// </summary>
		Callback removeInstrumentation(InstrumentationInfoNotification callback, ListGlue labels);
		Callback setGroupEnabledStatus(GroupInstrumentationInfoNotification callback, string groupName, BooleanGlue isEnabled);
		/// <summary>
		/// Takes a MapGlue in place of one group name and BooleanGlue, so several groups can be set
		/// in one call.
		/// </summary>
		Callback setGroupEnabledStatus(GroupInstrumentationInfoNotification callback, MapGlue groupNamesEnabledStatus);
		Callback exportInstrumentation(DynamicDirectivesNotification callback);
		Callback exportInstrumentation(DynamicDirectivesNotification callback, string labelName);
		Callback exportInstrumentation(DynamicDirectivesNotification callback, ListGlue labels);
		/// <summary>
		/// As in the synchronous form, labelName comes before resourceName here.
		/// </summary>
		Callback assignLabel(InstrumentationInfoNotification callback, string methodPattern, string classPattern, string labelName, string resourceName, string tracerType, string groupName);
		Callback saveGroups(GroupInstrumentationInfoNotification callback);
		Callback makePermanent(InstrumentationInfoNotification callback, string labelName);
		Callback getPackagesOrAssemblies(DynamicInstrumentationNotification callback);
		Callback getClasses(DynamicInstrumentationNotification callback, string methodPattern);
		Callback getMethods(DynamicInstrumentationNotification callback, string classPattern);
		Callback getMethodCalls(MethodCallsNotification callback, string methodPattern, string classPattern);
		Callback getMethodCalls(MethodCallsNotification callback, string resourceName);
		Callback getInstrumentationInfo(InstrumentationInfoNotification callback, string methodPattern, string classPattern);
		Callback getInstrumentationInfo(InstrumentationInfoNotification callback, string groupName);
		Callback getInstrumentationInfo(InstrumentationInfoNotification callback);
		Callback getLabelInstrumentationInfo(InstrumentationInfoNotification callback);
		Callback getLabelInstrumentationInfo(InstrumentationInfoNotification callback, string labelName);
		Callback getAvailableTracerTypes(DynamicInstrumentationNotification callback, string methodPattern, string classPattern);
		Callback getGroups(GroupInstrumentationInfoNotification callback);
	}
}
