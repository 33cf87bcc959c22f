using System;
using System.Data.Common;
using System.Globalization;
using System.Configuration;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using System.Data;
using System.Data.SqlClient;

namespace Jallavik.Cms.Instrumentation.TraceListeners
{
    /// <summary>
    /// Provides right now SQL Server logging.
    /// </summary>
    [ConfigurationElementType(typeof(CustomTraceListenerData))]
    public class DatabaseTraceListener : CustomTraceListener
    {
        #region private fields

        DbProviderFactory _providerFactory;
        string ecom_writeLogStoredProcName = "ecom_WriteLog";
        string writeLogStoredProcName = "cms_WriteLog";
        string addCategoryStoredProcName = "cms_AddCategory";
        string _connection = string.Empty;

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes a new instance of the DatabaseTraceListener with the default
        /// settings
        /// </summary>
        public DatabaseTraceListener()
        {
            // Reads the "Jallavik.DbConnection" connection string. If that entry is absent,
            // settings is null and the constructor throws NullReferenceException.
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Jallavik.DbConnection"];

            _connection = settings.ConnectionString;
            // The provider name selects the factory that creates the connection.
            _providerFactory = DbProviderFactories.GetFactory(settings.ProviderName);
        }

        /// <summary>
        /// Writes trace information, a message, and event information to a category and a specific destination 
        /// for the current output such as log file or message queue.
        /// </summary>
        /// <param name="message">A message to write.</param>
        public override void Write(string message)
        {
            // Raw strings become an Information entry with an empty category and no extended
            // properties.
            LogEntry logEntry = new LogEntry(message, "",
                                                0, 0, TraceEventType.Information,
                                                "", new Dictionary<string, object>());
            
            ExecuteStoredProcedure(logEntry);
        }

        /// <summary>
        /// Writes trace information, a message, and event information to a category and a specific destination 
        /// for the current output such as log file or message queue.
        /// </summary>
        /// <param name="message">A message to write.</param>
        public override void WriteLine(string message)
        {
            Write(message);
        }

        /// <summary>
        /// Writes trace event information, a message, and event information to a category and a specific destination 
        /// for the current output such as log file or message queue.
        /// </summary>
        /// <param name="eventCache">Log entry being written to the SQL database.</param>
        /// <param name="source">Source of the trace data.</param>
        /// <param name="eventType">Severity level of the log entry.</param>
        /// <param name="id">Integer identifier for the category.</param>
        /// <param name="data">LogEntry data being written to the SQL database.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (data is LogEntry)
            {
                LogEntry logEntry = data as LogEntry;
                // Only LogEntry data goes through ValidateParameters. Plain strings are written
                // directly.
                if (ValidateParameters(logEntry))
                {
                    ExecuteStoredProcedure(logEntry);
                }
            }
            // Just write the string.
            else if (data is string)
            {
                Write(data as string);
            }
            // Don't know what you sent 
            else
            {
                // Other payloads go to the base listener's default handling.
                base.TraceData(eventCache, source, eventType, id, data);
            }
        }

        /// <summary>
        /// Collection of configuration variables.
        /// </summary>
        /// <returns>Array of strings.</returns>
        protected override string[] GetSupportedAttributes()
        {
            return new string[] { "formatter", "writeLogStoredProcName", "addCategoryStoredProcName", "databaseInstanceName" };
        }       

        #endregion

        #region Private Methods

        private bool ValidateParameters(LogEntry logEntry)
        {
            bool valid = true;
            // Without both procedure names the entry is skipped, and no exception is thrown.
            if ((writeLogStoredProcName == null) || (writeLogStoredProcName.Length == 0))
            {
                return false;
            }
            if ((addCategoryStoredProcName == null) || (addCategoryStoredProcName.Length == 0))
            {
                return false;
            }
            return valid;
        }

        /// <summary>
        /// Sends the log to the SQL server log database.
        /// </summary>
        /// <param name="logEntry">LogEntry to process.</param>
        private void ExecuteStoredProcedure(LogEntry logEntry)
        {
            using (DbConnection cn = _providerFactory.CreateConnection())
            {
                cn.ConnectionString = _connection;
                cn.Open();
                try
                {
                    // The log row and its category rows share one transaction. If either call
                    // fails, both are rolled back and the exception is rethrown to the caller.
                    using (DbTransaction tran = cn.BeginTransaction())
                    {
                        using (DbCommand cmd = cn.CreateCommand())
                        {
                            try
                            {
                                // The id returned by the write procedure links each category row
                                // to the log row, so the write must run first.
                                long logID = Convert.ToInt64(ExecuteWriteLogStoredProcedure(logEntry, cmd, tran));
                                ExecuteAddCategoryStoredProcedure(logEntry, logID, cmd, tran);

                                tran.Commit();
                            }
                            catch
                            {
                                tran.Rollback();
                                throw;
                            }
                        } 
                    }  
                }
                finally
                {
                    cn.Close();
                }
            }
        }
        
