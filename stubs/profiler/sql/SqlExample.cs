// Stand-in for the native CLR profiler (outside this project), an example on ADO.NET: it does by hand
// only what the IL that the profiler rewrites after build/SQLAgent/SQLAgent.pbd (with required.pbd)
// does, and nothing more. It starts the agent with AgentShim.ProbeBuilderEntryPoint_initializeAgentShim
// and wraps the real Mono.Data.Sqlite calls in ProbeBuilderEntryPoint_loadTracer/loadParameterizedTracer.
// All measuring, naming and reporting is the SQL agent extension's and the agent's.
using System;
using System.Data;
using System.IO;
using System.Threading;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using Mono.Data.Sqlite;

namespace com.melsabex.stubs.profiler.sql
{
	/// <summary>
	/// SqlExample.exe [rounds] [database file] [common]: starts the agent as the profiler's first rewritten method
	/// does (the agent reads IntroscopeAgent.profile from the working folder, as driverapp's does), opens
	/// an SQLite database (default /tmp/sqlexample.db) and runs, once a second for the given rounds
	/// (default 20): an insert, a select with literals read to its end, an update in a transaction, and
	/// a select of a missing table, which fails. It then waits two timeslices for the agent to report.
	/// Each call that SQLAgent.pbd names is wrapped as the rewritten method wraps its body: load the
	/// tracers with the encoding the directives give ("," tracer class "," parameters, for each tracer
	/// on the method), hand over the arguments and start (parameterized tracers only), run the original
	/// body, hand over the result or the exception (parameterized only), finish.
	/// </summary>
	public static class SqlExample
	{
		private const string kSqlAgent = "com.melsabex.introscope.agent.sqlagent.";
		private const string kStatementName = "name=Backends|{database}|SQL|{commandtype}|{sql}";

		// TraceOneMethodIfInherits: System.Data.IDbCommand ExecuteNonQuery (ExecuteReader) SQLExecuteCommandTracer ...
		private const string kCommandEncoding = "," + kSqlAgent + "ExecuteCommandTracer," + kStatementName + "&nameformatter=" + kSqlAgent + "DatabaseNameFormatter";
		// TraceOneMethodWithParametersIfInherits: System.Data.IDbCommand ExecuteNonQuery SQLErrorReporter ...: with parameters, the whole method is
		private const string kNonQueryEncoding = kCommandEncoding + ",com.melsabex.introscope.agent.errors.MethodThrewErrorReportingTracer," + kStatementName + ":Errors Per Interval&nameformatter=" + kSqlAgent + "DatabaseNameFormatter";
		// ExecuteReader also has the SQLDataReaderToSQLMapper
		private const string kReaderEncoding = kNonQueryEncoding + "," + kSqlAgent + "DataReaderToSQLMappingTracer,name=Backends|SQL";
		// TraceOneMethodIfInherits: System.Data.IDbConnection Open SQLConnectionNoticer ...
		private const string kOpenEncoding = "," + kSqlAgent + "ConnectionNoticer,name=Backends|{database}:Connection Count&nameformatter=" + kSqlAgent + "DatabaseNameFormatter";
		// TraceOneMethodWithParametersIfInherits: System.Data.IDbConnection BeginTransaction SQLTransactionToConnectionMapper ...
		private const string kBeginEncoding = "," + kSqlAgent + "TransactionToConnectionMappingTracer,name=Backends|SQL";
		// TraceOneMethodIfInherits: System.Data.IDataReader Close SQLDataReaderCloseTimer ...
		private const string kCloseEncoding = "," + kSqlAgent + "DataReaderCloseTimer," + kStatementName + ":Average Result Processing Time (ms)&nameformatter=" + kSqlAgent + "DataReaderNameFormatter";
		// with "TurnOn: SQLAgentCommonCommands" (for the ARF reporter) the commands also have SQLCommonExecuteCommandTracer
		private const string kCommonEncoding = "," + kSqlAgent + "hc2.ExecuteCommandTracer," + kStatementName + "&nameformatter=" + kSqlAgent + "DatabaseNameFormatter";
		private static string sCommon = "";

		private const string kCommand = "[Mono.Data.Sqlite]Mono.Data.Sqlite.SqliteCommand";
		private const string kConnection = "[Mono.Data.Sqlite]Mono.Data.Sqlite.SqliteConnection";
		private const string kReader = "[Mono.Data.Sqlite]Mono.Data.Sqlite.SqliteDataReader";
		private const string kVoid = "[mscorlib]System.Void()";

		public static int Main(string[] args)
		{
			int rounds = args.Length > 0 ? int.Parse(args[0]) : 20;
			string file = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "sqlexample.db");
			sCommon = args.Length > 2 && args[2] == "common" ? kCommonEncoding : "";
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(SqlExample).FullName);

