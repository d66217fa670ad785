/*
 * Drops the AM database if it exists. The CreateDBEngine helper is built from the scripting
 * connection string taken from the PropertyBag. Any error is logged and then ignored, so the
 * activity always reports Success.
 */
using System;
using System.Data.SqlClient;
using CreateDBEngine;
using CSI.Core;

namespace AM.Activities
{
    public class DropRAMDatabase : ActivityInstance
    {
        #region Constants
        private const int SQL_COMMAND_TIMEOUT = 600;
        #endregion

        #region Run method
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;

            try
            {
                // drop database
                string connectionString = PropertyBag.Instance.Properties[ContextProperties.AMDatabseScriptingConnectionString];
                // Only the connection string and the log wrapper are supplied; the other three
                // helper arguments are null.
                CreateDBHelper helper = CreateDBHelperFactory.GetHelperInstance(null, null, null, connectionString, new CreateDbLogWrapper());
                Log.Verbose("Checking database existence : {0}", PropertyBag.Instance.Properties[ContextProperties.DatabaseName]);
                // The existence check comes first, so a database that is already gone is skipped
                // instead of being treated as an error.
                if (helper.DatabaseExists(PropertyBag.Instance.Properties[ContextProperties.DatabaseName]))
                {
                    Log.Verbose("Deleting {0} database...", PropertyBag.Instance.Properties[ContextProperties.DatabaseName]);
                    helper.DeleteDatabase(PropertyBag.Instance.Properties[ContextProperties.DatabaseName]); 
                }
            }
            catch (Exception ex)
            {
                // The result stays Success even when the drop fails, so a leftover database never
                // blocks the caller.
                Log.Error("Exception occurred in DropRAMDatabase. Ignoring this error");
                Log.Error(ex);
            }
            Log.Message("Leaving DropRAMDatabase activity");

            return result;
        }
        #endregion
    }
}
