/*
 * Shows one information dialog during installation and, in one case, appends a database-permission
 * warning to it. Run reads the current user, the service account, its password and database
 * settings from the shared PropertyBag. When the service account differs from the installing user
 * and a new database is to be created, CanUserCreateSchemaPlusPopulateDatabase connects as that
 * account. It asks SQL Server whether the account is sysadmin or db_owner. The dialog is shown
 * from a finally block, so it still appears when a lookup or check throws.
 */
using System;
using CSI.Core;
using System.Windows.Forms;
using System.Security.Principal;
using Alvovio.CCS.Common.Security;
using System.Data.SqlClient;
using System.Data;

namespace AM.Activities
{
   /// <summary>
   /// Shows the message to user about the installation requirements. 
   /// Also if the user has decided to create new database in the install wizard, we need to make sure the account that gets used for installation has db_owner or equivalent privileges.
   /// This activity shows a warning message to the user in that particular scenario.
   /// </summary>
    public class ShowMessageActivity : ActivityInstance
    {
        /// <summary>
        /// Returns one row whose HasRights is 1 when the connected login is in the sysadmin server
        /// role or the db_owner role of the connection's database, and 0 otherwise. ISNULL turns a
        /// NULL role result into 0.
        /// </summary>
        private const string CREATE_SCHEMA_POPULATE_DB_PERMISSION_CHECK_QUERY =
            @"SELECT HasRights = CASE WHEN ((1 = ISNULL(IS_SRVROLEMEMBER(N'sysadmin'),0)) OR (1 = ISNULL(IS_MEMBER(N'db_owner'),0))) THEN  1 ELSE 0 END";
        
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult activityResult = ActivityResult.Success;
            Log.Verbose("Running ShowMessageActivity");
            string message = string.Empty;
            string dbServerUserName = string.Empty;
            string dbServerPassword = string.Empty;
            string dbServerNameAndIntance = string.Empty;
            string dbInstance = string.Empty;
            string dbName = string.Empty;
            string dbConnString = string.Empty;
            string appCurrentUser = string.Empty;

