using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using com.melsabex.isengard.hub.transport.support;
using com.melsabex.isengard.postofficehub.link.v1;
using com.melsabex.rave.agent;
using com.melsabex.rave.agent.config.parser;
using com.melsabex.rave.agent.ds;
using com.melsabex.rave.agent.ds.file;
using com.melsabex.rave.agent.task;
using com.melsabex.rave.server.api;
using com.melsabex.rave.spec;
using com.melsabex.util.feedback;
using Xunit;

namespace ChangeDetector.Tests
{
	/// <summary>
	/// The file data source as the ChangeDetector runs it: a datasource-instance element parsed by
	/// FileDataSourceConfig, its FileSystemMonitor and DirectoryScanners run by a DataSourceListener
	/// whose state machine sends the changes to the server's IWatchedAgent. Only the RaveAgent's
	/// scheduler and its server connection are replaced (tasks are run in rounds, the watched agent
	/// records what it receives).
	/// </summary>
	public class FileDataSourceTests
	{
		[Fact]
		public void FileSetPatternsChooseTheScannedFiles()
		{
			string dir = newFolder("a.log", "b.tmp", "keep.tmp", "sub/c.log", "skipped/d.log");
			// \.tmp$ excludes b.tmp, its include ^keep exempts keep.tmp; the skipped folder is left out.
			Scan scan = new Scan(dir,
				"<fileset name='set'><exclude pattern='\\.tmp$'><include pattern='^keep'/></exclude></fileset>" +
				"<scan-directory name='" + dir + "' fileset='set'><exclude name='skipped'/></scan-directory>");

			scan.runRounds(50);

			Assert.Equal(new[] { "addition a.log", "addition c.log", "addition keep.tmp" }, scan.takeEvents());
		}

		[Fact]
		public void UnversionedConfigWithOldFileSetIsConverted()
		{
			string dir = newFolder("a.log", "b.tmp", "keep.tmp");
			// The old layout: excludes and includes are siblings, as globs; no version attribute.
			Scan scan = new Scan(dir,
				"<fileset name='set'><exclude pattern='*.tmp'/><include pattern='keep*'/></fileset>" +
				"<scan-directory name='" + dir + "' fileset='set'/>", null, null);

			scan.runRounds(50);

			Assert.Equal(new[] { "addition a.log", "addition keep.tmp" }, scan.takeEvents());
		}

		[Fact]
		public void ProfileWithXmlDeclarationRunsItsDataSources()
		{
			string dir = newFolder("a.txt");
			string profile = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<change-detector>" +
				"<datasource-type name='FSMonitor' class='com.melsabex.rave.agent.ds.file.FileDataSourceConfig'/>" +
				"<datasource-instance name='files' type='FSMonitor' version='8.0'><fileset name='all'/>" +
				"<scan-directory name='" + dir + "' fileset='all'/></datasource-instance></change-detector>";
			IModuleFeedbackChannel feedback = new SystemOutFeedbackChannel("ChangeDetector.Tests", SeverityLevel.WARN);
			TestRaveAgent agent = new TestRaveAgent(dir + "-state" + Path.DirectorySeparatorChar);
			ConfigFileParser parser = new ConfigFileParser(new TestListenerContainer(agent, feedback), new DefaultConfiguration(), null, feedback, null);

			parser.parse(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(profile)));
			for (int round = 0; round < 50; round++)
			{
				agent.runRound();
			}

			Assert.Equal(new[] { "addition a.txt" }, agent.fWatched.fEvents.ToArray());
		}

		[Fact]
		public void ScanReportsEachChangeOnce()
		{
			string dir = newFolder("a.txt", "b.txt", "c.txt");
			Scan scan = new Scan(dir, "<fileset name='all'/><scan-directory name='" + dir + "' fileset='all'/>");

			scan.runRounds(50);
			Assert.Equal(new[] { "addition a.txt", "addition b.txt", "addition c.txt" }, scan.takeEvents());

			File.AppendAllText(Path.Combine(dir, "a.txt"), " and more");
			File.Delete(Path.Combine(dir, "b.txt"));
			File.WriteAllText(Path.Combine(dir, "d.txt"), "d");
			scan.runRounds(50);

			Assert.Equal(new[] { "addition d.txt", "deletion b.txt", "modification a.txt" }, scan.takeEvents());
		}

