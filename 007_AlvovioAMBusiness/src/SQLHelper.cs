/*
 * Supplies the database connection string and creates SqlCommands with a timeout taken from
 * configuration. Both values are cached in static fields after the first lookup, so later
 * configuration changes are not seen in the same process. SetConnectionString replaces the cached
 * string.
 */
namespace Alvovio.AM.Business
{
    using System;
    using System.Data.SqlClient;

    public class SQLHelper
    {
        /// <summary>
        /// Empty means not yet resolved; GetConnectionString fills it.
        /// </summary>
        private static string connectionString = String.Empty;
        /// <summary>
        /// Null means not yet read. The first GetCommandTimeoutFromConfig call sets it, and later
        /// calls reuse it.
        /// </summary>
        private static int? commandTimeout = null;

        public static string GetConnectionString()
        {
            if (!string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }

            // Lookup order: first the web AppSettings key RAMDBConnection, then the
            // RAMDBConnection entry under connectionStrings. If both yield nothing, an exception
            // is thrown.
            if (System.Web.Configuration.WebConfigurationManager.AppSettings["RAMDBConnection"] != null)
            {
                connectionString = System.Web.Configuration.WebConfigurationManager.AppSettings["RAMDBConnection"].ToString();
                if (!string.IsNullOrEmpty(connectionString))
                {
                    return connectionString;
                }
            }

            connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["RAMDBConnection"].ConnectionString;
            if (!string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }

            string errMsg = "Failed to determine database connection string";
            throw new Exception(errMsg);
        }

        /// <summary>
        /// Overrides any cached value. Null, empty or whitespace-only strings are rejected.
        /// </summary>
        public static void SetConnectionString(string connString)
        {
            if (string.IsNullOrWhiteSpace(connString))
            {
                throw new Exception("Invalid connection string provided. Connection string is either null of empty");
            }

            connectionString = connString;
        }

        /// <summary>
        /// Both overloads apply the same cached timeout.
        /// </summary>
        public static SqlCommand GetCommand(string commandText, SqlConnection conn)
        {
            SqlCommand commandToReturn = new SqlCommand(commandText, conn);            
            commandToReturn.CommandTimeout = GetCommandTimeoutFromConfig();

            return commandToReturn;
        }

        public static SqlCommand GetCommand()
        {
            SqlCommand commandToReturn = new SqlCommand();
            commandToReturn.CommandTimeout = GetCommandTimeoutFromConfig();

            return commandToReturn;
        }

        /// <summary>
        /// Resolution order: the cached value, then web AppSettings QueryTimeout, then
        /// ConfigurationManager AppSettings QueryTimeout, otherwise 3600 with an error logged.
        /// commandTimeout is set to 3600 before parsing, so a present but non-numeric value falls
        /// back to 3600. Example: "600" gives 600, and "ten" gives 3600.
        /// </summary>
        private static int GetCommandTimeoutFromConfig()
        {
            int ret = 3600;
            if (commandTimeout.HasValue)
            {
                ret = commandTimeout.Value;
                return ret;
            }

            if (System.Web.Configuration.WebConfigurationManager.AppSettings["QueryTimeout"] != null)
            {
                commandTimeout = 3600;
                string strCommandTimeout = System.Web.Configuration.WebConfigurationManager.AppSettings["QueryTimeout"];

                // If the web key exists but is empty, 3600 is returned and cached without reaching
                // the second source.
                if (strCommandTimeout != null && strCommandTimeout.Length > 0)
                {
                    Logger.Instance.Message("Query timeout set in configuration as {0}", strCommandTimeout);
                    if (int.TryParse(strCommandTimeout, out ret))
                    {
                        commandTimeout = ret;
                    }
                }

                return commandTimeout.Value;
            }

            String strCommandTimeout2 = System.Configuration.ConfigurationManager.AppSettings["QueryTimeout"];

            if (strCommandTimeout2 != null && strCommandTimeout2.Length > 0)
            {
                commandTimeout = 3600;
                Logger.Instance.Message("Query timeout set in configuration as {0}", strCommandTimeout2);
                if (int.TryParse(strCommandTimeout2, out ret))
                {
                    commandTimeout = ret;
                }

                return commandTimeout.Value;
            }

            Logger.Instance.Error("Failed to determine query timeout, setting it to default 3600");
            commandTimeout = 3600;
            return commandTimeout.Value;
        }
    }
}