            try
            {
                PropertyBag.Instance.Properties.TryGetValue("CSI.AddUsersToGroup.AppCurrentUser", out appCurrentUser);
                // The base message names the installing user. It is built first so the dialog has
                // text even if a later step throws.
                message = string.Format(Resources.MESSAGE_RAM_ADMIN_PRIVILEGE, appCurrentUser);
                PropertyBag.Instance.Properties.TryGetValue("CSI.UserAccount.AM.UserAccount", out dbServerUserName);
                PropertyBag.Instance.Properties.TryGetValue("*CSI.UserAccount.AM.Password", out dbServerPassword);
                PropertyBag.Instance.Properties.TryGetValue("CSI.AM.DBParams.Server", out dbServerNameAndIntance);
                PropertyBag.Instance.Properties.TryGetValue("CSI.AM.DBParams.Instance", out dbInstance);
                PropertyBag.Instance.Properties.TryGetValue("CSI.AM.DBParams.DatabaseName", out dbName);
                PropertyBag.Instance.Properties.TryGetValue("*CSI.AM.DBParams.ConnectionString", out dbConnString);
                dbServerNameAndIntance = dbServerNameAndIntance + "\\" + dbInstance;

                //Validate user cred - does not have Admin privileges
                NTAccount f = new NTAccount(dbServerUserName);
                // Translate resolves the account name to its SID. An unresolvable name throws
                // here; the outer catch then returns Failure after the base message is shown.
                SecurityIdentifier sidDBUserAccount = (SecurityIdentifier)f.Translate(typeof(SecurityIdentifier));
                SecurityIdentifier currentUserSID = System.Security.Principal.WindowsIdentity.GetCurrent().User;
                Log.Verbose("CurrentUserSid : {0}, sidDBUserAccount: {1}", currentUserSID, sidDBUserAccount);
                // SIDs are compared rather than names, so spellings that resolve to the same
                // account match. When they match, no permission check is made.
                if (!sidDBUserAccount.Equals(currentUserSID))
                {
                    string blnUseExistingDBAsString = PropertyBag.Instance.Properties["CSI.AM.DBParams.UseExistingDatabase"];
                    bool blnUseExistingDB = false;
                    // bool.TryParse yields false for null or unparsable text. A missing or odd
                    // value is therefore handled as the create-new-database case, and the
                    // permission check runs.
                    bool.TryParse(blnUseExistingDBAsString, out blnUseExistingDB);
                    Log.Verbose("Service account is not the same as installing user account. Check if user selected to create new database.");
                    if (!blnUseExistingDB)
                    {
                        Log.Verbose("User selected to create new database. Service user needs to have db_owner privileges on the database.");
                        // A false result covers both missing rights and any failure during the
                        // check, so either one adds the warning.
                        bool hasDBOwner = CanUserCreateSchemaPlusPopulateDatabase(dbConnString, dbServerUserName, dbServerPassword);
                        if (!hasDBOwner)
                        {
                            Log.Verbose("Service user [{0}] does not have db_owner or equivalent privileges on the database: " + dbName, dbServerUserName);
                            // With the warning, the text becomes two paragraphs: the bulleted base
                            // message, a blank line, then the db_owner warning naming the account
                            // and database.
                            message = Resources.BULLET + message;
                            message += System.Environment.NewLine;
                            message += System.Environment.NewLine;
                            message += string.Format(Resources.WARNING_DBUSER_OWNER, dbServerUserName, dbName);
                        }
                        else
                        {
                            Log.Verbose("Service user [{0}] has db_owner or equivalent privileges on the database: " + dbName, dbServerUserName);
                        }
                    }
                }
            }            
            catch (Exception ex)
            {
                Log.Error("Exception occurred in ShowMessageActivity.");
                Log.Error(ex);
                activityResult = ActivityResult.Failure;
            }
            finally
            {
                // Shown in finally so the user sees the message built so far even after an
                // exception. The dialog is modal and blocks until OK is pressed.
                MessageBox.Show(message, PropertyBag.Instance.Properties["CSI.ProductName"], MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            Log.Message("Leaving ShowMessageActivity activity");
            return activityResult;
        }

        /// <summary>
        /// Returns true only when the query, run as the given account, reports HasRights above 0;
        /// every other path returns false.
        /// </summary>
        private bool CanUserCreateSchemaPlusPopulateDatabase(string dbConnString, string userName, string password)
        {
            bool doesUserHaveDBOwner = false;
            // Missing credentials are logged, but execution continues into the impersonation
            // below, and a failure there is turned into false by the catch.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                Log.Error("User credentials are not specified.");
                doesUserHaveDBOwner = false;
            }
            try
            {
                Log.Verbose("Validating DBOwner or equivalent rights for the user: " + userName);
                // The connection is opened while impersonating the service account, so a
                // connection string using Windows authentication runs the check as that account
                // rather than the installer.
                using (ImpersonateUserScope userScope = new ImpersonateUserScope(userName, SecurityHelper.CreateSecureString(password)))
                {
                    using (SqlConnection dbConnection = new SqlConnection(dbConnString))
                    {
                        dbConnection.Open();
                        SqlCommand cmd = new SqlCommand(CREATE_SCHEMA_POPULATE_DB_PERMISSION_CHECK_QUERY);
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Connection = dbConnection;
                        // The query has no FROM clause and yields exactly one row, so Read is
                        // called once and column 0 holds HasRights.
                        SqlDataReader reader = cmd.ExecuteReader();
                        reader.Read();
                        int canCreate = reader.GetSqlInt32(0).Value;
                        reader.Close();
                        if (0 < canCreate) doesUserHaveDBOwner = true;
                        dbConnection.Close();
                    }
                }
                Log.Verbose("User has DBOwner or equivalent rights? " + doesUserHaveDBOwner);
            }
            catch (Exception ex)
            {
                // Any connection, impersonation or query error is reported as no rights, which
                // makes Run add the warning.
                doesUserHaveDBOwner = false;
                Log.Error("Error while checking if the user, {0} can create schema and populate database.", userName);
                Log.Error(ex);
            }
            return doesUserHaveDBOwner;
        }
    }
}
