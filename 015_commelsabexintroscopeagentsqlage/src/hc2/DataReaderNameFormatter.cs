/*
 * Fills metric-name templates for IDataReader calls with the database name, command type and
 * normalized SQL that DataReaderToSQLMappingTracer holds for the reader. A reader with no mapping
 * yields null instead of a name. Each placeholder is replaced only when it appears in the
 * template, with a fixed fallback text when the stored value is missing.
 */
using System;
using System.Data;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class DataReaderNameFormatter : INameFormatter
	{
		public const string kDatabasePlaceHolder = "{database}";
		public const string kCommandTypePlaceHolder = "{commandtype}";
		public const string kNormalizedSQLPlaceHolder = "{sql}";

		readonly private IAgent fAgent;
		readonly private SQLAgentConfiguration fConfiguration;

		public DataReaderNameFormatter(IAgent agent)
		{
			fAgent = agent;
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}

		public string INameFormatter_format(string name, InvocationData data)
		{

			// A null name is returned unchanged as null.
			if (name != null)
			{
				// if this IDataReader is not mapped to a database, then we do not need to replace command tokens in the partion name
				if (!hasMapping(data))
				{
					return null;
				}
				// Example: the template "{database}|{commandtype}" for a reader mapped to Orders
				// and Dynamic becomes "orders|Dynamic" when lowercasing is on, or "Orders|Dynamic"
				// otherwise.
				if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
				{
					if (fConfiguration.isToLowercaseDBName())
					{
						name = StringUtils.replace(name, kDatabasePlaceHolder, getDatabaseName(data).ToLower());
					}
					else
					{
						name = StringUtils.replace(name, kDatabasePlaceHolder, getDatabaseName(data));
					}

				}
				if (name.IndexOf(kCommandTypePlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kCommandTypePlaceHolder, getCommandType(data));
				}
				if (name.IndexOf(kNormalizedSQLPlaceHolder, 0) >= 0)
				{
					name = StringUtils.replace(name, kNormalizedSQLPlaceHolder, getNormalizedSQL(data));
				}

			}
			return name;
		}

		private bool hasMapping(InvocationData data)
		{
			// Every helper here casts the invocation object to IDataReader and repeats the lookup;
			// the cast throws InvalidCastException for any other type.
			IDataReader reader = (IDataReader)data.getInvocationObject();
			return DataReaderToSQLMappingTracer.hasReader(reader);
		}

		private string getDatabaseName(InvocationData data)
		{
			IDataReader reader = (IDataReader)data.getInvocationObject();
			String databaseName = DataReaderToSQLMappingTracer.getDatabaseName(reader);
			if (databaseName != null)
			{
				return databaseName;
			}
			else
			{
				return ("Unknown Database");
			}
		}


		private string getCommandType(InvocationData data)
		{
			IDataReader reader = (IDataReader)data.getInvocationObject();
			String commandType = DataReaderToSQLMappingTracer.getCommandType(reader);
			if (commandType != null)
			{
				return commandType;
			}
			else
			{
				return ("Unknown");
			}
		}

		private string getNormalizedSQL(InvocationData data)
		{
			IDataReader reader = (IDataReader)data.getInvocationObject();
			String sql = DataReaderToSQLMappingTracer.getSQL(reader);
			if (sql != null)
			{
				return sql;
			}
			else
			{

				// Returns the text "null", not a null reference, so the replacement always
				// receives a string.
				return ("null");
			}
		}
	}
}
