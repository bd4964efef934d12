/*
 * Gives the SharePoint monitor one static entry point to the agent. It exposes the agent with its
 * feedback channel, string localizer and indexed properties, plus a shared logger that tolerates a
 * missing agent, a GUID source, and helpers for warnings and stack-trace text. Logger hands out a
 * single ProtectedLogger, which looks up the agent's channel again on every call and does nothing
 * when the agent is unavailable. dumpStackTrace writes an exception into a private in-memory
 * writer and returns the captured text. No setup call is needed; the static fields are created
 * when the class is first used.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.introscope.agent;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.util
{
	public class IntroscopeLog {
		private const String kLineSeparatorPropertyName = "line.separator";
    	/// <summary>
    	/// Exposed through Module for callers to pass into the module-taking logger overloads;
    	/// ProtectedLogger never adds it on its own.
    	/// </summary>
    	private static readonly Module kModule = new Module("SPMonitorAgent");
		
		/// <summary>
		/// One shared instance backs Logger. It holds no channel reference, so it stays usable
		/// while the agent is missing and starts forwarding once a lookup succeeds.
		/// </summary>
		private static ProtectedLogger sLogger = new ProtectedLogger();

		/// <summary>
		/// Fetched once when the class loads; GlobalUniqueID draws every key from this instance.
		/// </summary>
		private static GUIDGenerator sGlobalIDGenerator = GUIDGenerator.getInstance();

		public static Module Module
		{
    	    get { return kModule; }
		}

		/// <summary>
		/// Not cached: each access calls AgentShim.getAgent() again, so every accessor below
		/// repeats the lookup. ProtectedLogger catches AgentNotAvailableException from this chain;
		/// the other accessors let it reach their callers.
		/// </summary>
		public static IAgent Agent
		{
			get
			{
				return AgentShim.getAgent();
			}
		}

		/// <summary>
		/// Returns the agent's channel as is, with no null guard, unlike Logger, which wraps the
		/// same lookup.
		/// </summary>
		public static IModuleFeedbackChannel getAgentLogger()
		{
			return Agent.IAgent_getModuleFeedback();
		}

		public static IStringLocalizer AgentStringLocalizer
		{
			get 
			{
				return Agent.IAgent_getStringLocalizer();
			}
		}

		public static IndexedProperties AgentConfiguration
		{
			get 
			{
				return Agent.IAgent_getIndexedProperties(); 
			}
		}

		/// <summary>
		/// Collects written text in a growable char array instead of the underlying stream, so
		/// dumpStackTrace can read it back as a string. Only the Write and WriteLine overloads
		/// declared here go to the array.
		/// </summary>
		private class StackTracePrintStream : StreamWriter
		{
			/// <summary>
			/// Taken from Environment.NewLine, so WriteLine ends lines the platform's way.
			/// </summary>
			private char[] fLineSeparator = Environment.NewLine.ToCharArray();

			/// <summary>
			/// Count of chars written so far, and the next write position; String returns exactly
			/// this many chars.
			/// </summary>
			private int fCursor;
			private char[] fChars;
			/// <summary>
			/// Capacity of fChars. growBuffer keeps the two equal.
			/// </summary>
			private int fCharCount;

			public virtual String String
			{
				get
				{
					// Returns only the written prefix. Spare capacity past fCursor is never
					// included.
					return new String(fChars, 0, fCursor);
				}
			}

			/// <summary>
			/// The stream exists only because the StreamWriter constructor needs one. initialSize
			/// must be positive, because growBuffer doubles it and a zero capacity would never
			/// grow.
			/// </summary>
			public StackTracePrintStream(System.IO.Stream dummy, int initialSize) : base(dummy)
			{
				fCursor = 0;
				fChars = new char[initialSize];
				fCharCount = initialSize;
			}

			public override void Write(char[] data)
			{
				// Doubles until the data fits. Example: capacity 1024 with 1000 used, writing 100
				// chars gives 1100 > 1024, so one doubling to 2048.
				while (fCursor + data.Length > fCharCount)
				{
					growBuffer();
				}
				Array.Copy(data, 0, fChars, fCursor, data.Length);
				fCursor += data.Length;
			}

			public override void Write(String s)
			{
				// A null string is written as the four chars "null".
				if (s == null) s = "null";

				int length = s.Length;
				while (fCursor + length > fCharCount)
				{
					growBuffer();
				}
				// Copies length chars of s into fChars starting at fCursor. The loop above has
				// already made room for them.
				SupportClass.GetCharsFromString(s, 0, length, fChars, fCursor);
				fCursor += length;
			}

			public override void Write(Object obj)
			{
				// Convert.ToString returns an empty string for a null object, so a null object
				// writes nothing, while a null string writes "null".
				Write(Convert.ToString(obj));
			}

			public override void WriteLine(char[] data)
			{
				Write(data);
				printSeparator();
			}

			public override void WriteLine(String s)
			{
				Write(s);
				printSeparator();
			}

			public override void WriteLine(Object obj)
			{
				Write(obj);
				printSeparator();
			}

			public override void WriteLine()
			{
				printSeparator();
			}

			private void printSeparator()
			{
				// Goes through Write(char[]), so the separator also triggers buffer growth when
				// needed.
				Write(fLineSeparator);
			}

			private void growBuffer()
			{
				// Doubling keeps growth cheap: 1024 becomes 2048, then 4096. The old contents are
				// copied to the front of the new array.
				int newSize = fCharCount * 2;
				char[] newBuffer = new char[newSize];
				Array.Copy(fChars, 0, newBuffer, 0, fCharCount);
				fCharCount = newSize;
				fChars = newBuffer;
			}

			public virtual void reset()
			{
				// Keeps the array and its old chars. Later writes overwrite them, and String
				// ignores anything past the cursor.
				fCursor = 0;
			}

			/// <summary>
			/// Left empty so nothing is pushed to the base stream; the text lives only in fChars.
			/// </summary>
			public override void Flush()
			{
			}
		}

		/// <summary>
		/// Implements the feedback channel by forwarding each call to the agent's current channel.
		/// When no channel can be obtained, the void members do nothing, the level and name getters
		/// return null, and the enabled checks return false. Callers never have to handle an
		/// unavailable agent.
		/// </summary>
		class ProtectedLogger 
			: IModuleFeedbackChannel
			{
				/// <summary>
				/// Synchronized locks on this instance, and sLogger is the only instance, so
				/// concurrent lookups run one at a time. The forwarded call runs after the lock is
				/// released.
				/// </summary>
				[MethodImpl(MethodImplOptions.Synchronized)]
				private IModuleFeedbackChannel getFeedbackChannel()
				{
					IModuleFeedbackChannel feedbackChannel = null;
					try  
					{
						feedbackChannel = IntroscopeLog.getAgentLogger();
					}
					catch(AgentNotAvailableException )
					{
					}
					// Stays null when the agent is unavailable; every caller checks for null
					// before forwarding.
					return feedbackChannel;
				}

				public void setApplicationName(SeverityLevel level, Module module)
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.setLevel(level, module);
					}

				}
				public void setLevel(SeverityLevel level, Module module) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.setLevel(level, module);
					}
				}
				public SeverityLevel getLevel(Module module)
				{
					// Callers can get null here, not only from the agent: this is the result when
					// no channel is available.
					SeverityLevel level = null;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						level = feedbackChannel.getLevel(module);
					}
					return level;
				}
				public SeverityLevel getEffectiveLevel(Module module)
				{
					SeverityLevel level = null;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						level = feedbackChannel.getEffectiveLevel(module);
					}
					return level;
				}
				public string getApplicationName()
				{
					String appName = null;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						appName = feedbackChannel.getApplicationName();
					}
					return appName;
				}
				public string getModuleName()
				{
					String moduleName = null;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						moduleName = feedbackChannel.getModuleName();
					}
					return moduleName;
				}
				public bool isVerboseEnabled()
				{
					// Defaulting to false makes guarded logging skip its work while the agent is
					// missing.
					bool verboseEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						verboseEnabled = feedbackChannel.isVerboseEnabled();
					}
					return verboseEnabled;

				}
				public bool isDebugEnabled()
				{
					bool debugEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						debugEnabled = feedbackChannel.isDebugEnabled();
					}
					return debugEnabled;
				}
				public bool isTraceEnabled()
				{
					bool traceEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						traceEnabled = feedbackChannel.isDebugEnabled();
					}
					return traceEnabled;
				}
				public bool isErrorEnabled(Module module)
				{
					bool errorEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						errorEnabled = feedbackChannel.isErrorEnabled(module);
					}
					return errorEnabled;
				}
				public bool isWarningEnabled(Module module)
				{
					bool warningEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						warningEnabled = feedbackChannel.isWarningEnabled(module);
					}
					return warningEnabled;
				}
				public bool isInfoEnabled(Module module)
				{
					bool infoEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						infoEnabled = feedbackChannel.isInfoEnabled(module);
					}
					return infoEnabled;
				}
				public bool isVerboseEnabled(Module module)
				{
					bool verboseEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						verboseEnabled = feedbackChannel.isVerboseEnabled(module);
					}
					return verboseEnabled;
				}
				public bool isDebugEnabled(Module module)
				{
					bool debugEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						debugEnabled = feedbackChannel.isDebugEnabled(module);
					}
					return debugEnabled;
				}
				public bool isTraceEnabled(Module module)
				{
					bool traceEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						traceEnabled = feedbackChannel.isTraceEnabled(module);
					}
					return traceEnabled;
				}
				/// <summary>
				/// Returns false without an agent, whatever the severity asked about.
				/// </summary>
				public bool isLogEnabled(SeverityLevel severityLevel, Module module)
				{
					bool logEnabled = false;
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						logEnabled = feedbackChannel.isLogEnabled(severityLevel, module);
					}
					return logEnabled;
				}
				/// <summary>
				/// All of the forwarding members below follow this lookup, null check and call
				/// pattern, with the same arguments in the same order.
				/// </summary>
				public void debug(String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.debug(string_Renamed);
					}
				}
				public void debug(String string_Renamed, Exception throwable)
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.debug(string_Renamed, throwable);
					}
				}
				public void debug(Module module, String string_Renamed)
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.debug(module, string_Renamed);
					}
				}
				public void debug(Exception throwable)
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.debug(throwable);
					}
				}
				public void debug(Module module, String string_Renamed, Exception throwable) {
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.debug(module, string_Renamed, throwable);
					}
				}
		
				public void verbose(Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.verbose(throwable);
					}
				}
				public void verbose(String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.verbose(string_Renamed);
					}
				}
				public void verbose(String string_Renamed, Exception throwable)
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.verbose(string_Renamed, throwable);
					}
				}
				public void verbose(Module module,String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.verbose(module, string_Renamed);
					}
				}
				public void verbose(Module module,String string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.verbose(module, string_Renamed, throwable);
					}
				}
				public void error(Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.error(throwable);
					}
				}
				public void error(String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.error(string_Renamed);
					}
				}
				public void error(String string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.error(string_Renamed, throwable);
					}
				}
				public void error(Module module,String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.error(module, string_Renamed);
					}
				}
				public void error(Module module,String string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.error(module, string_Renamed, throwable);
					}
				}
				public void warn(String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.warn(string_Renamed);
					}
				}
				public void warn(String string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.warn(string_Renamed, throwable);
					}
				}
				public void warn(Module module,String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.warn(module, string_Renamed);
					}
				}
				public void warn(Module module,String string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.warn(module, string_Renamed, throwable);
					}
				}
				public void info(String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.info(string_Renamed);
					}
				}
				public void info(String string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.info(string_Renamed, throwable);
					}
				}
				public void info(Module module,String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.info(module, string_Renamed);
					}
				}
				public void info(Module module,String string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.info(module, string_Renamed, throwable);
					}
				}
				public void log(SeverityLevel severityLevel,String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.log(severityLevel, string_Renamed);
					}
				}
				public void log(SeverityLevel severityLevel,String string_Renamed,Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.log(severityLevel, string_Renamed, throwable);
					}
				}
				public void log(SeverityLevel severityLevel,Module module,String string_Renamed)
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.log(severityLevel, module, string_Renamed);
					}
				}
				public void log(SeverityLevel severityLevel,Module module,String string_Renamed,Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.log(severityLevel, module, string_Renamed, throwable);
					}
				}
				/// <summary>
				/// Forwarded as is; without a channel the immediate message is dropped just like an
				/// ordinary one.
				/// </summary>
				public void logImmediate(SeverityLevel severityLevel,Module module,String string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.logImmediate(severityLevel, module, string_Renamed);
					}
				}
				public void logImmediate(SeverityLevel severityLevel, Module module, String string_Renamed,Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (feedbackChannel != null)
					{
						feedbackChannel.logImmediate(severityLevel, module, string_Renamed, throwable);
					}
				}

				public void trace(string arg0)
				{
					return;
				}

				/// <summary>
				/// Both module-taking trace overloads forward like the other levels.
				/// </summary>
				public void trace(Module module, string string_Renamed) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (null != feedbackChannel)
					{
						feedbackChannel.trace(module, string_Renamed);
					}
				}
				public void trace(Module module, string string_Renamed, Exception throwable) 
				{
					IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
					if (null != feedbackChannel)
					{
						feedbackChannel.trace(module, string_Renamed, throwable);
					}
				}

		}
		/// <summary>
		/// Typed as the interface so callers can use this wrapper wherever the agent's own channel
		/// is expected.
		/// </summary>
		public static IModuleFeedbackChannel Logger
		{
    	    get { return sLogger; }
		}
		
		/// <summary>
		/// Not a stored ID: each read calls generateKey() and returns a new key.
		/// </summary>
		public static String GlobalUniqueID {
			get {
    			return sGlobalIDGenerator.generateKey();
			}
		}

		/// <summary>
		/// Uses the given agent directly rather than Logger, so nothing here absorbs a failing
		/// agent lookup. The message is always logged at warn level with the localized text for
		/// localizedKey.
		/// </summary>
		public static void handleError(IAgent agent, String localizedKey, Exception t)
		{
			// The exception is attached only when verbose logging is on; otherwise only the
			// localized message is written.
			if (agent.IAgent_getModuleFeedback().isVerboseEnabled())
				agent.IAgent_getModuleFeedback().warn(agent.IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString(localizedKey), t);
			else
				agent.IAgent_getModuleFeedback().warn(agent.IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString(localizedKey));
		}


		/// <summary>
		/// Same localized warning as above, for callers that have no exception to report.
		/// </summary>
		public static void handleError(IAgent agent, String localizedKey)
		{
			agent.IAgent_getModuleFeedback().warn(agent.IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString(localizedKey));
		}
		
		/// <summary>
		/// Returns the stack-trace text that SupportClass.WriteStackTrace writes for bomb, taken
		/// from a fresh in-memory writer per call, so concurrent calls never share a buffer.
		/// </summary>
		public static String dumpStackTrace(Exception bomb)
		{
			// 1024 chars is only the starting capacity; longer traces double the buffer as they
			// are written.
			StackTracePrintStream fStream = new StackTracePrintStream(new System.IO.MemoryStream(), 1024);
            SupportClass.WriteStackTrace(bomb, fStream);
			// Read straight from the char buffer. Flush is empty, so the MemoryStream stays
			// untouched.
			return fStream.String;
		}
	}
	
}
