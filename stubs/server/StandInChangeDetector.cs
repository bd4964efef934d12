// Stand-in for the central server (outside this project): its change-detector services, which
// print what a ChangeDetector agent (build/ChangeDetector) sends.
using System;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.rave.server.api;
using com.melsabex.rave.spec;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// Tells each ChangeDetector agent where its IWatchedAgent service is: one per agent ID, at
	/// the location named by the ID, started on the first request.
	/// </summary>
	public sealed class StandInAgentServiceLocator : IAgentServiceLocator
	{
		private StandInServer fServer;

		public StandInAgentServiceLocator(StandInServer server)
		{
			fServer = server;
		}

		public string getAgentServiceName(string agentName)
		{
			fServer.offerWatchedAgent(agentName);
			return agentName;
		}

		public string getAgentChangeEventStreamName(string agentName)
		{
			return agentName;
		}

		public string getAgentAdminServiceName(string agentName)
		{
			return agentName;
		}
	}

	/// <summary>Prints each call of one ChangeDetector agent's scan protocol.</summary>
	public sealed class StandInWatchedAgent : IWatchedAgent
	{
		private StandInServer fServer;
		private string fAgentName;

		public StandInWatchedAgent(StandInServer server, string agentName)
		{
			fServer = server;
			fAgentName = agentName;
		}

		public void crash(IDataSourceInstance dsInstance) { print("crash", dsInstance); }
		public void newDS(IDataSourceInstance dsInstance) { print("newDS", dsInstance); }
		public void startScan(IDataSourceInstance dsInstance) { print("startScan", dsInstance); }
		public void endOfScan(IDataSourceInstance dsInstance) { print("endOfScan", dsInstance); }
		public void commit(IDataSourceInstance dsInstance) { print("commit", dsInstance); }

		public void contentChangeEvent(IContentChangeEvent changeEvent)
		{
			contentChangeEvent(new IContentChangeEvent[] { changeEvent });
		}

		public void contentChangeEvent(IContentChangeEvent[] contentChangeEvents)
		{
			foreach (IContentChangeEvent e in contentChangeEvents)
			{
				string kind = e.isAdditionEvent() ? "addition" : e.isDeletionEvent() ? "deletion" : "modification";
				fServer.print("ChangeDetector " + fAgentName + ": " + kind + " " + e.getResourceName());
			}
		}

		private void print(string call, IDataSourceInstance dsInstance)
		{
			fServer.print("ChangeDetector " + fAgentName + ": " + call + " " + dsInstance.getDisplayName());
		}
	}
}