        /// <summary>
        /// Sends the log to the SQL server log database.
        /// </summary>
        /// <param name="logEntry">LogEntry to process.</param>
        /// <param name="cmd">Command to execute against.</param>
        private long ExecuteWriteLogStoredProcedure(LogEntry logEntry, DbCommand cmd, DbTransaction transaction)
        {
            cmd.CommandText = writeLogStoredProcName;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Transaction = transaction;

            // Clearing the parameters lets one command object be reused across both procedures.
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SqlParameter("eventID", logEntry.EventId));
            cmd.Parameters.Add(new SqlParameter("priority", logEntry.Priority));
            cmd.Parameters.Add(new SqlParameter("severity", logEntry.Severity.ToString()));
            cmd.Parameters.Add(new SqlParameter("title", logEntry.Title));
            cmd.Parameters.Add(new SqlParameter("timestamp", logEntry.TimeStamp));
            cmd.Parameters.Add(new SqlParameter("machineName", logEntry.MachineName));
            cmd.Parameters.Add(new SqlParameter("AppDomainName", logEntry.AppDomainName));
            cmd.Parameters.Add(new SqlParameter("ProcessID", logEntry.ProcessId));
            cmd.Parameters.Add(new SqlParameter("ProcessName", logEntry.ProcessName));
            // The thread name is wrapped in brackets. A null name gives "[]".
            cmd.Parameters.Add(new SqlParameter("ThreadName", "[" + logEntry.ManagedThreadName + "]"));
            cmd.Parameters.Add(new SqlParameter("Win32ThreadId", logEntry.Win32ThreadId));

            cmd.Parameters.Add(new SqlParameter("message", logEntry.Message));
            if (Formatter != null)
            {
                cmd.Parameters.Add(new SqlParameter("formattedmessage", Formatter.Format(logEntry)));
            }
            else
            {
                cmd.Parameters.Add(new SqlParameter("formattedmessage", logEntry.Message));
            }
            // Extended properties are optional. Each one adds a parameter only when its key is
            // present.
            if (logEntry.ExtendedProperties.ContainsKey("UserId"))
            {
                // Unboxing with (long) needs a boxed long. A boxed int here throws
                // InvalidCastException.
                cmd.Parameters.Add(new SqlParameter("UserId", (long)logEntry.ExtendedProperties["UserId"]));
            }
            if (logEntry.ExtendedProperties.ContainsKey("IPAddress"))
            {
                cmd.Parameters.Add(new SqlParameter("ClientIP", logEntry.ExtendedProperties["IPAddress"]));
            }
            if (logEntry.ExtendedProperties.ContainsKey("OrderId"))
            {
                cmd.Parameters.Add(new SqlParameter("OrderId", (long)logEntry.ExtendedProperties["OrderId"]));
                // When an OrderId is present, the entry is written by the ecom procedure instead
                // of the cms one.
                cmd.CommandText = ecom_writeLogStoredProcName;
            }
            // The output LogId must stay the last parameter added, because its value is read back
            // by index Count - 1.
            SqlParameter logIDParameter = new SqlParameter("LogId", SqlDbType.BigInt);
            logIDParameter.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(logIDParameter);

            cmd.ExecuteNonQuery();

            
            // Invariant culture keeps the conversion independent of the thread culture.
            return Convert.ToInt64(cmd.Parameters[cmd.Parameters.Count - 1].Value, CultureInfo.InvariantCulture);
        }

        private void ExecuteAddCategoryStoredProcedure(LogEntry logEntry, long logID, DbCommand cmd, DbTransaction transaction)
        {
            cmd.CommandText = addCategoryStoredProcName;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Transaction = transaction;

            // The add-category procedure runs once per category. An entry with no categories adds
            // no category rows.
            foreach (string categoryName in logEntry.Categories)
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("categoryName", categoryName));
                cmd.Parameters.Add(new SqlParameter("logID", logID));
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

    }// END CLASS DEFINITION DatabaseTraceListener

}// END NAMESPACE Jallavik.Cms.Instrumentation.TraceListeners
