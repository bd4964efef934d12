// Stand-in for the central server (outside this project): the one dynamic-instrumentation request
// its user makes of an agent (option --di of ServerStandIn.exe).
using System;
using System.Collections.Generic;
using System.Threading;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.util.tree;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// --di CALLING-CLASS CALLING-METHOD CLASS METHOD: once an agent offers its dynamic
	/// instrumentation service (the agent's AgentDynamicInstrumentationBean enters
	/// IAgentDynamicInstrumentationServiceWithCallbacks in the registry under its name), the stand-in
	/// asks it, once, to add a directive tracing the calls of METHOD of CLASS made in CALLING-METHOD
	/// of CALLING-CLASS, with the default tracer, in the default group, and prints each result the
	/// agent sends back. Methods are named with their signature, as the agent names them
	/// ("Add;[mscorlib]System.Int32([mscorlib]System.Int32,[mscorlib]System.Int32)").
	/// With --di-permanent LABEL it then asks, once the first result is in, for the same directive
	/// as a permanent one under LABEL (addPermanentInstrumentation), again every five seconds while
	/// the agent answers that it is busy (until its status is refreshed after the first request);
	/// the agent writes the label's directives to dynamic/LABEL.pbd beside its profile.
	/// </summary>
	public sealed class StandInDynamicInstrumentation
	{
		/// <summary>The resource name the agent's own dynamic directives carry (DatabaseQueryDelegate).</summary>
		private const string kResourceName = "DynamicInstrument|{classname}|{method}";

		private string fCallingClassPattern;
		private string fCallingMethodPattern;
		private string fClassPattern;
		private string fMethodPattern;
		private string fLabel;
		private StandInServer fServer;
		private HashSet<string> fAsked = new HashSet<string>();

		/// <summary>Takes --di and its values out of the arguments; returns the rest.</summary>
		public string[] parse(string[] args)
		{
			List<string> rest = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--di" && i + 4 < args.Length)
				{
					fCallingClassPattern = args[++i];
					fCallingMethodPattern = args[++i];
					fClassPattern = args[++i];
					fMethodPattern = args[++i];
				}
				else if (args[i] == "--di-permanent" && i + 1 < args.Length)
				{
					fLabel = args[++i];
				}
				else
				{
					rest.Add(args[i]);
				}
			}
			return rest.ToArray();
		}

		/// <summary>Watches the server's registry for the agents' dynamic instrumentation services.</summary>
		public void start(StandInServer server)
		{
			if (fClassPattern == null)
			{
				return;
			}
			fServer = server;
			server.getRegistry().setEntryAddedListener(entryAdded);
		}

		private void entryAdded(DirectoryPath path, RegistryEntry entry)
		{
			if (!typeof(IAgentDynamicInstrumentationServiceWithCallbacks).FullName.Equals(entry.getProperty(MessageService.kRegistryInterfaceProperty)))
			{
				return;
			}
			lock (fAsked)
			{
				if (!fAsked.Add(path.getPathString()))
				{
					return;
				}
			}
			// Off the registry call, which the agent is still waiting on.
			Thread request = new Thread(() => addInstrumentation(path, entry));
			request.IsBackground = true;
			request.Name = "Server Stand-in Dynamic Instrumentation";
			request.Start();
		}

		private void addInstrumentation(DirectoryPath path, RegistryEntry entry)
		{
			try
			{
				fServer.print("Dynamic instrumentation service offered at " + path.getPathString());
				fServer.print("Asking for a directive: calls of " + fClassPattern + " " + fMethodPattern + " in " + fCallingClassPattern + " " + fCallingMethodPattern);
				MessageServiceClient client = new MessageServiceClient(fServer.getPostOffice(), typeof(IAgentDynamicInstrumentationServiceWithCallbacks), entry.getAddress());
				IAgentDynamicInstrumentationServiceWithCallbacks service = (IAgentDynamicInstrumentationServiceWithCallbacks) client.proxyInterface();
				PrintedResult printed = new PrintedResult(fServer);
				InstrumentationInfoNotification notification = InstrumentationInfoNotification.getInstance(fServer.getPostOffice(), printed);
				service.addInstrumentation(notification, fCallingMethodPattern, fCallingClassPattern, fMethodPattern, fClassPattern, kResourceName, null, IDynamicInstrumentationImplementationConstants_Fields.kDefaultGroup);
				if (fLabel != null && printed.fResult.WaitOne(30000))
				{
					for (int tries = 0; tries < 12; tries++)
					{
						fServer.print("Asking to make it permanent under label " + fLabel);
						printed = new PrintedResult(fServer);
						notification = InstrumentationInfoNotification.getInstance(fServer.getPostOffice(), printed);
						service.addPermanentInstrumentation(notification, fCallingMethodPattern, fCallingClassPattern, fMethodPattern, fClassPattern, kResourceName, null, IDynamicInstrumentationImplementationConstants_Fields.kDefaultGroup, fLabel);
						if (!printed.fResult.WaitOne(30000) || printed.fStatus != DynamicInstrumentationResult.kAgentBusy)
						{
							break;
						}
						Thread.Sleep(5000);
					}
				}
			}
			catch (Exception e)
			{
				fServer.print("Dynamic instrumentation request failed: " + e);
			}
		}

		/// <summary>Prints each result: its status and each directive it describes.</summary>
		private sealed class PrintedResult : AInstrumentationInfoNotification
		{
			private StandInServer fServer;
			/// <summary>Set once a result is printed.</summary>
			internal ManualResetEvent fResult = new ManualResetEvent(false);
			internal int fStatus;

			public PrintedResult(StandInServer server)
			{
				fServer = server;
			}

			public override void executeOnResult(InstrumentationInfoResult result)
			{
				fServer.print("Dynamic instrumentation result: " + result.getErrorStatus());
				com.melsabex.dotnetglue.java.util.IteratorGlue infos = result.getInstrumentationInfos().iterator();
				while (infos.hasNext())
				{
					InstrumentationInfo info = (InstrumentationInfo) infos.next();
					fServer.print("    " + info.getClassName() + " " + info.getMethodName() + " " + info.getTracerType() + " \"" + info.getResourceName() + "\", group " + info.getGroupName() + ", label " + info.getLabelName() + (info.isActive() ? ", active" : "") + (info.isPermanent() ? ", permanent" : "") + ", line " + info.getLineNumber());
				}
				fStatus = result.getStatus();
				fResult.Set();
			}

			public override void executeOnClosing()
			{
			}
		}
	}
}
