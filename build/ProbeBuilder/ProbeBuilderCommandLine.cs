using System;
using System.Collections.Generic;

using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.probebuilder
{
	/// <summary>
	/// The probe builder's command line. Each argument is Key=value with a key of
	/// CompilerEnvironment (SourceAssembly, InstrumentedDestAssembly, UserDirectivesFile,
	/// LogLocation, ...); UserDirectivesFile may be given more than once (a .pbd, a .pbl or a
	/// folder of .pbd files), and a key without a value (Verbose) turns its flag on. The
	/// directives are loaded and checked, then the PERWAPI personality's batch compiler writes
	/// the instrumented copy of the assembly. Exit code 0 on success, 1 on an error.
	/// </summary>
	public sealed class ProbeBuilderCommandLine
	{
		private const string kApplicationName = "ProbeBuilder";

		/// <summary>The message of an exception built without one of its own (the localizable
		/// exceptions' base class is an ApplicationException, which then carries its default).</summary>
		private static readonly string sNoOwnMessage = new ApplicationException().Message;

		private ProbeBuilderCommandLine()
		{
		}

		/// <summary>
		/// The exception's message in the words of the bundles (with the file and line of a bad
		/// directive), or its plain message where it carries none. Where the bundles have no text
		/// for the message of the exception or of one of its causes (it comes out as its bare key),
		/// that exception's own message stands in its place where it has one.
		/// </summary>
		private static string describe(Exception e, IStringLocalizer localizer)
		{
			ILocalizableMessage message = ((ILocalizableException) e).ILocalizableException_getLocalizableMessage();
			if (message == null)
			{
				return e.Message;
			}
			string text = message.ILocalizableMessage_getLocalizedMessage(localizer);
			IStringLocalizer keysOnly = new MultipleResourceBundleStringLocalizer(null, null, new string[0], false);
			for (Exception cause = e; cause != null; cause = cause.InnerException)
			{
				ALocalizableException localizable = cause as ALocalizableException;
				ILocalizableMessage causeMessage = (localizable != null) ? localizable.ILocalizableException_getLocalizableMessage() : null;
				if (causeMessage == null)
				{
					continue;
				}
				string bareKey = causeMessage.ILocalizableMessage_getLocalizedMessage(keysOnly);
				string ownMessage = localizable.getInternalMessage();
				if (causeMessage.ILocalizableMessage_getLocalizedMessage(localizer).Equals(bareKey) && ownMessage.Length > 0 && !ownMessage.Equals(sNoOwnMessage))
				{
					text = text.Replace(bareKey, ownMessage);
				}
			}
			return text;
		}

		public static int Main(string[] args)
		{
			IModuleFeedbackChannel feedback = new SystemOutFeedbackChannel(kApplicationName);
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();
			CompilerEnvironment env = new CompilerEnvironment(localizer);
			List<string> directivesFiles = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				int equals = args[i].IndexOf('=');
				string key = (equals < 0) ? args[i] : args[i].Substring(0, equals);
				string value = (equals < 0) ? "true" : args[i].Substring(equals + 1);
				if (key.Equals(CompilerEnvironment.kUserDirectivesFileKey))
				{
					directivesFiles.Add(value);
				}
				else
				{
					env.setProperty(key, value);
				}
			}
			env.setUserDirectivesFiles(directivesFiles.ToArray());

			ICompilerLog log = null;
			try
			{
				env.IValidatable_validate();
				ICompilerPersonality personality = NativePersonality.getNativePersonality();
				log = new DGCompilerLog(env.getLogFilePath(), kApplicationName, localizer, feedback);

				DirectivesFileList directives = new DirectivesFileList(feedback, log, localizer, personality);
				directives.add(env.getUserDirectivesFiles());
				// As in the agent: the required directives (the tracer class mappings, embedded in
				// melsabex.Agent) come after the user's files.
				directives.add(InternalDirectivesLoader.loadRequiredDirectives(personality));
				CompilerSettingsBuilder settingsBuilder = new CompilerSettingsBuilder(feedback, log, localizer, personality);
				directives.applyToSettings(settingsBuilder, log);
				DGCompilerSettings settings = settingsBuilder.generateSettings(log);

				IBatchCompiler compiler = personality.newBatchCompiler(env, settings, new DGFileSettings(env.getCopyItems()), null, log, feedback, localizer);
				compiler.compileAll();
				feedback.info(kApplicationName + ": " + env.getSourceAssembly() + " -> " + env.getInstrumentedDestinationAssembly() + ", log " + env.getLogFilePath());
				return 0;
			}
			catch (Exception e) when (e is ILocalizableException)
			{
				// Directive, list file, validation and compilation errors
				feedback.error(kApplicationName + ": " + describe(e, localizer));
				return 1;
			}
			catch (System.IO.IOException e)
			{
				feedback.error(kApplicationName + ": " + e.Message);
				return 1;
			}
			finally
			{
				if (log != null)
				{
					log.ICompilerLog_close();
				}
			}
		}
	}
}