		[Fact]
		public void RestartResumesFromTheSavedState()
		{
			string dir = newFolder("a.txt", "b.txt");
			string children = "<fileset name='all'/><scan-directory name='" + dir + "' fileset='all'/>";
			Scan scan = new Scan(dir, children);
			scan.runRounds(50);
			Assert.Equal(new[] { "addition a.txt", "addition b.txt" }, scan.takeEvents());

			File.AppendAllText(Path.Combine(dir, "a.txt"), " and more");
			File.Delete(Path.Combine(dir, "b.txt"));
			File.WriteAllText(Path.Combine(dir, "c.txt"), "c");
			// A new listener of the same data source reads the state and cache the first one saved.
			Scan restarted = new Scan(dir, children, scan.fName);
			restarted.runRounds(50);

			Assert.Equal(new[] { "addition c.txt", "deletion b.txt", "modification a.txt" }, restarted.takeEvents());
		}

		private static string newFolder(params string[] files)
		{
			string dir = Path.Combine(Path.GetTempPath(), "cd-test-" + Guid.NewGuid().ToString("N"));
			foreach (string file in files)
			{
				string path = Path.Combine(dir, file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, "content of " + file);
			}
			return dir;
		}

		/// <summary>One file data source instance over a folder, with its own state folder.</summary>
		private class Scan
		{
			internal TestRaveAgent fAgent;
			internal string fName;

			/// <summary>A name already used continues that data source from its saved state; a null
			/// version leaves the attribute out.</summary>
			internal Scan(string dir, string children, string name = null, string version = "8.0")
			{
				IModuleFeedbackChannel feedback = new SystemOutFeedbackChannel("ChangeDetector.Tests", SeverityLevel.WARN);
				XmlDocument doc = new XmlDocument();
				name = fName = name ?? "files" + Guid.NewGuid().ToString("N");
				doc.LoadXml("<datasource-instance name='" + name + "' type='FSMonitor'" + (version == null ? "" : " version='" + version + "'") + ">" + children + "</datasource-instance>");
				FileDataSourceConfig config = new FileDataSourceConfig();
				IPolledDataSource monitor = config.parseConfig(doc.DocumentElement, null, feedback, null);
				fAgent = new TestRaveAgent(dir + "-state" + Path.DirectorySeparatorChar);
				DataSourceListener listener = new DataSourceListener(fAgent, feedback, name, name, config.getDataSourceType(), config.supportsEventDeletion(), 10, null, null);
				listener.addCollectionTask(monitor, config.getMainTaskSchedule(), config.getDataSourceType() + ":" + name);
			}

			/// <summary>Runs the scheduled tasks for a number of rounds (heartbeat periods), enough
			/// for several full scans of the small test folders.</summary>
			internal void runRounds(int rounds)
			{
				for (int round = 0; round < rounds; round++)
				{
					fAgent.runRound();
				}
			}

			/// <summary>The events received so far as "kind file name", sorted; clears them.</summary>
			internal string[] takeEvents()
			{
				string[] events = fAgent.fWatched.fEvents.OrderBy(e => e, StringComparer.Ordinal).ToArray();
				fAgent.fWatched.fEvents.Clear();
				return events;
			}
		}

		/// <summary>Creates each data source's listener on the test agent, as the RaveAgent's own
		/// container does.</summary>
		private class TestListenerContainer : IListenerContainer
		{
			private readonly TestRaveAgent fAgent;
			private readonly IModuleFeedbackChannel fFeedback;

			internal TestListenerContainer(TestRaveAgent agent, IModuleFeedbackChannel feedback)
			{
				fAgent = agent;
				fFeedback = feedback;
			}

			public IDataSourceListener getListener(string dataSourceName, string dataSourceDisplayName, string dataSourceType, bool deletionSupport, int batchSize)
			{
				return new DataSourceListener(fAgent, fFeedback, dataSourceName, dataSourceDisplayName, dataSourceType, deletionSupport, batchSize, null, null);
			}
		}

