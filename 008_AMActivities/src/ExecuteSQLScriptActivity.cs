/*
 * Runs SQL script files listed in XML property values against the databases named in those values.
 * Run deserializes each value into a SQLScriptXML holding a file path and a connection string. It
 * launches ReplaceDBName.exe on the file and then sends the file's GO-separated batches to SQL
 * Server. ExecuteSQLScriptActivity runs each file's batches in one transaction.
 * ExecuteSQLScriptActivityNoTrans runs them without one. In both classes, errors collect in the
 * shared errorMessage builder and are turned into FailureMessage at the end of Run, and Undo may
 * run DropRAMDatabase after a fresh install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using AM.Utilities;
using CSI.Core;
using CSI.Core.Activities;
using System.Data.SqlClient;
using System.Data;

namespace AM.Activities
{
    /// <summary>
    /// Executes the SQL scripts provided in properties/activity.xml
    /// </summary>
    public class ExecuteSQLScriptActivity : ActivityInstance
    {
        /// <summary>
        /// Default per-statement timeout in seconds, since SqlCommand.CommandTimeout is measured in
        /// seconds. GetSQLCommandTimeout falls back to it when the manifest has no usable
        /// "CSM.SqlCommand.Timeout" value.
        /// </summary>
        private const int SQL_COMMAND_TIMEOUT = 600;
        /// <summary>
        /// Collects error text from both Run and InitializeSQLScriptXML for the life of the
        /// instance. The class never clears it, so text from an earlier Run on the same instance is
        /// still present in a later one.
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();

        /// <summary>
        /// Gets the default name of the XML property.
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultXmlPropertyName()
        {
            // Run passes GetXmlPropertyName() to ValidXmlPropertyValues, and each value found
            // under that name is one script descriptor.
            return "CSI.CSM.ExecSQLScripts";
        }

        /// <summary>
        /// Runs the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            // Starts as Success and becomes Failure in the outer catch, in the isError block, or
            // both; nothing sets it back to Success.
            IActivityResult result = ActivityResult.Success;
            bool isError = false;
            // Read before the try, so an exception here leaves Run uncaught. bool.TryParse accepts
            // "true" or "false" in any letter case; null or any other text leaves isExistingDB
            // false, which selects the new-database message template below.
            string useExistingDB = PropertyBag.Instance.Properties["CSI.AM.DBParams.UseExistingDatabase"];
            bool isExistingDB = false;
            bool.TryParse(useExistingDB, out isExistingDB);

            try
            {
                using (ScopeLogger scopeLogger = new ScopeLogger("Executing SQL scripts"))
                {
                    List<IPropertyValue> SQLScriptsValueList = context.Properties.ValidXmlPropertyValues(GetXmlPropertyName());

                    // With no descriptors, the method steps progress, marks the status complete
                    // and returns Success. This is the only path in Run that updates Status.
                    if (null == SQLScriptsValueList || SQLScriptsValueList.Count <= 0)
                    {
                        Log.Message("There is no XmlProprety for ExecuteSQLScript activity.");
                        Status.Progress.StepIt();
                        Status.StatusText = Resources.COMPLETE;
                        Status.Status = CSI.Core.Status.COMPLETE;
                        return ActivityResult.Success;
                    }
                    Log.Verbose("There are {0} Execute SQL script xml properties", SQLScriptsValueList.Count);

                    // Both the executable's path and its working directory come from this one
                    // property.
                    string amServerExpandedPath = PropertyBag.Instance.Properties["AM.Server.Expanded.SupportDir"];
                    string replaceDBExecutablePath = Path.Combine(amServerExpandedPath, "ReplaceDBName.exe");
                    string defaultDBName = "\"" + PropertyBag.Instance.Properties["CSI.Defaults.DBParams.AM.DatabaseName"] + "\"";
                    string customDBName = "\"" + (PropertyBag.Instance.Properties["CSI.AM.DBParams.DatabaseName"] + "\" ");
                    // Builds a format string whose only placeholder is the script path. With
                    // default name DefaultDb, custom name CustomDb and script C:\s\a.sql,
                    // string.Format gives "DefaultDb" "CustomDb" "C:\s\a.sql" with each value in
                    // double quotes, so a path containing spaces stays a single argument.
                    string commandLine = defaultDBName + " " + customDBName + "\"{0}\" ";
                    isError = false;
                    //now execute all properties xml one by one
                    foreach (IPropertyValue SQLScriptValue in SQLScriptsValueList)
                    {
                        // A null result means deserialization failed. InitializeSQLScriptXML has
                        // already appended the reason to errorMessage, so the else branch only
                        // sets isError.
                        SQLScriptXML sqlScript = InitializeSQLScriptXML(SQLScriptValue.Value);
                        if (null != sqlScript)
                        {
                            // File.Exists also returns false for a null or empty path, or when the
                            // file cannot be checked; all of these take the missing-file branch.
                            if (File.Exists(sqlScript.SQLScript))
                            {
                                var cmd = string.Empty;
                                cmd = string.Format(commandLine, sqlScript.SQLScript);
                                // Logs the executable's path and the formatted arguments before
                                // the launch.
                                Log.Verbose("ExecuteSQLScriptActivity: Executing the {0} with cmdline parameters Cmd: '{1}'", replaceDBExecutablePath, cmd);
                                //execute the sql script using replace db script
                                ExeActivity.LaunchExecutable(replaceDBExecutablePath, cmd, amServerExpandedPath, "");

                                //now execute the same DB file
                                try
                                {
                                    // Only this file's failure is recorded, and the loop goes on
                                    // to the next descriptor, so later scripts still run. When the
                                    // cause was a SqlException, ExecuteSqlScript has already
                                    // rolled back this file's transaction.
                                    ExecuteSqlScript(sqlScript.SQLScript, sqlScript.ConnectionString);
                                }
                                catch (Exception Ex)
                                {
                                    string logMessage = Ex.Message;
                                    errorMessage.Append(logMessage);
                                    errorMessage.AppendLine();
                                    Log.Message(logMessage);
                                    Log.Error(Ex);
                                    isError = true;
                                }
                            }
                            else
                            {
                                // A missing file does not stop the loop either. The FailureMessage
                                // set here is replaced by the isError block at the end of Run.
                                string logMessage = string.Format("sql script file doesn't exist. File: {0}", sqlScript.SQLScript);
                                errorMessage.Append(logMessage);
                                errorMessage.AppendLine();
                                FailureMessage = errorMessage.ToString();
                                Log.Message(logMessage);
                                isError = true;
                            }
                        }
                        else
                        {
                            //Deserialization error
                            isError = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions that escape the loop body, such as those from the
                // property lookups or the executable launch, because script execution and
                // deserialization errors are caught inside. The template is chosen by isExistingDB
                // and filled with ex.Message.
                string errorMessageToChanage = string.Empty;

                if (isExistingDB)
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_EXISTINGDB, ex.Message);
                }
                else
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_NEWDB, ex.Message);
                }
                errorMessage.Append(errorMessageToChanage);
                FailureMessage = errorMessage.ToString();
                Log.Error("Error in executing sql script");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }

            //There was some internal error
            if (isError)
            {
                // Runs even after the outer catch. If both happened, this message replaces the one
                // set there and is built from all accumulated text, including what the catch
                // appended. For example, with two descriptors where the first file is missing and
                // the second succeeds, errorMessage holds one line, and Run still returns Failure.
                string errorMessageToChanage = string.Empty;

                if (isExistingDB)
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_EXISTINGDB, errorMessage.ToString());
                }
                else
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_NEWDB, errorMessage.ToString());
                }

                Log.Error("Error in executing one of the sql scripts");
                Log.Error(errorMessageToChanage);
                FailureMessage = errorMessageToChanage;
                result = ActivityResult.Failure;
            }
            return result;
        }

        /// <summary>
        /// Undoes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override IActivityResult Undo(IActivityExecutionContext context)
        {
            // Undo only acts on a fresh install whose database was created by this install; in
            // every other case it returns Success without touching the database.
            IActivityResult result = ActivityResult.Success;
            using (ScopeLogger scopeLogger = new ScopeLogger("ExecuteSQLScriptActivity: [Undo]"))
            {
                // Any exception in this block, including one from a missing or null install-mode
                // value, is caught, logged and turned into Failure.
                try
                {
                    //if fresh installation
                    if (PropertyBag.Instance.Properties["CSI.InstallMode"].Equals("FreshInstall", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Parsed the same way as in Run: any value other than "true" in any letter
                        // case counts as a new database, which leads to the drop.
                        string useExistingDB = PropertyBag.Instance.Properties["CSI.AM.DBParams.UseExistingDatabase"];
                        bool isExistingDB = false;
                        bool.TryParse(useExistingDB, out isExistingDB);

                        //existing DB, dont delete it
                        if (!isExistingDB)
                        {
                            //now if its a new DB, we install, we should drop it

                            DropRAMDatabase deleteDB = new DropRAMDatabase();
                            // The result returned by DropRAMDatabase.Run is not inspected, so Undo
                            // reports Success unless that call throws.
                            deleteDB.Run(context);
                        }
                    }
                    return ActivityResult.Success;
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in ExecuteSQLScriptActivity [Undo]: " + ex);
                    result = ActivityResult.Failure;
                }
                return result;
            }
        }

        /// <summary>
        /// Initializes the SQLScriptXML
        /// </summary>
        /// <param name="strXML">The STR XML.</param>
        /// <returns></returns>
        private SQLScriptXML InitializeSQLScriptXML(string strXML)
        {
            // Returns null on any failure, and Run treats null as an error for that descriptor.
            SQLScriptXML sqlScript = null;
            try
            {
                // A new serializer is built on each call. A null strXML makes the StringReader
                // constructor throw, which the catch below handles like malformed XML.
                XmlSerializer serializer = new XmlSerializer(typeof(SQLScriptXML));
                using (StringReader stringReader = new StringReader(strXML))
                {
                    sqlScript = (SQLScriptXML)serializer.Deserialize(stringReader);
                }
            }
            catch (Exception ex)
            {
                // The raw XML and the exception text are appended to errorMessage, so the final
                // FailureMessage shows which property value could not be read.
                string logMessage = string.Format(Resources.ExecuteSQLScriptActivity_DeserializeException, strXML, ex.Message);
                errorMessage.Append(logMessage);
                errorMessage.AppendLine();
                Log.Message("ExecuteSQLScriptActivity: Failed to deserialize the XmlProperty");
                Log.Error(ex);
                sqlScript = null;
            }
            return sqlScript;
        }

        /// <summary>
        /// Executes the SQL script.
        /// </summary>
        /// <param name="sqlFile">The SQL file.</param>
        /// <param name="connectionString">The connection string.</param>
        private void ExecuteSqlScript(string sqlFile, string connectionString)
        {
            // Open connection
            SqlConnection connection = null;
            try
            {
                // The connection is opened before the file is read, so a failure reading the file
                // still passes through the finally block, which closes the connection.
                Log.Verbose("Executing SQL script {0}", sqlFile);
                // The connection string comes from the descriptor, so each script can target a
                // different server or database.
                connection = AM.Utilities.Util.OpenConnection(connectionString, 20, 5);
                // Read the file as one string.
                FileInfo fileInfo = new FileInfo(sqlFile);
                // The whole file is read into memory as one string before it is split.
                string fileContents = fileInfo.OpenText().ReadToEnd();
                // Split the file into separate statements seperated by "GO".
                Regex r = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Multiline);
                // Multiline makes ^ and $ match at line ends, so only a line holding GO alone, in
                // any letter case and with optional whitespace, separates batches. A line such as
                // "GO 2" or "GOTO x" stays inside the batch text. For "CREATE TABLE T(a
                // int)\nGO\nINSERT T VALUES(1)\ngo\n" the split gives "CREATE TABLE T(a int)\n",
                // "\nINSERT T VALUES(1)\n" and "\n".
                string[] statements = r.Split(fileContents);
                // Run each statement in the file
                var tran = connection.BeginTransaction();
                // The transaction begun just above covers every batch in this file. The timeout is
                // read once and used for all of them.
                var commandTimeout = GetSQLCommandTimeout();
                foreach (string statement in statements)
                {
                    var statementWithoutWhiteSpaces = statement.Trim();
                    // Empty pieces from a leading GO, two GO lines in a row or a trailing GO trim
                    // to "" and are skipped; in the example above, the final "\n" is skipped this
                    // way.
                    if (!string.IsNullOrEmpty(statementWithoutWhiteSpaces))
                    {
                        try
                        {
                            using (SqlCommand cmd = connection.CreateCommand())
                            {
                                cmd.CommandText = statementWithoutWhiteSpaces;
                                cmd.Connection = connection;
                                // Required because a SqlCommand on a connection with a pending
                                // local transaction throws InvalidOperationException unless its
                                // Transaction is set.
                                cmd.Transaction = tran;
                                cmd.CommandTimeout = commandTimeout;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException ex)
                        {
                            Log.Error("Error while executing SQL script: " + statementWithoutWhiteSpaces);
                            // The rollback undoes every earlier batch from this file before the
                            // exception is rethrown. The outer catch then logs it again and
                            // rethrows it to Run.
                            tran.Rollback();
                            throw ex;
                        }
                    }

                    statementWithoutWhiteSpaces = null;
                }
                // Reached only when every non-empty batch succeeded, so a SqlException in any
                // batch leaves none of this file's batches committed.
                tran.Commit();
            }
            catch (Exception ex)
            {
                Log.Error("Error while executing SQL script from the file: " + sqlFile);
                Log.Error(ex);
                throw ex;
            }
            finally
            {
                // An error while closing is logged at verbose level and swallowed, so it cannot
                // replace the exception being rethrown or turn a success into a failure.
                try
                {
                    if (connection != null)
                    {
                        if (connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.Verbose("Error while closing connection. {0}. Ignore and continue", ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the SQL command timeout.
        /// </summary>
        /// <returns></returns>
        private int GetSQLCommandTimeout()
        {
            // For a manifest value of "900" the timeout becomes 900. For "abc", int.Parse throws,
            // the catch logs it and 600 is kept. If the key is absent, 600 is used without
            // logging.
            int timeout = SQL_COMMAND_TIMEOUT;
            try
            {
                string timeoutValueInXml = string.Empty;

                if (Manifest.Properties.TryGetValue("CSM.SqlCommand.Timeout", out timeoutValueInXml))
                {
                    timeout = int.Parse(timeoutValueInXml);
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("Could not read timeout value. Reason: {0}. Assuming default timeout: {1}", ex.Message, timeout);
            }
            return timeout;
        }
    }

    /// <summary>
    /// Executes the SQL scripts provided in properties/activity.xml
    /// </summary>
    public class ExecuteSQLScriptActivityNoTrans : ActivityInstance
    {
        /// <summary>
        /// Same meaning as in ExecuteSQLScriptActivity: the default timeout in seconds for each
        /// batch.
        /// </summary>
        private const int SQL_COMMAND_TIMEOUT = 600;
        /// <summary>
        /// Same role as in ExecuteSQLScriptActivity, and also never cleared, so errors from earlier
        /// Run calls on this instance carry over.
        /// </summary>
        private StringBuilder errorMessage = new StringBuilder();

        /// <summary>
        /// Gets the default name of the XML property.
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultXmlPropertyName()
        {
            // Same property name as ExecuteSQLScriptActivity, so both classes read the same
            // descriptors by default.
            return "CSI.CSM.ExecSQLScripts";
        }

        /// <summary>
        /// Runs the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            string useExistingDB = PropertyBag.Instance.Properties["CSI.AM.DBParams.UseExistingDatabase"];
            bool isExistingDB = false;
            // Parsed before the try, exactly as in ExecuteSQLScriptActivity; it only chooses
            // between the existing-database and new-database message templates.
            bool.TryParse(useExistingDB, out isExistingDB);

            bool isError = false;
            try
            {
                using (ScopeLogger scopeLogger = new ScopeLogger("Executing SQL scripts"))
                {
                    List<IPropertyValue> SQLScriptsValueList = context.Properties.ValidXmlPropertyValues(GetXmlPropertyName());

                    // With no descriptors, the method marks the status complete and returns
                    // Success, the same as the transactional class.
                    if (null == SQLScriptsValueList || SQLScriptsValueList.Count <= 0)
                    {
                        Log.Message("There is no XmlProprety for ExecuteSQLScript activity.");
                        Status.Progress.StepIt();
                        Status.StatusText = Resources.COMPLETE;
                        Status.Status = CSI.Core.Status.COMPLETE;
                        return ActivityResult.Success;
                    }
                    Log.Verbose("There are {0} Execute SQL script xml properties", SQLScriptsValueList.Count);

                    string amServerExpandedPath = PropertyBag.Instance.Properties["AM.Server.Expanded.SupportDir"];
                    string replaceDBExecutablePath = Path.Combine(amServerExpandedPath, "ReplaceDBName.exe");
                    string defaultDBName = "\"" + PropertyBag.Instance.Properties["CSI.Defaults.DBParams.AM.DatabaseName"] + "\"";
                    string customDBName = "\"" + (PropertyBag.Instance.Properties["CSI.AM.DBParams.DatabaseName"] + "\" ");
                    // Same argument layout as in ExecuteSQLScriptActivity: quoted default name,
                    // quoted custom name, then the quoted script path.
                    string commandLine = defaultDBName + " " + customDBName + "\"{0}\" ";
                    isError = false;
                    //now execute all properties xml one by one
                    foreach (IPropertyValue SQLScriptValue in SQLScriptsValueList)
                    {
                        // A null result means the reason is already in errorMessage; the else
                        // branch below only sets isError.
                        SQLScriptXML sqlScript = InitializeSQLScriptXML(SQLScriptValue.Value);
                        if (null != sqlScript)
                        {
                            if (File.Exists(sqlScript.SQLScript))
                            {
                                var cmd = string.Empty;
                                cmd = string.Format(commandLine, sqlScript.SQLScript);
                                Log.Verbose("ExecuteSQLScriptActivityNoTrans: Executing the {0} with cmdline parameters Cmd: '{1}'", replaceDBExecutablePath, cmd);
                                //execute the sql script using replace db script
                                ExeActivity.LaunchExecutable(replaceDBExecutablePath, cmd, amServerExpandedPath, "");

                                //now execute the same DB file
                                try
                                {
                                    // This is the one point where this class differs from
                                    // ExecuteSQLScriptActivity in Run. When a script fails here,
                                    // the batches that ran before the failure stay applied,
                                    // because no transaction wraps them.
                                    ExecuteSqlScriptNoTrans(sqlScript.SQLScript, sqlScript.ConnectionString);
                                }
                                catch (Exception Ex)
                                {
                                    string logMessage = Ex.Message;
                                    errorMessage.Append(logMessage);
                                    errorMessage.AppendLine();
                                    Log.Message(logMessage);
                                    Log.Error(Ex);
                                    isError = true;
                                }
                            }
                            else
                            {
                                // A missing file is recorded and the loop continues. The isError
                                // block later replaces this FailureMessage.
                                string logMessage = string.Format("sql script file doesn't exist. File: {0}", sqlScript.SQLScript);
                                errorMessage.Append(logMessage);
                                errorMessage.AppendLine();
                                FailureMessage = errorMessage.ToString();
                                Log.Message(logMessage);
                                isError = true;
                            }
                        }
                        else
                        {
                            //Deserialization error
                            isError = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Handles only exceptions that escape the loop, using the same template choice as
                // the transactional class.
                string errorMessageToChanage = string.Empty;

                if (isExistingDB)
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_EXISTINGDB, ex.Message);
                }
                else
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_NEWDB, ex.Message);
                }
                errorMessage.Append(errorMessageToChanage);
                FailureMessage = errorMessage.ToString();
                Log.Error("Error in executing sql script");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }

            //There was some internal error
            if (isError)
            {
                // Builds the final FailureMessage from all collected text, overwriting anything
                // set in the catch above.
                string errorMessageToChanage = string.Empty;

                if (isExistingDB)
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_EXISTINGDB, errorMessage.ToString());
                }
                else
                {
                    errorMessageToChanage = string.Format(Resources.SQL_EXCEPTION_NEWDB, errorMessage.ToString());
                }

                Log.Error("Error in executing one of the sql scripts");
                Log.Error(errorMessageToChanage);
                FailureMessage = errorMessageToChanage;
                result = ActivityResult.Failure;
            }
            return result;
        }

        /// <summary>
        /// Undoes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override IActivityResult Undo(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            // The scope label and log text name ExecuteSQLScriptActivity even though this is the
            // NoTrans class.
            using (ScopeLogger scopeLogger = new ScopeLogger("ExecuteSQLScriptActivity: [Undo]"))
            {
                try
                {
                    //if fresh installation
                    if (PropertyBag.Instance.Properties["CSI.InstallMode"].Equals("FreshInstall", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string useExistingDB = PropertyBag.Instance.Properties["CSI.AM.DBParams.UseExistingDatabase"];
                        bool isExistingDB = false;
                        bool.TryParse(useExistingDB, out isExistingDB);

                        //existing DB, dont delete it
                        if (!isExistingDB)
                        {
                            //now if its a new DB, we install, we should drop it

                            DropRAMDatabase deleteDB = new DropRAMDatabase();
                            // As in the transactional class, the drop's result is not checked, and
                            // Undo returns Success unless the call throws.
                            deleteDB.Run(context);
                        }
                    }
                    return ActivityResult.Success;
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in ExecuteSQLScriptActivity [Undo]: " + ex);
                    result = ActivityResult.Failure;
                }
                return result;
            }
        }

        /// <summary>
        /// Initializes the SQLScriptXML
        /// </summary>
        /// <param name="strXML">The STR XML.</param>
        /// <returns></returns>
        private SQLScriptXML InitializeSQLScriptXML(string strXML)
        {
            // Returns null on failure after appending the raw XML and the reason to errorMessage.
            SQLScriptXML sqlScript = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SQLScriptXML));
                using (StringReader stringReader = new StringReader(strXML))
                {
                    sqlScript = (SQLScriptXML)serializer.Deserialize(stringReader);
                }
            }
            catch (Exception ex)
            {
                string logMessage = string.Format(Resources.ExecuteSQLScriptActivity_DeserializeException, strXML, ex.Message);
                errorMessage.Append(logMessage);
                errorMessage.AppendLine();
                Log.Message("ExecuteSQLScriptActivity: Failed to deserialize the XmlProperty");
                Log.Error(ex);
                sqlScript = null;
            }
            return sqlScript;
        }

        /// <summary>
        /// Executes the SQL script.
        /// </summary>
        /// <param name="sqlFile">The SQL file.</param>
        /// <param name="connectionString">The connection string.</param>
        private void ExecuteSqlScriptNoTrans(string sqlFile, string connectionString)
        {
            // Open connection
            SqlConnection connection = null;
            try
            {
                Log.Verbose("Executing SQL script {0}", sqlFile);
                // The connection is opened before the file is read so that the finally block
                // closes it on every path.
                connection = AM.Utilities.Util.OpenConnection(connectionString, 20, 5);
                // Read the file as one string.
                FileInfo fileInfo = new FileInfo(sqlFile);
                string fileContents = fileInfo.OpenText().ReadToEnd();
                // Split the file into separate statements seperated by "GO".
                Regex r = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Multiline);
                // Uses the same GO-splitting rule as ExecuteSqlScript: only a line that holds
                // nothing but GO and whitespace separates batches.
                string[] statements = r.Split(fileContents);
                // Run each statement in the file
                var commandTimeout = GetSQLCommandTimeout();
                foreach (string statement in statements)
                {
                    var statementWithoutWhiteSpaces = statement.Trim();
                    // Blank pieces produced by the split are skipped, so no empty command is ever
                    // sent.
                    if (!string.IsNullOrEmpty(statementWithoutWhiteSpaces))
                    {
                        try
                        {
                            using (SqlCommand cmd = connection.CreateCommand())
                            {
                                cmd.CommandText = statementWithoutWhiteSpaces;
                                cmd.Connection = connection;
                                // No Transaction is assigned here, which is valid because this
                                // connection never begins one.
                                cmd.CommandTimeout = commandTimeout;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException ex)
                        {
                            Log.Error("Error while executing SQL script: " + statementWithoutWhiteSpaces);
                            // There is no rollback, so batches from this file that ran before the
                            // failing one remain committed when the exception reaches Run.
                            throw ex;
                        }
                    }

                    statementWithoutWhiteSpaces = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error while executing SQL script from the file: " + sqlFile);
                Log.Error(ex);
                throw ex;
            }
            finally
            {
                // Errors while closing are logged and swallowed, so the original outcome of the
                // method is kept.
                try
                {
                    if (connection != null)
                    {
                        if (connection.State != ConnectionState.Closed)
                        {
                            connection.Close();
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.Verbose("Error while closing connection. {0}. Ignore and continue", ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the SQL command timeout.
        /// </summary>
        /// <returns></returns>
        private int GetSQLCommandTimeout()
        {
            int timeout = SQL_COMMAND_TIMEOUT;
            try
            {
                string timeoutValueInXml = string.Empty;

                // The same lookup rule as the transactional class: a missing key keeps 600, and a
                // value that int.Parse rejects is logged and also keeps 600.
                if (Manifest.Properties.TryGetValue("CSM.SqlCommand.Timeout", out timeoutValueInXml))
                {
                    timeout = int.Parse(timeoutValueInXml);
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
