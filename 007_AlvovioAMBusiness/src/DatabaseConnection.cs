/*
 * Keeps a process-wide connection string and opens SQL Server connections from it, optionally
 * requesting encryption and falling back to a plain connection if that fails. The static
 * constructor reads the string once. Create returns an already-open connection that the caller
 * must close. The ConfigureCommand overloads attach a command to a connection and transaction as a
 * stored-procedure call. ConfigureCommandTimeOut applies a timeout that is re-read from
 * configuration on every call.
 */
namespace Alvovio.AM.Business
{
    using System;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Data;

    public static class DatabaseConnection
    {
        /// <summary>
        /// Runs once before first use. The ConfigurationManager value wins; the web configuration
        /// is read only when that value is null or empty.
        /// </summary>
        static DatabaseConnection()
        {
            LONG_RUNNING_COMMAND_TIMEOUT = 0;
            _connectionString = System.Configuration.ConfigurationManager.AppSettings["ConnectionString"];
            if (string.IsNullOrEmpty(_connectionString))
            {
                _connectionString = System.Web.Configuration.WebConfigurationManager.AppSettings["ConnectionString"];
            }
        }

        /// <summary>
        /// Shared by all callers. Create can reset it to false.
        /// </summary>
        static bool _encrypt = false;
        static string _connectionString;
        static int LONG_RUNNING_COMMAND_TIMEOUT;

        public static bool Encrypt
        {
            get
            {
                return _encrypt;
            }
            set
            {
                _encrypt = value;
            }
        }

        public static string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }

        public static SqlConnection Create()
        {
            SqlConnection connection = null;

            // If the encrypted open throws for any reason, Encrypt is cleared for the whole
            // process, so later calls go straight to an unencrypted connection. A failure of the
            // unencrypted open propagates to the caller.
            if (Encrypt)
            {
                try
                {
                    connection = new SqlConnection(ConnectionString + ";Encrypt=true");
                    connection.Open();
                }
                catch (System.Exception)
                {
                    Encrypt = false;
                    connection = new SqlConnection(ConnectionString);
                    connection.Open();
                }
            }
            else
            {
                connection = new SqlConnection(ConnectionString);
                connection.Open();
            }

            return connection;
        }

        /// <summary>
        /// Sets CommandType.StoredProcedure, so CommandText must name a procedure.
        /// </summary>
        public static void ConfigureCommand(SqlCommand command, SqlConnection connection, SqlTransaction transaction)
        {
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandType = CommandType.StoredProcedure;
        }

        public static void ConfigureCommand(SqlCommand command, SqlConnection connection, SqlTransaction transaction, string commandText)
        {
            ConfigureCommand(command, connection, transaction);
            command.CommandText = commandText;
        }

        public static void ConfigureCommand(SqlCommand command, SqlConnection connection, SqlTransaction transaction, string commandText, params SqlParameter[] parameters)
        {
            ConfigureCommand(command, connection, transaction);
            command.CommandText = commandText;
            int len = parameters.Length;

            // Parameters are appended in the order given.
            for ( int i = 0 ; i < len ; i ++ )
            {
                command.Parameters.Add(parameters[i]);
            }
        }

        public static void ConfigureCommandTimeOut(SqlCommand command)
        {
            if (command == null)
            {
                return;
            }
            int commandTimeOut = GetCommandTimeOut();
            command.CommandTimeout = commandTimeOut;
        }

        /// <summary>
        /// Reads longRunningSqlCommandTimeOut on every call. A missing, negative or unparsable
        /// value gives 0, which SqlCommand treats as no timeout. Example: "120" gives 120, "-5"
        /// gives 0, and "abc" makes Parse throw, which is caught and also gives 0.
        /// </summary>
        private static int GetCommandTimeOut()
        {
            try
            {
                string configuredCommandTimeOut = System.Configuration.ConfigurationManager.AppSettings["longRunningSqlCommandTimeOut"];
                if (!string.IsNullOrEmpty(configuredCommandTimeOut))
                {
                    int timeout = Int32.Parse(configuredCommandTimeOut);
                    if (timeout < 0)
                    {
                        return LONG_RUNNING_COMMAND_TIMEOUT;
                    }
                    return timeout;
                }
                return LONG_RUNNING_COMMAND_TIMEOUT;
            }
            catch (System.Exception)
            {
                return LONG_RUNNING_COMMAND_TIMEOUT;
            }
        }
    }
}
