using System;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.rave.agent.ds.db
{
	/// <summary> The Database data source.  This will poll a database over a connection at a regular
	/// interval and return metric data like CPU utilization.
	/// 
	/// </summary>
	public sealed class DBDataSource : ASimplePolledDataSource
	{
		private const string DB_DATA_SOURCE_TYPE = "Database Monitor";
		
		/// <summary> Creates a database data source with the given parameters.
		/// 
		/// </summary>
		/// <param name="driver">the name of the driver to load
		/// </param>
		/// <param name="url">the connection string to connect to
		/// </param>
		/// <param name="username">the username to use to connect to the database (see note below)
		/// </param>
		/// <param name="password">the password to use to connect to the database (see note below)
		/// </param>
		/// <param name="queries">the queries to periodically run
		/// </param>
		/// <remarks> <b>Note:</b>  If both the username and the password are null then the database connection will be made without
		/// using a username and password.
		/// </remarks>
		public DBDataSource(System.String driver, System.String url, System.String username, System.String password, System.String[] queries)
		{
			this.fDriver = driver;
			this.fUrl = url;
			this.fUsername = username;
			this.fPassword = password;
			
			this.fQueries = queries;
			
			driverLoaded = false;
			requestedRestart = false;
		}
		
		public override void  init()
		{
			return ;
		}
		
		public override System.String ToString()
		{
			return fDriver + "; " + fUrl + "; " + fUsername + "; " + (fPassword == null ? "null" : "****");
		}
		
		public override void  collect()
		{
			// After a connection or SQL failure, one poll is skipped while the listener restarts
			// the scan.
			if (requestedRestart)
			{
				requestedRestart = false;
				return ;
			}
			
			System.Data.IDbConnection conn = null;
			System.String currentSQL = "";
			try
			{
				conn = getConnection();
				bool debugging = getFeedback().isDebugEnabled();
				for (int i = 0; i < fQueries.Length; i++)
				{
					System.Data.OleDb.OleDbCommand statement = null;
					System.Data.OleDb.OleDbDataReader result = null;
					try
					{
						// currentSQL is tracked so the outer handler can log the query that was
						// running when an OleDbException escaped.
						currentSQL = fQueries[i];
						statement = (System.Data.OleDb.OleDbCommand) conn.CreateCommand();
						statement.CommandText = currentSQL;
						result = statement.ExecuteReader();
						while (result.Read())
						{
							// explicitly check for a null value in the result and complain if it's not going to work
							if (result.IsDBNull(0))
							{
								getFeedback().error("Resource name from result set was null! This is unsupported, so stopping collection!");
								throw new com.melsabex.rave.agent.ds.exception.StopCollectionException("Resource name from result set was null!  This is unsupported.  Stopping collection!");
							}
							
							System.String resourceName = result.GetString(0);
							System.String resourceValue;
							if (result.IsDBNull(1))
							{
								resourceValue = "<null>";
							}
							else
							{
								resourceValue = result.GetString(1);
							}
							
							if (debugging)
							{
								getFeedback().debug("Name: " + resourceName + "; Value: " + resourceValue);
							}
							
							handContent(resourceName, resourceValue);
						}
					}
					catch (System.InvalidCastException )
					{
						getFeedback().error("The result column column type is not a String");
					}
					catch (com.melsabex.rave.agent.ds.exception.StopCollectionException)
					{
						throw;
					}
					catch (System.Data.OleDb.OleDbException)
					{
						throw;
					}
					catch (System.Exception other)
					{
						getFeedback().error(other.Message);
					}
					finally
					{
						if (result != null)
						{
							result.Close();
						}
					}
				}
				// End-of-scan is reported only after every query has run on the same connection.
				reportEndOfScan();
			}
			catch (System.Data.OleDb.OleDbException sqle)
			{
				getFeedback().error("Error collecting data for context '" + getDSInstance() + "'");
				getFeedback().error("Could not collect data for SQL: " + currentSQL);
				getFeedback().error(sqle);
				requestedRestart = true;
				requestScanRestart();
			}
			finally
			{
				// The connection is closed on every path. A failure to close is logged but not
				// rethrown.
				if (conn != null)
				{
					try
					{
						conn.Close();
					}
					catch (System.Data.OleDb.OleDbException)
					{
						getFeedback().error("Failed closing connection for context '" + getDSInstance() + "'");
					}
				}
			}
		}
		
		private System.Data.IDbConnection getConnection()
		{
			if (!driverLoaded)
			{
				try
				{
					com.melsabex.dotnetglue.java.lang.ClassGlue.forName(fDriver);
				}
				catch (System.TypeLoadException )
				{
					throw new com.melsabex.rave.agent.ds.exception.DataSourceRuntimeException("Couldn't find JDBC driver [" + fDriver + "]");
				}
				// The driver lookup runs only once. A TypeLoadException surfaces as a
				// DataSourceRuntimeException that is not caught in collect().
				driverLoaded = true;
			}
			
			System.Data.IDbConnection conn = null;
			// Credentials are added only when at least one is non-null. Otherwise the connection
			// string is used exactly as configured.
			if (fUsername == null && fPassword == null)
			{
				System.Data.OleDb.OleDbConnection oleDbConn = new System.Data.OleDb.OleDbConnection(fUrl);
				oleDbConn.Open();
				conn = oleDbConn;
			}
			else
			{
				System.Data.OleDb.OleDbConnectionStringBuilder connBuilder = new System.Data.OleDb.OleDbConnectionStringBuilder(fUrl);
				connBuilder["User ID"] = fUsername;
				connBuilder["Password"] = fPassword;
				System.Data.IDbConnection tempAux = new System.Data.OleDb.OleDbConnection(connBuilder.ConnectionString);
				conn = tempAux;
				((System.Data.OleDb.OleDbConnection) conn).Open();
			}
			
			return conn;
		}
		
		public void  reset()
		{
			// intentionally blank
		}
		
		public System.String getDataSourceName()
		{
			return DB_DATA_SOURCE_TYPE;
		}
		
		private System.String fDriver;
		private System.String fUrl;
		private System.String fUsername;
		private System.String fPassword;
		
		private System.String[] fQueries;
		
		private bool driverLoaded;
		private bool requestedRestart;
		
		public override void  stop()
		{
			// intentionally left blank
		}
	}
}
