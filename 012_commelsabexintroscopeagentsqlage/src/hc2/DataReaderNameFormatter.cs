/*
 * Builds metric names for data reader calls by filling the {database}, {commandtype} and {sql}
 * placeholders. The values come from the record that DataReaderToSQLMappingTracer stored when the
 * reader was created. If the invoked reader has no stored record, the name is null. If a record
 * field is missing, fixed fallback text is used instead.
 */
using System;
using System.Data;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.sqlagent.hc2 {
	
	/// <summary>
	/// DataReaderNameFormatter parent is INameFormatter   
	/// </summary>
	/// <seealso cref="melsabex.introscope.agent.trace.NameFormatter"/>
	/// <seealso cref="melsabex.introscope.agent.trace.INameFormatter"/>	

	public sealed class DataReaderNameFormatter : INameFormatter
	{
		
		public const String kDatabasePlaceHolder = "{database}";
		public const String kCommandTypePlaceHolder = "{commandtype}";
		public const String kNormalizedSQLPlaceHolder = "{sql}";
		
		private readonly IAgent fAgent;
		private readonly SQLAgentConfiguration fConfiguration;
		
		
		public DataReaderNameFormatter(IAgent agent)
		{
			fAgent  = agent;
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}
		
		public String INameFormatter_format(String name, InvocationData data)
		{
			if (name != null)
			{
				// This check runs before any replacement, so a reader that was not created through
				// a traced Execute call gets no metric name at all.
				if (!hasMapping(data))
				{
					return null;
				}
				// Each placeholder found triggers its own record lookup. For example,
				// "{database}|{sql}" looks up the record three times, counting hasMapping.
				if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
				{
					// Lowercasing also applies to the fallback text, which then gives "unknown
					// database".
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
			} // End if name ...
			return name;
		}
		
		private bool hasMapping(InvocationData data)
		{
			// The cast throws InvalidCastException if the invoked object is not an IDataReader.
			IDataReader reader = (IDataReader) data.getInvocationObject();
			return DataReaderToSQLMappingTracer.hasReader(reader);
		}
		
		private String getDatabaseName(InvocationData data)
		{
			IDataReader reader = (IDataReader) data.getInvocationObject();
			String dbName = DataReaderToSQLMappingTracer.getDatabaseName(reader);
			if (dbName != null)
			{
				return dbName;
			}
			else
			{
				return "Unknown Database";
			}
		}
		
		private String getCommandType(InvocationData data)
		{
			IDataReader reader = (IDataReader) data.getInvocationObject();
			String commandType = DataReaderToSQLMappingTracer.getCommandType(reader);
			if (commandType != null)
			{
				return commandType;
			}
			else
			{
				return "Unknown";
			}
		}
		
		private String getNormalizedSQL(InvocationData data)
		{
			IDataReader reader = (IDataReader) data.getInvocationObject();
			String normalizedSQL = DataReaderToSQLMappingTracer.getSQL(reader);
			if (normalizedSQL != null)
			{
				return normalizedSQL;
			}
			else
			{
				// The literal text "null" goes into the name, the same fallback
				// DatabaseNameFormatter uses.
				return "null";
			}
		}
	}
}