			SqliteConnection connection = new SqliteConnection("Data Source=" + file);
			open(connection);
			executeNonQuery(connection, null, "create table if not exists orders (id integer primary key, item text, qty integer)");
			for (int i = 0; i < rounds; i++)
			{
				executeNonQuery(connection, null, "insert into orders (item, qty) values ('book', " + (i + 1) + ")");
				int rows = select(connection, "select id, qty from orders where item = 'book' and qty > " + i);

				SqliteTransaction transaction = beginTransaction(connection);
				int updated = executeNonQuery(connection, transaction, "update orders set qty = qty + 1 where item = 'book' and id > " + i);
				// no directive names IDbTransaction.Commit: it is not rewritten
				transaction.Commit();

				string failure = "";
				try
				{
					select(connection, "select qty from missing_orders where id = " + i);
				}
				catch (SqliteException e)
				{
					failure = e.Message.Replace(Environment.NewLine, " ");
				}
				Console.WriteLine("round " + i + ": " + rows + " rows read, " + updated + " updated; failed: " + failure);
				Thread.Sleep(1000);
			}
			connection.Close();
			Thread.Sleep(16000);
			return 0;
		}

		/// <summary>IDbConnection.Open, as rewritten.</summary>
		private static void open(SqliteConnection connection)
		{
			IMethodTracer tracer = load(kConnection, "Open", kVoid, connection, kOpenEncoding);
			try
			{
				connection.Open();
			}
			catch (Exception)
			{
				tracer.IMethodTracer_finishTrace();
				throw;
			}
			tracer.IMethodTracer_finishTrace();
		}

		/// <summary>IDbConnection.BeginTransaction, as rewritten (with parameters: the mapper needs its result).</summary>
		private static SqliteTransaction beginTransaction(SqliteConnection connection)
		{
			IParameterizedMethodTracer tracer = loadParameterized(kConnection, "BeginTransaction", "[Mono.Data.Sqlite]Mono.Data.Sqlite.SqliteTransaction()", connection, kBeginEncoding);
			tracer.IMethodTracer_startTrace();
			SqliteTransaction transaction;
			try
			{
				transaction = connection.BeginTransaction();
			}
			catch (Exception e)
			{
				tracer.IParameterizedMethodTracer_setThrownException(e);
				tracer.IMethodTracer_finishTrace();
				throw;
			}
			tracer.IParameterizedMethodTracer_setReturnValue(transaction);
			tracer.IMethodTracer_finishTrace();
			return transaction;
		}

		/// <summary>A command run with IDbCommand.ExecuteNonQuery, as rewritten.</summary>
		private static int executeNonQuery(SqliteConnection connection, SqliteTransaction transaction, string sql)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = transaction;
			IParameterizedMethodTracer tracer = loadParameterized(kCommand, "ExecuteNonQuery", "[mscorlib]System.Int32()", command, kNonQueryEncoding + sCommon);
			tracer.IMethodTracer_startTrace();
			int count;
			try
			{
				count = command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				tracer.IParameterizedMethodTracer_setThrownException(e);
				tracer.IMethodTracer_finishTrace();
				command.Dispose();
				throw;
			}
			tracer.IParameterizedMethodTracer_setReturnValue(count);
			tracer.IMethodTracer_finishTrace();
			command.Dispose();
			return count;
		}

		/// <summary>A query run with IDbCommand.ExecuteReader and read to its end, then IDataReader.Close, each as rewritten.</summary>
		private static int select(SqliteConnection connection, string sql)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			IParameterizedMethodTracer tracer = loadParameterized(kCommand, "ExecuteReader", kReader + "()", command, kReaderEncoding + sCommon);
			tracer.IMethodTracer_startTrace();
			SqliteDataReader reader;
			try
			{
				reader = command.ExecuteReader();
			}
			catch (Exception e)
			{
				tracer.IParameterizedMethodTracer_setThrownException(e);
				tracer.IMethodTracer_finishTrace();
				command.Dispose();
				throw;
			}
			tracer.IParameterizedMethodTracer_setReturnValue(reader);
			tracer.IMethodTracer_finishTrace();

			int rows = 0;
			while (reader.Read())
			{
				rows++;
			}
			IMethodTracer close = load(kReader, "Close", kVoid, reader, kCloseEncoding);
			try
			{
				reader.Close();
			}
			catch (Exception)
			{
				close.IMethodTracer_finishTrace();
				throw;
			}
			close.IMethodTracer_finishTrace();
			command.Dispose();
			return rows;
		}

		private static IMethodTracer load(string className, string method, string descriptor, object self, string encoding)
		{
			return AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
		}

		private static IParameterizedMethodTracer loadParameterized(string className, string method, string descriptor, object self, string encoding)
		{
			return AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
		}
	}
}
