/*
 * Checks the database settings gathered for the AM database and lets the activity chain continue
 * only when every check passes. Run picks context key names through ContextKeys, checks the server
 * and database name text, loads the connection parameters and hands them to StandardValidation.
 * StandardValidation works on a server-only connection string and runs a fixed order of checks:
 * credential characters, connectivity with an SSL fallback probe, server version and edition,
 * collation, then database state and privileges. It stops at the first failure, usually after
 * posting a message box. Its DialogResult is Yes to pass, OK for an error and No for a refusal or
 * a missing right, and only Yes lets Run return Success.
 */
namespace AM.Activities
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Alvovio.CCS.Common.Security;
    using CSI.Core;
    using CreateDBEngine;
    using System.Security.Principal;

    /// <summary>
    /// Run returns Failure on any validation failure or caught exception and Success otherwise; the
    /// helper methods below report through message boxes rather than exceptions where they can.
    /// </summary>
    public class DBInfoValidationActivity : ActivityInstance
    {  
        /// <summary>
        /// Maps one DatabaseType to the names of its context properties; the values themselves live
        /// in context.Properties and are always read and written through these names.
        /// </summary>
        private class ContextKeys
        {
            private string _serverKey;
            private string _databaseNameKey;
            private string _authenticationTypeKey;
            private string _userAccountKey;
            private string _passwordKey;
            private string _useSSLKey;
            private string _connectionStringKey;
            private string _connectionStringToDisplayKey;
            /// <summary>
            /// Unlike the other keys, this name is fixed rather than built from keyRoot; for a type
            /// with no switch case it stays null.
            /// </summary>
            private string _useExistingNonEmptyDatabase;
            private DatabaseType _dbType;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="dbType">Type of the database the keys are built for</param>
            public ContextKeys(DatabaseType dbType)
            {
                _dbType = dbType;
                // keyRoot stays empty for any DatabaseType other than AMDatabse, which gives names
                // such as ".Server" and ".DatabaseName".
                string keyRoot = string.Empty;
                switch (dbType)
                {
                    case DatabaseType.AMDatabse:
                        // For AMDatabse the names become, for example, CSI.AM.DBParams.Server,
                        // CSI.AM.DBParams.UseSSL and *CSI.AM.DBParams.Password.
                        keyRoot = "CSI.AM.DBParams";
                        _useExistingNonEmptyDatabase = "CSM_AM_UseExistingNonEmptyDatabase";
                        break;
                }
                _serverKey = string.Format("{0}.Server", keyRoot);
                _databaseNameKey = string.Format("{0}.DatabaseName", keyRoot);
                _authenticationTypeKey = string.Format("{0}.AuthenticationType", keyRoot);
                _userAccountKey = string.Format("{0}.UserAccount", keyRoot);
                // The password name carries a leading asterisk, so it differs from keyRoot plus
                // suffix; code must use this property rather than rebuild the name.
                _passwordKey = string.Format("*{0}.Password", keyRoot);
                _useSSLKey = string.Format("{0}.UseSSL", keyRoot);
                // Same asterisk prefix as the password key, while ConnectionStringToDisplay below
                // has none, so the full and display strings sit under differently shaped names.
                _connectionStringKey = string.Format("*{0}.ConnectionString", keyRoot);
                _connectionStringToDisplayKey = string.Format("{0}.ConnectionStringToDisplay", keyRoot);
            }

            /// <summary>
            /// Server Key
            /// </summary>
            public string Server
            {
                get { return _serverKey; }
                private set { _serverKey = value; }
            }

            /// <summary>
            /// Database Name
            /// </summary>
            public string DatabaseName
            {
                get { return _databaseNameKey; }
                private set { _databaseNameKey = value; }
            }

            /// <summary>
            /// AuthenticationType
            /// </summary>
            public string AuthenticationType
            {
                get { return _authenticationTypeKey; }
                private set { _authenticationTypeKey = value; }
            }

            /// <summary>
            /// Windows User Account
            /// </summary>
            public string UserAccount
            {
                get { return _userAccountKey; }
                private set { _userAccountKey = value; }
            }

            /// <summary>
            /// Windows Password
            /// </summary>
            public string Password
            {
                get { return _passwordKey; }
                private set { _passwordKey = value; }
            }

            /// <summary>
            /// UseSSL
            /// </summary>
            public string UseSSL
            {
                get { return _useSSLKey; }
                private set { _useSSLKey = value; }
            }

            /// <summary>
            /// ConnectionString
            /// </summary>
            public string ConnectionString
            {
                get { return _connectionStringKey; }
                private set { _connectionStringKey = value; }
            }

            /// <summary>
            /// Name of the key used to toggle the case when connection string is saved or displayed.
            /// </summary>
            public string ConnectionStringToDisplay
            {
                get { return _connectionStringToDisplayKey; }
                private set { _connectionStringToDisplayKey = value; }
            }

            /// <summary>
            /// Name of the key used to store the case when user chose to use existing database on SQL Server.
            /// </summary>
            public string UseExistingNonEmptyDatabase
            {
                get { return _useExistingNonEmptyDatabase; }
                private set { _useExistingNonEmptyDatabase = value; }
            }

            /// <summary>
            /// Type of the database instance.
            /// </summary>
            public DatabaseType DbType
            {
                get { return _dbType; }
                private set { _dbType = value; }
            }
        }       
        /// <summary>
        /// Yields 1 when the login is sysadmin, is db_owner, or holds all three of db_ddladmin,
        /// db_datawriter and db_datareader together. ISNULL turns a NULL membership result into 0,
        /// so it counts as not a member.
        /// </summary>
        private const string CREATE_SCHEMA_POPULATE_DB_PERMISSION_CHECK_QUERY =
                        "SELECT HasRights = CASE WHEN ((1 = ISNULL(IS_SRVROLEMEMBER(N'sysadmin'),0)) OR (1 = ISNULL(IS_MEMBER(N'db_owner'),0)) OR ((1 = ISNULL(IS_MEMBER(N'db_ddladmin'),0)) AND (1 = ISNULL(IS_MEMBER(N'db_datawriter'),0)) AND (1 = ISNULL(IS_MEMBER(N'db_datareader'),0)))) THEN  1 ELSE 0 END";
        /// <summary>
        /// Returns the server default collation as one string column;
        /// IsCaseSensitiveCollationEnabled reads it.
        /// </summary>
        private const string SERVER_COLLATION_QUERY = "SELECT SERVERPROPERTY('collation')";

        private const string SECURABLE_PERMISSIONS_QUERY = 
            @" SELECT HasRights = CASE 
                                                              WHEN ((1 = ISNULL(IS_SRVROLEMEMBER(N'sysadmin'),0)) 
                                                                ) THEN  1 ELSE 
                                                                HAS_PERMS_BY_NAME(@loginName, 'LOGIN', 'IMPERSONATE') &
                                                                HAS_PERMS_BY_NAME(@loginName, 'LOGIN', 'ALTER') &
                                                                HAS_PERMS_BY_NAME(@loginName, 'LOGIN', 'CONTROL') &
                                                                HAS_PERMS_BY_NAME(@loginName, 'LOGIN', 'VIEW DEFINITION') 
                                                            END";

        /// <summary>
        /// Set by Run and read again in StandardValidation when it resets the existing-database
        /// flag, so Run must assign it before the validation starts.
        /// </summary>
        private ContextKeys _dbContextInfo;

        /// <summary>
        ///  Execute DB Info Validation activity.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            // Stays Success unless one of the early returns below fires.
            IActivityResult result = ActivityResult.Success;
            // Keys are built only for this manifest name, compared case-insensitively; for any
            // other name the field keeps its earlier value, and a null there throws at the first
            // use inside the try, which ends in Failure.
            if (string.Compare(Manifest.Name, "AM.ValidateProductionDBInput", true) == 0)
                _dbContextInfo = new ContextKeys(DatabaseType.AMDatabse);

            using (ScopeLogger logger = new ScopeLogger("Executing Database Info Validation"))
            {
                try
                {
                    // First use of _dbContextInfo, placed inside the try so that a missing key set
                    // becomes a posted error and Failure rather than an unhandled exception.
                    Log.Verbose("Database type is {0}", _dbContextInfo.DbType.ToString());
                    

                    // An exact "True" in the Silent property takes the non-interactive path; any
                    // other value, including "true", skips it.
                    if (context.Properties["Silent"].CompareTo("True") == 0)
                    {
                        //Don't allow to create a database by default.

                        GetConnectionString(_dbContextInfo, context);
                        // The flag is stored as the text "False"; StandardValidation writes the
                        // same value again before it looks at the database.
                        context.Properties[_dbContextInfo.UseExistingNonEmptyDatabase] = false.ToString();
                    }

                    // IsServerInputValid rejects the local names and any text that does not match
                    // the server pattern. The local names are checked again here only to choose
                    // which message the user sees.
                    if(!IsServerInputValid(context.Properties[_dbContextInfo.Server]))
                    {
                        string serverName = context.Properties[_dbContextInfo.Server];
                        //Do not allow user to provide local machine name like "." or "localhost"
                        if (serverName.Equals(".") || serverName.Equals("localhost", StringComparison.InvariantCultureIgnoreCase))
                            PostMessage(Resources.SQL_SERVER_Name_Local_Error, MessageBoxIcon.Error);
                        else
                            PostMessage(Resources.SQL_SERVER_Name_Format_Error, MessageBoxIcon.Error);
                        // Returns before DatabaseParameters or any SQL connection is touched, so a
                        // malformed name never reaches the server.
                        return ActivityResult.Failure;
                    }

                    // Runs only after the server name passed; the same pattern test is applied to
                    // the database name.
                    if (!IsDatabaseInputValid(context.Properties[_dbContextInfo.DatabaseName]))
                    {
                        PostMessage(Resources.SQL_DB_Name_Format_Error, MessageBoxIcon.Error);
                        return ActivityResult.Failure;
                    }

                    string dbConnectionString = context.Properties[_dbContextInfo.ConnectionString];

                    // Get the database connection parameters
                    DBParamsXML dbInfo = DatabaseParameters.GetDBParamsInfo(_dbContextInfo.DbType, context);

                    // Only Yes counts as a pass; OK (an error already posted) and No (a refusal or
                    // missing right) both end in Failure.
                    DialogResult dr = this.StandardValidation(dbInfo, context);
                    if (dr != DialogResult.Yes)
                    {
                        return ActivityResult.Failure;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from any step, including the parameter lookup and the validation
                    // calls, are shown to the user as their message text only.
                    PostMessage(ex.Message,MessageBoxIcon.Error);
                    return ActivityResult.Failure;
                }
            }

            return result;
        }

        /// <summary>
        ///  Copy the settings. 
        /// </summary>
        /// <param name="sourceKeys">Source Keys</param>
        /// <param name="destinationKeys">Destination Keys</param>
        /// <param name="context">CSM context</param>
        private void CopySettings(ContextKeys sourceKeys, ContextKeys destinationKeys,
            IActivityExecutionContext context)
        {
            // Stays empty for Windows authentication; later it tells whether credentials have to
            // be stripped from the display string.
            string userDetails = string.Empty;
            StringBuilder connectionString = new StringBuilder();

            // The destination takes the source database and server values before the connection
            // string is built, so both key sets hold the same target.
            context.Properties[destinationKeys.DatabaseName] =
                context.Properties[ sourceKeys.DatabaseName];
            
            context.Properties[destinationKeys.Server] =
                context.Properties[sourceKeys.Server];

            // Example: server sql01 and database AMDB give "Data Source=sql01;Initial
            // Catalog=AMDB".
            connectionString.AppendFormat("Data Source={0};Initial Catalog={1}",
                context.Properties[destinationKeys.Server],
                context.Properties[sourceKeys.DatabaseName]);

            // The match is an exact, case-sensitive "Windows"; every other value takes the user
            // and password branch, and in that branch the authentication type itself is not
            // copied.
            if (context.Properties[sourceKeys.AuthenticationType].ToString().CompareTo("Windows") == 0)
            {
                context.Properties[destinationKeys.AuthenticationType] =
                        context.Properties[sourceKeys.AuthenticationType];
                connectionString.Append(";Integrated Security=True");
            }
            else
            {
                // User account and password are copied only for non-Windows authentication, so on
                // the Windows path the destination keeps whatever values it already held.
                context.Properties[destinationKeys.UserAccount] =
                    context.Properties[sourceKeys.UserAccount];
                context.Properties[destinationKeys.Password] =
                    context.Properties[sourceKeys.Password];
                userDetails = string.Format(";User ID={0};Password={1}",
                    context.Properties[sourceKeys.UserAccount],
                    context.Properties[sourceKeys.Password]);
                connectionString.Append(userDetails);
            }

            // UseSSL is copied first and then read back from the destination, so the Encrypt value
            // always equals the copied setting.
            context.Properties[destinationKeys.UseSSL] =
                context.Properties[sourceKeys.UseSSL];
            // Example: user u, password p and UseSSL True give "Data Source=sql01;Initial
            // Catalog=AMDB;User ID=u;Password=p;Encrypt=True".
            connectionString.AppendFormat(";Encrypt={0}", context.Properties[destinationKeys.UseSSL].ToString());

            // The full string is stored before the display variant is made, because
            // StringBuilder.Replace below changes the builder itself.
            context.Properties[destinationKeys.ConnectionString] = connectionString.ToString();
            // The display variant drops the ";User ID=…;Password=…" segment, turning the example
            // into "Data Source=sql01;Initial Catalog=AMDB;Encrypt=True"; with Windows
            // authentication both keys hold the same text.
            if (userDetails != string.Empty)
            {
                context.Properties[destinationKeys.ConnectionStringToDisplay] =
                    connectionString.Replace(userDetails, string.Empty).ToString();
            }
            else
            {
                context.Properties[destinationKeys.ConnectionStringToDisplay] =
                            context.Properties[destinationKeys.ConnectionString];
            }
        }

        /// <summary>
        ///  Performs validations to check if a prod db ok for install.
        /// </summary>
        /// <param name="dbInfo">DBInfo</param>
        /// <returns>DialogResult</returns>
        private DialogResult StandardValidation(DBParamsXML dbInfo, 
                                IActivityExecutionContext context)
        {
            // Shared by the checks below; each one that fails fills it before it is logged and
            // posted.
            string error = string.Empty;

            //Check if non-windows user credentials are valid.
            if (!ValidateSqlUserAndPassword(dbInfo.AuthenticationType,
                                          dbInfo.UserAccount, dbInfo.Password, ref error))
            {
                Log.Error("SQL user and password validation checks failed. Error: {0}.", error);
                PostMessage(error, MessageBoxIcon.Error);
                return DialogResult.OK;
            }

            // Every server-level check below uses this string with the Initial Catalog segment
            // removed, so none of them depends on the named database already existing.
            string serverConnectionString = GetServerConnectionString(dbInfo.ConnectionString);
            
            //Check if the connection string is valid
            Log.Verbose("Validating the connection string.");
            // Stays Warning unless ValidateSQLConnection sets another icon; its generic-exception
            // path leaves it unchanged.
            MessageBoxIcon mbi = MessageBoxIcon.Warning;
            // A false result here always stops validation with OK, even when only the SSL probe
            // succeeded and the message is a warning.
            if (!ValidateSQLConnection(serverConnectionString,dbInfo.UseSSL, ref error, ref mbi))
            {
                Log.Error("Connection string validation failed. Error: {0}.", error);
                PostMessage(error, mbi);
                return DialogResult.OK;
            }
            else
                Log.Verbose("Connection string validation succeeded.");

            //Check if SQL Server version is supported
            Log.Verbose("Validating SQL version.");
            // The version check leaves the message empty when the version or service pack is too
            // low, so the generic incorrect-version text is used for those cases.
            if (!ValidateSQLVersion(serverConnectionString, out error))
            {
                // The message is non-empty only for an unsupported edition or a caught exception.
                if (string.IsNullOrEmpty(error))
                {
                    error = Resources.SQLServer_Incorrect_Version;
                }
                Log.Error(error);
                PostMessage(error, MessageBoxIcon.Error);
                return DialogResult.OK;
            }
            else
                Log.Verbose("Sql version validation succeeded.");

            // Any collation name containing "_CS" stops validation here, before any database-level
            // check.
            if(IsCaseSensitiveCollationEnabled(serverConnectionString))
            {
                string message = Resources.SQL_Server_Collation_Error;
                Log.Error(message);
                PostMessage(message, MessageBoxIcon.Error);
                return DialogResult.OK;
            }

            // The helper gets only the server connection string and a wrapper that routes its
            // logging into Log; the finally block below releases its pools on every path out of
            // the try.
            CreateDBHelper dbHelper =
                CreateDBHelperFactory.GetHelperInstance(null, null, null, serverConnectionString, new CreateDbLogWrapper());
            try
            {
                // Reset before branching; none of the branches below sets it back to true.
                context.Properties[_dbContextInfo.UseExistingNonEmptyDatabase] = false.ToString();
                //Check if we found AM DB
                if (!dbHelper.DatabaseExists(dbInfo.DatabaseName))
                {
                    // A missing database takes the sysadmin path, so the result is Yes only if the
                    // connecting login holds sysadmin rights.
                    Log.Verbose("The database: {0} need to be created.", dbInfo.DatabaseName);
                    //Check if user has sysadmin privilege
                    return ValdiateSysAdminRole(dbInfo, ref error, ref dbHelper);
                }
                //When upgrading, an existing database is allowed; it is upgraded later in the activity chain.
                else if (ActivityRegistry.Instance.Activities["AM.Install"].Instance.State.State == CSI.Core.State.Upgrade)
                {
                    // In the upgrade state an existing database is not inspected further; like a
                    // missing database it needs only the sysadmin check.
                    Log.Verbose("The database: {0} of previous version exists. Check SymAdmin role.", dbInfo.DatabaseName);
                    //Check if user has sysadmin privilege
                    return ValdiateSysAdminRole(dbInfo, ref error, ref dbHelper);
                }
                else if (dbHelper.DatabaseIsReadOnly(dbInfo.DatabaseName))
                {
                    // A read-only database is always refused; the OK-only box carries no choice,
                    // and No is returned.
                    Log.Verbose("The database DB: {0} already exists and is read-only.", dbInfo.DatabaseName);
                    ValidationSequenceManager.MessagePost(
                        string.Format(Resources.MSG_Exists_ReadOnly_DB, dbInfo.DatabaseName),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    // No tells Run the database cannot be used; the message has already been
                    // shown.
                    return DialogResult.No;
                }
                else if (dbHelper.DatabaseIsEmpty(dbInfo.DatabaseName))
                {
                    // An empty database is the only existing case that can pass, and only if the
                    // user answers Yes and the privilege checks succeed.
                    Log.Verbose("The database: {0} already exists and is empty.", dbInfo.DatabaseName);
                    if (ValidationSequenceManager.MessagePost(
                        string.Format(Resources.MSG_Exists_Empty_DB, dbInfo.DatabaseName),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
                    {
                        return DialogResult.No;
                    }
                    Log.Verbose("Validating privileges for the connecting user.");
                    // The result of CheckDBPrivileges becomes the result of the whole validation.
                    return CheckDBPrivileges(dbInfo, serverConnectionString, ref dbHelper,context);
                }
                else
                {
                    // A non-empty database outside the upgrade state is refused after the message,
                    // through the No below.
                    Log.Verbose("The database DB: {0} already exists and is non-empty.", dbInfo.DatabaseName);
                    ValidationSequenceManager.MessagePost(
                        string.Format(Resources.MSG_Exists_NonEmpty_DB, dbInfo.DatabaseName),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                // Reached only from the non-empty branch, because every other branch returns by
                // itself.
                return DialogResult.No;
            }
            catch (Exception ex)
            {
                // Exceptions from the helper or the privilege checks, such as a failed SQL query
                // or an unmapped account, end here as OK after a posted error.
                error = ex.Message;
                Log.Error(error);
                PostMessage(error, MessageBoxIcon.Error);
                return DialogResult.OK;
            }
            finally
            {
                Log.Verbose("Delete Connection Pools");
                // Runs after every return in the try and after the catch, so pooled connections to
                // the server are released whichever way validation ended.
                dbHelper.DeleteConnectionPool();
            }
          }

        /// <summary>
        /// Returns Yes when the connecting login is sysadmin and No otherwise, posting a message
        /// that names the login. errMsg and dbHelper are passed by ref so that an error from the
        /// role check reaches the message.
        /// </summary>
        private DialogResult ValdiateSysAdminRole(DBParamsXML dbInfo, ref string errMsg, ref CreateDBHelper dbHelper)
        {
            //Check if user has sysadmin privilege
            Log.Verbose("Validating if the required Server Role met.");
            // A false result covers both a login without the role and an exception while checking;
            // in the second case errMsg is filled.
            if (!IsSysAdminServerRole(ref dbHelper, ref errMsg))
            {
                string user=string.Empty;
                string error;
                // "SQL" is matched case-insensitively; any other authentication type names the
                // Windows identity running the process.
                if (string.Compare(dbInfo.AuthenticationType, "SQL", true) == 0)
                {
                    user = dbInfo.UserAccount;
                    error = string.Format(Resources.RequiredSqlServerRole_ForSQLUser_Msg, user, dbInfo.Server);
                }
                else
                {
                    // Under Windows authentication the message names the account of the current
                    // process, since that account opens the connection.
                    user = WindowsIdentity.GetCurrent().Name;
                    error = string.Format(Resources.RequiredSqlServerRole_ForUser_Msg, user, dbInfo.Server);
                }

                // When the role check threw, its text replaces the role message, so the user sees
                // why the check could not complete.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    error = string.Format(Resources.SQL_User_Validation_Failure, user, dbInfo.Server, errMsg);
                }
                Log.Error(error);
                PostMessage(error, MessageBoxIcon.Error);
                // No is returned for both the missing role and the failed check, and
                // StandardValidation passes it straight back to Run.
                return DialogResult.No;
            }
            else
                Log.Verbose("The required Server Role validation succeeded.");

            return DialogResult.Yes;
        }

        /// <summary>
        /// check if broker is enabled for give dbname
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbName"></param>
        /// <returns>bool</returns>
        private bool IsBrokerEnabled(string connectionString, string dbName)
        {
            // False is the starting value, but it is always overwritten by the query result or
            // lost to an exception before it is returned.
            bool brokerStatus = false;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The name is passed as a parameter, so any text in the database name is matched
                // literally against sys.databases.
                string commandText = "SELECT is_broker_enabled FROM sys.databases WHERE name = @dbName";
                SqlCommand myCommand = new SqlCommand(commandText);
                myCommand.CommandType = CommandType.Text;
                // A null name is sent as DBNull; it then matches no row.
                myCommand.Parameters.AddWithValue("@dbName", (object)dbName ?? DBNull.Value);
                myCommand.Connection = conn;

                SqlDataReader myReader = myCommand.ExecuteReader();
                // When no row matches, Read returns false and GetBoolean throws; the exception
                // leaves this method and reaches the caller's catch.
                myReader.Read();
                brokerStatus = myReader.GetBoolean(0);
                myReader.Close();
                conn.Close();

            }
            Log.Verbose("Broker status for db {0} is {1}", dbName, brokerStatus.ToString());

            return brokerStatus;
        }

        /// <summary>
        /// check the current database name
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>string</returns>
        private string getDbName(string connectionString)
        {
            // Holds the current database of the connection; for the server-only string this is the
            // login's default database, and hasDbOwnerPrev uses it to switch back.
            String dbName=string.Empty;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // db_name() reports the database the session is in right after opening, with no
                // USE issued.
                string commandText = "SELECT db_name() AS dbName";
                SqlCommand myCommand = new SqlCommand(commandText);
                myCommand.CommandType = CommandType.Text;
                myCommand.Connection = conn;

                SqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Read();
                // .Value on the SqlString throws if the result is SQL NULL.
                dbName = myReader.GetSqlString(0).Value;
                myReader.Close();
                conn.Close();

            }
            Log.Verbose("database name is {0}", dbName);

            return dbName;
        }

        /// <summary>
        /// check if db_owner privilege exists on the dbName selected
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="dbName"></param>
        /// <returns>int</returns>
        private int hasDbOwnerPrev(string connectionString, string dbName)
        {
            // The original database is read first, on a separate connection, so the batch can
            // switch back to it after the membership test.
            string currentDbName = getDbName(connectionString);
            int hasDBOwnerStatus = 0;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The batch switches to the target database, tests db_owner membership of the
                // connection's own identity there, and switches back. Names are bracketed and
                // escaped, so "A]B" becomes "[A]]B]". The result is 1 or 0.
                string commandText = string.Format("USE [{0}]; SELECT HasRights = CASE WHEN (((1 = ISNULL(IS_MEMBER(N'{1}'),0)))) THEN  1 ELSE 0 END; USE [{2}];",
                    EscapeIdentifier(dbName), "db_owner", EscapeIdentifier(currentDbName));
                Log.Verbose("Executing query: {0}", commandText);

                SqlCommand myCommand = new SqlCommand(commandText);
                myCommand.CommandType = CommandType.Text;
                myCommand.Connection = conn;

                SqlDataReader myReader = myCommand.ExecuteReader();
                myReader.Read();
                // Reads the single HasRights value; CheckDBPrivileges treats any value other than
                // 1 as missing ownership.
                hasDBOwnerStatus = myReader.GetSqlInt32(0).Value;
                myReader.Close();
                conn.Close();

            }
            Log.Verbose("db_owner status for db {0} is {1}", dbName, hasDBOwnerStatus.ToString());

            return hasDBOwnerStatus;
        }

        /// <summary>
        /// Escapes a name used inside a bracketed identifier.
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>string</returns>
        private static string EscapeIdentifier(string name)
        {
            // Doubling each closing bracket keeps a name inside its [ ] delimiters, so "x]y"
            // becomes "x]]y"; null comes back as null.
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// check for prev and broker priviliges
        /// </summary>
        /// <param name="dbInfo"></param>
        /// <param name="connString"></param>
        /// <param name="dbHelper"></param>
        /// <returns></returns>
        private DialogResult CheckDBPrivileges(DBParamsXML dbInfo, string connString, 
                                            ref CreateDBHelper dbHelper, IActivityExecutionContext context)
        {
            // The owner-rights check runs first for the connecting identity; any result other than
            // Yes, including the OK it returns on failure, is reported as No.
            if (ValidateForDBOwnerRights(dbInfo.DatabaseName, ref dbHelper) != DialogResult.Yes)
                return DialogResult.No;

            // Compared case-insensitively here. Every check below runs only for Windows
            // authentication, so SQL authentication passes once the owner-rights check succeeds.
            if (dbInfo.AuthenticationType.Equals("Windows", StringComparison.InvariantCultureIgnoreCase))
            {
                // The service account name and password come from the global property bag, not
                // from the activity context; the password key again carries the asterisk prefix.
                var apsUser = PropertyBag.Instance.Properties["CSI.UserAccount.AM.UserAccount"];
                var apsPassword = PropertyBag.Instance.Properties["*CSI.UserAccount.AM.Password"];
                // The builder keeps every setting of the incoming string, so only InitialCatalog
                // changes below.
                SqlConnectionStringBuilder connStringBuilder = new SqlConnectionStringBuilder(connString);
                

                //Check if required permissions are granted to APS user
                NTAccount accountOnSql = new NTAccount(apsUser);
                    // Translation resolves the account name to a SID; an unknown account throws,
                    // and StandardValidation's catch turns that into an error.
                    SecurityIdentifier sidAPSAccountOnSQL =
                    (SecurityIdentifier)accountOnSql.Translate(typeof(SecurityIdentifier));

                SecurityIdentifier sidOfCurrentUser =
                                        WindowsIdentity.GetCurrent().User;
                Log.Verbose("CurrentUserSid : {0}, sidDBUserAccount: {1}", sidOfCurrentUser, sidAPSAccountOnSQL);
                
                // When the service account is the same account that runs the process, the
                // login-permission and impersonation checks are skipped, because the owner-rights
                // check above already covered that identity.
                if(!sidAPSAccountOnSQL.Equals(sidOfCurrentUser))
                {
                Log.Verbose("Validating privileges for service account on SQL.");
                    // The permission and impersonated checks run against the target database
                    // instead of the server-only default.
                    connStringBuilder.InitialCatalog = dbInfo.DatabaseName;

                    // Only an explicit No stops here; ValidateSecurablePermissions returns either
                    // Yes or No.
                    if (ValidateSecurablePermissions(apsUser, connStringBuilder) == DialogResult.No)
                        return DialogResult.No;

                    //Does user has ownership rights on database.
                    if (!CanUserCreateSchemaPlusPopulateDatabase(connStringBuilder.ConnectionString,apsUser,apsPassword))
                    {
                        // Reached when the impersonated query reports no rights, or when it fails
                        // and CanUserCreateSchemaPlusPopulateDatabase swallows the error as false.
                        string msg = string.Format(Resources.SQLAccount_Not_A_DB_Owner_Message,
                                                            apsUser, dbInfo.DatabaseName, dbInfo.Server);
                        Log.Error(msg);
                        PostMessage(msg, MessageBoxIcon.Error);
                        return DialogResult.No;
                    }
                }
                // Receives the exception text if the sysadmin check throws; it is not shown,
                // because a failed check takes the same path as a missing role.
                string errMsg=string.Empty;

                // A sysadmin connecting login skips the broker and db_owner checks altogether.
                if (!IsSysAdminServerRole(ref dbHelper, ref errMsg))
                {
                    Log.Verbose("checking if Broker is enabled for the database {0}.", dbInfo.DatabaseName);
                    // The broker state and the db_owner membership are both queried before either
                    // is tested, so a failure in the second query throws even if the broker check
                    // would already have failed.
                    bool brokerStatus = IsBrokerEnabled(connString, dbInfo.DatabaseName);

                    Log.Verbose("checking if the database {0} has db_owner privilege.", dbInfo.DatabaseName);
                    // This query runs as the identity in connString, not under the service
                    // account's impersonation.
                    int hasDbOwner = hasDbOwnerPrev(connString, dbInfo.DatabaseName);
                    
                        // A disabled broker is reported before any missing db_owner membership.
                        if (!brokerStatus)
                        {
                            string error = string.Format(Resources.SQL_DB_Broker_Disable, dbInfo.DatabaseName);
                            Log.Error(error);
                            PostMessage(error, MessageBoxIcon.Error);
                            return DialogResult.No;
                        }
                        // Anything other than exactly 1 counts as missing membership.
                        if (1 != hasDbOwner)
                        {
                            string error = string.Format(Resources.SQL_User_No_db_owner_Privilege, apsUser, dbInfo.DatabaseName);
                            Log.Error(error);
                            PostMessage(error, MessageBoxIcon.Error);
                            return DialogResult.No;
                        }
                    }
                }

            // Reached for SQL authentication after the owner check, and for Windows authentication
            // after every applicable check passed.
            return DialogResult.Yes;
        }

        /// <summary>
        /// Check if required permissions are granted to the APS user on a secure login
        /// </summary>
        /// <param name="APSUserName"> APS User</param>
        /// <param name="sqlConnStrBuilder"> Connection info</param>
        /// <returns></returns>
        private DialogResult ValidateSecurablePermissions(string APSUserName, SqlConnectionStringBuilder sqlConnStrBuilder)
        {
            // Filled from the query result; the using block either assigns it or throws before the
            // check below.
            int hasPermission;

            // The connection uses the builder's string with the target database as initial
            // catalog, so the query runs as the connecting identity in that database.
            using (SqlConnection conn = new SqlConnection(sqlConnStrBuilder.ConnectionString))
            {
                conn.Open();

                string query = SECURABLE_PERMISSIONS_QUERY;
                SqlCommand commandText = new SqlCommand(query);
                commandText.CommandType = CommandType.Text;
                // A null account name is sent as an empty string rather than DBNull.
                commandText.Parameters.AddWithValue("@loginName", (object)APSUserName ?? string.Empty);
                commandText.Connection = conn;
                SqlDataReader sqlreader = commandText.ExecuteReader();
                sqlreader.Read();
                // Reads the combined 1-or-0 value from SECURABLE_PERMISSIONS_QUERY.
                hasPermission = sqlreader.GetSqlInt32(0).Value;
                sqlreader.Close();
                conn.Close();

            }

            // Only 0 is treated as missing permissions; a sysadmin caller always gets 1.
            if(0 == hasPermission)
            {
                string error = string.Format(Resources.SQL_Server_SecurablePermissions_Error);
                Log.Error(error);
                PostMessage(error, MessageBoxIcon.Error);
                return DialogResult.No;
            }

            return DialogResult.Yes;
        }


        /// <summary>
        /// Check if user has dbOwner or equivalent permissions.The check is done for
        /// domain accounts.
        /// </summary>
        /// <param name="databaseName">Name strnig</param>
        /// <param name="dbHelper">DBHelper</param>
        /// <returns>DialogResult</returns>
        private DialogResult ValidateForDBOwnerRights(string databaseName, ref CreateDBHelper dbHelper)
        {
            try
            {
                Log.Verbose("Validating for DB Owner rights(can user create schema plus populate database) on database: " + databaseName);
                // The helper performs the rights check on the named database; a false result posts
                // the not-owner message.
                if (!dbHelper.CanUserCreateSchemaPlusPopulateDatabase(databaseName))
                {
                    string error = string.Format(Resources.User_Not_A_DB_Owner_Message, databaseName);
                    Log.Error(error);
                    PostMessage(error, MessageBoxIcon.Error);
                    // Failure is signalled with OK, not No; CheckDBPrivileges compares against
                    // Yes, so both mean failure.
                    return DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                // Here an exception is logged only and not posted, so the user gets no message box
                // for this case.
                Log.Error("User does not have DBOwner or equivalent rights. Error Message: {0}", ex.Message);
                Log.Error(ex);
                return DialogResult.OK;
            }
       // Yes only when the helper confirmed the rights without throwing.
       return DialogResult.Yes;
        }

        /// <summary>
        /// Opens the connection while impersonating the given account, so the permission query runs
        /// under that account, and returns true only when the query yields a positive value.
        /// </summary>
        private bool CanUserCreateSchemaPlusPopulateDatabase(string dbConnString, string userName,string password)
        {
            bool hasDBOwnerOrEquivalent = false;
            // Checked before the try, so missing credentials escape as an ArgumentException
            // instead of becoming false.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                Log.Error("User credentials are not specified.");
                throw new ArgumentException(Resources.Err_UserCredNotSpecified);
            }

            try
            {
                Log.Verbose("Validating DBOwner or equivalent rights for the user: " + userName); 
                
                // Impersonate user first
                using (var shell = new ImpersonateUserScope(userName, SecurityHelper.CreateSecureString(password)))
                {
                    
                    // The connection is created and opened inside the impersonation scope;
                    // disposing the scope afterwards ends the impersonation.
                    using (var conn = new SqlConnection(dbConnString))
                    {
                        conn.Open();

                        // Uses the query that accepts sysadmin, db_owner, or the combined
                        // ddladmin, datawriter and datareader roles.
                        SqlCommand commandText = new SqlCommand(CREATE_SCHEMA_POPULATE_DB_PERMISSION_CHECK_QUERY);
                        commandText.CommandType = CommandType.Text;
                        commandText.Connection = conn;
                        SqlDataReader sqlReader = commandText.ExecuteReader();
                        sqlReader.Read();
                        int bHasRights = sqlReader.GetSqlInt32(0).Value;
                        sqlReader.Close();
                        // Any value above 0 means rights; the query yields 1 or 0.
                        if (0 < bHasRights)
                            hasDBOwnerOrEquivalent = true;
                        conn.Close();
                    }
                }
                
                Log.Verbose("User has DBOwner or equivalent rights? " + hasDBOwnerOrEquivalent); 
            }
            catch (Exception ex)
            {
                // Impersonation, connection and query failures all count as missing rights and are
                // only logged.
                hasDBOwnerOrEquivalent = false;
                Log.Error("Error while checking if the user, {0} can create schema and populate database.", userName);
                Log.Error(ex);
                //ignore the error and continue since it did not succeed.
            }

            return hasDBOwnerOrEquivalent;
        }

        /// <summary>
        /// Check if Server Collation is case sensitive
        /// </summary>
        /// <param name="dbConnectionSting"></param>
        /// <returns></returns>
        private bool IsCaseSensitiveCollationEnabled(string dbConnectionSting)
        {
            // Stripping the catalog again changes nothing when the caller already passed a
            // server-only string.
            using (SqlConnection conn = new SqlConnection(GetServerConnectionString(dbConnectionSting)))
            {
                conn.Open();
                SqlCommand commandText = new SqlCommand(SERVER_COLLATION_QUERY);
                commandText.CommandType = CommandType.Text;
                commandText.Connection = conn;
                SqlDataReader sqlReader = commandText.ExecuteReader();
                sqlReader.Read();
                string serverCollation = sqlReader.GetSqlString(0).Value;
                sqlReader.Close();
                conn.Close();

                // An empty collation name counts as not case-sensitive.
                if (string.IsNullOrEmpty(serverCollation))
                    return false;

                // The test is an ordinal, case-sensitive search: "SQL_Latin1_General_CP1_CS_AS"
                // yields true, while "Latin1_General_CI_AS" yields false.
                if (serverCollation.Contains("_CS"))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Validates that the user account has sysadmin rights.
        /// </summary>
        /// <param name="dbHelper">DBHelper object</param>
        /// <param name="errorMsg">Param for errors</param>
        /// <returns>bool</returns>
        private static bool IsSysAdminServerRole(ref CreateDBHelper dbHelper, ref string errorMsg)
        {
            try
            {
                // The property is read from the helper, and any exception it raises becomes false
                // plus its message.
                return dbHelper.CurrentUserHasSysAdminRights;
            }
            catch (Exception ex)
            {
                // The message is kept so callers can tell a failed check from a plain missing
                // role.
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validates the SQL version, Service pack and Edition
        /// </summary>
        /// <param name="connString">Connection string</param>
        /// <param name="message">out string</param>
        /// <returns>bool</returns>
        private bool ValidateSQLVersion(string connString, out string message)
        {
            // The edition values stay at their defaults when the major version is below 9, because
            // they are read only for 9 and later.
            string version = string.Empty;
            string productLevel = string.Empty;
            string editionStr = string.Empty;
            int dbtype = 0;
            Version temp = null;

            try
            {
                using (SqlConnection sqlConn = new SqlConnection(connString))
                {
                    // Cleared inside the try so that an out value exists on every path; the catch
                    // assigns it again.
                    message = string.Empty;
                    sqlConn.Open();
                    SqlCommand commandText = new SqlCommand(
                        "SELECT SERVERPROPERTY('productversion'), SERVERPROPERTY('productlevel'), SERVERPROPERTY('edition'), SERVERPROPERTY('editionid')");
                    commandText.CommandType = CommandType.Text;
                    commandText.Connection = sqlConn;
                    SqlDataReader sqlreader = commandText.ExecuteReader();
                    sqlreader.Read();

                    version = sqlreader.GetSqlString(0).Value;
                    Log.Verbose("SQL Server Product Version: {0}", version);

                    // An empty version string becomes 0.0, whose major value 0 fails the check
                    // below with an empty message.
                    temp = string.IsNullOrEmpty(version) ?
                        new Version() : new Version(version);

                    // Example: "10.50.1600.1" parses to major 10, so the level, edition and
                    // edition id are read.
                    if (temp.Major >= 9)
                    {
                        productLevel = sqlreader.GetSqlString(1).Value;
                        Log.Verbose("SQL Server Product Level: {0}", productLevel);

                        editionStr = sqlreader.GetSqlString(2).Value;
                        Log.Verbose("SQL Server Edition String: {0}", editionStr);

                        // The edition id is read as a 32-bit integer and is compared to the two
                        // fixed values in the switch below.
                        dbtype = sqlreader.GetInt32(3);
                        Log.Verbose("SQL Server Edition Identifier: {0}", dbtype);
                    }
                    sqlreader.Close();
                    sqlConn.Close();

                    // Majors below 9 fail with an empty message, so StandardValidation supplies
                    // the generic version text.
                    if (temp.Major < 9)
                        return false;

                    // Major 9 also needs a service pack level of at least 2: "SP2" and "SP3" pass,
                    // while "SP1" and "RTM" fail.
                    if (temp.Major == 9)
                    {
                        if (!productLevel.StartsWith("SP", StringComparison.OrdinalIgnoreCase))
                            return false;

                        // Takes the text after "SP"; a non-numeric rest such as "SP2a" makes
                        // Convert throw, and the catch turns that into false with the exception
                        // text.
                        string SPnum = productLevel.Substring(2);
                        Log.Verbose("SQL Server Service Pack (after extracting): {0}", SPnum);
                        // Majors above 9 skip the service pack test entirely.
                        if (Convert.ToInt32(SPnum) < 2)
                            return false;
                    }

                    //Express editions are not supported
                    switch (dbtype)
                    {
                        // Only these two edition id values fail, with the message naming the
                        // edition string; any other id passes.
                        case -1592396055:
                        case -1253826760:
                            message = string.Format(Resources.ERROR_SQL_EDITION, editionStr);
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection, parsing and read failures all return false with the exception text
                // as the message.
                message = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the SQL connection
        /// </summary>
        /// <param name="connString">Connection string</param>
        /// <param name="useSSL">UseSSL flag</param>
        /// <param name="errMsg">Error message</param>
        /// <param name="messageType">MessageBoxIcon</param>
        /// <returns></returns>
        private bool ValidateSQLConnection(string connString, bool useSSL, ref string errMsg, ref MessageBoxIcon messageType)
        {
            try
            {
                // Opens and closes at once; the only question is whether the connection can be
                // made.
                using (SqlConnection sqlConn = new SqlConnection(connString))
                {
                    sqlConn.Open();
                    sqlConn.Close();
                }
            }
            catch(SqlException sqlEx)
            {
                // Error number 53 maps to the not-detected message; every other number goes
                // through the default branch.
                switch (sqlEx.Number)
                {
                    case 53:
                        errMsg = Resources.ERROR_SQL_NOTDETECTED;
                        messageType = MessageBoxIcon.Error;
                        break;
                    default:
                        // With SSL requested, a second attempt without encryption tells whether
                        // the failure comes from encryption alone.
                        if (useSSL)
                        {
                            const string searchEncrypt = "Encrypt=true";
                            const string replaceToNonEncrypt = "Encrypt=False";
                            // The pattern matches "Encrypt=true" ignoring case, so
                            // "…;Encrypt=True" becomes "…;Encrypt=False"; a string written another
                            // way, such as with spaces around "=", is retried unchanged.
                            Regex replacer = new Regex(searchEncrypt, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            connString = replacer.Replace(connString, replaceToNonEncrypt);
                            try
                            {
                                using (SqlConnection sqlConn = new SqlConnection(connString))
                                {
                                    sqlConn.Open();
                                    sqlConn.Close();
                                    // Even when the unencrypted retry connects, the method still
                                    // returns false, with a warning that SSL is not enabled, so
                                    // validation stops.
                                    errMsg = Resources.ERROR_SQL_SSL_NOTENABLED;
                                    messageType = MessageBoxIcon.Warning;
                                }
                            }
                            catch (SqlException sqlExp)
                            {
                                errMsg = sqlExp.Message;
                                messageType = MessageBoxIcon.Error;
                            }
                        }
                        else
                        {
                            // Without SSL the server's own error text is shown as an error.
                            errMsg = sqlEx.Message;
                            messageType = MessageBoxIcon.Error;
                        }
                        break;
                }
                // Every SqlException path returns false, with errMsg and messageType already set.
                return false;
            } 
            catch(Exception e)
            {
                // Other exceptions set only the message and leave messageType at the caller's
                // value.
                errMsg = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the server only connection string after excluding the initial catalog.
        /// </summary>
        /// <param name="connString">Connection string</param>
        /// <returns>string</returns>
        private string GetServerConnectionString(string connString)
        {
            // The search is case-insensitive, so a string without any "Initial Catalog" text comes
            // back unchanged.
            if (!connString.ToUpper().Contains("INITIAL CATALOG"))
                return connString;

            // Splitting on ';' assumes no value contains a semicolon; ValidateSqlUserAndPassword
            // rejects semicolons in SQL credentials.
            string[] strArray = connString.Split(';');
            StringBuilder whole = new StringBuilder();
            foreach (string str in strArray)
            {
                // Every segment containing the text is dropped: "Data Source=s;Initial
                // Catalog=AMDB;Integrated Security=True" becomes "Data Source=s;Integrated
                // Security=True".
                if (!str.ToUpper().Contains("INITIAL CATALOG"))
                {
                    // A separator goes only between kept segments, so the rebuilt string has no
                    // leading ';'.
                    if (whole.ToString().Length > 0)
                        whole.Append(";");
                    whole.Append(str);
                }
            }
            return whole.ToString();
        }

        /// <summary>
        /// Validate if the incoming user credentials are valid.
        /// </summary>
        /// <param name="authType">authType</param>
        /// <param name="user">User name</param>
        /// <param name="password">Password</param>
        /// <param name="msg">Error message if the credentials are invalid</param>
        /// <returns>True/false</returns>
        private bool ValidateSqlUserAndPassword(string authType,
                            string user, string password, ref string msg)
        {
            //Ignore windows authentication types
            if (string.Compare(authType, "SQL", true) != 0)
                return true;

            //The semi colon and double quotes give issues when used in connection string
            if (user.IndexOfAny(";\"".ToCharArray()) != -1 ||
                 password.IndexOfAny(";\"".ToCharArray()) != -1)
            {
                // The message lists each rejected character followed by a space, giving `; " ` for
                // the current set.
                StringBuilder builder = new StringBuilder();
                foreach (var illegalChar in ";\"".ToCharArray())
                {
                    builder.Append(string.Format("{0} ",illegalChar));
                }

                string error = Resources.MSG_Invalid_Characters;
                // The resource text is used as a format string, with the character list as its
                // first argument.
                msg = string.Format(error, builder.ToString());
                return false;
            }
            return true;
        }
        #region Helper Methods
        /// <summary>
        /// Get connection string
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        private string GetConnectionString(ContextKeys keys, IActivityExecutionContext context)
        {
            // Stays empty for Windows authentication, which decides below whether a separate
            // display string is needed.
            string userDetails = string.Empty;
            StringBuilder connectionString = new StringBuilder();

            context.Properties[keys.DatabaseName] =
                context.Properties[keys.DatabaseName];

            // Built from the same keys the context holds, for example "Data Source=sql01;Initial
            // Catalog=AMDB".
            connectionString.AppendFormat("Data Source={0};Initial Catalog={1}",
                context.Properties[keys.Server],
                context.Properties[keys.DatabaseName]);

            // Exact, case-sensitive "Windows"; any other value adds the user and password.
            if (context.Properties[keys.AuthenticationType].ToString().CompareTo(
                "Windows") == 0)
            {
                connectionString.Append(";Integrated Security=True");
            }
            else
            {
                // Values go in unquoted, which is why semicolons and double quotes are refused for
                // SQL credentials.
                userDetails = string.Format(";User ID={0};Password={1}",
                    context.Properties[keys.UserAccount],
                    context.Properties[keys.Password]);
                connectionString.Append(userDetails);
            }

            connectionString.AppendFormat(";Encrypt={0}", 
                        context.Properties[keys.UseSSL].ToString());

            // The full string is stored before Replace below changes the builder, so the context
            // keeps the credentials while the display key does not.
            context.Properties[keys.ConnectionString] = connectionString.ToString();
            if (userDetails != string.Empty)
            {
                // Example: "Data Source=sql01;Initial Catalog=AMDB;User
                // ID=u;Password=p;Encrypt=True" is shown as "Data Source=sql01;Initial
                // Catalog=AMDB;Encrypt=True".
                context.Properties[keys.ConnectionStringToDisplay] =
                    connectionString.Replace(userDetails, string.Empty).ToString();
            }
            else
            {
                context.Properties[keys.ConnectionStringToDisplay] =
                            context.Properties[keys.ConnectionString];
            }

            Log.Verbose("Server: {0}, DB name: {1}, DB authentication: {2}.",
                context.Properties[keys.Server],
                context.Properties[keys.DatabaseName],
                context.Properties[keys.AuthenticationType].ToString()
                );

            // Returns the stored full string; Run ignores the return value and relies on the
            // context property instead.
            return context.Properties[keys.ConnectionString];
        }

        /// <summary>
        /// Returns the default database name from the global property bag for AMDatabse, and an
        /// empty string for any other type.
        /// </summary>
        private string GetDefaultDatabaseName(DatabaseType DatabaseType)
        {
            string database = string.Empty;
            switch (DatabaseType)
            {
                // Reads the global property bag, not the activity context.
                case DatabaseType.AMDatabse: 
                    database = PropertyBag.Instance.Properties["CSI.Defaults.DBParams.AM.DatabaseName"];
                    break;
            }
            return database;
        }

        /// <summary>
        /// Accepts a server name, a server\instance name, or either followed by a comma and digits,
        /// and rejects the local aliases first.
        /// </summary>
        private bool IsServerInputValid(string serverName)
        {
            //Do not allow user to provide local machine name like "." or "localhost"
            if (serverName.Equals(".") || serverName.Equals("localhost", StringComparison.InvariantCultureIgnoreCase))
                return false;

            //Server name \ server name Named Instance\ Named Instance with port number
            Regex regex = new Regex(@"([^/\\:;|<>+=,?\*]+([\\][^/\\:;|<>+=,?\*]+)?([,]([\d])*)?)", RegexOptions.Compiled);
            // The pattern excludes / \ : ; | < > + = , ? *, except for one backslash before the
            // instance part and one comma before the port digits.
            MatchCollection collection = regex.Matches(serverName);
            // Exactly one match that spans the whole input is required: "sql01\INST,1433" passes,
            // "sql01:1433" yields two matches and fails, and an empty string yields none and
            // fails.
            if (collection.Count == 1)
            {
                MatchCollection result = regex.Matches(serverName);
                return result[0].Value.CompareTo(serverName) == 0;
            }
            
            // Zero or several matches both reject the name.
            return false;
        }

        /// <summary>
        /// Uses the same pattern as server names, so a name with one backslash part or a
        /// comma-and-digits tail also passes, while "." is rejected up front.
        /// </summary>
        private bool IsDatabaseInputValid(string databaseName)
        {
            // Database names cannot be ".".
            if (databaseName.Equals("."))
                return false;
                
            // Identical to the server pattern; a change to one does not affect the other.
            Regex regex = new Regex(@"([^/\\:;|<>+=,?\*]+([\\][^/\\:;|<>+=,?\*]+)?([,]([\d])*)?)", RegexOptions.Compiled);
            MatchCollection collection = regex.Matches(databaseName);
            // As with servers, the single match must equal the whole name; "AM;DB" splits into two
            // matches and fails.
            if (collection.Count == 1)
            {
                MatchCollection result = regex.Matches(databaseName);
                return result[0].Value.CompareTo(databaseName) == 0;
            }
            return false;
        }

        /// <summary>
        /// Shows the message in a box with only an OK button and the given icon; the box's return
        /// value is discarded.
        /// </summary>
        private void PostMessage(string msg, MessageBoxIcon messageIcon)
        {
            StatusMessage status = new StatusMessage();
            status.DetailMsg = msg;
            // Button2 is passed as the default button even though the box has only OK.
            ValidationSequenceManager.MessagePost(msg, MessageBoxButtons.OK, messageIcon, MessageBoxDefaultButton.Button2);
        }
        #endregion

        /// <summary>
        /// Adapts the helper's logging interface to Log so that messages from CreateDBHelper show
        /// up in this activity's log.
        /// </summary>
        private class CreateDbLogWrapper : LogWriterInterface
        {
            string LogWriterInterface.LogFile
            {
                get
                {
                    // A fixed placeholder stands in for a file name because the wrapper writes to
                    // no file.
                    return "*** Log File Not Set ***";
                }
            }

            /// <summary>
            /// Open and Close do nothing, since Log needs no file handling here.
            /// </summary>
            void LogWriterInterface.Close()
            {
            }

            void LogWriterInterface.Open(string logfile)
            {
            }

            /// <summary>
            /// Both logging entry points forward to Log.Message, so the helper's two message kinds
            /// end up in the same log.
            /// </summary>
            void LogWriterInterface.LogMessage(string message)
            {
                Log.Message(message);
            }

            void LogWriterInterface.LogOnlyMessage(string message)
            {
                Log.Message(message);
            }
        }
    }

}
