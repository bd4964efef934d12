/*
 * Picks the one trace reporter the agent will use. At construction it walks the plugin types that
 * the AgentPluginLoader base supplies for the "tracereporter" plugin type and creates each one
 * with the agent. It keeps the first instance whose Enabled is true. Any exception during this
 * search goes to the feedback channel and leaves no active reporter, so getActiveTraceReporter can
 * return null.
 */
using System;
using DynamicClassLookup = com.melsabex.introscope.agent.extension.DynamicClassLookup;
using DuplicateDynamicClassException = com.melsabex.introscope.agent.extension.DuplicateDynamicClassException;
using ExtensionUtilities = com.melsabex.util.extension.ExtensionUtilities;
using ITraceReporterFramework = com.melsabex.introscope.agent.trace.common.ITraceReporterFramework;
using AInstrumentationHelper = com.melsabex.introscope.agent.transformer.dynamic.AInstrumentationHelper;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IValidationFeedbackChannel = com.melsabex.util.feedback.IValidationFeedbackChannel;
using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;

namespace com.melsabex.introscope.agent.trace{
	internal class TraceReporterFrameworkLoader:AgentPluginLoader<ITraceReporterFramework> {
		private const string kPluginType = "tracereporter";
		private const int kCurrentPluginVersion = 1;
		
		private IValidationFeedbackChannel fValidationFeedbackChannel;
		private ITraceReporterFramework fActiveReporter;
		
		//--
		
		public TraceReporterFrameworkLoader(IAgent agent):base(agent, kPluginType, kCurrentPluginVersion) {
			// The validation channel is set only in validate mode; otherwise it stays null and
			// logErrorValidationFeedback does nothing.
			if (AInstrumentationHelper.isValidate())
				fValidationFeedbackChannel = AInstrumentationHelper.getValidationFeedbackChannel();
			try {
				// The reporter is resolved once, here; later calls to getActiveTraceReporter
				// return this cached value.
				fActiveReporter = loadActiveTraceReporterFromPlugin();
			} catch (System.Exception e) {
				getFeedback().error(e);
			}
		}
		
		//--
		
		public ITraceReporterFramework getActiveTraceReporter() {
			return fActiveReporter;
		}
		
		//--
		
		private ITraceReporterFramework loadActiveTraceReporterFromPlugin() {
			ITraceReporterFramework activeReporter = null;
			// The order of PluginTypes decides which reporter wins when several are enabled. Types
			// after the first enabled one are never created.
			foreach (Type reporterClass in PluginTypes) {
				ITraceReporterFramework reporterCandidate = createInstance(reporterClass, new object[]{getAgent()});
				// createInstance can return null; such types are skipped without any feedback.
				if (reporterCandidate != null) {
					if (reporterCandidate.Enabled) {
						getFeedback().info("Loaded Trace Reporter " + reporterCandidate.GetType());
						activeReporter = reporterCandidate;
						//break away from the reporter search
						break;
					} else {
						getFeedback().info("Ignoring Trace Reporter " + reporterCandidate);
					}
				}
			}
			// Null when no plugin type yields an enabled instance, including when there are no
			// plugin types at all.
			return activeReporter; 
		}
		
		private void logErrorValidationFeedback(string message, System.Exception cause) {
			if (fValidationFeedbackChannel != null) {
				fValidationFeedbackChannel.error(message, cause);
			}
		}
	}
}