		/// <summary>A configuration with no properties set: every lookup gives its default.</summary>
		private class DefaultConfiguration : IAgentConfiguration
		{
			public string getProperty(string propertyName) { return null; }
			public int getProperty(string propertyName, int defaultValue) { return defaultValue; }
			public bool getProperty(string propertyName, bool defaultValue) { return defaultValue; }
		}

		/// <summary>The RaveAgent with its scheduler run by the test and no server connection.</summary>
		private class TestRaveAgent : RaveAgent
		{
			private readonly string fDataDir;
			private readonly List<Task> fTasks = new List<Task>();
			internal readonly RecordingWatchedAgent fWatched = new RecordingWatchedAgent();

			internal TestRaveAgent(string dataDir)
			{
				fDataDir = dataDir;
				Directory.CreateDirectory(dataDir);
			}

			private class Task : ITaskId
			{
				internal IRaveTask fTask;
				internal bool fOneRun;
				internal bool fInitialized;
			}

			public override ITaskId addRaveTask(IRaveTask task, Schedule schedule)
			{
				Task id = new Task { fTask = task, fOneRun = schedule.isOneRun() };
				fTasks.Add(id);
				return id;
			}

			public override void rmRaveTask(ITaskId taskId)
			{
				fTasks.Remove((Task) taskId);
			}

			/// <summary>Runs each task once, as one heartbeat period does.</summary>
			internal void runRound()
			{
				foreach (Task task in fTasks.ToArray())
				{
					if (!task.fInitialized)
					{
						task.fInitialized = true;
						task.fTask.init();
					}
					task.fTask.collect();
					if (task.fOneRun)
					{
						fTasks.Remove(task);
					}
				}
			}

			public override string getName() { return "test"; }
			public override string getDataDir() { return fDataDir; }
			public override string getTmpDir() { return fDataDir; }
			public override bool shouldSendData() { return true; }
			public override IWatchedAgent getWatchedAgentBean() { return fWatched; }
			public override bool staleWatchedAgent(IWatchedAgent watchedAgent) { return false; }
		}

		/// <summary>The value after a trip through the isengard object stream of the agent's
		/// connection to the server.</summary>
		private static object overTheWire(object value)
		{
			IModuleFeedbackChannel feedback = new SystemOutFeedbackChannel("ChangeDetector.Tests", SeverityLevel.WARN);
			ThrowableOnlySerializationHandler handler = new ThrowableOnlySerializationHandler(feedback, new Module("ChangeDetector.Tests"));
			MemoryStream buffer = new MemoryStream();
			IsengardObjectOutputStream output = new IsengardObjectOutputStream(null, buffer, handler, feedback);
			output.writeObject(value);
			output.flush();
			return new IsengardObjectInputStream(null, new MemoryStream(buffer.ToArray()), handler, feedback).readObject();
		}

		/// <summary>The server side of the protocol: records the changes it receives (after they
		/// crossed the isengard stream).</summary>
		private class RecordingWatchedAgent : IWatchedAgent
		{
			internal readonly List<string> fEvents = new List<string>();

			public void crash(IDataSourceInstance dsInstance) { }
			public void newDS(IDataSourceInstance dsInstance) { }
			public void startScan(IDataSourceInstance dsInstance) { }
			public void endOfScan(IDataSourceInstance dsInstance) { }
			public void commit(IDataSourceInstance dsInstance) { }

			public void contentChangeEvent(IContentChangeEvent changeEvent)
			{
				contentChangeEvent(new IContentChangeEvent[] { changeEvent });
			}

			public void contentChangeEvent(IContentChangeEvent[] contentChangeEvents)
			{
				foreach (IContentChangeEvent e in (IContentChangeEvent[]) overTheWire(contentChangeEvents))
				{
					string kind = e.isAdditionEvent() ? "addition" : e.isDeletionEvent() ? "deletion" : e.isModificationEvent() ? "modification" : "?";
					fEvents.Add(kind + " " + Path.GetFileName(e.getResourceName()));
				}
			}
		}
	}
}
