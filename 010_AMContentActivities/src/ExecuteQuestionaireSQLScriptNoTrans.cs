/*
 * Runs SQL script files against SQL Server with the same entry handling as the transactional
 * variant, but sends each GO-separated batch on its own, with no surrounding transaction. Run
 * walks the configured XML property values, InitializeSQLScriptXML turns each one into a script
 * path and connection string, and ExecuteSqlScriptNoTrans executes the batches in file order.
 * Failures from any step are appended to the shared errorMessage buffer, and Run reports Failure
 * once the loop ends. Because each batch commits as it completes, batches that ran before a
 * failing one stay in the database.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using CSI.Core;
using AM.Utilities;

namespace AM.Content.Activities
{
    public class ExecuteQuestionaireSQLScriptNoTrans : ActivityInstance
    {
        protected override string GetDefaultXmlPropertyName()
        {
            return AMContentConstants.Elem_ExecuteSQL;
        }

        /// <summary>
        /// Default command timeout in seconds, used unless the manifest supplies a parseable
        /// override.
        /// </summary>
        private const int SQL_COMMAND_TIMEOUT = 600;

        /// <summary>
        /// Runs every setup entry in order and keeps going after a failed one, so later scripts
        /// still run; the result is Failure if any entry failed to parse, find its script or execute.
        /// </summary>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            bool HasException = false;
            try
            {
                using (ScopeLogger logger = new ScopeLogger("Executing SQL scripts"))
                {
                    List<IPropertyValue> props = context.Properties.ValidXmlPropertyValues(GetXmlPropertyName());
                    // A missing or empty property list is not an error: the activity completes its
                    // own progress and status and returns success.
                    if(null == props || 0 == props.Count)
                    {
                        Log.Message("There is no XmlProprety for ExecuteSQLScript activity.");
                        Status.Progress.StepIt();
                        Status.StatusText = Resources.COMPLETE;						
						Status.Status = CSI.Core.Status.Complete;
                        return ActivityResult.Success;
                    }

                    Log.Verbose("There are {0} Execute SQL script xml properties", props.Count);

                    HasException = false;
                    foreach (IPropertyValue prop in props)
                    {
                        // when you are here, the Value is a concatenated xml string
                        SQLScriptXML sqlScriptScript = InitializeSQLScriptXML(prop.Value);

                        if (null != sqlScriptScript)
                        {
                            // A nonexistent script path is recorded as this entry's failure
                            // without connecting, and processing goes on with the next entry.
                            if (File.Exists(sqlScriptScript.SQLScript))
                            {
                                // The per-entry catch lets later entries run after a failed
                                // script; each message is appended with a line break so
                                // FailureMessage lists all of them.
                                try
                                {
                                    ExecuteSqlScriptNoTrans(sqlScriptScript.SQLScript, sqlScriptScript.ConnectionString);
                                }
                                catch (Exception executeSqlScriptException)
                                {
                                    string msg = executeSqlScriptException.Message;
                                    errorMessage.Append(msg);
                                    errorMessage.AppendLine();

                                    Log.Message(msg);
                                    Log.Error(executeSqlScriptException);
                                    HasException = true;
                                }
                            }
                            else
                            {
                                string msg = string.Format("sql script file doesn't exist. File: {0}", sqlScriptScript.SQLScript);
                                errorMessage.Append(msg);
                                errorMessage.AppendLine();
                                this.FailureMessage = errorMessage.ToString();

                                Log.Message(msg);
                                HasException = true;
                            }
                        }
                        else
                        {
                            // The deserialization error was already appended inside
                            // InitializeSQLScriptXML, so only the failure flag is needed here.
                            HasException = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers errors outside the per-entry handlers, such as failing to read the
                // property list; this message is appended without a trailing line break.
                string msg = string.Format(Resources.ExecuteSQLScriptActivity_Exception, ex.Message);

                errorMessage.Append(msg);

                this.FailureMessage = errorMessage.ToString();

                Log.Error("Error in executing sql script");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }

            // Entry failures are caught inside the loop and never reach the outer catch, so this
            // flag is what turns them into a Failure result.
            if(HasException)
            {
                Log.Error("Error in executing one of the sql scripts");
                this.FailureMessage = errorMessage.ToString();
                result = ActivityResult.Failure;
            }

            return result;
        }

        /// <summary>
        /// Written by both Run and InitializeSQLScriptXML; it is never cleared here, so
        /// FailureMessage carries every message recorded by this instance.
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();

        /// <summary>
        /// Gives back null rather than an exception when the XML cannot be read as SQLScriptXML,
        /// having logged it and recorded the input and reason in errorMessage.
        /// </summary>
        private SQLScriptXML InitializeSQLScriptXML(string strXML)
        {
            SQLScriptXML sqlScriptXML = null;

            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(SQLScriptXML));

                using (StringReader sr = new StringReader(strXML))
                {
                    sqlScriptXML = (SQLScriptXML)ser.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format(Resources.ExecuteSQLScriptActivity_DeserializeException, strXML, ex.Message);

                errorMessage.Append(msg);
                errorMessage.AppendLine();
                Log.Message("ExecuteSQLScriptActivity: Failed to deserialize the XmlProperty");
                Log.Error(ex);

                sqlScriptXML = null;
            }

            return sqlScriptXML;
        }

        /// <summary>
        /// Any error propagates to Run after being logged with the file name, and the finally block
        /// closes the connection either way.
        /// </summary>
        private void ExecuteSqlScriptNoTrans(string sqlFile, string connectionString)
        {
            SqlConnection sqlConnection = null;
            
            try
            {
                Log.Verbose("Executing SQL script {0}", sqlFile);

                sqlConnection = Util.OpenConnection(connectionString, 20, 5);
                
                FileInfo fileInfo = new FileInfo(sqlFile);

                string contents = fileInfo.OpenText().ReadToEnd();
                
                //http://msdn.microsoft.com/en-us/library/ms228595.aspx
                Regex regex = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.ExplicitCapture);
                
                // Splits wherever a whole line is GO in any letter case, allowing surrounding
                // whitespace, so "SELECT 1\n  go \nSELECT 2" yields "SELECT 1\n" and "\nSELECT 2",
                // each trimmed below before running.
                String[] scripts = regex.Split(contents);

                // Fetched once per file so every batch uses the same timeout.
                int timeOut = GetSQLCommandTimeout();

                foreach (string script in scripts)
                {
                    string sqlScript = script.Trim();

                    // Skips blank pieces, such as those produced by a trailing GO or two GO lines
                    // in a row.
                    if(!string.IsNullOrEmpty(sqlScript))
                    {
                        try
                        {
                            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                            {
                                sqlCommand.CommandText = sqlScript;
                                sqlCommand.Connection = sqlConnection;
                                // No transaction is set, so SQL Server commits each batch on its
                                // own as soon as it succeeds.
                                sqlCommand.CommandTimeout = timeOut;
                                
                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            Log.Error("Error while executing SQL script: " + sqlScript);
                            // Nothing is undone here: batches that already succeeded remain
                            // applied, and the error goes up to Run through the outer catch.
                            throw sqlEx; // rethrow
                        }
                    }

                    sqlScript = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while executing SQL script from the file: " + sqlFile);
                Log.Error(ex);
                throw ex;   // rethrow
            }
            finally
            {
                // Errors while closing are only logged, so they cannot hide an exception already
                // in flight or mark a successful run as failed.
                try
                {
                    if (null != sqlConnection)
                    {
                        if (ConnectionState.Closed != sqlConnection.State)
                        {
                            sqlConnection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose("Error while closing connection. {0}. Ignore and continue", ex.Message);
                }
            }
        }

        /// <summary>
        /// Uses CSM.SqlCommand.Timeout from the manifest when present: "300" gives 300 seconds. A
        /// value int.Parse rejects throws, is logged, and the default of 600 is kept, as it is when
        /// the key is absent.
        /// </summary>
        private int GetSQLCommandTimeout()
        {
            int timeout = SQL_COMMAND_TIMEOUT;
            try
            {
                string t = string.Empty;
                if (Manifest.Properties.TryGetValue("CSM.SqlCommand.Timeout", out t))
                {
                    timeout = int.Parse(t);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("Could not read timeout value. Reason: {0}. Assuming default timeout: {1}", ex.Message, timeout);
            }

            return timeout;
        }
    }
}
