using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.sqlagent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.install;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.util.properties;
using Mono.Data.Sqlite;
using Xunit;

namespace SQLAgent.Tests
{
	/// <summary>
	/// The SQL agent as the agent runs it: the agent of this process loads SQLAgent.ext.dll from
	/// the extensions folder its profile names (the test output folder), with the regex SQL
	/// normalizer of the extension chosen in the profile. SQL metric names are built from the
	/// normalized statement: literals become "?", lists of three or more literals "(?, ?, ...)",
	/// savepoint names are dropped; a regex rule of the profile replaces the statements it matches.
	/// </summary>
	public class SQLAgentTests
	{
		private const int kMaxLength = 1000;
		private static readonly object sLock = new object();
		private static IAgent sAgent;

		[Fact]
		public void StatementsAreNormalizedToTheirGenericForm()
		{
			startAgent();
			Assert.Equal("SELECT NAME FROM CUSTOMERS WHERE ID = ? AND CITY = ?", normalize("select name from customers where id = 42 and city = 'Oslo'"));
			Assert.Equal("SELECT NAME FROM CUSTOMERS WHERE ID IN (?, ?, ...)", normalize("select name from customers where id in (1, 2, 3, 4, 5)"));
			Assert.Equal("INSERT INTO T (A, B) VALUES (?, ?)", normalize("insert into t (a, b) values (7, 'x')"));
			Assert.Equal("SAVEPOINT ?", normalize("SAVEPOINT before_update"));
			Assert.Equal("ROLLBACK TO ?", normalize("ROLLBACK TO before_update"));
			Assert.Equal("RELEASE SAVEPOINT ?", normalize("RELEASE SAVEPOINT before_update"));
		}

		[Fact]
		public void RegexRuleOfTheProfileReplacesTheStatementsItMatches()
		{
			startAgent();
			Assert.Equal("AUDIT_LOG INSERT", normalize("insert into audit_log values (1, 'login', 'alice')"));
		}

		[Fact]
		public void CommandTracedByTheExtensionsTracerRecordsItsStatementMetric()
		{
			IAgent agent = startAgent();
			using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:"))
			{
				connection.Open();
				using (IDbCommand create = connection.CreateCommand())
				{
					create.CommandText = "create table orders (id integer, item text); insert into orders values (42, 'book')";
					create.ExecuteNonQuery();
				}
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = "select item from orders where id = 42";
					IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(7301, typeof(SqliteCommand).FullName, "ExecuteReader", "[System.Data]System.Data.IDataReader()", command, encoding());
					Assert.IsType<InvocationData>(tracer);
					using (IDataReader reader = command.ExecuteReader())
					{
						Assert.True(reader.Read());
						Assert.Equal("book", reader.GetString(0));
					}
					tracer.IMethodTracer_finishTrace();
				}
			}

			IDataAccumulator accumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator("Backends|main|SQL|Dynamic|SELECT ITEM FROM ORDERS WHERE ID = ?:Average Response Time (ms)");
			ATimeslicedValue[] values = accumulator.IDataAccumulator_getGatherer().IGatherer_harvest(SystemGlue.currentTimeMillis());
			Assert.Equal(1, Assert.Single(values).getDataPointCount());
		}

		[Fact]
		public void APlainConnectionStringIsNamedByItsDataSource()
		{
			startAgent();
			// no Initial Catalog, so the name comes from the connection string
			using (SqlConnection connection = new SqlConnection("Data Source=localhost;User ID=shop;Password=secret"))
			{
				Assert.Equal("localhost", DatabaseNameFormatter.getDatabaseName(sAgent.IAgent_getModuleFeedback(), connection));
				Assert.Equal("localhost", CancelableDatabaseNameFormatter.getDatabaseName(sAgent.IAgent_getModuleFeedback(), connection));
			}
		}

		/// <summary>The tracer encoding of the extension's command tracer, as the probe builder writes it.</summary>
		private static string encoding()
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, "Backends|{database}|SQL|{commandtype}|{sql}");
			parameters.put(ITracerFactory_Fields.kNameFormatterKey, typeof(DatabaseNameFormatter).FullName);
			return typeof(ExecuteCommandTracer).FullName + "," + parameters.save();
		}

		private static string normalize(string sql)
		{
			using (SqliteCommand command = new SqliteCommand(sql))
			{
				return DatabaseNameFormatter.getNormalizedSQL(sAgent.IAgent_getModuleFeedback(), command, kMaxLength);
			}
		}

		/// <summary>The agent of this process, started once by the shim from the profile of these tests.</summary>
		private static IAgent startAgent()
		{
			lock (sLock)
			{
				if (sAgent == null)
				{
					string home = Path.Combine(Path.GetTempPath(), "sqlagent-tests-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(home);
					string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
					string extensions = Path.GetDirectoryName(typeof(ExecuteCommandTracer).Assembly.Location);
					File.WriteAllText(profile,
						"introscope.agent.agentName=SQLAgentTests\n" +
						"introscope.agent.ext.directory=" + extensions + "\n" +
						"introscope.agent.sqlagent.normalizer.extension=RegexSqlNormalizer\n" +
						"introscope.agent.sqlagent.normalizer.regex.keys=audit\n" +
						"introscope.agent.sqlagent.normalizer.regex.audit.pattern=^insert into audit_log .*$\n" +
						"introscope.agent.sqlagent.normalizer.regex.audit.replaceFormat=AUDIT_LOG INSERT\n");
					SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
					AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("SQLAgentTests");
					sAgent = AgentShim.getAgent();
					Assert.NotNull(sAgent);
				}
				return sAgent;
			}
		}
	}
}
