/*
 * Records the suite version in the AM database's configuration table as one installer activity
 * step. Run reads the version from the shared PropertyBag and falls back to a default constant
 * when it is blank. It then opens a connection built from the AM database parameters. The state of
 * the activity registered under INSTALLSEQUENCE decides the write: Uninitialized inserts a new
 * row, Succeeded updates the existing row, and any other state writes nothing. Exceptions are
 * logged and turn the result into Failure instead of propagating.
 */
using System;

using CSI.Core;
using CSI.Core.Activities;
using Alvovio.AM.Util;
using System.Data.SqlClient;

namespace AM.Activities
{
    /// <summary>
    /// Class that executes the activity for adding suite version to install db in the configuration table.
    /// </summary>
    public class AddSuiteVersionToDbActivity : ActivityInstance
    {
        #region Run Method
        /// <summary>
        /// Main run method that executes the given activity.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            Log.Verbose("Running AddSuiteVersionToDbActivity");
            try
            {
                /* Define and get all the required variables. */
                string version = string.Empty;
                PropertyBag.Instance.Properties.TryGetValue(ContextProperties.SuiteVersion, out version);
                // Covers a missing key as well as an empty or whitespace value: in every such case
                // the default suite version is written instead.
                if (string.IsNullOrWhiteSpace(version))
                {
                    version = AM.Utilities.Constants.DefaultSuiteVersion;
                }

                Log.Verbose("Version written in database: " + version);

                // The connection string is resolved from the AM database parameters held in the
                // execution context, so the write goes to the same database the install targets.
                string connStr = DatabaseParameters.GetDBParamsInfo(DatabaseType.AMDatabse, context).ConnectionString;
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    // An Uninitialized install sequence is treated as a first install, so a new
                    // configuration row is created; a Succeeded sequence is treated as an upgrade
                    // over an existing row.
                    if (CSI.Core.ActivityRegistry.Instance.Activities[Constants.INSTALLSEQUENCE].Instance.State.State == State.Uninitialized)
                    {
                        /* If the Original install is firing then we need to insert the ProductVersion into 
                        * database*/
                        SqlCommand command = new SqlCommand("RAM.AddConfiguration", conn);
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // Each insert gets a fresh GUID as its key, so running this branch twice
                        // would add a second row with the same name.
                        command.Parameters.Add(new SqlParameter("@ConfigGUID", Guid.NewGuid()));
                        command.Parameters.Add(new SqlParameter("@Name", AM.Utilities.Constants.ProductVersion));
                        command.Parameters.Add(new SqlParameter("@Value", version));
                        command.Parameters.Add(new SqlParameter("@Description", AM.Utilities.Constants.ProductVersionDescription));
                        command.Parameters.Add(new SqlParameter("@DataType", AM.Utilities.Constants.ProductVersionDateType));
                        command.Parameters.Add(new SqlParameter("@ModifiedBy", AM.Utilities.Constants.ProductVersionModifiedBy));
                        command.Parameters.Add(new SqlParameter("@ModifiedDate", System.DateTime.UtcNow));
                        command.ExecuteNonQuery();
                    }

                    else if (CSI.Core.ActivityRegistry.Instance.Activities[Constants.INSTALLSEQUENCE].Instance.State.State == State.Succeeded)
                    {
                        /* If install is called for an upgrade then write the ProductVersion 
                        into the install DB */
                        string sql = @"UPDATE [RAM].[configuration] SET [Value] = @Value, [ModifiedDate] = @ModifiedDate WHERE [Name] = @Name";
                        // The UPDATE matches on the name only; if no row with that name exists it
                        // affects zero rows and raises no error, leaving the version unrecorded.
                        SqlCommand command = new SqlCommand(sql, conn);
                        command.CommandType = System.Data.CommandType.Text;
                        command.Parameters.Add(new SqlParameter("@Name", AM.Utilities.Constants.ProductVersion));
                        command.Parameters.Add(new SqlParameter("@Value", version));
                        // Times are stored in UTC in both branches.
                        command.Parameters.Add(new SqlParameter("@ModifiedDate", System.DateTime.UtcNow));
                        command.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in AddSuiteVersionToDbActivity.");
                Log.Error(ex);
                // Connection, stored procedure and SQL errors all end here, so callers see Failure
                // rather than an exception.
                result = ActivityResult.Failure;
            }
            Log.Message("Leaving AddSuiteVersionToDbActivity activity");

            return result;
        }
        #endregion
    }
}
